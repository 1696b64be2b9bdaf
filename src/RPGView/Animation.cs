/*
 * Holds an animation's position offset as a vector.
 */
using Microsoft.DirectX;

namespace RPGView
{
    public class Animation
    {
        public Vector3 off_pos;
    }
}
