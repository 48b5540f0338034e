// Stands in for TELTATRO.CatapultGlossaryEditorKit: the glossary editor.
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultGlossaryEditorKit
{
    public class CatapultGlossaryEditor : Editor
    {
        public CatapultGlossaryEditor(CatapultProject project)
        {
        }
    }
}
