// Stands in for TELTATRO.CssEditorKit: the stylesheet editor.
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CssEditorKit
{
    public class CssEditor : Editor
    {
        public static Editor CreateEditor(IUrl url)
        {
            return url.HasExtensionIn("css") ? new CssEditor() : null;
        }
    }
}
