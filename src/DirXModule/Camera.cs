/*
 * Keeps an orbit camera as a look-at target plus two angles and a distance, and turns them into a
 * position, an up vector and a left-handed view matrix. CameraPosition is the only code that
 * derives position from angleX, angleY and distance, so the constructor, SetPolarPosition and
 * Rotate all end by calling it. SetTarget and MoveTargetOnPlane instead shift position by the
 * target's offset and keep the angles. BackupCamera and RestoreBackup copy the state into the bu_
 * fields and back. The locked, targeted, interpolate and inter_canceled flags are only stored
 * here; callers read and set them.
 */
using System;

namespace DirXModule
{
    public class Camera
    {
        /// <summary>
        /// Camera's position.
        /// </summary>
        public Microsoft.DirectX.Vector3 position;

        /// <summary>
        /// Camera's backup position.
        /// </summary>
        public Microsoft.DirectX.Vector3 bu_position;

        /// <summary>
        /// Direction that is going to be the "up" of the screen.
        /// </summary>
        public Microsoft.DirectX.Vector3 upDirection;

        /// <summary>
        /// Backup up direction.
        /// </summary>
        private Microsoft.DirectX.Vector3 bu_upDirection;

        /// <summary>
        /// Point that the camera is looking at.
        /// </summary>
        private Microsoft.DirectX.Vector3 target;

        /// <summary>
        /// Backup target.
        /// </summary>
        private Microsoft.DirectX.Vector3 bu_target;

        /// <summary>
        /// Angle that will be used to rotate camera around Z axis (like a polar position) in radians.
        /// </summary>
        public float angleX = 0f;

        /// <summary>
        /// Angle that will be used to rotate camera around X axis (like a polar position) in radians.
        /// </summary>
        public float angleY = 0f;

        /// <summary>
        /// Distance of the camera to the target.
        /// </summary>
        public float distance = 60f;
        /// <summary>
        /// Snapshot of the polar state, written by BackupCamera and read back by RestoreBackup;
        /// these stay 0 until the first backup.
        /// </summary>
        public float bu_angleX, bu_angleY, bu_distance;

        /// <summary>
        /// Indicates if camera has been backed up.
        /// </summary>
        public bool backup = false;
        /// <summary>
        /// Indicates if camera has been locked.
        /// </summary>
        public bool locked = false;
        /// <summary>
        /// Indicates if camera has been targeted to some character.
        /// </summary>
        public bool targeted = false;
        /// <summary>
        /// Indicates if camera is interpolating actually.
        /// </summary>
        public bool interpolate = false;
        /// <summary>
        /// Indicates if camera interpolation has been canceled.
        /// </summary>
        public bool inter_canceled = false;


        /// <summary>
        /// Creates a camery with a defined position, up direction and "to-look-at" position.
        /// </summary>
        /// <param name="position">Camera's position.</param>
        /// <param name="upDirection">Up direction of the camera.</param>
        /// <param name="lookAtTarget">Target that camera will be positioned looking at.</param>
        public Camera(Microsoft.DirectX.Vector3 position, Microsoft.DirectX.Vector3 upDirection, Microsoft.DirectX.Vector3 lookAtTarget)
        {
            this.position = position;
            this.upDirection = upDirection;
            target = lookAtTarget;

            // The position and up vector stored above are replaced at once, placed from the
            // default angles 0 and 0 at distance 60: up becomes (0,0,-1) and position becomes
            // lookAtTarget plus (60,0,0).
            CameraPosition();
        }

        /// <summary>
        /// Make the camera look at a point.
        /// </summary>
        /// <param name="x">X position to look at.</param>
        /// <param name="y">Y position to look at.</param>
        /// <param name="z">Z position to look at.</param>
        public void SetTarget(float x, float y, float z)
        {            
            // Moves the camera by the same offset as the target, so the camera-to-target vector,
            // and with it view direction and distance, is kept; the angles are not touched.
            // Example: position (10,0,5) with target (0,0,0) and new target (2,3,0) gives position
            // (12,3,5).
            Microsoft.DirectX.Vector3 pos = this.Position;
            Microsoft.DirectX.Vector3 lookTo_pos = this.target;
            Microsoft.DirectX.Vector3 aux = new Microsoft.DirectX.Vector3();



            aux.X = x + (pos.X - lookTo_pos.X);
            aux.Y = y + (pos.Y - lookTo_pos.Y);
            aux.Z = z + (pos.Z - lookTo_pos.Z);

            this.Position = aux;

            // The target is written last because the offset above is measured from the old target.
            this.target = new Microsoft.DirectX.Vector3(x, y, z);
        }

        /// <summary>
        /// Make the camera look at a point.
        /// </summary>
        /// <param name="pos">Position to look at.</param>
        public void SetTarget(Microsoft.DirectX.Vector3 pos)
        {
            SetTarget(pos.X, pos.Y, pos.Z);
        }

