/*
 * Runs a spot for one actor and shows an Again and Leave menu at the right edge of the screen.
 * Start records the actor and shows the menu. FindOptSel highlights an option by cursor height
 * and, on a click, either sets restart or ends the spot by clearing the actor's spot_act and
 * running.
 */
using DirXObjects;

namespace RPGView
{
    public class ActiveSpot
    {
        public int running = -1;        // the actor whose spot runs
        public bool restart = false;
        public bool disp_visible = false;
        public DirXDisplay disp;
        private Scene scene;

        public ActiveSpot(Scene scene)
        {
            this.scene = scene;
            disp = new DirXDisplay(scene.scn.auniv.dir);
            string[] options = { "Again", "Leave" };
            for (int i = 0; i < 2; i++)
            {
                // The buttons are 230 by 30 pixels, stacked 40 pixels apart from y 100.
                disp.dr.Add(new DisplayRectangle(scene.device, scene.w - 240, 100 + i * 40, scene.w - 10, 130 + i * 40, 0.4f, ""));
                disp.td.Add(new TextData(scene.device, scene.w - 220, 106 + i * 40, options[i]));
            }
            // Called with right false so both buttons start in the dark, unlit colour.
            FindOptSel(0, 0, false, false);
            disp.Hide(true);
        }

        public void Start(int actor)
        {
            running = actor;
            scene.ac[actor].spot_act = 0;
            disp.Show(0);
            disp_visible = true;
        }

        // the option under the cursor lights up; a click on it runs it
        public void FindOptSel(int x, int y, bool click, bool right)
        {
            for (int i = 0; i < disp.dr.Count; i++)
            {
                // Only y is tested; right decides whether the cursor counts at all. For example, y
                // 115 is over Again (100..130), and y 135 falls between the buttons.
                bool over = right && y > disp.dr[i].y1 && y < disp.dr[i].y2;
                disp.dr[i].Highlight(scene.device, over);
                // Again only sets restart, which nothing here clears.
                if (over && click && i == 0) restart = true;
                if (over && click && i == 1)
                {
                    // Leave needs a running actor, because running is used as an index before it
                    // is reset to -1.
                    scene.ac[running].spot_act = -1;
                    running = -1;
                    disp.Hide(false);
                    disp_visible = false;
                }
            }
        }
    }
}
