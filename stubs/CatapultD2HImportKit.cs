// Stands in for TELTATRO.CatapultD2HImportKit: the wizard that makes a new project from a Doc-To-Help project.
using TELTATRO.CatapultGettingStartedKit;

namespace TELTATRO.CatapultD2HImportKit
{
    public class DocToHelpImportWizardDialog : ProjectWizardDialog
    {
        public DocToHelpImportWizardDialog() : base("Import Doc-To-Help Project", "Doc-To-Help project file:")
        {
        }
    }
}
