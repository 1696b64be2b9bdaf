/*
 * Holds a mesh's joints, its vertex buffer with a count, and a flag forcing it visible.
 */
using System.Collections.Generic;
using Microsoft.DirectX.Direct3D;

namespace RPGView
{
    public class DisplayMesh
    {
        public List<MeshJoint> mj = new List<MeshJoint>();
        public bool force_visible = true;
        public VertexBuffer vb;
        public int count;
    }
}
