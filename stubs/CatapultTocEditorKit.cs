// Stands in for TELTATRO.CatapultTocEditorKit: the TOC editor.
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultTocEditorKit
{
    public class CatapultTocEditor : Editor
    {
        public CatapultTocEditor(CatapultProject project)
        {
        }
    }
}
