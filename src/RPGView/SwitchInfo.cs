/*
 * A player switch from scene.txt: shown or not, on or off, and its icon.
 */
namespace RPGView
{
    public class SwitchInfo
    {
        public bool is_vis, is_on;
        public string icon;
    }
}
