// Stands in for TELTATRO.CatapultProjectTemplateKit: the list of project templates that New Project can start from.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectTemplateKit
{
    public class ManageTemplatesDialog : Dialog
    {
        public ManageTemplatesDialog()
        {
            Text = "Manage Templates";
            var list = new ListBox { Name = "Templates", Dock = DockStyle.Fill };
            FieldsPanel.Controls.Add(list);

            CatapultProject project = ((CatapultMdiEditor)TELTATRO.AppKit.Application.Shared.PrimaryMdiEditor).Project;
            var folders = new UrlList { new Url(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CatapultMdiEditor", "Templates") + "/") };
            if (project != null)
                folders.Add(project.BaseUrl.AddFolder("Project/Templates").ToUrl());
            foreach (Url folder in folders)
                list.Items.AddRange(FileSystem.Shared.CollectFiles(folder, "*." + CatapultProject.Extension, FileTreeOperation.Deep).Select(u => u.ToFileSystemPath()).ToArray());
        }
    }
}
