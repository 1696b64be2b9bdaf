/*
 * A queued request to the player's panel, added by Scene's script commands.
 */
namespace RPGView
{
    public class InfoMessage
    {
        public int type;                // 5 switch the panel to mode ind
        public int ind;
    }
}
