// Stands in for TELTATRO.CatapultMarkdownImportUserInterfaceKit: the Markdown import window (WPF) and its view model.
using TELTATRO.CatapultGettingStartedKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.WpfKit.Extensions;

namespace TELTATRO.CatapultMarkdownImportUserInterfaceKit
{
    public class MarkdownImportWizardViewModel : ImportWizardViewModel
    {
        public MarkdownImportWizardViewModel(CatapultImportMarkdownFile file, PropertyBag properties, bool b1, bool fromNew, bool b2) : base(file.Files, file.ImportFolder, fromNew)
        {
        }
    }

    public class MarkdownImportWizardWindow : DialogWindow
    {
        public MarkdownImportWizardWindow(MarkdownImportWizardViewModel model)
        {
            this.BuildImport("Import Markdown Files", model);
        }
    }
}
