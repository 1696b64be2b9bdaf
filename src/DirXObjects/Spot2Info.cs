/*
 * Holds an actor's spot data together with its camera's start and end positions and targets.
 */
using Microsoft.DirectX;

namespace DirXObjects
{
    public class Spot2Info
    {
        public SpotData Act_SD = new SpotData();
        public Vector3 acam_pos_start, acam_pos_end, acam_targ_start, acam_targ_end;
    }
}
