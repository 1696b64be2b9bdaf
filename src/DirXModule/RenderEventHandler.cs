/*
 * Declares a parameterless delegate type for render callbacks.
 */
using System.Windows.Forms;

namespace DirXModule
{
    public delegate void RenderEventHandler();
}
