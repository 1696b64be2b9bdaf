/*
 * Holds a jointed figure and draws it: each mesh is placed by its joint's rotations and offset,
 * then turned by the actor's Z angle and moved to the actor's position. The copy constructor
 * shares the joint list and vertex buffers, giving each copy only its own mesh entries.
 */
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace RPGView
{
    // The human model: joints and the meshes hung on them.
    public class Model
    {
        public List<Joint> jo = new List<Joint>();
        public List<DisplayMesh> dm = new List<DisplayMesh>();
        public List<Vector3> cenz_pos = new List<Vector3>();
        public Animation anim = new Animation();

        public Model()
        {
        }

        // one more human of the same build, its meshes shown on their own
        public Model(Model human)
        {
            jo = human.jo;
            foreach (DisplayMesh d in human.dm) dm.Add(new DisplayMesh { mj = d.mj, vb = d.vb, count = d.count });
        }

        public Matrix JointPos(int j)
        {
            return j < jo.Count ? Matrix.Translation(jo[j].pos) : Matrix.Identity;
        }

        public Matrix JointPosR(int j)
        {
            // The rotations apply to a vertex in X, Y, Z order and the joint offset last, since
            // Direct3D matrices multiply row vectors left to right.
            return j < jo.Count ? Matrix.RotationX(jo[j].rot.X) * Matrix.RotationY(jo[j].rot.Y) * Matrix.RotationZ(jo[j].rot.Z) * JointPos(j) : Matrix.Identity;
        }

        // world positions of the censored joints
        public void SetCenzors(ActorMotion amc)
        {
            cenz_pos.Clear();
            for (int j = 0; j < jo.Count; j++) if (jo[j].censored)
                {
                    Vector3 vv = new Vector3(0, 0, 0);
                    // Transforming the origin yields the joint's world point; the joint's own
                    // rotation is left out, as a point needs none.
                    vv.TransformCoordinate(JointPos(j) * Matrix.RotationZ(amc.Rot.Z) * Matrix.Translation(amc.Trans));
                    cenz_pos.Add(vv);
                }
        }

        public void Draw(Device device, ActorMotion amc)
        {
            device.VertexFormat = CustomVertex.PositionColored.Format;
            foreach (DisplayMesh d in dm) if (d.force_visible)
                {
                    device.Transform.World = JointPosR(d.mj[0].mast_joint) * Matrix.RotationZ(amc.Rot.Z) * Matrix.Translation(amc.Trans);
                    device.SetStreamSource(0, d.vb, 0);
                    // A strip of count vertices holds count − 2 triangles, e.g. 10 vertices give
                    // 8.
                    device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, d.count - 2);
                }
        }
    }
}
