/*
 * Draws a fixed-size horizontal bar as two screen-space quads: a black background and a coloured
 * filled part whose width follows a value out of a maximum. Every change rebuilds the affected
 * vertex buffers and disposes the old ones.
 */
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DirXObjects
{
    public class BarData
    {
        public int x, y, w, h;
        public int filled;
        public Color bar_c = Color.FromArgb(20, 200, 0);
        public bool visible = true;
        private VertexBuffer back, bar;
        private Device device;

        public BarData(Device device, int x, int y, int w, int h)
        {
            this.device = device;
            this.x = x; this.y = y; this.w = w; this.h = h;
            back = DisplayRectangle.Quad(device, x, y, x + w, y + h, 0.3f, Color.Black);
            // The bar starts empty; a bar_c set afterwards shows from the next Update.
            Update(0, 0);
        }

        // the filled part is val/max of the width
        public void Update(float val, float max)
        {
            // val is clamped to 0..max. For example, w 250, val 30 and max 100 give 75 pixels; a
            // max of 0 or less gives an empty bar.
            filled = max > 0 ? (int)(w * System.Math.Max(0, System.Math.Min(val, max)) / max) : 0;
            if (bar != null) bar.Dispose();
            bar = DisplayRectangle.Quad(device, x, y, x + filled, y + h, 0.2f, bar_c);
        }

        // places the bar centred above a point on the screen
        public void Assign(Device device, Vector3 pos, int val, int max)
        {
            // The left edge goes half the width left of the point, and the top 20 pixels above it;
            // then both quads are rebuilt at the new place.
            x = (int)pos.X - w / 2; y = (int)pos.Y - 20;
            back.Dispose();
            back = DisplayRectangle.Quad(device, x, y, x + w, y + h, 0.3f, Color.Black);
            Update(val, max);
        }

        public void Draw(Device device)
        {
            DisplayRectangle.Draw(device, back, null);
            DisplayRectangle.Draw(device, bar, null);
        }
    }
}
