// Stands in for TELTATRO.CatapultFrameImportUserInterfaceKit: the FrameMaker import wizard, which makes a new project from FrameMaker documents.
using TELTATRO.CatapultGettingStartedKit;

namespace TELTATRO.CatapultFrameImportUserInterfaceKit
{
    public class ImportWizardDialog : ProjectWizardDialog
    {
        public ImportWizardDialog(bool fromNew) : base("Import FrameMaker", "FrameMaker documents:")
        {
            FromNew = fromNew;
        }
    }
}
