/*
 * Name, version and folder of the loaded scenario, set by GameInfo.Load.
 */
namespace RPGView
{
    public class ScenarioInfo
    {
        public string dir = "";
        public string gname = "";
        public string gversion = "";
    }
}
