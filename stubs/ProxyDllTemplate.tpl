// Stand-in for the host program's proxy template (the host is not rebuilt): each member prints its name and what the template was filled with.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        private const String Filled = "%SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%";

        public void Draw() { Console.WriteLine("Draw " + Filled); }

        public void GetLogicalNames() { Console.WriteLine("GetLogicalNames " + Filled); }

        public void GetInputParameters() { Console.WriteLine("GetInputParameters " + Filled); }

        public void GetOutputParameters() { Console.WriteLine("GetOutputParameters " + Filled); }
    }
}
