// Stands in for TELTATRO.CatapultHtmlImportUserInterfaceKit: the HTML import wizard, which makes a new project from HTML files.
using TELTATRO.CatapultGettingStartedKit;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultHtmlImportUserInterfaceKit
{
    public class ImportWizardDialog : ProjectWizardDialog
    {
        public ImportWizardDialog(bool fromNew, bool b) : base("Import HTML", "HTML files or folders:")
        {
            FromNew = fromNew;
        }

        public CatapultProject Project { get; set; }
        public bool FileImportProject { get; set; }
        public bool SkipPasteCheck { get; set; }
    }
}
