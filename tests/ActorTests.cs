/*
 * Plays scripted scenes through the Game helpers and checks what the player sees and does: camera
 * orbit, pitch and zoom limits, walking by ground click, actor clicks that run script lines,
 * picking, spot camera runs, the global map, the tip, talk and item panels, combat, censor boxes
 * and first-person view. Each test starts the game on its own scenario folder, feeds mouse and key
 * input, runs ticks, and then reads panel, camera and scene fields.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DirXModule;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

public class ActorTests
{
    /// <summary>
    /// Script line for Keeper; its text, Hi, is expected as the first floating message once the
    /// player reaches Keeper.
    /// </summary>
    const string Keeper = "script;Keeper;say;Hi;\n";

    [Fact]
    public void RightDragOrbitsWithinThePitchShiftStopsItAndTheWheelZooms()
    {
        DirXPanel panel = Game.Start(Game.Scenario());
        Game.Ticks(panel, 1);
        Game.Mouse(panel, "Down", MouseButtons.Right, 400, 300);
        Game.Mouse(panel, "Move", MouseButtons.Right, 450, 800);
        // A 50-pixel drag to the right gives a yaw of -0.5, and a 500-pixel drag down brings the
        // pitch to 4.8.
        Assert.Equal(new[] { -0.5f, 4.8f }, new[] { panel.camera.angleX, panel.camera.angleY });
        Game.Mouse(panel, "Move", MouseButtons.Right, 450, 0);
        // Dragging 800 pixels up stops the pitch at 6.2, so the pitch stays between 4.8 and 6.2 in
        // this run.
        Assert.Equal(6.2f, panel.camera.angleY);
        Program.KeyDown(panel, Keys.ShiftKey);
        Game.Mouse(panel, "Move", MouseButtons.Right, 300, 300);
        Assert.Equal(new[] { -0.5f, 6.2f }, new[] { panel.camera.angleX, panel.camera.angleY });
        Game.Mouse(panel, "Up", MouseButtons.Right, 300, 300);
        for (int i = 0; i < 30; i++) Game.Mouse(panel, "Wheel", MouseButtons.None, 0, 0, -120);
        // Thirty notches each way push the distance to its ends: 100 going out and 10 coming in.
        Assert.Equal(100.0f, panel.camera.distance);
        for (int i = 0; i < 30; i++) Game.Mouse(panel, "Wheel", MouseButtons.None, 0, 0, 120);
        Assert.Equal(10.0f, panel.camera.distance);
    }

    [Fact]
    public void GroundClickWalksThePlayerFacingTheWayAndTheCameraFollows()
    {
        DirXPanel panel = Game.StartLookingDown(Game.Scenario());
        panel.FindForm().Location = new Point(120, 90);   // away from the screen corner; held, the click is read off the cursor
        Game.Click(panel, Game.Screen(panel, new Vector3(0, 20, 0)), 1);
        Game.Ticks(panel, 10);
        // Facing (0, 20) from the origin is a turn of pi/2 about Z, compared to one decimal place.
        Assert.Equal(Math.PI / 2, panel.scene.p.amc.Rot.Z, 1);
        Game.Ticks(panel, 60);
        Vector3 at = panel.scene.p.amc.Trans;
        Assert.True(Math.Abs(at.X) < 1 && Math.Abs(at.Y - 20) < 1 && !panel.scene.p.amc.moving);
        // The camera target stays 7 along -Z from the player, -Z being up.
        Assert.True((panel.camera.Target - (at + new Vector3(0, 0, -7))).Length() < 0.01f);
    }

    [Fact]
    public void ClickOnAnActorWalksToItTurnsTheCameraBehindAndRunsItsLines()
    {
        DirXPanel panel = Game.StartLookingDown(Game.Scenario(Keeper));
        Game.Click(panel, Game.Screen(panel, new Vector3(30, 0, -3)));
        // The click makes Keeper, actor 0, the walk target at once, and the target goes back to -1
        // after arrival; the player stops at x 25, 5 short of Keeper at x 30.
        Assert.Equal(0, panel.scene.p.amc.ac_targ);
        Game.Ticks(panel, 70);
        Assert.Equal(-1, panel.scene.p.amc.ac_targ);
        Assert.Equal(25.0f, panel.scene.p.amc.Trans.X, 0);
        Assert.Equal("Hi", panel.floating_msg.td[0].text);
        // A yaw of pi plus 0.40 and a pitch of 5.7 put the camera behind the player, facing
        // Keeper.
        Assert.Equal((float)(3.1415f + 0.40f), panel.camera.angleX, 3);
        Assert.Equal(5.7f, panel.camera.angleY, 3);
    }

    [Fact]
    public void PickRayHitsTheNearestActiveActorWithinReach()
    {
        DirXPanel panel = Game.StartLookingDown(Game.Scenario());
        RPGView.Scene s = panel.scene;
        // The rays run along Z past Keeper at x 30: rays 4 units off still hit it, rays 6 off miss
        // and give -1, and an inactive Keeper is skipped.
        s.FindSelection(new Vector3(30, 0, -50), new Vector3(30, 0, 50));
        Assert.Equal(0, s.sel);
        s.FindSelection(new Vector3(34, 0, -50), new Vector3(34, 0, 50));
        Assert.Equal(0, s.sel);
        s.FindSelection(new Vector3(36, 0, -50), new Vector3(36, 0, 50));
        Assert.Equal(-1, s.sel);
        s.ac[0].active = false;
        s.FindSelection(new Vector3(30, 0, -50), new Vector3(30, 0, 50));
        Assert.Equal(-1, s.sel);
    }

    [Fact]
    public void SpotMovesTheCameraFromStartToEndAgainRestartsLeaveGivesItBack()
    {
        DirXPanel panel = Game.StartLookingDown(Game.Scenario("script;Keeper;spot;;\n",
            Game.SceneWith("Keeper;\n", "Keeper;\nspot;1 0,5 5,5 30 0 0 -6 1 2.5 5.8 20 10 0 -6 1 \n")));
        Vector3 before = new Vector3(panel.camera.angleX, panel.camera.angleY, panel.camera.distance);
        panel.scene.RunScripts("Keeper", 0);
        Game.Ticks(panel, 1);
        Assert.Equal(new[] { 0.5f, 5.5f, 30.0f }, new[] { panel.camera.angleX, panel.camera.angleY, panel.camera.distance });
        // After 101 more ticks the run has reached its end values, rounded to three places, with
        // the target at x 10.
        Game.Ticks(panel, 101);
        Assert.Equal(new[] { 2.5f, 5.8f, 20.0f }, new[] { panel.camera.angleX, panel.camera.angleY, panel.camera.distance }.Select(f => (float)Math.Round(f, 3)));
        Assert.Equal(10.0f, panel.camera.Target.X, 3);

        // A click at (700, 115) restarts the run from its start yaw of 0.5.
        Game.Mouse(panel, "Down", MouseButtons.Left, 700, 115);
        Game.Mouse(panel, "Up", MouseButtons.Left, 700, 115);
        Game.Ticks(panel, 1);
        Assert.Equal(0.5f, panel.camera.angleX, 3);
        // A click at (700, 155) leaves: the run and spot_timer go to -1, the camera unlocks, and
        // the saved angles and distance come back.
        Game.Mouse(panel, "Down", MouseButtons.Left, 700, 155);
        Game.Mouse(panel, "Up", MouseButtons.Left, 700, 155);
        Game.Ticks(panel, 1);
        Assert.Equal(new[] { -1, -1 }, new[] { panel.scene.aspot.running, panel.spot_timer });
        Assert.False(panel.camera.locked || panel.scene.aspot.disp_visible);
        Assert.Equal(before, new Vector3(panel.camera.angleX, panel.camera.angleY, panel.camera.distance));
    }

    [Fact]
    public void GlobalMapLiftsTheCameraAndAClickSendsThePlayerThereWithAFadeIn()
    {
        DirXPanel panel = Game.StartLookingDown(Game.Scenario("script;Keeper;global;;\n"));
        float pitch = panel.camera.angleY;
        panel.scene.RunScripts("Keeper", 0);
        Game.Ticks(panel, 1);
        // The global script locks the camera over the map at pitch 5.1 and distance 37.
        Assert.True(panel.global_mode && panel.camera.locked && panel.scene.gm.disp.visible);
        Assert.Equal(new[] { 5.1f, 37.0f }, new[] { panel.camera.angleY, panel.camera.distance });
        Game.Click(panel, new Point(500, 200));
        Vector3 dest = panel.scene.gm.dest;
        // The click sets the player straight onto gm.dest and starts fade_timer at -50; after 50
        // ticks in all, fade_timer reaches 0.
        Assert.Equal(new[] { dest.X, dest.Y, -50 }, new[] { panel.scene.p.amc.Trans.X, panel.scene.p.amc.Trans.Y, panel.scene.fade_timer });
        Game.Ticks(panel, 1);
        Assert.False(panel.global_mode || panel.camera.locked || panel.scene.gm.disp.visible);
        Assert.Equal(pitch, panel.camera.angleY);
        Game.Ticks(panel, 49);
        Assert.Equal(0, panel.scene.fade_timer);
    }

    [Fact]
    public void TipAndTalkCloseByTheirRectsItemsHighlightAndAClickTakesOne()
    {
        DirXPanel panel = Game.StartLookingDown(Game.Scenario("script;Keeper;tip;Read;\nscript;Keeper;talk;Hello;\nscript;Keeper;items;Sword,Shield;\n"));
        panel.scene.RunScripts("Keeper", 0);
        // Running the three lines at once shows the tip and the talk box and marks the player as
        // occupied.
        Assert.True(panel.scene.tip_disp.visible && panel.scene.com_disp.visible && panel.scene.p.occupied == 1);
        // Releases at (590, 210) and at (590, 350) close the tip and the talk box.
        Game.Mouse(panel, "Up", MouseButtons.Left, 590, 210);
        Game.Mouse(panel, "Up", MouseButtons.Left, 590, 350);
        Game.Ticks(panel, 1);
        Assert.Equal(-1, panel.scene.p.tip_showing);
        Assert.False(panel.scene.tip_disp.visible || panel.scene.com_disp.visible);

        Game.Mouse(panel, "Move", MouseButtons.None, 600, 270);
        // The hover makes the red parts of the two item rows 40 and 120; a press on the same spot
        // leaves p.items holding only Shield, closes the list and frees the player.
        Assert.Equal(new[] { 40, 120 }, panel.scene.it_disp.dr.Select(r => (int)r.color.R));
        Game.Mouse(panel, "Down", MouseButtons.Left, 600, 270);
        Assert.Equal(new[] { "Shield" }, panel.scene.p.items);
        Assert.False(panel.scene.p.occupied == 1 || panel.scene.it_disp.visible);
    }

    [Fact]
    public void CombatStrikesDownTheFighterAndEndsWhenNoneIsLeft()
    {
        // Keeper is moved to x 6, close to the player.
        DirXPanel panel = Game.StartLookingDown(Game.Scenario("script;Keeper;combat;;\n", Game.SceneWith("actor;0 30 0", "actor;0 6 0")));
        panel.scene.RunScripts("Keeper", 0);
        Game.Ticks(panel, 1);
        Point keeper = Game.Screen(panel, new Vector3(6, 0, -3));
        // Each click held for 5 ticks strikes once: Keeper's hp is 10 after the first click and 0
        // after the second, with state 3 and the fight over; a third click starts no new fight.
        Game.Click(panel, keeper, 5);
        Assert.Equal(10, panel.scene.ac[0].cai.hp);
        Assert.True(panel.scene.p.in_combat);
        Game.Click(panel, keeper, 5);
        Assert.Equal(new[] { 0, 3, 0 }, new[] { panel.scene.ac[0].cai.hp, panel.scene.ac[0].cai.state, panel.scene.ac[0].occupied });
        Assert.False(panel.scene.p.in_combat);
        Game.Click(panel, Game.Screen(panel, new Vector3(6, 0, -3)), 5);
        Assert.False(panel.scene.p.in_combat);
    }

    [Fact]
    public void CensorBoxesSitOnCensoredJointsOfHumansAndXTurnsThemOff()
    {
        DirXPanel panel = Game.StartLookingDown(Game.Scenario());
        // Boxes sit at the joint 5 along -Z, placed at each human: the player at the origin and
        // Keeper at x 30; the Chest gets none.
        Assert.Equal(new[] { new Vector3(0, 0, -5) }, panel.scene.p.mod.cenz_pos);
        Assert.Equal(new[] { new Vector3(30, 0, -5) }, panel.scene.ac[0].mod.cenz_pos);
        Assert.Empty(panel.scene.ac[1].mod.cenz_pos);
        Program.KeyDown(panel, Keys.X);
        Assert.False(panel.cenzor_on);
    }

    [Fact]
    public void VSwitchesToFirstPersonHidingTheHeadAndBack()
    {
        DirXPanel panel = Game.StartLookingDown(Game.Scenario());
        Program.KeyDown(panel, Keys.V);
        Game.Ticks(panel, 1);
        // First person hides the second mesh, keeps the first, and puts the eye at (0.6, 0, -7.7).
        Assert.Equal(new[] { true, false }, panel.scene.p.mod.dm.Select(m => m.force_visible));
        Assert.Equal(new Vector3(0.6f, 0, -7.7f), panel.camera.Position);
        var box = ((CustomVertex.TransformedColored[])panel.bars.Data).Skip(4).ToArray();   // the player's censor box, by the eye
        // This close to the eye, the player's box spans 300 pixels across.
        Assert.Equal(300, box[0].Position.X - box[2].Position.X, 1);
        Game.Mouse(panel, "Down", MouseButtons.Right, 400, 300);
        Game.Mouse(panel, "Move", MouseButtons.Right, 150, 300);
        // A 250-pixel drag to the left brings view_z to 1.
        Assert.Equal(1.0f, panel.view_z);
        Program.KeyDown(panel, Keys.V);
        Assert.True(panel.top_view && panel.scene.p.mod.dm.All(m => m.force_visible));
    }
}
