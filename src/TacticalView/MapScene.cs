/*
 * Shows the star map: the constructor reads systems from map.txt in the universe folder and builds
 * one square mesh. Each frame MousePosition finds the system under the cursor, Tick copies its
 * name into the label, and Draw stamps the square at every system.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using DirXModule;
using DirXObjects;

namespace TacticalView
{
    // The main map: star systems on a plane, one of them may be entered.
    public class MapScene
    {
        public float CamX = 0, CamY = 0, CamD = 50;
        public int sys_in = -1;         // the system entered
        public int sys_over = -1;       // the system under the cursor
        public List<StarSystem> sys = new List<StarSystem>();
        private Device device;
        private VertexBuffer mesh;
        private TextData label;

        // reads map.txt of the universe: system;x y <name>;
        public MapScene(Device device)
        {
            this.device = device;
            ServiceCollection sc = new ServiceCollection();
            using (StreamReader rfile = new StreamReader(new RPGView.UniverseInfo().dir + "map.txt"))
                while (!rfile.EndOfStream)
                {
                    if (sc.ReadString(rfile) == "system")
                        sys.Add(new StarSystem { x = sc.ReadFNumber(rfile), y = sc.ReadFNumber(rfile), name = sc.ReadString(rfile) });
                    rfile.ReadLine();
                }
            mesh = new VertexBuffer(typeof(CustomVertex.PositionColored), 4, device, Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Default);
            // Corners at ±1 in strip order make a 2 by 2 square drawn as two triangles.
            mesh.SetData(new CustomVertex.PositionColored[] { new CustomVertex.PositionColored(-1, -1, 0, -1), new CustomVertex.PositionColored(1, -1, 0, -1),
                new CustomVertex.PositionColored(-1, 1, 0, -1), new CustomVertex.PositionColored(1, 1, 0, -1) }, 0, LockFlags.None);
            label = new TextData(device, 20, 20, "");
        }

        // a click on a system enters it, elsewhere leaves it
        public void MousePosition(Vector3 point, bool click)
        {
            // A system counts as under the cursor within 2.5 units on the plane, wider than the
            // square's half-width of 1; FindIndex takes the first in file order when two overlap
            // and gives -1 for none.
            sys_over = sys.FindIndex(s => (new Vector3(s.x - point.X, s.y - point.Y, 0)).Length() < 2.5f);
            // A click on empty space sets sys_in to -1.
            if (click) sys_in = sys_over;
        }

        public void Tick(int step)
        {
            label.text = sys_over == -1 ? "" : sys[sys_over].name;
        }

        public void Draw()
        {
            device.VertexFormat = CustomVertex.PositionColored.Format;
            device.SetStreamSource(0, mesh, 0);
            foreach (StarSystem s in sys)
            {
                device.Transform.World = Matrix.Translation(new Vector3(s.x, s.y, 0));
                device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
            }
            // The world matrix is reset so later draws do not inherit the last system's offset.
            device.Transform.World = Matrix.Identity;
            label.Draw(device);
        }
    }
}
