// Stands in for TELTATRO.CatapultContentExplorerKit: the lists of the project's content files that link dialogs choose from.
using System;
using System.Linq;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultContentExplorerKit
{
    // The content files that match the filter ("*.htm;*.html" or "htm;html"; "*" or "*.*" is every file),
    // each shown by its path in the content folder.
    public class CatapultContentSelector : ListBox, IContentSelectorControl
    {
        public CatapultContentSelector(CatapultProject project, Dialog dlg, string defaultFilter, bool showAllFiles, string allFilesFilter)
        {
            Name = "Files";
            Dock = DockStyle.Fill;
            string extensions = String.Join(";", ((showAllFiles ? allFilesFilter : defaultFilter) ?? "").Split(';').Select(e => e.Trim().TrimStart('*', '.')));
            foreach (Url url in FileSystem.Shared.CollectFiles(project.ContentFolder, "*", FileTreeOperation.Deep))
            {
                if (extensions.Trim(';').Length == 0 || url.HasExtensionIn(extensions))
                    Items.Add(url.ToRelative(project.ContentFolder).ToString());
            }
        }
    }

    public class SelectTopicCustomOpenFileDialog : Dialog
    {
        private readonly CatapultProject mProject;
        private readonly ListBox mTopics = new ListBox { Name = "Topics", Width = 440, Height = 220 };

        public SelectTopicCustomOpenFileDialog(CatapultProject project)
        {
            mProject = project;
            Text = "Select Topic";
            foreach (Url url in project.CollectContentFiles(project.ContentFolder, FileExtensions.XhtmlFile))
                mTopics.Items.Add(url.ToRelative(project.ContentFolder).ToString());
            FieldsPanel.Controls.Add(mTopics);
        }

        public bool MultiSelect
        {
            set { mTopics.SelectionMode = value ? SelectionMode.MultiExtended : SelectionMode.One; }
        }

        public IUrl SelectedFile { get; private set; }

        protected internal override bool OnAccept()
        {
            if (mTopics.SelectedItem == null)
                return false;

            SelectedFile = new Url(mProject.ContentFolder, (string)mTopics.SelectedItem);
            return true;
        }
    }
}
