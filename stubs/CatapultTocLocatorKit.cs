// Stands in for TELTATRO.CatapultTocLocatorKit: the controller that locates topics in the project's TOCs.
using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorKit;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultTocLocatorKit
{
    public class LocatorController : IResponder
    {
        public LocatorController(object first, CatapultMdiEditor editor)
        {
        }

        public CatapultProject Project { get; set; }

        public bool OnCommand(CommandContext cc)
        {
            return false;
        }
    }
}
