// Stands in for TELTATRO.CatapultConfluenceImportUserInterfaceKit: the Confluence import window (WPF) and its view model.
using TELTATRO.CatapultGettingStartedKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.WpfKit.Extensions;

namespace TELTATRO.CatapultConfluenceImportUserInterfaceKit
{
    public class ConfluenceImportWizardViewModel : ImportWizardViewModel
    {
        public ConfluenceImportWizardViewModel(CatapultImportConfluenceFile file, PropertyBag properties, bool b1, bool fromNew, bool b2) : base(null, null, fromNew)
        {
        }
    }

    public class ConfluenceImportWizardWindow : DialogWindow
    {
        public ConfluenceImportWizardWindow(ConfluenceImportWizardViewModel model)
        {
            this.BuildImport("Import Confluence Space", model);
        }
    }
}
