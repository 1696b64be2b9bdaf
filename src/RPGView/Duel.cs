/*
 * Runs a duel between the player and another actor. Start copies both health values into
 * DuelPlayers and aims the camera between them. Tick advances the fight by a time step and the
 * mouse button, and KeyDown takes the decision after a win and closes the duel. duel_phase goes 0,
 * 1, 2, while p[0].phase tells a win (15) from a loss (16), and p[0].timer counts the outcome's
 * display time.
 */
using System.Windows.Forms;
using Microsoft.DirectX;

namespace RPGView
{
    public class Duel
    {
        public bool is_on = false;
        public int duel_phase;          // 0 fight, 1 outcome, 2 the end
        public int duel_mode = 0;       // 2 the scene's camera
        public int execute = -1;        // 0 execute, 1 clemency
        public Vector3 cpos, crot;
        public DuelPlayer[] p = new DuelPlayer[2];
        private bool last_l;

        public void Start(Actor pl, Actor a)
        {
            is_on = true;
            duel_phase = 0;
            execute = -1;
            p[0] = new DuelPlayer(pl.name, pl.cai.hp, pl.cai.hp_max);
            p[1] = new DuelPlayer(a.name, a.cai.hp, a.cai.hp_max);
            // The foe's first blow lands 1.5 s after the start.
            p[1].timer = 1500;
            // The camera point is the midpoint of the two actors, turned the player's way.
            cpos = 0.5f * (pl.amc.Trans + a.amc.Trans);
            crot = pl.amc.Rot;
        }

        // each new left press hits the foe, who hits back every 1.5 s
        public void Tick(int step, bool l_mouse)
        {
            if (!is_on) return;
            if (duel_phase == 0)
            {
                // Only a new press counts: last_l keeps the previous state, so holding the button
                // deals 10 just once.
                if (l_mouse && !last_l) p[1].dval.health -= 10;
                // For example, with step 20 the counter reaches 0 after 75 ticks and then restarts
                // at 1500.
                if ((p[1].timer -= step) <= 0) { p[0].dval.health -= 10; p[1].timer = 1500; }
                // The foe's health is checked first, so if both drop to 0 in the same tick the
                // player wins.
                if (p[1].dval.health <= 0) { duel_phase = 1; p[0].phase = 15; }
                else if (p[0].dval.health <= 0) { duel_phase = 1; p[0].phase = 16; p[0].timer = 2000; }
            }
            else if (duel_phase == 2 || p[0].phase == 16)   // the defeat, or the decision, shows for its time
            {
                // After a loss, phase 1 lasts 2000 ms before becoming 2. In phase 2 the timer
                // counts down until a key may end the duel.
                p[0].timer -= step;
                if (p[0].timer <= 0 && duel_phase == 1) duel_phase = 2;
            }
            last_l = l_mouse;
        }

        // won: E executes, C spares; at the end any key leaves
        public void KeyDown(Keys key)
        {
            // Only the first E or C after a win counts; it goes straight to phase 2 with a 2000 ms
            // wait.
            if (duel_phase == 1 && p[0].phase == 15 && execute == -1 && (key == Keys.E || key == Keys.C))
            {
                execute = key == Keys.E ? 0 : 1;
                duel_phase = 2;
                p[0].timer = 2000;
            }
            else if (duel_phase == 2 && p[0].timer <= 0) is_on = false;
        }
    }
}
