/*
 * A light from a scene.txt torch record, kept in the player's list; InitData always sets its type
 * to 1.
 */
using Microsoft.DirectX;

namespace RPGView
{
    public class LightSource
    {
        public bool init = true;
        public int type;                // 1 torch
        public int lig_ind;
        public Vector3 pos;
        public float range;
        public bool is_on;
        public int bc_pdef;             // the object it stands on
        public bool on_map = false;
    }
}
