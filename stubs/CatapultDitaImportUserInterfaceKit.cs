// Stands in for TELTATRO.CatapultDitaImportUserInterfaceKit: the DITA import wizard, which makes a new project from DITA files.
using TELTATRO.CatapultGettingStartedKit;

namespace TELTATRO.CatapultDitaImportUserInterfaceKit
{
    public class ImportWizardDialog : ProjectWizardDialog
    {
        public ImportWizardDialog(bool fromNew) : base("Import DITA", "DITA files:")
        {
            FromNew = fromNew;
        }
    }
}
