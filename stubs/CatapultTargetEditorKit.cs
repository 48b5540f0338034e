// Stands in for TELTATRO.CatapultTargetEditorKit: the target editor, which opens at the part that the url's fragment names.
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultTargetEditorKit
{
    public class CatapultTargetEditor : Editor
    {
        public CatapultTargetEditor(CatapultProject project)
        {
        }

        public override void LoadUrl(IUrl url)
        {
            base.LoadUrl(url);
            if (!System.String.IsNullOrEmpty(url.PlainFragment))
                Text += " - " + url.PlainFragment;
        }
    }
}
