/*
 * Holds one fighter's name, outcome phase, a millisecond timer and duel health, seeded from the
 * actor's hp and hp_max.
 */
namespace RPGView
{
    public class DuelPlayer
    {
        public string name;
        public int phase = 0;           // 15 won, 16 lost
        public int timer = 0;
        public DuelValues dval = new DuelValues();

        public DuelPlayer(string name, int health, int health_max)
        {
            this.name = name;
            dval.health = health;
            dval.health_max = health_max;
        }
    }
}
