// Stands in for TELTATRO.CatapultMsWordImportUserInterfaceKit: the Word import window (WPF) and its view model.
using TELTATRO.CatapultGettingStartedKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.WpfKit.Extensions;

namespace TELTATRO.CatapultMsWordImportUserInterfaceKit
{
    /// <summary>
    /// The view model uses only the file's list, folder and fromNew.
    /// </summary>
    public class WordImportWizardViewModel : ImportWizardViewModel
    {
        public WordImportWizardViewModel(CatapultImportWordFile file, PropertyBag properties, bool b1, bool fromNew, bool b2) : base(file.Files, file.ImportFolder, fromNew)
        {
        }
    }

    public class WordImportWizardWindow : DialogWindow
    {
        public WordImportWizardWindow(WordImportWizardViewModel model)
        {
            this.BuildImport("Import Word Documents", model);
        }
    }
}
