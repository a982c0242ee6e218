using System;
using System.Collections.Generic;
using LANNOLOR.FloodWorkbenchEditor.Data;
using LANNOLOR.HazardMapping.Data;

namespace LANNOLOR.HazardMapping.Example
{
    /// <summary>
    /// Does the workbench's part: creates the tool, opens a tool file, names the views the host
    /// would show, validates the settings and saves them.
    /// Usage: dotnet run --project example -- [input.pfs] output.pfs
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("Usage: dotnet run --project example -- [input.pfs] output.pfs");
                return 2;
            }

            HazardMappingPfs tool = new HazardMappingPfs(new RootPfs());
            if (args.Length == 2)
            {
                tool.Load(args[0]);
            }

            Console.WriteLine("Tool: " + tool.ToolTitle);
            Console.WriteLine("Dialog: " + tool.GetDlgRuntimeClassName(0));
            Console.WriteLine("Property view: " + tool.GetPropertyViewRuntimeClassName(0));

            List<string> messages = new List<string>();
            tool.ValidateData(tool.SectionName, messages, 0);
            messages.AddRange(tool.Errors);
            foreach (string message in messages)
            {
                Console.WriteLine(message);
            }

            tool.Save(args[args.Length - 1]);
            return 0;
        }
    }
}
