/*
 * A text line drawn at a screen position through a Direct3D font built from a GDI font at
 * construction. x_offs and y_offs are added at each draw and truncated, so fractional offsets move
 * the text in whole pixels.
 */
using System.Drawing;
using Microsoft.DirectX.Direct3D;

namespace DirXObjects
{
    public class TextData
    {
        public string text;
        public int x, y;
        public bool visible = true;
        public Color color;
        public int timer = 0;
        public double x_offs = 0, y_offs = 0;
        private Microsoft.DirectX.Direct3D.Font font;

        public TextData(Device device, string text, int x, int y, System.Drawing.Font font, Color color)
        {
            this.text = text; this.x = x; this.y = y; this.color = color;
            this.font = new Microsoft.DirectX.Direct3D.Font(device, font);
        }

        /// <summary>
        /// Shorthand using 10-point bold Verdana in white. Here the position comes before the text.
        /// </summary>
        public TextData(Device device, int x, int y, string text)
            : this(device, text, x, y, new System.Drawing.Font("Verdana", 10, FontStyle.Bold), Color.White)
        {
        }

        public void Draw(Device device)
        {
            // With a null sprite, the font draws on its own.
            font.DrawText(null, text, (int)(x + x_offs), (int)(y + y_offs), color);
        }
    }
}
