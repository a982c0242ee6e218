// Stand-in for the flood workbench editor's data framework, which can't be had here: the
// controller that the workbench creates a tool with. It holds nothing that the tools use.
namespace LANNOLOR.FloodWorkbenchEditor.Data
{
    /// <summary>
    /// The workbench controller that each tool is created with.
    /// </summary>
    public class RootPfs
    {
    }
}
