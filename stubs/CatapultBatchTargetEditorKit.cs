// Stands in for TELTATRO.CatapultBatchTargetEditorKit: the batch target editor.
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultBatchTargetEditorKit
{
    public class CatapultBatchTargetEditor : Editor
    {
        public CatapultBatchTargetEditor(CatapultProject project)
        {
        }
    }
}
