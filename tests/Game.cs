/*
 * Runs the game as Program does, on a throwaway scenario folder, and drives it by hand. Mouse
 * events go straight to the panel's protected handlers, clicks also move the system cursor, and
 * every tick is followed by a render. Because clicks move the one system cursor, tests in this
 * assembly run one at a time.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DirXModule;
using Microsoft.DirectX;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as Program does, on a scenario folder the test writes.
static class Game
{
    /// <summary>
    /// Keeper's actor line puts it at x 30, where the actor tests click on it and pick it;
    /// SceneWith edits this text by plain substring replacement.
    /// </summary>
    public const string Scene =
        "time;0 1 8 30 \nlight;1 0 0 0 \nplayer;0 0 0 100 100 1 Arin;\n" +
        "status;1 80 100 200 40 40 Health;\nstatus;1 60 100 40 120 220 Mana;\nstatus;1 90 100 220 200 40 Stamina;\n" +
        "status;2 12 20 0 0 0 Strength;\nstatus;2 9,5 20 0 0 0 Wisdom;\nstatus;5 35 100 0 0 0 Gold;\n" +
        "switch;1 1 a.bmp;\nswitch;0 0 b.bmp;\nobject;7 20 10 0 0 \n" +
        "actor;0 30 0 0 0 20 20 -1 Keeper;\nactor;1 0 -30 0 0 10 10 -1 Chest;\n" +
        "joint;0 0 -3 0 0 0 0 0 \njoint;0 0 -5 0 0 0 0 1 \njoint;0 0 -6.5 0 0 0 1 0 \n" +
        "mesh;0 4 -1 0 -3 1 0 -3 -1 0 3 1 0 3 \nmesh;2 4 -0,5 0 0 0,5 0 0 -0,5 0 1 0,5 0 1 \n";

    public static string Scenario(string script = "", string scene = Scene)
    {
        string dir = Path.Combine(Path.GetTempPath(), "scn" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "images"));
        File.WriteAllText(Path.Combine(dir, "scenario.txt"), "name;Test Valley;\nversion;v1.2;\n" + script);
        File.WriteAllText(Path.Combine(dir, "scene.txt"), scene);
        new Bitmap(4, 4).Save(Path.Combine(dir, "images", "intro01.bmp"));
        return dir;
    }

    // the sample scene with some of its lines changed
    public static string SceneWith(params string[] pairs)
    {
        string scene = Scene;
        // The arguments are find and replace texts in pairs; every occurrence is replaced, and an
        // odd count throws IndexOutOfRangeException on the last find text.
        for (int i = 0; i < pairs.Length; i += 2) scene = scene.Replace(pairs[i], pairs[i + 1]);
        return scene;
    }

    public static DirXPanel Start(string dir, bool show = true)
    {
        Form form = new Form();
        // Tests choose their mouse coordinates for this 800 by 600 client area, such as 400, 300
        // for right drags.
        form.ClientSize = new Size(800, 600);
        DirXPanel panel = Program.Start(form, dir);
        if (show)
        {
            form.Show();
            Application.DoEvents();
        }
        return panel;
    }

    // the mouse as the window gets it: "Down", "Move", "Up" or "Wheel"
    public static void Mouse(DirXPanel panel, string what, MouseButtons button, int x, int y, int delta = 0)
    {
        // Calls Control's protected OnMouse handler by reflection, so the panel's overrides run
        // without real input; a what with no matching OnMouse method leaves GetMethod null and
        // throws NullReferenceException.
        typeof(Control).GetMethod("OnMouse" + what, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(panel, new object[] { new MouseEventArgs(button, 1, x, y, delta) });
    }

    // held over some ticks as a user's click is; the panel's tick reads the cursor meanwhile
    public static void Click(DirXPanel panel, Point p, int held = 0)
    {
        Cursor.Position = panel.PointToScreen(p);
        Mouse(panel, "Down", MouseButtons.Left, p.X, p.Y);
        // With held at 0, no tick runs between the press and the release.
        Ticks(panel, held);
        Mouse(panel, "Up", MouseButtons.Left, p.X, p.Y);
        Ticks(panel, held);
    }

    // where a point of the world is on the panel
    public static Point Screen(DirXPanel panel, Vector3 v)
    {
        // With an identity world matrix, v is read as world coordinates; the result is cut down to
        // whole pixels.
        v.Project(panel.device.Viewport, panel.device.Transform.Projection, panel.camera.ViewMatrix, Matrix.Identity);
        return new Point((int)v.X, (int)v.Y);
    }

    // the camera from above, as after a right drag
    public static DirXPanel StartLookingDown(string dir)
    {
        DirXPanel panel = Start(dir);
        Mouse(panel, "Down", MouseButtons.Right, 400, 300);
        Mouse(panel, "Move", MouseButtons.Right, 400, 150);
        Mouse(panel, "Up", MouseButtons.Right, 400, 150);
        Ticks(panel, 1);
        return panel;
    }

    public static void Ticks(DirXPanel panel, int n)
    {
        // Every step ticks by 20 and then renders, so drawn data such as panel.bars reflects the
        // latest state.
        for (int i = 0; i < n; i++) { panel.Tick(20); panel.Render(); }
    }
}
