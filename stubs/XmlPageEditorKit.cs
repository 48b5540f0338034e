// Stands in for TELTATRO.XmlPageEditorKit: the page layout editor and the page properties dialog.
using System.Linq;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlPageEditorKit
{
    // A field per page property of the bag; OK keeps the values that the user changed.
    public class XmlPageDialog : Dialog
    {
        public XmlPageDialog()
        {
            Text = "Page Properties";
        }

        protected override void OnLoad(System.EventArgs e)
        {
            foreach (PropertyPath path in PropertyBag)
                AddField(path.Name, path.Name + ":", PropertyBag[path]?.ToString());
            base.OnLoad(e);
        }

        protected internal override bool OnAccept()
        {
            NewPropertyBag = new PropertyBag();
            foreach (PropertyPath path in PropertyBag.Where(p => Field(p.Name) != (PropertyBag[p]?.ToString() ?? "")))
                NewPropertyBag[path] = Field(path.Name);
            return true;
        }

        public void SaveToPropertyBag(PropertyBag bag)
        {
            bag.Include(NewPropertyBag);
        }
    }

    public class XmlPageEditor : Editor
    {
        public static Editor CreateEditor(IUrl url)
        {
            return url.HasExtensionIn(FileExtensions.PageLayout) ? new XmlPageEditor() : null;
        }
    }
}
