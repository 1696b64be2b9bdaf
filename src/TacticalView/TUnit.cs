/*
 * A tactical unit: the motion record whose Trans TScene moves, a BarData made on the device, and
 * float hit points.
 */
using Microsoft.DirectX.Direct3D;
using DirXObjects;

namespace TacticalView
{
    public class TUnit
    {
        public RPGView.ActorMotion smc = new RPGView.ActorMotion();
        public BarData sb;
        public float hp;

        public TUnit(Device device)
        {
            sb = new BarData(device, 0, 0, 50, 4);
        }
    }
}
