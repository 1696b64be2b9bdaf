/*
 * A model joint's offset and per-axis rotation; Model tracks the censored ones.
 */
using Microsoft.DirectX;

namespace RPGView
{
    public class Joint
    {
        public Vector3 pos, rot;
        public int master_joint;
        public bool censored;
    }
}