        /// <summary>
        /// Position the camera in a polar position.
        /// </summary>
        /// <param name="ang_x">Red angle.</param>
        /// <param name="ang_y">Green angle.</param>
        /// <param name="dist">Distance to the target.</param>
        public void SetPolarPosition(float ang_x, float ang_y, float dist)
        {
            // Sets absolute values without range checks. CameraPosition then wraps angleY into
            // 0..2π but keeps angleX as given, and a negative distance places the camera on the
            // opposite side of the target.
            angleX = ang_x;
            angleY = ang_y;
            distance = dist;

            CameraPosition();
        }

        /// <summary>
        /// Position the camera in a polar position.
        /// </summary>
        /// <param name="polar">Vector with the red angle, green angle and distance correspondingly.</param>
        public void SetPolarPosition(Microsoft.DirectX.Vector3 polar)
        {
            // polar packs angleX, angleY and distance into X, Y and Z, so callers can interpolate
            // all three as one vector.
            angleX = polar.X;
            angleY = polar.Y;
            distance = polar.Z;

            CameraPosition();
        }

        /// <summary>
        /// Rotates the camera changin its position.
        /// </summary>
        /// <param name="yaw">Angle of X axis position.</param>
        /// <param name="pitch">Angle of Y axis position.</param>
        public void Rotate(float yaw, float pitch)
        {
            // Yaw and pitch replace angleX and angleY outright rather than adding to them;
            // distance is kept, and position is recomputed around the current target.
            angleX = yaw;
            angleY = pitch;

            CameraPosition();
        }

        /// <summary>
        /// Pans the target by the deltas and moves the camera with it through SetTarget, so view
        /// direction and distance stay as they were. dif_y moves along a unit vector built from the
        /// plane through the camera whose normal is the view vector. dif_x moves along the unit
        /// cross product of the view vector with that vector. Both steps are scaled by one
        /// hundredth, so dif_x = 50 shifts the target 0.5 units sideways.
        /// </summary>
        public void MoveTargetOnPlane(int dif_x, int dif_y)
        {
            //calculo o vetor que sai de posicao da camera e acaba no target
            Microsoft.DirectX.Vector3 vector = new Microsoft.DirectX.Vector3(target.X - this.Position.X,
                                                                             target.Y - this.Position.Y,
                                                                             target.Z - this.Position.Z);

            Microsoft.DirectX.Vector3 point_on_plane = new Microsoft.DirectX.Vector3();

            //faco que o y no plano seja a frente da tela (reto)
            point_on_plane.Y = -1;
            // calculo o x no plano sobre a reta para manter o angulo da camera
            // assumo que tem um valor X = 0
            Microsoft.DirectX.Vector4 plane_equation;

            // The view vector is the plane's normal and W is minus its dot product with the camera
            // position, so the plane passes through the camera: n·p + W = 0 for every point p on
            // it.
            plane_equation.X = vector.X;
            plane_equation.Y = vector.Y;
            plane_equation.Z = vector.Z;
            plane_equation.W = -vector.X*this.Position.X - vector.Y * this.Position.Y - vector.Z * this.Position.Z;

            // With X fixed at 0 and Y at -1, Z is solved from X·x + Y·y + Z·z + W = 0, which needs
            // a non-zero Z component of the view vector; otherwise the current up vector is taken.
            point_on_plane.X = 0;
            // calculo o z no plano

            if (plane_equation.Z == 0) point_on_plane = upDirection; // a level view: the plane stands upright
            else point_on_plane.Z = (-plane_equation.W - plane_equation.X * point_on_plane.X - plane_equation.Y * point_on_plane.Y)/plane_equation.Z;


            // normalizo o vetor
            float modulo = (float) Math.Sqrt(Math.Pow(point_on_plane.X, 2) + Math.Pow(point_on_plane.Y, 2) + Math.Pow(point_on_plane.Z, 2));
            // The chosen point is scaled to unit length as a vector from the origin, so each unit
            // of dif_y moves the target by the same length however far the camera is.
            point_on_plane.X = point_on_plane.X / modulo;
            point_on_plane.Y = point_on_plane.Y / modulo;
            point_on_plane.Z = point_on_plane.Z / modulo;

            //calculo o vetor perpendicular
            Microsoft.DirectX.Vector3 perpendicular = new Microsoft.DirectX.Vector3();

            // The cross product of the view vector and the in-plane vector is perpendicular to
            // both and gives the sideways pan direction. It is normalised next because the view
            // vector is not of unit length.
            perpendicular.X = vector.Y * point_on_plane.Z - vector.Z * point_on_plane.Y;
            perpendicular.Y = vector.Z * point_on_plane.X - vector.X * point_on_plane.Z;
            perpendicular.Z = vector.X * point_on_plane.Y - vector.Y * point_on_plane.X;

            //normalizo o vetor
            modulo = (float)Math.Sqrt(Math.Pow(perpendicular.X, 2) + Math.Pow(perpendicular.Y, 2) + Math.Pow(perpendicular.Z, 2));
            perpendicular.X = perpendicular.X / modulo;
            perpendicular.Y = perpendicular.Y / modulo;
            perpendicular.Z = perpendicular.Z / modulo;

            Microsoft.DirectX.Vector3 newtarget = target;
            // An int delta times a float component is a float, so the division by 100 is a float
            // division and small deltas still move the target.
            newtarget.X += point_on_plane.X * dif_y/100;
            newtarget.Y += point_on_plane.Y * dif_y / 100;
            newtarget.Z += point_on_plane.Z * dif_y / 100;
             
            newtarget.X += perpendicular.X * dif_x / 100;
            newtarget.Y += perpendicular.Y * dif_x / 100;
            newtarget.Z += perpendicular.Z * dif_x / 100;

            // mando a posicao!
            this.SetTarget(newtarget.X, newtarget.Y, newtarget.Z);
        }

