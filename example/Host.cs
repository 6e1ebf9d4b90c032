using System;

namespace Host
{
    /// <summary>
    /// Does the host program's part: creates the subassembly by its name and calls each member
    /// named on the command line, in order.
    /// </summary>
    static class Program
    {
        static void Main(String[] args)
        {
            Type subassemblyType = Type.GetType("Subassembly.RStO12_Tafel_5_V2020_1, Subassembly", true);
            object subassembly = Activator.CreateInstance(subassemblyType);
            foreach (String member in args)
            {
                subassemblyType.GetMethod(member).Invoke(subassembly, null);
            }
        }
    }
}
