/*
 * Each instance points at Data under the base directory, backslash-ended so file names can be
 * appended.
 */
namespace RPGView
{
    // the universe: the game's own data beside the exe
    public class UniverseInfo
    {
        public string dir = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data") + "\\";
    }
}
