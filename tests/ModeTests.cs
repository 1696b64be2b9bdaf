/*
 * Checks the panel's other modes, entered from script lines: a mode switch that Escape undoes, a
 * duel won and one lost, the tactical battle and the main map. Each test reads scene_mode, where 1
 * is the ordinary scene, after scripted runs, clicks and ticks.
 */
using System.Linq;
using System.Windows.Forms;
using DirXModule;
using Microsoft.DirectX;
using Xunit;

public class ModeTests
{
    /// <summary>
    /// init starts the tactical scene; Keeper's script asks for mode 2 and the Chest's for mode 4.
    /// </summary>
    const string Modes = "script;init;tscene;;\nscript;Keeper;mode;2;\nscript;Chest;mode;4;\n";

    /// <summary>
    /// A left press held for two ticks and then released for two; in the duel the first press
    /// brings the opponent's health to 10.
    /// </summary>
    static void Press(DirXPanel panel)
    {
        Game.Mouse(panel, "Down", MouseButtons.Left, 10, 10);
        Game.Ticks(panel, 2);
        Game.Mouse(panel, "Up", MouseButtons.Left, 10, 10);
        Game.Ticks(panel, 2);
    }

    [Fact]
    public void ModeLineSwitchesThePanelAndEscapeBringsTheSceneBack()
    {
        DirXPanel panel = Game.StartLookingDown(Game.Scenario(Modes));
        Vector3 at = panel.scene.p.amc.Trans;
        panel.scene.RunScripts("Chest", 1);
        Game.Ticks(panel, 1);
        Assert.Equal(4, panel.scene_mode);
        Program.KeyDown(panel, Keys.Escape);
        Game.Ticks(panel, 1);
        Assert.Equal(1, panel.scene_mode);
        // Leaving mode 4 keeps the player where it was and puts the camera target 7 along -Z from
        // the player again.
        Assert.Equal(at, panel.scene.p.amc.Trans);
        Assert.True((panel.camera.Target - (at + new Vector3(0, 0, -7))).Length() < 0.01f);
    }

    [Fact]
    public void DuelWonByPressesThenExecuteAndAnyKeyLeaves()
    {
        DirXPanel panel = Game.Start(Game.Scenario("script;Keeper;duel;;\n"));
        panel.scene.RunScripts("Keeper", 0);
        Game.Ticks(panel, 2);
        Assert.Equal(3, panel.scene_mode);
        var td = panel.dueling_disp.td;
        Assert.Equal(new[] { "Arin", "Keeper", "Press SPACE see controls" }, td.Take(3).Select(t => t.text));
        // The duel camera looks at x 15, halfway between the player at 0 and Keeper at 30.
        Assert.Equal(new Vector3(15, 0, -6), panel.camera.Target);
        Press(panel);
        Assert.Equal(10, panel.scene.p.duel.p[1].dval.health);
        Press(panel);
        Assert.Equal(new[] { "Victory", "Press \"E\" or \"C\" to make decision" }, new[] { td[3].text, td[4].text });
        Assert.True(td[3].visible && td[4].visible);
        Program.KeyDown(panel, Keys.E);
        Game.Ticks(panel, 1);
        // After E, dr[1] is shown and dr[2] is hidden.
        Assert.True(panel.dueling_disp.dr[1].visible && !panel.dueling_disp.dr[2].visible);
        Program.KeyDown(panel, Keys.A);
        Game.Ticks(panel, 100);
        Assert.Equal("         Press any key to exit", td[4].text);
        // After 100 ticks the exit prompt shows, and the duel mode holds until one more key is
        // pressed.
        Assert.Equal(3, panel.scene_mode);
        Program.KeyDown(panel, Keys.A);
        Game.Ticks(panel, 1);
        Assert.Equal(1, panel.scene_mode);
    }

