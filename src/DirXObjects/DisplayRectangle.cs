/*
 * A screen-space rectangle drawn as a pretransformed coloured quad, with an optional texture. Its
 * corners and depth are baked into a vertex buffer whenever SetColor runs, so changes to x1..y2
 * show only after the next SetColor. Quad and the static Draw are also used by other overlays for
 * their own quads.
 */
using System.Drawing;
using Microsoft.DirectX.Direct3D;

namespace DirXObjects
{
    public class DisplayRectangle
    {
        public int x1, y1, x2, y2;
        public float z;
        public bool visible = true;
        public int blick = 0;
        public Color color = Color.White;
        public Texture texture;
        private VertexBuffer vb;

        public DisplayRectangle(Device device, int x1, int y1, int x2, int y2, float z, string texture)
        {
            this.x1 = x1; this.y1 = y1; this.x2 = x2; this.y2 = y2; this.z = z;
            // An empty name leaves texture null, which Draw then binds as no texture.
            if (texture != "") SetTexture(device, texture);
            // Every rectangle starts white; this call also builds its first vertex buffer.
            SetColor(device, 255, 255, 255);
        }

        public void SetTexture(Device device, string file)
        {
            texture = TextureLoader.FromFile(device, file);
        }

        public void SetColor(Device device, int r, int g, int b)
        {
            color = Color.FromArgb(r, g, b);
            // The old buffer is disposed before the new one is made, so each rectangle holds one
            // live buffer.
            if (vb != null) vb.Dispose();
            vb = Quad(device, x1, y1, x2, y2, z, color);
        }

        // lit while the cursor is over it, dark else; the quad is rebuilt only when the colour changes
        public void Highlight(Device device, bool over)
        {
            Color c = over ? Color.FromArgb(120, 110, 160) : Color.FromArgb(40, 36, 50);
            if (c != color) SetColor(device, c.R, c.G, c.B);
        }

        public static VertexBuffer Quad(Device device, float x1, float y1, float x2, float y2, float z, Color c)
        {
            // Pool.Default buffers are tied to the device and are lost when it is reset.
            VertexBuffer vb = new VertexBuffer(typeof(CustomVertex.TransformedColored), 4, device, Usage.WriteOnly, CustomVertex.TransformedColored.Format, Pool.Default);
            // The corners run top-left, top-right, bottom-left, bottom-right, giving a strip of
            // two triangles. An rhw of 1 marks the positions as screen pixels.
            vb.SetData(new CustomVertex.TransformedColored[] {
                new CustomVertex.TransformedColored(x1, y1, z, 1, c.ToArgb()), new CustomVertex.TransformedColored(x2, y1, z, 1, c.ToArgb()),
                new CustomVertex.TransformedColored(x1, y2, z, 1, c.ToArgb()), new CustomVertex.TransformedColored(x2, y2, z, 1, c.ToArgb()) }, 0, LockFlags.None);
            return vb;
        }

        public void Draw(Device device)
        {
            Draw(device, vb, texture);
        }

        // draws a quad made by Quad
        public static void Draw(Device device, VertexBuffer vb, Texture texture)
        {
            // The vertex format is set on every call because other drawing may change it in
            // between.
            device.VertexFormat = CustomVertex.TransformedColored.Format;
            device.SetTexture(0, texture);
            device.SetStreamSource(0, vb, 0);
            device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
        }
    }
}
