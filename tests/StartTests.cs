/*
 * Checks the start screen drawn by start_disp, the F12 screenshot, the layout used when a logo
 * image is present, and device loss and reset when the panel has no area.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DirXModule;
using Microsoft.DirectX.Direct3D;
using Xunit;

public class StartTests
{
    [Fact]
    public void IntroDrawsLoadingNameAndVersionAndF12CapturesIt()
    {
        string dir = Game.Scenario();
        new Bitmap(4, 4).Save(Path.Combine(dir, "images", "intro02.bmp"));
        DirXPanel panel = Game.Start(dir);

        // Either intro01 or intro02 may be chosen, since the test adds intro02.
        Assert.Matches(@"intro0[12]\.bmp$", panel.start_disp.dr[0].texture.File);
        Assert.Equal(new[] { "Loading: 0%         ", "Test Valley", "v1.2" }, panel.start_disp.td.Take(3).Select(t => t.text));
        Program.KeyDown(panel, Keys.F12);
        // The newest capture in the working folder is taken by write time and deleted after it is
        // scanned.
        string jpg = Directory.GetFiles(".", "capture_*.jpg").OrderBy(File.GetLastWriteTime).Last();
        int text = 0;
        // Every second pixel of the bottom 140 rows is scanned, and more than 100 must be strongly
        // blue.
        using (Bitmap b = new Bitmap(jpg))
            for (int x = 0; x < b.Width; x += 2)
                for (int y = b.Height - 140; y < b.Height; y += 2)
                {
                    Color c = b.GetPixel(x, y);
                    if (c.B > 100 && c.B - c.G > 50) text++;   // the intro's blue letters
                }
        File.Delete(jpg);
        Assert.True(text > 100);
    }

    [Fact]
    public void IntroWithALogoDrawsItInsteadOfTheName()
    {
        string dir = Game.Scenario();
        new Bitmap(200, 100).Save(Path.Combine(dir, "images", "logo01.png"), ImageFormat.Png);
        DirXPanel panel = Game.Start(dir);

        Assert.Equal("", panel.start_disp.td[1].text);
        // With a 200 by 100 logo the name text is empty, the logo's left edge is at -20 and the
        // version text moves to x = 850.
        Assert.Equal(new[] { 400 - 420, 400 + 420 + 30 }, new[] { panel.start_disp.dr[1].x1, panel.start_disp.td[2].x });
    }

    [Fact]
    public void APanelWithNoAreaLosesTheDeviceAndGettingItBackResetsIt()
    {
        DirXPanel panel = Game.Start(Game.Scenario());
        panel.Dock = DockStyle.None;
        panel.Size = Size.Empty;     // as in a minimised window
        // With no area the device is lost, so the FogStart set here survives the next render.
        // Docking again resets the device, and FogStart returns to 40.
        panel.Render();
        panel.device.RenderState.FogStart = 1.0f;
        panel.Render();
        Assert.Equal(1.0f, panel.device.RenderState.FogStart);

        panel.Dock = DockStyle.Fill;
        panel.Render();
        Assert.Equal(40.0f, panel.device.RenderState.FogStart);
        int result;
        // X8R8G8B8 is accepted for display and back buffer, A2R10G10B10 is not.
        Assert.True(panel.IsDeviceTypeOK(Format.X8R8G8B8, Format.X8R8G8B8, out result));
        Assert.False(panel.IsDeviceTypeOK(Format.A2R10G10B10, Format.A2R10G10B10, out result));
    }
}
