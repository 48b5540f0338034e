// Stands in for TELTATRO.CatapultMarkdownImportUserInterfaceKit: the Markdown import window (WPF) and its view model.
using System;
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

    public class MarkdownImportWizardWindow : System.Windows.Window, IDisposable
    {
        public MarkdownImportWizardWindow(MarkdownImportWizardViewModel model)
        {
            this.BuildImport("Import Markdown Files", model);
        }

        // ShowDialog has closed the window by then; it holds nothing else to release.
        public void Dispose()
        {
        }
    }
}
