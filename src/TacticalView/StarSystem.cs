/*
 * A system's place on the map plane and its name, read from map.txt.
 */
namespace TacticalView
{
    public class StarSystem
    {
        public float x, y;
        public string name;
    }
}
