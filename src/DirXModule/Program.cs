/*
 * Runs a borderless full-screen window that hosts a DirXPanel. Main builds the form, and Start
 * loads the scenario and wires up the panel's scene start and key handlers. A 20 ms timer then
 * advances and redraws the panel. Start subscribes to Shown before Main does, so the intro and
 * scene are built before the timer starts. Key presses go to the duel while scene_mode is 3;
 * otherwise they toggle flags on the panel.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DirXModule
{
    public static class Program
    {
        // args[0]: the scenario folder
        [STAThread]
        public static void Main(string[] args)
        {
            Form form = new Form();
            form.FormBorderStyle = FormBorderStyle.None;
            form.StartPosition = FormStartPosition.Manual;
            form.Bounds = Screen.PrimaryScreen.Bounds;
            form.WindowState = FormWindowState.Maximized;
            // Without an argument, the scenario is read from a folder named scenario under the
            // current working directory.
            DirXPanel panel = Start(form, args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "scenario"));
            Timer timer = new Timer();
            timer.Interval = 20;
            // Each tick advances the panel by a fixed 20 ms rather than by measured elapsed time,
            // so a late tick slows the scene instead of skipping ahead.
            timer.Tick += delegate { panel.Tick(20); panel.Render(); };
            form.Shown += delegate { timer.Start(); };
            Application.Run(form);
        }

        // loads the scenario and puts its panel into the form; shown, the form opens the scene
        public static DirXPanel Start(Form form, string dir)
        {
            RPGView.GameInfo scn = new RPGView.GameInfo();
            scn.Load(dir);
            form.Text = scn.ascen.gname;
            form.KeyPreview = true;
            DirXPanel panel = new DirXPanel(0, dir);
            form.Controls.Add(panel);
            // The scene is built only once the form is shown, after the panel has been added to
            // it. Setting scene_mode to 1 here is what the V and Escape keys rely on.
            form.Shown += delegate
            {
                panel.InitIntro(scn);
                panel.InitScene();
                panel.scene_mode = 1;
            };
            form.KeyDown += delegate(object s, KeyEventArgs e) { KeyDown(panel, e.KeyCode); };
            // Shift is a held flag: it is set on key down and cleared only here.
            form.KeyUp += delegate(object s, KeyEventArgs e) { if (e.KeyCode == Keys.ShiftKey) panel.shift_down = false; };
            return panel;
        }

        public static void KeyDown(DirXPanel panel, Keys key)
        {
            // In scene_mode 3, every key goes to the duel and none of the toggles below apply, so
            // the Shift flag is not set either.
            if (panel.scene_mode == 3)
            {
                panel.scene.p.duel.KeyDown(key);
                return;
            }
            if (key == Keys.ShiftKey) panel.shift_down = true;
            if (key == Keys.V && panel.scene_mode == 1) panel.SwitchView();
            // The name carries the local time to the second, so two captures within one second
            // share a name.
            if (key == Keys.F12) panel.ScreenCapture("capture_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            if (key == Keys.F) panel.show_fp = !panel.show_fp;
            if (key == Keys.W) panel.solid_model = !panel.solid_model;
            if (key == Keys.X) panel.cenzor_on = !panel.cenzor_on;
            if (key == Keys.Escape && panel.scene_mode == 4) panel.scene_mode = 1;
        }
    }
}
