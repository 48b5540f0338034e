// Stands in for TELTATRO.CatapultProjectImportUserInterfaceKit: the wizard that makes a new project from another project.
using System;
using TELTATRO.CatapultGettingStartedKit;

namespace TELTATRO.CatapultProjectImportUserInterfaceKit
{
    public class ImportWizardDialog : ProjectWizardDialog
    {
        public ImportWizardDialog() : base("Import Project", "Project file to import:", true)
        {
        }

        // A project file given by the command is the one to import.
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (NewProjectFileUrl != null)
                SetSource(NewProjectFileUrl.ToUrlList());
        }
    }
}
