/*
 * Reads a scenario's header and start-up script: Load keeps the folder in ascen, then reads
 * scenario.txt record by record, setting the name and version and appending each script record to
 * astart as an event, command and argument triple that Scene later matches by event.
 */
using System.IO;
using DirXModule;

namespace RPGView
{
    public class GameInfo
    {
        public UniverseInfo auniv = new UniverseInfo();
        public ScenarioInfo ascen = new ScenarioInfo();
        public Script astart = new Script();

        // reads scenario.txt: name;..;  version;..;  script;<event>;<command>;<arg>;
        public void Load(string dir)
        {
            ServiceCollection sc = new ServiceCollection();
            // Trailing slashes of either kind are cut and one backslash added, so "a/" and "a"
            // both become "a\".
            ascen.dir = dir.TrimEnd('\\', '/') + "\\";
            using (StreamReader rfile = new StreamReader(ascen.dir + "scenario.txt"))
                while (!rfile.EndOfStream)
                {
                    string key = sc.ReadString(rfile);
                    if (key == "name") ascen.gname = sc.ReadString(rfile);
                    if (key == "version") ascen.gversion = sc.ReadString(rfile);
                    if (key == "script") astart.lines.Add(new string[] { sc.ReadString(rfile), sc.ReadString(rfile), sc.ReadString(rfile) });
                    rfile.ReadLine();
                }
        }
    }
}
