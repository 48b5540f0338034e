// Stands in for TELTATRO.CatapultDestinationEditorKit: the publishing destination editor.
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultDestinationEditorKit
{
    public class CatapultDestinationEditor : Editor
    {
        public CatapultDestinationEditor(CatapultProject project)
        {
        }
    }
}
