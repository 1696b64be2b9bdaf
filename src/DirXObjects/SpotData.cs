/*
 * Flags switch the start and end camera on and lock the camera; each camera has a position and a
 * target vector.
 */
using Microsoft.DirectX;

namespace DirXObjects
{
    // A spot's camera: polar positions (angle x, angle y, distance) and targets relative to its actor.
    public class SpotData
    {
        public bool start_cam_on, end_cam_on, cam_locked;
        public Vector3 cam_pos_start, cam_targ_start, cam_pos_end, cam_targ_end;
    }
}
