/*
 * Holds a building part's rotation and translation, together with an integer pdef1.
 */
using Microsoft.DirectX;

namespace RPGView
{
    public class BuildComponent
    {
        public int pdef1;
        public Vector3 rot, trans;
    }
}
