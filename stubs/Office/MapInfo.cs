// Stand-in for MapInfo Professional's COM application: keeps Visible and records the MapBasic statements given to Do.
using System.Collections.Generic;

namespace MapInfo
{
    public class MapInfoApplication
    {
        public bool Visible { get; set; }
        public List<string> Statements { get; } = new List<string>();
        public void Do(string command) => Statements.Add(command);
    }
}
