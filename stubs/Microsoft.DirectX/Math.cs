// Stand-in for Managed DirectX 9 math: Vector2/3/4 and Matrix, the arithmetic handed to System.Numerics.
using Num = System.Numerics;
using Microsoft.DirectX.Direct3D;

namespace Microsoft.DirectX
{
    /// <summary>
    /// Only fields and a constructor here, whereas the Managed DirectX Vector2 also has arithmetic
    /// operators and methods such as Length.
    /// </summary>
    public struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;
        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        internal Vector3(Num.Vector3 v) : this(v.X, v.Y, v.Z) { }
        internal Num.Vector3 V { get { return new Num.Vector3(X, Y, Z); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.V + b.V); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.V - b.V); }
        public static Vector3 operator *(float s, Vector3 v) { return new Vector3(s * v.V); }
        public float Length() { return V.Length(); }

        public void TransformCoordinate(Matrix m) { this = Coordinate(V, m.m); }

        // transforms a point and divides by w
        static Vector3 Coordinate(Num.Vector3 v, Num.Matrix4x4 m)
        {
            Num.Vector4 r = Num.Vector4.Transform(v, m);
            return new Vector3(r.X / r.W, r.Y / r.W, r.Z / r.W);
        }

        // to screen coordinates of the viewport (z: depth between MinZ and MaxZ)
        public void Project(Viewport vp, Matrix projection, Matrix view, Matrix world)
        {
            Vector3 v = Coordinate(V, world.m * view.m * projection.m);
            this = new Vector3(vp.X + (1 + v.X) * vp.Width / 2, vp.Y + (1 - v.Y) * vp.Height / 2, vp.MinZ + v.Z * (vp.MaxZ - vp.MinZ));
        }

        // from screen coordinates of the viewport back to world space
        public void Unproject(Viewport vp, Matrix projection, Matrix view, Matrix world)
        {
            Num.Matrix4x4 inv;
            Num.Matrix4x4.Invert(world.m * view.m * projection.m, out inv);
            Num.Vector3 v = new Num.Vector3((X - vp.X) * 2 / vp.Width - 1, 1 - (Y - vp.Y) * 2 / vp.Height, (Z - vp.MinZ) / (vp.MaxZ - vp.MinZ));
            this = Coordinate(v, inv);
        }
    }

    public struct Matrix
    {
        /// <summary>
        /// Unlike the Managed DirectX Matrix, which exposes its sixteen entries as public fields
        /// M11 to M44, this stub holds them in one internal System.Numerics matrix, so code outside
        /// the assembly can build matrices only through these factories and multiplication.
        /// </summary>
        internal Num.Matrix4x4 m;
        Matrix(Num.Matrix4x4 m) { this.m = m; }

        public static Matrix Identity { get { return new Matrix(Num.Matrix4x4.Identity); } }
        public static Matrix RotationX(float a) { return new Matrix(Num.Matrix4x4.CreateRotationX(a)); }
        public static Matrix RotationY(float a) { return new Matrix(Num.Matrix4x4.CreateRotationY(a)); }
        public static Matrix RotationZ(float a) { return new Matrix(Num.Matrix4x4.CreateRotationZ(a)); }
        public static Matrix Translation(Vector3 v) { return new Matrix(Num.Matrix4x4.CreateTranslation(v.V)); }
        public static Matrix operator *(Matrix a, Matrix b) { return new Matrix(a.m * b.m); }

        // left-handed view: looks from eye along +Z towards target
        public static Matrix LookAtLH(Vector3 eye, Vector3 target, Vector3 up)
        {
            Num.Vector3 z = Num.Vector3.Normalize(target.V - eye.V);
            Num.Vector3 x = Num.Vector3.Normalize(Num.Vector3.Cross(up.V, z));
            Num.Vector3 y = Num.Vector3.Cross(z, x);
            return new Matrix(new Num.Matrix4x4(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                -Num.Vector3.Dot(x, eye.V), -Num.Vector3.Dot(y, eye.V), -Num.Vector3.Dot(z, eye.V), 1));
        }

        // left-handed perspective: depth 0 at the near plane, 1 at the far one
        public static Matrix PerspectiveFovLH(float fovY, float aspect, float near, float far)
        {
            float h = 1.0f / (float)System.Math.Tan(fovY / 2), q = far / (far - near);
            return new Matrix(new Num.Matrix4x4(h / aspect, 0, 0, 0, 0, h, 0, 0, 0, 0, q, 1, 0, 0, -q * near, 0));
        }
    }
}