        /// <summary>
        /// Positions the camera.
        /// </summary>
        public void CameraPosition()
        {
            // Wraps angleY into the closed range 0..2π by whole turns, so the up-vector test below
            // sees one range. Example: -1 becomes 2π-1 ≈ 5.28, and 7 becomes 7-2π ≈ 0.72. The loop
            // runs once per turn of excess.
            while (this.angleY < 0 || this.angleY > (2 * Math.PI))
            {
                if (this.angleY > (2 * Math.PI))
                {
                    this.angleY = (float)(this.angleY - (2 * Math.PI));
                }
                if (this.angleY < 0)
                {
                    this.angleY = (float)((2 * Math.PI) + this.angleY);
                }
            }
            // The up vector switches between (0,0,-1) and (0,0,1) at π/2 and 3π/2. These are the
            // angles where cos(angleY), and so the horizontal offset below, changes sign.
            if (Math.Abs(this.angleY) < (Math.PI / 2) || Math.Abs(this.angleY) > (3 * Math.PI / 2))
            {
                upDirection = new Microsoft.DirectX.Vector3(0.0f, 0.0f, -1.0f);
            }
            else
                upDirection = new Microsoft.DirectX.Vector3(0.0f, 0.0f, 1.0f);

            float xvalue; // x position   
            float yvalue; // y position    
            float zvalue; // z position  
            float zcoefficient;
            float xzcoefficient;

            // Spherical placement around the target: the horizontal radius is
            // distance·cos(angleY), angleX turns it in the XY plane, and distance·sin(angleY) is
            // the Z offset. Example: angleX 0, angleY 5.7 and distance 40 give cos ≈ 0.835 and sin
            // ≈ -0.551, so position = target + (33.4, 0, -22.0).
            zcoefficient = this.distance;
            xzcoefficient = (float)Math.Cos(this.angleY) * zcoefficient; // assume z angle = 0     

            xvalue = (float)Math.Cos(this.angleX) * xzcoefficient;  // red angle       
            yvalue = (float)Math.Sin(this.angleX) * xzcoefficient;  // green angle        
            zvalue = (float)Math.Sin(this.angleY) * zcoefficient;   // red angle          

            this.Position = new Microsoft.DirectX.Vector3(xvalue + target.X, yvalue + target.Y, zvalue + target.Z);
        }

        /// <summary>
        /// Back up the camera.
        /// </summary>
        public void BackupCamera()
        {
            // There is one backup slot, so a second call overwrites the first copy. The flags
            // locked, targeted, interpolate and inter_canceled are not saved.
            this.bu_position = this.position;
            this.bu_target = this.target;
            this.bu_upDirection = this.upDirection;
            this.bu_angleX = this.angleX;
            this.bu_angleY = this.angleY;
            this.bu_distance = this.distance;
            this.backup = true;
        }

        /// <summary>
        /// Restore camera position to a back uped position.
        /// </summary>
        public void RestoreBackup()
        {
            // Fields are copied back as stored, without CameraPosition, so position is the saved
            // one. backup is cleared but not checked first; without a prior BackupCamera, the bu_
            // values are restored as they stand.
            this.position = this.bu_position;
            this.target = this.bu_target;
            this.upDirection = this.bu_upDirection;
            this.angleX = this.bu_angleX;
            this.angleY = this.bu_angleY;
            this.distance = this.bu_distance;
            this.backup = false;
        }

        /// <summary>
        /// Camera's view matrix.
        /// </summary>
        /// <returns>View matriz.</returns>
        public Microsoft.DirectX.Matrix ViewMatrix
        {
            get
            {
                // Built fresh on each read from position, target and upDirection, so changes made
                // through the fields or properties show in the next frame without any extra call.
                return Microsoft.DirectX.Matrix.LookAtLH(position, target, upDirection);
            }
        }

        /// <summary>
        /// Camera's position.
        /// </summary>
        public Microsoft.DirectX.Vector3 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        /// <summary>
        /// Camera's target.
        /// </summary>
        public Microsoft.DirectX.Vector3 Target
        {
            get
            {
                return target;
            }
            set
            {
                // Unlike SetTarget, assigning Target moves only the look-at point; the camera
                // stays where it is until CameraPosition runs again.
                target = value;
            }
        }
    }
}
