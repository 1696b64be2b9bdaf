/*
 * Runs a small battle: the constructor reads units from tscene.txt and makes the first one the
 * player's. MouseDown picks a target or a ground point, and Tick moves the player's unit toward it
 * and, once within reach of a target, drains its hp until it is removed. When only the player's
 * unit is left, exit_tmode turns true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using DirXModule;

namespace TacticalView
{
    // The tactical battle: the player's unit (the first) against the others.
    public class TScene
    {
        public List<TUnit> so = new List<TUnit>();
        public TUnit ps;
        public TUnit target;            // the unit attacked
        public Vector3 dest;
        public bool exit_tmode = false;
        public float speed = 0.02f;
        public float reach = 5.0f;
        private VertexBuffer mesh;

        // reads tscene.txt of the universe: unit;x y z hp
        public TScene(Device device)
        {
            ServiceCollection sc = new ServiceCollection();
            using (StreamReader rfile = new StreamReader(new RPGView.UniverseInfo().dir + "tscene.txt"))
                while (!rfile.EndOfStream)
                {
                    if (sc.ReadString(rfile) == "unit")
                    {
                        TUnit u = new TUnit(device);
                        u.smc.Trans = new Vector3(sc.ReadFNumber(rfile), sc.ReadFNumber(rfile), sc.ReadFNumber(rfile));
                        u.hp = sc.ReadFNumber(rfile);
                        so.Add(u);
                    }
                    rfile.ReadLine();
                }
            // The file must hold at least one unit, as so[0] throws on an empty list.
            ps = so[0];
            dest = ps.smc.Trans;
            mesh = new VertexBuffer(typeof(CustomVertex.PositionColored), 3, device, Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Default);
            // A triangle pointing along +X, 4 long and 2 wide, drawn as a one-triangle strip.
            mesh.SetData(new CustomVertex.PositionColored[] { new CustomVertex.PositionColored(-2, -1, 0, -1),
                new CustomVertex.PositionColored(2, 0, 0, -1), new CustomVertex.PositionColored(-2, 1, 0, -1) }, 0, LockFlags.None);
        }

        // a click on a unit attacks it, elsewhere moves the player's unit there
        public void MouseDown(Vector3 ground, Vector2 mouse)
        {
            // Only other units within reach of the ground point qualify; Find takes the first in
            // list order, else null.
            target = so.Find(u => u != ps && (u.smc.Trans - ground).Length() < reach);
            // The unit keeps its height, and dest stays after a target falls, so the unit then
            // walks on to the clicked point.
            dest = new Vector3(ground.X, ground.Y, ps.smc.Trans.Z);
        }

        public void Tick(int step)
        {
            Vector3 d = (target != null ? target.smc.Trans : dest) - ps.smc.Trans;
            float len = d.Length();
            float stop = target != null ? reach : 0.0f;
            // The move is clamped to len − stop, so the unit halts exactly at stop; e.g. len 7,
            // reach 5, speed 0.02 and step 200 move 2, not 4.
            if (len > stop) ps.smc.Trans = ps.smc.Trans + (Math.Min(speed * step, len - stop) / len) * d;
            else if (target != null && (target.hp -= step / 2) <= 0)
            {
                // The drain is step / 2 in integer division, e.g. a 15 ms step takes 7; at 0 or
                // below the unit is removed and the target cleared.
                so.Remove(target);
                target = null;
            }
            exit_tmode = so.Count == 1;
        }

        public void Draw(Device device)
        {
            device.VertexFormat = CustomVertex.PositionColored.Format;
            device.SetStreamSource(0, mesh, 0);
            foreach (TUnit u in so)
            {
                device.Transform.World = Matrix.Translation(u.smc.Trans);
                device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 1);
            }
            device.Transform.World = Matrix.Identity;
        }
    }
}
