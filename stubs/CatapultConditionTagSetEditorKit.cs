// Stands in for TELTATRO.CatapultConditionTagSetEditorKit: the condition tag set editor.
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultConditionTagSetEditorKit
{
    public class CatapultConditionTagSetEditor : Editor
    {
        public CatapultConditionTagSetEditor(CatapultProject project)
        {
        }
    }
}
