/*
 * Holds a fighter's current and maximum health during a duel.
 */
namespace RPGView
{
    public class DuelValues
    {
        public int health, health_max;
    }
}
