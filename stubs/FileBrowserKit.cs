// Stands in for TELTATRO.FileBrowserKit: the save dialog that picks a file name inside the project.
using System.IO;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.FileBrowserKit
{
    // A bare name is taken in InitialDirectory and given the filter's first extension; FileName is then the full path.
    public class CustomSaveFileDialog : Dialog
    {
        private string mExtension;

        public CustomSaveFileDialog(ProjectRfs rfs)
        {
            AddField("FileName", "File name:");
        }

        public string InitialDirectory { get; set; }
        public string TopDirectory { get; set; }
        public bool DisplayFolders { get; set; }
        public bool CanDrag { get; set; }
        public int FilterIndex { get; set; }

        public string FileName
        {
            get { return Field("FileName"); }
            set { Controls.Find("FileName", true)[0].Text = value; }
        }

        public void AddFilterExtensionList(string name, string extensions)
        {
            if (mExtension == null)
                mExtension = extensions.Split(';')[0];
        }

        protected internal override bool OnAccept()
        {
            if (FileName.Trim().Length == 0)
                return false;

            if (!Path.IsPathRooted(FileName))
                FileName = Path.Combine(InitialDirectory ?? "", FileName.Trim());
            if (mExtension != null && !Path.HasExtension(FileName))
                FileName += "." + mExtension;
            return true;
        }
    }
}
