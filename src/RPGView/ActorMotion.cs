/*
 * Holds an actor's position and rotation, what it stands on, where or to whom it walks, and
 * whether it is moving.
 */
using Microsoft.DirectX;

namespace RPGView
{
    public class ActorMotion
    {
        public Vector3 Trans, Rot;
        public int comp_act = -1;       // the object it stands on, or -1
        public int ac_targ = -1;        // the actor it walks to, or -1
        public Vector3 dest;
        public bool moving = false;
    }
}
