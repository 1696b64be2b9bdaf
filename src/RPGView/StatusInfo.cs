/*
 * A status bar of the player: value, maximum, bar colour and label, read from scene.txt.
 */
namespace RPGView
{
    public class StatusInfo
    {
        public int cat;                 // 1 vital, 2 attribute, 5 shown beside the clock
        public float Val, max_val;
        public int bar_r, bar_g, bar_b;
        public string disp_name;
    }
}