    [Fact]
    public void DuelLostShowsDefeatThenTheExitPrompt()
    {
        // The player's fourth number is lowered from 100 to 20, and with it the test expects a
        // lost duel.
        DirXPanel panel = Game.Start(Game.Scenario("script;Keeper;duel;;\n", Game.SceneWith("player;0 0 0 100 100", "player;0 0 0 20 100")));
        panel.scene.RunScripts("Keeper", 0);
        Game.Ticks(panel, 150);
        Assert.Equal(new[] { 0, 1, 16 }, new[] { panel.scene.p.duel.p[0].dval.health, panel.scene.p.duel.duel_phase, panel.scene.p.duel.p[0].phase });
        Assert.Equal("Defeat", panel.dueling_disp.td[3].text);
        Program.KeyDown(panel, Keys.E);
        Assert.Equal(-1, panel.scene.p.duel.execute);
        Game.Ticks(panel, 100);
        Assert.Equal("         Press any key to exit", panel.dueling_disp.td[4].text);
        Program.KeyDown(panel, Keys.Space);
        Game.Ticks(panel, 1);
        Assert.Equal(1, panel.scene_mode);
    }

    [Fact]
    public void TacticalBattleMovesAttacksAndEndsWhenNoEnemyIsLeft()
    {
        DirXPanel panel = Game.StartLookingDown(Game.Scenario(Modes));
        panel.scene.RunScripts("Keeper", 0);
        Game.Ticks(panel, 1);
        Assert.Equal(2, panel.scene_mode);
        Game.Click(panel, Game.Screen(panel, new Vector3(0, 45, 0)));
        Game.Ticks(panel, 120);
        Vector3 at = panel.tscene.ps.smc.Trans;
        // The unit ends within 0.1 of the clicked point and exactly on tscene.dest.
        Assert.True((at - new Vector3(0, 45, 0)).Length() < 0.1f && (at - panel.tscene.dest).Length() < 0.001f);
        // In this mode the camera target stays 30 units from the point 7 along -Z from the unit.
        Assert.Equal(30.0f, (panel.camera.Target - (at + new Vector3(0, 0, -7))).Length(), 2);
        foreach (Vector3 unit in new[] { new Vector3(30, 10, 0), new Vector3(-25, 30, 0) })
        {
            Game.Click(panel, Game.Screen(panel, unit));
            // Clicking an enemy makes it the target; the 200 ticks that follow are enough to
            // remove it.
            Assert.Same(panel.tscene.so.Find(u => u.smc.Trans.X == unit.X), panel.tscene.target);
            Game.Ticks(panel, 200);
        }
        Assert.Equal(new[] { panel.tscene.ps }, panel.tscene.so);
        Assert.Equal(1, panel.scene_mode);
    }

    [Fact]
    public void MainMapPansZoomsAndEntersASystemByClick()
    {
        DirXPanel panel = Game.StartLookingDown(Game.Scenario(Modes));
        panel.scene.RunScripts("Chest", 1);
        Game.Ticks(panel, 1);
        Game.Mouse(panel, "Down", MouseButtons.Right, 400, 300);
        // A 1700-pixel drag down stops the map pan at CamX 15.
        Game.Mouse(panel, "Move", MouseButtons.Right, 400, 2000);
        Assert.Equal(15.0f, panel.mscene.CamX);
        Game.Mouse(panel, "Up", MouseButtons.Right, 400, 2000);
        Game.Ticks(panel, 1);
        for (int i = 0; i < 10; i++) Game.Mouse(panel, "Wheel", MouseButtons.None, 400, 300, 120);
        // Ten notches forward bring CamD to 25.
        Assert.Equal(25.0f, panel.mscene.CamD);
        Game.Ticks(panel, 1);
        Assert.Equal(1.57f, panel.camera.angleY);
        Game.Click(panel, Game.Screen(panel, new Vector3(10, -8, 0)));
        // The click at (10, -8) enters system 1, and the next tick raises the pitch from 1.57 to
        // 1.8; a click at (30, 30) leaves the system again, giving -1.
        Assert.Equal(1, panel.mscene.sys_in);
        Game.Ticks(panel, 1);
        Assert.Equal(1.8f, panel.camera.angleY);
        Game.Click(panel, Game.Screen(panel, new Vector3(30, 30, 0)));
        Assert.Equal(-1, panel.mscene.sys_in);
    }
}
