/*
 * Script lines as read from scenario.txt; IsScript gives the index of the first line matching an
 * event and command, or -1.
 */
using System.Collections.Generic;

namespace RPGView
{
    public class Script
    {
        public List<string[]> lines = new List<string[]>();   // event, command, argument

        public int IsScript(string ev, string command)
        {
            return lines.FindIndex(l => l[0] == ev && l[1] == command);
        }
    }
}
