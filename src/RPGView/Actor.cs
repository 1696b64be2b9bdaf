/*
 * Gathers an actor's state: name, kind, model, motion, what occupies it, combat values and spot
 * data.
 */
using DirXObjects;

namespace RPGView
{
    public class Actor
    {
        public string name = "";
        public bool active = true;
        public int type = 0;            // 0 human, 1 and 2 things
        public Model mod = new Model();
        public ActorMotion amc = new ActorMotion();
        public int occupied = 0;        // 1 items, 2 fighting
        public CombatInfo cai = new CombatInfo();
        /// <summary>
        /// This is -1 while no spot runs; ActiveSpot sets it to 0 at start and back to -1 on Leave.
        /// </summary>
        public int spot_act = -1;
        public Spot2Info Act_Spot = new Spot2Info();
    }
}
