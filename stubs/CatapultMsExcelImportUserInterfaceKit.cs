// Stands in for TELTATRO.CatapultMsExcelImportUserInterfaceKit: the Excel import wizard, which makes a new project from Excel workbooks.
using TELTATRO.CatapultGettingStartedKit;

namespace TELTATRO.CatapultMsExcelImportUserInterfaceKit
{
    public class ImportWizardDialog : ProjectWizardDialog
    {
        public ImportWizardDialog(bool fromNew) : base("Import Excel", "Excel workbooks:")
        {
            FromNew = fromNew;
        }
    }
}
