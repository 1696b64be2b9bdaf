/*
 * Backs the global map overlay: the constructor builds a hidden display with a fixed title and an
 * empty distance line. MousePosition keeps the point under the cursor as dest and writes its
 * ground distance from the player into the second line. MouseClick stops the player, moves it
 * straight to dest at its own height, starts the fade-in and clears global_ind, which Scene's
 * global command sets.
 */
using System.Drawing;
using Microsoft.DirectX;
using DirXObjects;

namespace RPGView
{
    public class GlobalMap
    {
        public int global_ind = -1;     // the actor that opened the map
        public DirXDisplay disp;
        public Vector3 dest;
        private Scene scene;

        public GlobalMap(Scene scene)
        {
            this.scene = scene;
            disp = new DirXDisplay(scene.scn.auniv.dir);
            disp.td.Add(new TextData(scene.device, "Choose the destination", 20, 20, new Font("Verdana", 14, FontStyle.Bold), Color.FromArgb(220, 210, 160)));
            disp.td.Add(new TextData(scene.device, 20, 45, ""));
            disp.Hide(true);
        }

        public void MousePosition(Vector3 point, Vector3 player)
        {
            dest = point;
            disp.td[1].text = string.Format("Distance: {0:0}", (new Vector3(point.X - player.X, point.Y - player.Y, 0)).Length());
        }

        public void MouseClick()
        {
            scene.p.StopMove(0);
            scene.p.amc.Trans = new Vector3(dest.X, dest.Y, scene.p.amc.Trans.Z);
            scene.fade_timer = -50;
            global_ind = -1;
        }
    }
}
