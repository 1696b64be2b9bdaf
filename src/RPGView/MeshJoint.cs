/*
 * Names the joint a display mesh hangs on; Model.Draw uses the first entry's mast_joint.
 */
namespace RPGView
{
    public class MeshJoint
    {
        public int mast_joint;
    }
}
