// Stands in for TELTATRO.XmlTableStyleEditorKit: the table style editor.
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlTableStyleKit;

namespace TELTATRO.XmlTableStyleEditorKit
{
    public class XmlTableStyleEditor : Editor
    {
        public static Editor CreateEditor(IUrl url)
        {
            return XmlTableStyle.IsTableStyle(url) ? new XmlTableStyleEditor() : null;
        }
    }
}
