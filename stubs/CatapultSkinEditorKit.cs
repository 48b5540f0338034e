// Stands in for TELTATRO.CatapultSkinEditorKit: the skin editor.
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultSkinEditorKit
{
    public class CatapultSkinEditor : Editor
    {
        public CatapultSkinEditor(CatapultProject project)
        {
        }
    }
}
