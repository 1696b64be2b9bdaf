/*
 * Holds current and maximum hit points, a state and a break flag; HP returns hp.
 */
namespace RPGView
{
    public class CombatInfo
    {
        public int hp, hp_max;
        public int state = 0;           // 3 down
        public bool break_ready = false;
        public int HP { get { return hp; } }
    }
}
