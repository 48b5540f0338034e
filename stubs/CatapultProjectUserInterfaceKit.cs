// Stands in for TELTATRO.CatapultProjectUserInterfaceKit: adding files to a project, copying files into one, and the project dialogs.
using System;
using System.IO;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectUserInterfaceKit
{
    public class ComputeGlobalConceptSetFileProgressDialog : ThreadProgressDialog
    {
        public ComputeGlobalConceptSetFileProgressDialog()
        {
            Text = "Computing Index Concepts...";
            BackgroundJob += (s, e) => Computer.Compute(ChangedFile);
        }

        public GlobalConceptSetComputer Computer { get; set; }
        public IUrl ChangedFile { get; set; }
    }

    // The user names the new file (and picks its type where the type list is enabled); it is created in the
    // type's folder, or in StartupSubfolder when that lies in the project.
    public class AddFileDialog : Dialog
    {
        private readonly CatapultProject mProject;

        public AddFileDialog(CatapultProject project)
        {
            mProject = project;
            Text = "Add File";
        }

        public bool OpenFile { get; set; }
        public CatapultFileType? InitialFileType { get; set; }
        public IUrl StartupSubfolder { get; set; }
        public bool EnableFileTypeDropDown { get; set; } = true;
        public IUrl OutUrl { get; private set; }

        protected override void OnLoad(EventArgs e)
        {
            if (EnableFileTypeDropDown)
                AddField("FileType", "File type:", (InitialFileType ?? CatapultFileType.HelpTopic).ToString());
            AddField("FileName", "File name:");
            base.OnLoad(e);
        }

        public override DialogResult Run(IWin32Window owner)
        {
            DialogResult res = base.Run(owner);
            if (res == DialogResult.OK && OpenFile)
                ((CatapultMdiEditor)TELTATRO.AppKit.Application.Shared.PrimaryMdiEditor).Open(OutUrl);
            return res;
        }

        protected internal override bool OnAccept()
        {
            CatapultFileType type = InitialFileType ?? CatapultFileType.HelpTopic;
            string name = Field("FileName").Trim();
            if (name.Length == 0 || (EnableFileTypeDropDown && !Enum.TryParse(Field("FileType"), true, out type)))
                return false;

            string extensions = CatapultProject.ExtensionOf(type);
            IUrl folder = StartupSubfolder != null && mProject.BaseUrl.IsPrefixOf(StartupSubfolder) ? StartupSubfolder.ToFolder() : mProject.FolderOf(type);
            IUrl url = new Url(folder, name);
            if (!url.HasExtensionIn(extensions))
                url = new Url(folder, name + "." + extensions.Split(';')[0]);
            if (url.DoesFileExist())
            {
                new UserAlert().ReportException(url.ToFileSystemPath() + "\n\nThis file already exists.");
                return false;
            }

            FileSystem.Shared.CreateDirectory(url.ToFolder());
            string title = url.NameWithoutExtension;
            if (type == CatapultFileType.HelpTopic)
                File.WriteAllText(url.ToFileSystemPath(), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<html><head><title>" + title + "</title></head><body><h1>" + title + "</h1></body></html>");
            else if (type == CatapultFileType.MicroContent)
                new MicroContentSet(mProject, url).Save();
            else
                File.WriteAllText(url.ToFileSystemPath(), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<" + type + " />");
            OutUrl = url;
            return true;
        }
    }

    public class CopyToProjectController
    {
        private readonly CatapultMdiEditor mEditor;

        public CopyToProjectController(CatapultMdiEditor editor, CatapultProject project)
        {
            mEditor = editor;
        }

        public bool CanCreateMapping { get; set; }

        public IUrl CopyToProjectContent(IUrl source, IUrl target, object refw)
        {
            try
            {
                FileSystem.Shared.CreateDirectory(target.ToFolder());
                if (!String.Equals(Path.GetFullPath(source.ToFileSystemPath()), Path.GetFullPath(target.ToFileSystemPath()), StringComparison.OrdinalIgnoreCase))
                    File.Copy(source.ToFileSystemPath(), target.ToFileSystemPath(), true);
                return target.ToUrl();
            }
            catch (Exception ex)
            {
                mEditor.UA.ReportException(CatapultMdiEditor.GetWriteFailedMessage(target.ToFileSystemPath(), ex.Message));
                return null;
            }
        }
    }

    public class CopyToSelectedProjectDialog : Dialog
    {
        public CopyToSelectedProjectDialog()
        {
            Text = "Copy To Project";
            AddField("ProjectFile", "Project file:");
        }

        public IUrl SourceUrl { get; set; }
        public IUrl TargetUrl { get; private set; }

        protected internal override bool OnAccept()
        {
            IUrl projectFile = new Url(Field("ProjectFile").Trim());
            if (!projectFile.IsLocalFile || !projectFile.HasExtensionIn(CatapultProject.Extension) || !projectFile.DoesFileExist())
            {
                new UserAlert().ReportException(projectFile.ToFileSystemPath() + "\n\nThis is not a project file.");
                return false;
            }

            TargetUrl = new Url(new CatapultProject(projectFile).ContentFolder, SourceUrl.GetFileNameAndExtension());
            FileSystem.Shared.CreateDirectory(TargetUrl.ToFolder());
            File.Copy(SourceUrl.ToFileSystemPath(), TargetUrl.ToFileSystemPath(), true);
            return true;
        }
    }

    // The help file to link to, its topic (the fragment) and the folder (in Content) that an outside file is copied to.
    public class SelectHelpFileDialog : Dialog
    {
        public SelectHelpFileDialog()
        {
            Text = "Link To Help File";
        }

        public IUrl EnteredUrl { get; set; }
        public string EnteredTopic { get; set; }
        public CatapultProject Project { get; set; }
        public bool CheckTopicLink { get; set; }
        public IUrl TargetUrl { get; private set; }
        public string Fragment { get; private set; }

        protected override void OnLoad(EventArgs e)
        {
            AddField("File", "Help file:", EnteredUrl?.ToFileSystemPath());
            AddField("Topic", "Topic:", EnteredTopic);
            AddField("Folder", "Copy into folder:");
            base.OnLoad(e);
        }

        public IUrl GetSelectedFile()
        {
            return new Url(Project.ContentFolder, Field("File").Trim());
        }

        protected internal override bool OnAccept()
        {
            if (Field("File").Trim().Length == 0 || (CheckTopicLink && !GetSelectedFile().DoesFileExist()))
                return false;

            string folder = Field("Folder").Trim();
            TargetUrl = folder.Length == 0 ? Project.ContentFolder : Project.ContentFolder.AddFolder(folder);
            Fragment = Field("Topic").Trim();
            return true;
        }
    }

    public class ProxyProviderController : IProxyProvider
    {
        public ProxyProviderController(CatapultMdiEditor editor, CatapultProject project)
        {
        }
    }
}
