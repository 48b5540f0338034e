// Stands in for TELTATRO.CatapultGettingStartedKit: the new-project and source-control wizards, and what every import wizard shares.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultGettingStartedKit
{
    // The user names the source (where there is one), the new project and its parent folder. OK makes the project
    // and, in place of a converter, copies the source documents into its content folder.
    public class ProjectWizardDialog : Dialog
    {
        private readonly bool mHasSource;
        private readonly bool mSourceIsProject;

        public ProjectWizardDialog(string title, string sourceLabel, bool sourceIsProject = false)
        {
            Text = title;
            mHasSource = sourceLabel != null;
            mSourceIsProject = sourceIsProject;
            if (mHasSource)
                AddField("Source", sourceLabel);
            AddField("ProjectName", "Project name:");
            AddField("ParentFolder", "Parent folder:", Url.UserDocumentsPath.ToFileSystemPath());
        }

        public IUrl NewProjectFileUrl { get; set; }
        public IUrl ProjectFile { get { return NewProjectFileUrl; } }
        public string ProjectFilter { set { Text += " (" + value + ")"; } }
        public IUrl StartupUrl { set { SetSource(value.ToUrlList()); } }
        public UrlList DroppedUrls { set { SetSource(value); } }
        protected IUrl Template { get; set; }

        // False: the documents go into the open project, where there is one, rather than into a new project.
        protected bool FromNew { get; set; } = true;

        protected void SetSource(UrlList urls)
        {
            FieldsPanel.Controls["Source"].Text = String.Join(";", urls.Select(u => u.ToFileSystemPath()));
            FieldsPanel.Controls["ProjectName"].Text = urls[0].NameWithoutExtension;
        }

        protected internal override bool OnAccept()
        {
            string[] sources = mHasSource ? Field("Source").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            NewProjectFileUrl = FromNew ? null : ImportIntoOpenProject(sources, null);
            if (NewProjectFileUrl != null)
                return true;
            if (mSourceIsProject)
            {
                Template = sources.Length == 0 ? null : FindProjectFile(sources[0]);
                if (Template == null)
                {
                    new UserAlert().ReportWarning("The source holds no project.");
                    return false;
                }
                sources = new string[0];
            }
            NewProjectFileUrl = CreateProject(Field("ParentFolder"), Field("ProjectName"), Template, sources, null);
            return NewProjectFileUrl != null;
        }

        private static IUrl FindProjectFile(string source)
        {
            if (File.Exists(source))
                return new Url(source);
            return FileSystem.Shared.CollectFiles(new Url(source), "*." + CatapultProject.Extension).FirstOrDefault();
        }

        public static IUrl CreateProject(string parentFolder, string name, IUrl template, IEnumerable<string> sources, string importFolder)
        {
            name = name.Trim();
            if (name == "" || !Directory.Exists(parentFolder) || Directory.Exists(Path.Combine(parentFolder, name))
                || (template != null && !template.DoesFileExist()) || AnyMissing(sources))
            {
                new UserAlert().ReportWarning("Enter a new project name and an existing parent folder, template and source documents.");
                return null;
            }

            IUrl projectFile = CatapultProject.Create(new Url(Path.GetFullPath(parentFolder).TrimEnd('/', '\\') + "/"), name, template);
            CopyInto(new CatapultProject(projectFile), sources, importFolder);
            return projectFile;
        }

        // The open project's file once the sources are copied into it; null with no project open or a source missing.
        public static IUrl ImportIntoOpenProject(IEnumerable<string> sources, string importFolder)
        {
            CatapultProject project = ((CatapultMdiEditor)Application.Shared.PrimaryMdiEditor).Project;
            if (project == null || AnyMissing(sources))
                return null;
            CopyInto(project, sources, importFolder);
            return FileSystem.Shared.CollectFiles(project.BaseUrl, "*." + CatapultProject.Extension)[0];
        }

        private static bool AnyMissing(IEnumerable<string> sources)
        {
            return sources.Any(s => !File.Exists(s) && !Directory.Exists(s));
        }

        private static void CopyInto(CatapultProject project, IEnumerable<string> sources, string importFolder)
        {
            string content = Path.Combine(project.ContentFolder.ToFileSystemPath(), importFolder ?? "");
            Directory.CreateDirectory(content);
            foreach (string source in sources)
                Copy(source, content);
        }

        private static void Copy(string source, string folder)
        {
            string target = Path.Combine(folder, Path.GetFileName(source.TrimEnd('/', '\\')));
            if (File.Exists(source))
            {
                File.Copy(source, target, true);
                return;
            }
            Directory.CreateDirectory(target);
            foreach (string entry in Directory.GetFileSystemEntries(source))
                Copy(entry, target);
        }
    }

    // What the WPF import windows show and do: the same fields and the same plain import as ProjectWizardDialog.
    public class ImportWizardViewModel
    {
        private readonly bool mFromNew;

        public ImportWizardViewModel(UrlList files, string importFolder, bool fromNew)
        {
            mFromNew = fromNew;
            Source = files == null ? "" : String.Join(";", files.Select(u => u.ToFileSystemPath()));
            ImportFolder = importFolder;
            ParentFolder = Url.UserDocumentsPath.ToFileSystemPath();
        }

        public string Source { get; set; }
        public string ProjectName { get; set; }
        public string ParentFolder { get; set; }
        public string ImportFolder { get; private set; }

        // The handlers leave opening the new project to the window.
        public bool Accept()
        {
            string[] sources = Source.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            IUrl projectFile = (mFromNew ? null : ProjectWizardDialog.ImportIntoOpenProject(sources, ImportFolder)) ?? ProjectWizardDialog.CreateProject(ParentFolder, ProjectName ?? "", null, sources, ImportFolder);
            if (projectFile == null)
                return false;
            ((CatapultMdiEditor)Application.Shared.PrimaryMdiEditor).Open(projectFile);
            return true;
        }
    }

    public class NewProjectWizardDialog : ProjectWizardDialog
    {
        public NewProjectWizardDialog() : base("New Project", null)
        {
            AddField("Template", "Template project file (optional):");
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            FieldsPanel.Controls["Template"].Text = (PropertyBag["attribute_Template"] as IUrl)?.ToFileSystemPath() ?? "";
        }

        protected internal override bool OnAccept()
        {
            string template = Field("Template").Trim();
            Template = template == "" ? null : new Url(template);
            if (!base.OnAccept())
                return false;
            ((CatapultMdiEditor)Application.Shared.PrimaryMdiEditor).Open(NewProjectFileUrl);
            return true;
        }
    }

    // The repository is a folder (or project file) that the source-control client has fetched; the new project is made from it.
    public class ImportFromSourceControlWizardDialog : ProjectWizardDialog
    {
        public ImportFromSourceControlWizardDialog() : base("Import Project From Source Control", "Repository folder:", true)
        {
        }
    }
}
