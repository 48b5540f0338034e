// Stands in for TELTATRO.CatapultVariableSetEditorKit: the variable set editor.
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultVariableSetEditorKit
{
    public class CatapultVariableSetEditor : Editor
    {
        public CatapultVariableSetEditor(CatapultProject project)
        {
        }
    }
}
