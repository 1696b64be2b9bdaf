/*
 * Each test builds a scenario folder with Game.Scenario, starts a DirXPanel on it with Game.Start
 * and advances frames with Game.Ticks. It then reads back what the scene produced: HUD text items
 * (menu_disp.td), rectangles (dr) and bars (bd), the device's ambient colour and lights, the scene
 * clock, and floating messages. Game.Scenario's optional second argument is the scene text, built
 * from Game.Scene or Game.SceneWith. Every test starts its own panel, so no scene state carries
 * from one test to another.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using DirXModule;
using Microsoft.DirectX.Direct3D;
using Xunit;

public class SceneTests
{
    [Fact]
    public void SceneLoadShowsTheHudVitalColoursAndSkillIcons()
    {
        string dir = Game.Scenario();
        // The skills folder must exist before Bitmap.Save writes into it, and only a.bmp is put
        // there.
        Directory.CreateDirectory(Path.Combine(dir, "images", "skills"));
        new Bitmap(4, 4).Save(Path.Combine(dir, "images", "skills", "a.bmp"));
        DirXPanel panel = Game.Start(dir);

        Assert.Equal(1, panel.scene_mode);
        Assert.Equal(new[] { Color.FromArgb(200, 40, 40), Color.FromArgb(40, 120, 220), Color.FromArgb(220, 200, 40) }, panel.menu_disp.bd.Select(b => b.bar_c));
        // Skill icons are checked from index 11 of dr. The first has the saved bitmap, so it is
        // visible, white and textured; the second has no image, so it stays hidden, grey and
        // untextured.
        var icons = panel.menu_disp.dr.Skip(11).Take(2).ToList();
        Assert.Equal(new[] { true, false }, icons.Select(r => r.visible));
        Assert.Equal(new[] { Color.FromArgb(255, 255, 255), Color.FromArgb(100, 100, 100) }, icons.Select(r => r.color));
        Assert.Equal(new[] { true, false }, icons.Select(r => r.texture != null));
        Assert.Equal(new[] { -6.5f, 9.5f }, new[] { panel.scene.p.mod.jo[2].pos.Z, panel.scene.p.si[4].Val });   // both decimal marks
        Assert.Null(panel.tscene);
        Assert.Null(panel.mscene);
        // An init script that runs tscene is enough to give the panel an mscene, which the plain
        // scenario leaves null.
        Assert.NotNull(Game.Start(Game.Scenario("script;init;tscene;;\n")).mscene);

        // a file may end right after its last string, integer or float
        panel = Game.Start(Game.Scenario("script;init;say;Hi", Game.Scene + "joint;0 0 -8 0 0 0 2 1"));
        // Neither the say argument nor the appended joint line ends with a terminator, yet "Hi"
        // still reaches astart.lines and the new joint is censored.
        Assert.Equal(new[] { "Hi", "True" }, new[] { panel.scn.astart.lines[0][2], panel.scene.p.mod.jo[3].censored.ToString() });
        // Trimming the default scene makes its last float the final characters of the file; vertex
        // 3 of dm[1] must still read Z = 1.0.
        panel = Game.Start(Game.Scenario("", Game.Scene.TrimEnd()));
        Assert.Equal(1.0f, ((CustomVertex.PositionColored)panel.scene.p.mod.dm[1].vb.Data.GetValue(3)).Position.Z);
    }

    [Fact]
    public void HudShowsClockStatusesAttributesBlinkAndTheIdea()
    {
        DirXPanel panel = Game.Start(Game.Scenario("script;init;idea;Look around;\n"));
        var td = panel.menu_disp.td;
        // After 25 ticks the clock still reads 8:30 and dr[5] has blick 1. After 25 more it reads
        // 8:31 and blick is 0. After another 200 the idea text td[8] and its rectangle dr[10] are
        // hidden.
        Game.Ticks(panel, 25);
        // td[0] is skipped; td[1] is the clock and td[2] the day.
        Assert.Equal(new[] { "8 : 30", "Day 1", "Gold", "Health", "Mana", "Stamina", "35", "Look around", "Strength: 12", "Wisdom: 9", "80", "60", "90" },
            td.Skip(1).Select(t => t.text));
        Assert.True(td[8].visible && panel.menu_disp.dr[10].visible);
        Assert.Equal(1, panel.menu_disp.dr[5].blick);
        Game.Ticks(panel, 25);
        Assert.Equal(new[] { "8 : 31", "0" }, new[] { td[1].text, panel.menu_disp.dr[5].blick.ToString() });
        Game.Ticks(panel, 200);
        Assert.False(td[8].visible || panel.menu_disp.dr[10].visible);
    }

    [Fact]
    public void PeriodsReplaceTheClockAndUnusedVitalsHide()
    {
        // Once periods are defined, td[1] shows the period name in place of a clock: Evening of
        // Day 2 after one tick, Morning of Day 3 after 50 more. With these status lines, only the
        // first vital bar stays visible.
        DirXPanel panel = Game.Start(Game.Scenario("", Game.SceneWith("time;0 1 8 30", "time;1 2 23 59", "status;1 60 100 40 120 220 Mana;\n", "",
            "status;1 90 100 220 200 40 Stamina;\n", "", "status;2 9,5 20 0 0 0 Wisdom;\n", "")));
        var td = panel.menu_disp.td;
        Game.Ticks(panel, 1);
        Assert.Equal(new[] { "Evening", "Day 2" }, new[] { td[1].text, td[2].text });
        Game.Ticks(panel, 50);
        Assert.Equal(new[] { "Morning", "Day 3" }, new[] { td[1].text, td[2].text });
        Assert.Equal(new[] { true, false, false, true, false }, new[] { td[4].visible, td[5].visible, td[13].visible, td[9].visible, td[10].visible });
        Assert.Equal(new[] { true, false, false }, panel.menu_disp.bd.Select(b => b.visible));
    }

    /// <summary>
    /// Starts a scene whose second time line and light line come from the arguments, runs the given
    /// number of ticks and returns the device's ambient colour.
    /// </summary>
    static Color Ambient(string time, string light, int ticks = 1)
    {
        DirXPanel panel = Game.Start(Game.Scenario("", Game.SceneWith("time;0 1 8 30", "time;" + time, "light;1 0 0 0", "light;" + light)));
        Game.Ticks(panel, ticks);
        return panel.device.RenderState.Ambient;
    }

    [Fact]
    public void AmbientLightFollowsTheHourThePeriodAndTheLightingType()
    {
        // With lighting type 1 on period 0, ambient is 250 at 12:00, 150 at 3:00, 185 at 5:20 and
        // 220 at 21:20; period 1 at 20:00 gives 135, 123, 135.
        Assert.Equal(Color.FromArgb(250, 250, 250), Ambient("0 1 12 0", "1 0 0 0"));
        Assert.Equal(Color.FromArgb(150, 150, 150), Ambient("0 1 3 0", "1 0 0 0"));
        Assert.Equal(Color.FromArgb(185, 185, 185), Ambient("0 1 5 20", "1 0 0 0"));
        Assert.Equal(Color.FromArgb(220, 220, 220), Ambient("0 1 21 20", "1 0 0 0"));
        Assert.Equal(Color.FromArgb(135, 123, 135), Ambient("1 1 20 0", "1 0 0 0"));
        // Type 4 gives 30 grey, type 0 a fixed 240, type 3 exactly the given 10, 20, 30. Type 2
        // with the same input differs between tick 1 and tick 5.
        Assert.Equal(Color.FromArgb(30, 30, 30), Ambient("1 1 20 0", "4 0 0 0"));
        Assert.Equal(Color.FromArgb(240, 240, 240), Ambient("0 1 3 0", "0 0 0 0"));
        Assert.Equal(Color.FromArgb(10, 20, 30), Ambient("0 1 3 0", "3 10 20 30"));
        Assert.NotEqual(Ambient("0 1 3 0", "2 10 20 30", 1), Ambient("0 1 3 0", "2 10 20 30", 5));
    }

    [Fact]
    public void WaitFadesOutAndInThenJumpsToTheNextMorning()
    {
        // Light 0's diffuse red is 246 after one tick and 59 after 31, while the clock stays at
        // 8:30. After 50 ticks the clock reads 6:00 on Day 2 and fade_timer is back to 0.
        DirXPanel panel = Game.Start(Game.Scenario("script;init;wait;;\n"));
        Game.Ticks(panel, 1);
        Assert.Equal(246, panel.device.Lights[0].Diffuse.R);
        Game.Ticks(panel, 30);
        Assert.Equal(5 + 9 * 6, panel.device.Lights[0].Diffuse.R);
        Assert.Equal("8 : 30", panel.menu_disp.td[1].text);
        Game.Ticks(panel, 19);
        Assert.Equal(new[] { "6 : 00", "Day 2" }, new[] { panel.menu_disp.td[1].text, panel.menu_disp.td[2].text });
        Assert.Equal(0, panel.scene.fade_timer);
    }

    [Fact]
    public void PeriodJumpRollsOverToTheNextDay()
    {
        DirXPanel panel = Game.Start(Game.Scenario("", Game.SceneWith("time;0 1 8 30", "time;1 1 19 10")));
        // From period 0 on day 1, the first jump lands on 0:00 of day 2 in period 0. A second jump
        // lands on 6:00 of day 2 in period 1.
        panel.scene.JumpToTime();
        Assert.Equal(new[] { 0, 0, 2, 0 }, new[] { panel.scene.time.h, panel.scene.time.m, panel.scene.time.d, panel.scene.time.p });
        panel.scene.JumpToTime();
        Assert.Equal(new[] { 6, 2, 1 }, new[] { panel.scene.time.h, panel.scene.time.d, panel.scene.time.p });
    }

    [Fact]
    public void TorchOnAnObjectLightsAndFlickersOneOnNoneStaysOff()
    {
        // Of the two torch lines, light 2 ends up enabled and light 3 does not. After 60 more
        // ticks light 2's diffuse no longer equals 130, 90, 20, showing it changes over time.
        DirXPanel panel = Game.Start(Game.Scenario("", Game.Scene + "torch;2 0 0 -8 40 1 7 \ntorch;3 0 0 -8 40 1 9 \n"));
        Game.Ticks(panel, 1);
        Assert.True(panel.device.Lights[2].Enabled);
        Assert.False(panel.device.Lights[3].Enabled);
        Game.Ticks(panel, 60);
        Assert.NotEqual(Color.FromArgb(130, 90, 20), panel.device.Lights[2].Diffuse);
    }

    [Fact]
    public void SayFloatsAboveThePlayerOrTheActorAndExpires()
    {
        DirXPanel panel = Game.Start(Game.Scenario("script;init;say;Hello;\nscript;Keeper;say;Welcome, friend;\n"));
        Game.Ticks(panel, 1);
        // Running the Keeper script by hand adds its line next to the init script's.
        panel.scene.RunScripts("Keeper", 0);
        Game.Ticks(panel, 1);
        var td = panel.floating_msg.td;
        Assert.Equal(new[] { "Hello", "Welcome, friend" }, td.Select(t => t.text));
        Assert.Equal(new[] { Color.FromArgb(50, 150, 220), Color.FromArgb(225, 40, 185) }, td.Select(t => t.color));
        // The player's line is blue and the actor's magenta; both y_offs values are negative and
        // the player's is the lower. After 31 more ticks only the actor's line is left, and 10
        // ticks after that the list is empty.
        Assert.True(td[0].y_offs < td[1].y_offs && td[1].y_offs < 0);
        Game.Ticks(panel, 31);
        Assert.Equal(new[] { "Welcome, friend" }, td.Select(t => t.text));
        Game.Ticks(panel, 10);
        Assert.Empty(td);
    }
}
