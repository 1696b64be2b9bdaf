/*
 * Holds a message's type, the actor it belongs to and its text.
 */
namespace RPGView
{
    public class FloatingMessage
    {
        public int type;                // 1 said
        public int ac_ind;              // the actor, -1 the player
        public string text;
    }
}
