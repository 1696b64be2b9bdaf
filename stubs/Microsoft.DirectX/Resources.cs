// Stand-in for Managed DirectX 9 resources: vertex buffers keep their vertices, textures their file,
// the font writes its text into the device's back buffer, surfaces save as image files.
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Microsoft.DirectX.Direct3D
{
    public class VertexBuffer : IDisposable
    {
        public Array Data;
        public VertexBuffer(Type type, int count, Device device, Usage usage, VertexFormats format, Pool pool)
        {
            // Ignores device, usage, format and pool, and keeps the vertices in the public Data
            // field, which Managed DirectX's buffer does not have.
            Data = Array.CreateInstance(type, count);
        }
        public void SetData(object data, int offset, LockFlags flags) { Array.Copy((Array)data, 0, Data, offset, ((Array)data).Length); }
        public void Dispose() { }
    }

    public class Texture
    {
        public string File;
    }

    public static class TextureLoader
    {
        /// <summary>
        /// Reads no file, unlike Managed DirectX, which loads the image.
        /// </summary>
        public static Texture FromFile(Device device, string file) { return new Texture { File = file }; }
    }

    public static class CustomVertex
    {
        public struct PositionColored
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
            public Vector3 Position;
            public int Color;
            public PositionColored(float x, float y, float z, int color)
            {
                Position = new Vector3(x, y, z);
                Color = color;
            }
        }

        public struct TransformedColored
        {
            public const VertexFormats Format = VertexFormats.Transformed | VertexFormats.Diffuse;
            public Vector4 Position;
            public int Color;
            public TransformedColored(float x, float y, float z, float rhw, int color)
            {
                Position = new Vector4(x, y, z, rhw);
                Color = color;
            }
        }
    }

    public class Sprite { }

    public class Font
    {
        Device device;
        System.Drawing.Font font;
        public Font(Device device, System.Drawing.Font font) { this.device = device; this.font = font; }
        public void Dispose() { }

        public void DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color)
        {
            using (Graphics g = Graphics.FromImage(device.back))
            using (Brush b = new SolidBrush(color)) g.DrawString(text, font, b, rect);
        }

        public void DrawText(Sprite sprite, string text, int x, int y, Color color)
        {
            using (Graphics g = Graphics.FromImage(device.back))
            using (Brush b = new SolidBrush(color)) g.DrawString(text, font, b, x, y);
        }
    }

    public class Surface : IDisposable
    {
        internal Bitmap image;
        internal Surface(Bitmap image) { this.image = image; }
        public void Dispose() { image.Dispose(); }
    }

    public static class SurfaceLoader
    {
        /// <summary>
        /// Ignores the format argument and always writes JPEG, where Managed DirectX writes the
        /// format it is given.
        /// </summary>
        public static void Save(string file, ImageFileFormat format, Surface surface) { surface.image.Save(file, ImageFormat.Jpeg); }
    }
}
