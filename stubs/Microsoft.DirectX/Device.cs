// Stand-in for the Managed DirectX 9 device: it keeps the states the game sets and a back buffer
// (a Bitmap of the control's size) that Clear fills, Font.DrawText writes into and Present paints
// into the control. It draws no 3D. A control with no area (window minimised) loses the device.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public class PresentParameters
    {
        public Format BackBufferFormat;
        public bool Windowed;
        public SwapEffect SwapEffect;
        public MultiSampleType MultiSample;
        public DepthFormat AutoDepthStencilFormat;
        public bool EnableAutoDepthStencil;
    }

    public class RenderStates
    {
        public bool ZBufferEnable, AlphaBlendEnable, FogEnable, Lighting, SpecularEnable;
        public Cull CullMode;
        public BlendOperation BlendOperation;
        public Blend SourceBlend, DestinationBlend;
        public ShadeMode ShadeMode;
        public ColorSource AmbientMaterialSource;
        public FogMode FogVertexMode, FogTableMode;
        public Color FogColor, Ambient;
        public float FogDensity, FogStart, FogEnd;
        public FillMode FillMode;
    }

    public class Light
    {
        public Color Diffuse, Specular, Ambient;
        public LightType Type;
        public Vector3 Direction, Position;
        public float Range, Attenuation1;
        public bool Enabled;
        /// <summary>
        /// Update does nothing here; in Direct3D it commits the light's settings to the device.
        /// </summary>
        public void Update() { }
    }

    public class Lights
    {
        Light[] lights = new Light[8];
        public Light this[int i] { get { return lights[i] ?? (lights[i] = new Light()); } }
    }

    public class Transforms
    {
        public Matrix Projection = Matrix.Identity, View = Matrix.Identity, World = Matrix.Identity;
    }

    public struct Viewport
    {
        public int X, Y, Width, Height;
        public float MinZ, MaxZ;
    }

    public class DeviceLostException : Exception { }

    public class AdapterInformation
    {
        public int Adapter;
    }

    public class AdapterListCollection
    {
        public AdapterInformation Default = new AdapterInformation();
    }

    public static class Manager
    {
        public static AdapterListCollection Adapters = new AdapterListCollection();
        static Format[] formats = { Format.X8R8G8B8, Format.A8R8G8B8, Format.R5G6B5 };

        /// <summary>
        /// Answers from a fixed format list, ignoring adapter, device type and windowed, unlike
        /// Direct3D, which asks the driver.
        /// </summary>
        public static bool CheckDeviceType(int adapter, DeviceType type, Format display, Format backBuffer, bool windowed, out int result)
        {
            bool ok = Array.IndexOf(formats, display) >= 0 && (backBuffer == display || Array.IndexOf(formats, backBuffer) >= 0);
            result = ok ? (int)ResultCode.Success : -2005530518; // D3DERR_NOTAVAILABLE
            return ok;
        }
    }

    public class Device
    {
        public RenderStates RenderState = new RenderStates();
        public Lights Lights = new Lights();
        public Transforms Transform = new Transforms();
        public VertexFormats VertexFormat;
        public PresentParameters Parameters;
        public VertexBuffer StreamSource;
        public Texture Texture;
        public event EventHandler DeviceReset, DeviceLost;
        internal Bitmap back;
        Control control;
        bool lost;

        public Device(int adapter, DeviceType type, Control renderWindow, CreateFlags flags, PresentParameters[] parameters)
        {
            control = renderWindow;
            Parameters = parameters[0];
            NewBackBuffer();
        }

        void NewBackBuffer()
        {
            if (back != null) back.Dispose();
            back = new Bitmap(Math.Max(1, control.ClientSize.Width), Math.Max(1, control.ClientSize.Height));
        }

        // a control with no area, or in a minimised window, can't be shown
        bool NoArea()
        {
            Form form = control.FindForm();
            return control.ClientSize.Width == 0 || control.ClientSize.Height == 0 || (form != null && form.WindowState == FormWindowState.Minimized);
        }

        public Viewport Viewport
        {
            get { return new Viewport { Width = control.ClientSize.Width, Height = control.ClientSize.Height, MinZ = 0, MaxZ = 1 }; }
        }

        public void Clear(ClearFlags flags, Color color, float z, int stencil)
        {
            if (back.Size != control.ClientSize && !NoArea()) NewBackBuffer();
            // Only the colour target is cleared; z and stencil are ignored, unlike Direct3D.
            if ((flags & ClearFlags.Target) != 0) using (Graphics g = Graphics.FromImage(back)) g.Clear(color);
        }

        /// <summary>
        /// Both do nothing, so unlike Direct3D no pairing is checked.
        /// </summary>
        public void BeginScene() { }
        public void EndScene() { }
        /// <summary>
        /// The stream number and byte offset are ignored here; Direct3D reads from the offset.
        /// </summary>
        public void SetStreamSource(int stream, VertexBuffer source, int offset) { StreamSource = source; }
        public void SetTexture(int stage, Texture texture) { Texture = texture; }

        // only screen-space (transformed) vertices are drawn, flat, into the back buffer
        public void DrawPrimitives(PrimitiveType type, int start, int count)
        {
            CustomVertex.TransformedColored[] v = StreamSource == null ? null : StreamSource.Data as CustomVertex.TransformedColored[];
            if (v == null) return;
            using (Graphics g = Graphics.FromImage(back))
                for (int i = start; i < start + count; i++)
                    if (type == PrimitiveType.LineList)
                        using (Pen pen = new Pen(Color.FromArgb(v[2 * i - start].Color)))
                            g.DrawLine(pen, P(v[2 * i - start]), P(v[2 * i - start + 1]));
                    else
                        using (Brush b = new SolidBrush(Color.FromArgb(v[i].Color)))
                            g.FillPolygon(b, new PointF[] { P(v[i]), P(v[i + 1]), P(v[i + 2]) });
        }

        static PointF P(CustomVertex.TransformedColored v) { return new PointF(v.Position.X, v.Position.Y); }

        public void Present()
        {
            if (NoArea())
            {
                if (!lost && DeviceLost != null) DeviceLost(this, EventArgs.Empty);
                lost = true;
                throw new DeviceLostException();
            }
            using (Graphics g = control.CreateGraphics()) g.DrawImageUnscaled(back, 0, 0);
        }

        public bool CheckCooperativeLevel(out int result)
        {
            if (!lost) result = (int)ResultCode.Success;
            else if (NoArea()) result = (int)ResultCode.DeviceLost;
            else result = (int)ResultCode.DeviceNotReset;
            return result == 0;
        }

        public void Reset(PresentParameters[] parameters)
        {
            if (NoArea()) throw new DeviceLostException();
            Parameters = parameters[0];
            lost = false;
            NewBackBuffer();
            if (DeviceReset != null) DeviceReset(this, EventArgs.Empty);
        }

        public Surface GetBackBuffer(int swapChain, int backBuffer, BackBufferType type)
        {
            // Returns a copy of the back buffer, where Direct3D hands back the buffer surface
            // itself.
            return new Surface((Bitmap)back.Clone());
        }
    }
}
