/*
 * Extends Actor with the player's own state: lists and flags that Scene fills from scene.txt and
 * script commands, and a HUD line showing hit points. A target or point set by a click is followed
 * by Scene.Walk, and a strike may end combat.
 */
using System.Collections.Generic;
using Microsoft.DirectX;
using DirXObjects;

namespace RPGView
{
    public class Player : Actor
    {
        public List<StatusInfo> si = new List<StatusInfo>();
        public List<SwitchInfo> swit = new List<SwitchInfo>();
        public List<LightSource> lgs = new List<LightSource>();
        public List<InfoMessage> im = new List<InfoMessage>();
        public List<string> items = new List<string>();
        public Idea idea = new Idea();
        public Duel duel = new Duel();
        public bool l_mouse, in_combat, skillp_avail, interruptable;
        public int tip_showing = -1;
        public int show_port = -1;      // the actor talking, -2 closes the talk
        public int anim_ind = -1;
        private Scene scene;
        private TextData hud;

        public Player(Scene scene)
        {
            this.scene = scene;
            hud = new TextData(scene.device, "", 20, 20, new System.Drawing.Font("Verdana", 12, System.Drawing.FontStyle.Bold), System.Drawing.Color.FromArgb(20, 200, 0));
        }

        // the selected actor becomes the target, else the ground point; in combat a new press strikes
        public void ClickPerformed(Vector3 ground, Vector2 mouse)
        {
            int s = scene.sel;
            if (in_combat && s != -1 && scene.ac[s].occupied == 2)
            {
                // Only strikes while l_mouse is false; Scene.MouseUp clears it.
                if (!l_mouse) Strike(scene.ac[s]);
                return;
            }
            amc.ac_targ = s;
            // An actor target is aimed at where it stands at click time; Walk then stops reach
            // units short of it instead of on it.
            amc.dest = s == -1 ? ground : scene.ac[s].amc.Trans;
            amc.moving = true;
        }

        private void Strike(Actor a)
        {
            a.cai.hp -= 10;
            if (a.cai.hp <= 0)
            {
                a.cai.hp = 0;
                // A downed actor gets state 3, which the combat command checks to refuse another
                // fight, and occupied 0; e.g. 25 hp falls to 15, 5, then 0.
                a.cai.state = 3;
                a.occupied = 0;
            }
            // Combat lasts while any actor still has occupied 2.
            in_combat = scene.ac.Exists(x => x.occupied == 2);
        }

        public void StopMove(int anim)
        {
            amc.moving = false;
            amc.ac_targ = -1;
        }

        public void DrawHUD()
        {
            hud.text = string.Format("HP: {0} / {1}", cai.hp, cai.hp_max);
            hud.Draw(scene.device);
        }
    }
}
