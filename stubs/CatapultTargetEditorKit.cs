// Stands in for TELTATRO.CatapultTargetEditorKit: the target editor, which opens at the part that the url's fragment names.
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultTargetEditorKit
{
    public class CatapultTargetEditor : Editor
    {
        public CatapultTargetEditor(CatapultProject project)
        {
        }

        public override void GoTo(string part)
        {
            Text = FileUrl.GetFileNameAndExtension() + " - " + part;
        }
    }
}
