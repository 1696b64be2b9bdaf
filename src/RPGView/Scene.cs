/*
 * Holds the role-playing scene and drives it: the constructor builds the player, map overlay,
 * active spot and windows; InitData fills actors, objects, lights and one shared human build from
 * scene.txt, then runs the init script; Tick advances the clock, walking, censor points, thought
 * timer and duel; Draw renders models and windows. Script lines from GameInfo tie it together: an
 * event name, either init or the name of an actor reached by walking, selects lines whose commands
 * Command carries out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using DirXModule;
using DirXObjects;

namespace RPGView
{
    public class Scene
    {
        public Player p;
        public List<Actor> ac = new List<Actor>();
        public SceneObjects so = new SceneObjects();
        public GlobalMap gm;
        public GameTime time = new GameTime();
        public List<FloatingMessage> fm = new List<FloatingMessage>();
        public ActiveSpot aspot;
        /// <summary>
        /// Tip and talk windows come from Window; the item panel is rebuilt by each items command.
        /// </summary>
        public DirXDisplay tip_disp, com_disp, it_disp;
        public int fade_timer = 0;      // > 0 fading out to the next time, < 0 fading in
        public int camera_mode = -1;    // 0 start view, 1 behind the player
        public float ground_Z = 0.0f;
        public int sel = -1;            // the actor under the cursor
        public float speed = 0.02f;     // the player's walk, units a millisecond
        /// <summary>
        /// Used both as the distance Walk stops short of a targeted actor and as the widest pick
        /// distance in FindSelection.
        /// </summary>
        public float reach = 5.0f;
        public GameInfo scn;
        public Device device;
        public int w, h;
        private ServiceCollection sc = new ServiceCollection();

        public Scene(Device device, GameInfo scn, int w, int h)
        {
            this.device = device; this.scn = scn; this.w = w; this.h = h;
            // Player, GlobalMap and ActiveSpot take this Scene, and Window reads scn and device,
            // so those must be set first.
            p = new Player(this);
            gm = new GlobalMap(this);
            aspot = new ActiveSpot(this);
            // The 400-wide box is centred horizontally; e.g. w 1024 puts it at x 312.
            tip_disp = Window(w / 2 - 200, h / 2 - 100);
            // The talk window's top sits 260 above the bottom edge; e.g. h 768 puts it at 508.
            com_disp = Window(w / 2 - 200, h - 260);
            it_disp = new DirXDisplay(scn.auniv.dir);
        }

        // a window: 0 its back, 1 its title bar, 2 the close rect; its text
        private DirXDisplay Window(int x, int y)
        {
            DirXDisplay d = new DirXDisplay(scn.auniv.dir);
            // The back is 400 by 120, the title bar its top 20 rows and the close box the title's
            // rightmost 20 by 20.
            d.dr.Add(new DisplayRectangle(device, x, y, x + 400, y + 120, 0.4f, ""));
            d.dr.Add(new DisplayRectangle(device, x, y, x + 400, y + 20, 0.35f, ""));
            d.dr.Add(new DisplayRectangle(device, x + 380, y, x + 400, y + 20, 0.3f, ""));
            d.dr[0].SetColor(device, 40, 36, 50);
            d.dr[1].SetColor(device, 90, 80, 120);
            d.dr[2].SetColor(device, 200, 60, 60);
            // Text starts 10 in and 30 down, below the title bar.
            d.td.Add(new TextData(device, x + 10, y + 30, ""));
            d.Hide(true);
            return d;
        }

        private Vector3 ReadVector(StreamReader rfile)
        {
            // C# evaluates arguments left to right, so X, Y and Z are taken in file order.
            return new Vector3(sc.ReadFNumber(rfile), sc.ReadFNumber(rfile), sc.ReadFNumber(rfile));
        }

        // reads scene.txt, one record a line
        public void InitData()
        {
            // One build serves every human: joint and mesh records fill it wherever they appear,
            // and copies go out only after the whole file is read.
            Model human = new Model();
            // last starts as the player, so a spot record before any actor record changes the
            // player's spot.
            Actor last = p;
            using (StreamReader rfile = new StreamReader(scn.ascen.dir + "scene.txt"))
                while (!rfile.EndOfStream)
                {
                    switch (sc.ReadString(rfile))
                    {
                        case "time":
                            time.per_active = sc.ReadINumber(rfile) == 1;
                            time.d = sc.ReadINumber(rfile); time.h = sc.ReadINumber(rfile); time.m = sc.ReadINumber(rfile);
                            // Set here so the period is right before the first Tick recomputes it.
                            time.p = time.h / 6;
                            break;
                        case "light":
                            so.lighting = sc.ReadINumber(rfile);
                            so.lr = sc.ReadINumber(rfile); so.lg = sc.ReadINumber(rfile); so.lb = sc.ReadINumber(rfile);
                            break;
                        case "player":
                            p.amc.Trans = ReadVector(rfile);
                            p.cai.hp = sc.ReadINumber(rfile); p.cai.hp_max = sc.ReadINumber(rfile);
                            p.skillp_avail = sc.ReadINumber(rfile) > 0;
                            p.name = sc.ReadString(rfile);
                            break;
                        case "status":
                            p.si.Add(new StatusInfo { cat = sc.ReadINumber(rfile), Val = sc.ReadFNumber(rfile), max_val = sc.ReadFNumber(rfile),
                                bar_r = sc.ReadINumber(rfile), bar_g = sc.ReadINumber(rfile), bar_b = sc.ReadINumber(rfile), disp_name = sc.ReadString(rfile) });
                            break;
                        case "switch":
                            p.swit.Add(new SwitchInfo { is_vis = sc.ReadINumber(rfile) == 1, is_on = sc.ReadINumber(rfile) == 1, icon = sc.ReadString(rfile) });
                            break;
                        case "torch":
                            p.lgs.Add(new LightSource { type = 1, lig_ind = sc.ReadINumber(rfile), pos = ReadVector(rfile), range = sc.ReadFNumber(rfile),
                                is_on = sc.ReadINumber(rfile) == 1, bc_pdef = sc.ReadINumber(rfile) });
                            break;
                        case "object":
                            // Objects turn only about Z; the single angle read fills rot.Z.
                            so.bc.Add(new BuildComponent { pdef1 = sc.ReadINumber(rfile), trans = ReadVector(rfile), rot = new Vector3(0, 0, sc.ReadFNumber(rfile)) });
                            break;
                        case "actor":
                            last = new Actor { type = sc.ReadINumber(rfile) };
                            last.amc.Trans = ReadVector(rfile);
                            last.amc.Rot = new Vector3(0, 0, sc.ReadFNumber(rfile));
                            last.cai.hp = sc.ReadINumber(rfile); last.cai.hp_max = sc.ReadINumber(rfile);
                            last.amc.comp_act = sc.ReadINumber(rfile);
                            last.name = sc.ReadString(rfile);
                            // Actors are known by their place in ac; script lines, selection and
                            // talk all use that index.
                            ac.Add(last);
                            break;
                        case "spot":
                            // A spot record applies to the actor read just before it.
                            SpotData sd = last.Act_Spot.Act_SD;
                            sd.start_cam_on = sc.ReadINumber(rfile) == 1; sd.cam_pos_start = ReadVector(rfile); sd.cam_targ_start = ReadVector(rfile);
                            sd.end_cam_on = sc.ReadINumber(rfile) == 1; sd.cam_pos_end = ReadVector(rfile); sd.cam_targ_end = ReadVector(rfile);
                            sd.cam_locked = sc.ReadINumber(rfile) == 1;
                            break;
                        case "joint":
                            human.jo.Add(new Joint { pos = ReadVector(rfile), rot = ReadVector(rfile), master_joint = sc.ReadINumber(rfile), censored = sc.ReadINumber(rfile) == 1 });
                            break;
                        case "mesh":
                            DisplayMesh mesh = new DisplayMesh();
                            mesh.mj.Add(new MeshJoint { mast_joint = sc.ReadINumber(rfile) });
                            mesh.count = sc.ReadINumber(rfile);
                            CustomVertex.PositionColored[] verts = new CustomVertex.PositionColored[mesh.count];
                            // Each vertex is three numbers, and every vertex is coloured tan.
                            for (int i = 0; i < mesh.count; i++) verts[i] = new CustomVertex.PositionColored(sc.ReadFNumber(rfile), sc.ReadFNumber(rfile), sc.ReadFNumber(rfile), Color.Tan.ToArgb());
                            // The buffer holds exactly count vertices, matching the count − 2
                            // triangles Model.Draw asks for.
                            mesh.vb = new VertexBuffer(typeof(CustomVertex.PositionColored), mesh.count, device, Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Default);
                            mesh.vb.SetData(verts, 0, LockFlags.None);
                            human.dm.Add(mesh);
                            break;
                    }
                    rfile.ReadLine();
                }
            // The player and every type 0 actor get their own copy of the build; Tick runs
            // SetCenzors only for these.
            p.mod = new Model(human);
            foreach (Actor a in ac) if (a.type == 0) a.mod = new Model(human);
            // The camera starts in the start view; Walk switches it behind the player on reaching
            // an actor.
            camera_mode = 0;
            // Init lines run with actor -1, so commands that index ac, such as duel or combat,
            // need an actor and belong to actor events.
            RunScripts("init", -1);
        }

        public void RunScripts(string ev, int actor)
        {
            // Every line with a matching event runs, in file order; e.g. reaching an actor named
            // Guard runs all lines whose event is Guard.
            foreach (string[] l in scn.astart.lines) if (l[0] == ev) Command(l[1], l[2], actor);
        }

        private void Command(string command, string arg, int actor)
        {
            switch (command)
            {
                // int.Parse throws on an argument that is not a whole number.
                case "mode": p.im.Add(new InfoMessage { type = 5, ind = int.Parse(arg) }); break;
                case "duel":
                    p.duel.Start(p, ac[actor]);
                    // The panel is switched to mode 3 alongside the duel.
                    p.im.Add(new InfoMessage { type = 5, ind = 3 });
                    break;
                // The actor whose lines opened the map is kept; GlobalMap.MouseClick clears it to
                // -1.
                case "global": gm.global_ind = actor; break;
                case "spot": aspot.Start(actor); break;
                // 50 here, against the -50 GlobalMap.MouseClick sets for the fade-in after a jump.
                case "wait": fade_timer = 50; break;
                case "say": fm.Add(new FloatingMessage { type = 1, ac_ind = actor, text = arg }); break;
                case "idea": p.idea.Set(arg); break;
                case "tip":
                    tip_disp.td[0].text = arg;
                    // ShowTip uses fast only when hiding, so here it just opens tip 0.
                    ShowTip(0, true);
                    break;
                case "talk":
                    com_disp.td[0].text = arg;
                    com_disp.Show(0);
                    // Tick hides this window once show_port becomes -2.
                    p.show_port = actor;
                    break;
                case "combat":
                    if (ac[actor].cai.state == 3) break;    // a downed actor fights no more
                    p.in_combat = true;
                    ac[actor].occupied = 2;
                    break;
                case "items":
                    // A fresh display replaces the old panel, so items from an earlier command are
                    // gone; rows stack 35 apart from y 220, e.g. the third row spans 290 to 320.
                    it_disp = new DirXDisplay(scn.auniv.dir);
                    foreach (string item in arg.Split(','))
                    {
                        int y = 220 + it_disp.dr.Count * 35;
                        it_disp.dr.Add(new DisplayRectangle(device, w - 350, y, w - 20, y + 30, 0.4f, ""));
                        it_disp.td.Add(new TextData(device, w - 340, y + 6, item));
                    }
                    // The (0, 0) call without a click unlights every row, since no row reaches
                    // that corner.
                    FindIteSel(0, 0, false);
                    // occupied 1 marks the player busy with the panel until a pick sets it back to
                    // 0.
                    p.occupied = 1;
                    break;
            }
        }

        public void Tick(int step)
        {
            // The player walks before its censor points are taken, so they match this frame's
            // position.
            time.Tick(step);
            if (p.amc.moving) Walk(step);
            p.mod.SetCenzors(p.amc);
            foreach (Actor a in ac) if (a.type == 0) a.mod.SetCenzors(a.amc);
            // The timer may drop below zero; HasIdea only asks for more than zero.
            if (p.idea.timer > 0) p.idea.timer -= step;
            p.duel.Tick(step, p.l_mouse);
            if (p.show_port == -2)
            {
                com_disp.Hide(false);
                p.show_port = -1;
            }
        }

        // the player walks to its target, facing it; reaching an actor runs the actor's lines
        private void Walk(int step)
        {
            Vector3 d = p.amc.dest - p.amc.Trans;
            // Height is dropped so only the ground distance counts.
            d.Z = 0;
            float len = d.Length();
            // A walk to an actor stops reach units short of it; a walk to the ground stops on the
            // point.
            float stop = p.amc.ac_targ == -1 ? 0.0f : reach;
            // Walking goes on while more than one step is left beyond the stop distance; e.g.
            // speed 0.02 and step 50 give 1 unit, so with reach 5 a length of 6.5 steps and 5.8
            // arrives.
            if (len > stop + speed * step)
            {
                // Moves exactly speed × step along the unit direction d / len and faces along d,
                // Atan2 giving radians.
                p.amc.Trans = p.amc.Trans + (speed * step / len) * d;
                p.amc.Rot.Z = (float)Math.Atan2(d.Y, d.X);
                return;
            }
            // Ground walks snap onto the point so no remainder is left; actor walks stay where
            // they are, within reach plus one step.
            if (p.amc.ac_targ == -1) p.amc.Trans = p.amc.Trans + d;
            p.amc.moving = false;
            if (p.amc.ac_targ == -1) return;
            int a = p.amc.ac_targ;
            // ac_targ is cleared before the lines run, so a walk a script starts is not undone
            // here.
            p.amc.ac_targ = -1;
            camera_mode = 1;
            // The reached actor's name is the event, and its index becomes the actor for the
            // commands.
            RunScripts(ac[a].name, a);
        }

        // to the next period, or to 6:00 of the next day
        public void JumpToTime()
        {
            // With periods, e.g. period 2 (hours 12–17) jumps to 18:00 and period 3 gives 24,
            // which wraps to 0:00 next day; without, 30 becomes 6:00 next day once 24 is taken off
            // below.
            time.h = time.per_active ? (time.p + 1) * 6 : 30;
            time.m = 0;
            if (time.h >= 24) { time.h -= 24; time.d++; }
            time.p = time.h / 6;
        }

        // the active actor nearest the pick ray, within reach
        public void FindSelection(Vector3 src, Vector3 dir)
        {
            Vector3 ray = dir - src;
            // best starts at reach, so an actor counts only when its measure is below reach and
            // the smallest wins; with none, sel stays -1.
            float best = reach;
            sel = -1;
            for (int i = 0; i < ac.Count; i++) if (ac[i].active)
                {
                    // Each actor is tested 3 units below its position on Z; inactive actors are
                    // never chosen.
                    float dist = sc.CrossProduct(ac[i].amc.Trans + new Vector3(0, 0, -3) - src, ray).Length() / ray.Length();
                    // Strict less-than keeps the earlier actor on a tie.
                    if (dist < best) { best = dist; sel = i; }
                }
        }

        public void MouseUp()
        {
            p.l_mouse = false;
        }

        public void ShowTip(int n, bool fast)
        {
            // Only -2 hides; any other number is shown as that tip.
            if (n == -2)
            {
                p.tip_showing = -1;
                tip_disp.Hide(fast);
            }
            else
            {
                p.tip_showing = n;
                tip_disp.Show(n);
            }
        }

        // the item under the cursor lights up; a click takes it and closes the panel
        public void FindIteSel(int x, int y, bool click)
        {
            for (int i = 0; i < it_disp.dr.Count; i++)
            {
                DisplayRectangle r = it_disp.dr[i];
                // The comparisons are strict, so a point on a row's edge misses it.
                bool over = x > r.x1 && y > r.y1 && x < r.x2 && y < r.y2;
                // Rows are re-highlighted on every call, so moving off a row unlights it.
                r.Highlight(device, over);
                if (over && click)
                {
                    // Rows and texts were added in pairs, so row i matches text i.
                    p.items.Add(it_disp.td[i].text);
                    p.occupied = 0;
                    it_disp.Hide(false);
                    return;
                }
            }
        }

        public void Draw()
        {
            // The player is always drawn, other actors only while active.
            p.mod.Draw(device, p.amc);
            foreach (Actor a in ac) if (a.active) a.mod.Draw(device, a.amc);
            tip_disp.Draw(device);
            com_disp.Draw(device);
            it_disp.Draw(device);
            aspot.disp.Draw(device);
        }
    }
}
