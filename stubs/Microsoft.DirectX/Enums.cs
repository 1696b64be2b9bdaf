// Stand-in for Managed DirectX 9: the Direct3D enumerations, with only the members the game uses.
using System;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware = 1 }
    [Flags] public enum CreateFlags { HardwareVertexProcessing = 0x40 }
    public enum Format { X8R8G8B8 = 22, A8R8G8B8 = 21, R5G6B5 = 23, A2R10G10B10 = 35 }
    public enum DepthFormat { D24S8 = 75 }
    public enum SwapEffect { Discard = 1 }
    public enum MultiSampleType { None = 0, TwoSamples = 2, FourSamples = 4, EightSamples = 8 }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
    public enum Cull { None = 1 }
    public enum BlendOperation { Add = 1 }
    public enum Blend { SourceAlpha = 5, InvSourceAlpha = 6 }
    public enum ShadeMode { Gouraud = 2 }
    public enum ColorSource { Color1 = 1 }
    public enum FogMode { None = 0, Linear = 3 }
    public enum FillMode { WireFrame = 2, Solid = 3 }
    public enum LightType { Point = 1, Directional = 3 }
    public enum PrimitiveType { LineList = 2, TriangleStrip = 5 }
    [Flags] public enum Usage { WriteOnly = 8, Dynamic = 0x200 }
    [Flags] public enum VertexFormats { Transformed = 4, Position = 2, Diffuse = 0x40 }
    public enum Pool { Default = 0 }
    [Flags] public enum LockFlags { None = 0 }
    public enum BackBufferType { Mono = 0 }
    public enum ImageFileFormat { Jpg = 1 }
    [Flags] public enum DrawTextFormat { WordBreak = 0x10 }
    public enum ResultCode { Success = 0, DeviceLost = -2005530520, DeviceNotReset = -2005530519 }
}
