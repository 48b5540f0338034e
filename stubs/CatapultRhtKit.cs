// Stands in for TELTATRO.CatapultRhtKit: the wizard that makes a new project from a CHM, HHP or RH project.
using TELTATRO.CatapultGettingStartedKit;

namespace TELTATRO.CatapultRhtKit
{
    public class ImportProjectWizardDialog : ProjectWizardDialog
    {
        public ImportProjectWizardDialog() : base("Import Project", "Source project file:")
        {
        }
    }
}
