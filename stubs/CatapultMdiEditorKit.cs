// Stands in for TELTATRO.CatapultMdiEditorKit: the base of the main window, an MDI container with its menus and panes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlEditorKit;

namespace TELTATRO.CatapultMdiEditorKit
{
    public interface IProjectTool
    {
        void OpenTool(CatapultProject project);
    }

    public class CatapultMdiEditor : MdiRootEditor, IResponder
    {
        private readonly MenuStrip mMenu = new MenuStrip { Name = "MainMenu" };
        private System.IO.FileSystemWatcher mWatcher;
        private bool mChangePending;

        public CatapultMdiEditor()
        {
            IsMdiContainer = true;
            Text = "Catapult";
            Size = new Size(1100, 750);
            MainMenuStrip = mMenu;
            Controls.Add(mMenu);

            AddMenu("File",
                Item("New Project", new TELTATRO.CatapultMdiEditorApi.FileNewProjectCommand()),
                Item("Open...", new FileOpenCommand()),
                Item("Add FrameMaker Document For Import...", new FileAddFrameMakerImportDocumentCommand()),
                Item("Add HTML Document For Import...", new FileAddHtmlImportDocumentCommand()),
                Item("Publish Target", new TargetPublishCommand()),
                Item("Import", null,
                    Item("New Project From CHM...", new FileImportProjectFromCHMCommand()),
                    Item("New Project From HHP...", new FileImportProjectFromHHPCommand()),
                    Item("New Project From RH Project...", new FileImportProjectFromRHCommand()),
                    Item("New Project From Doc-To-Help...", new FileImportProjectFromDocToHelpCommand()),
                    Item("New Project From Source Control...", new FileImportProjectFromSourceControlCommand()),
                    Item("Confluence (New)...", new FileImportProjectNewFromConfluenceCommand()),
                    Item("Confluence...", new FileImportProjectFromConfluenceCommand()),
                    Item("Markdown (New)...", new FileImportProjectNewFromMarkdownCommand()),
                    Item("Markdown...", new FileImportProjectFromMarkdownCommand()),
                    Item("Word (New)...", new FileImportProjectNewFromWordCommand()),
                    Item("Word...", new FileImportProjectFromWordCommand()),
                    Item("Excel (New)...", new FileImportProjectNewFromExcelCommand()),
                    Item("Excel...", new FileImportProjectFromExcelCommand()),
                    Item("FrameMaker (New)...", new FileImportProjectNewFromFrameCommand()),
                    Item("FrameMaker...", new FileImportProjectFromFrameCommand()),
                    Item("DITA (New)...", new FileImportProjectNewFromDitaCommand()),
                    Item("DITA...", new FileImportProjectFromDitaCommand()),
                    Item("HTML (New)...", new FileImportProjectNewFromHtmlCommand()),
                    Item("HTML...", new FileImportProjectFromHtmlCommand()),
                    Item("Project...", new FileImportProjectFromFlareCommand())));
            AddMenu("Project",
                Item("Assign Target Destinations", new ProjectAssignTargetDesinationsCommand()),
                Item("New Capture In This Folder...", new ProjectNewCaptureInThisFolderCommand()),
                Item("Rebuild Captures In This Folder", new ProjectRebuildCapturesInThisFolderCommand()));
            AddMenu("Tools",
                Item("Launch Mimic", new ToolsLaunchMimicCommand()),
                Item("Launch Echo", new ToolsLaunchEchoCommand()),
                Item("Launch Capture", new ToolsLaunchCaptureCommand()),
                Item("Manage Templates...", new ToolsManageTemplatesCommand()),
                Item("Text Analysis", new ToolsTextAnalysisPaneCommand()));
            AddMenu("View",
                Item("Local Formatting", new ViewPaneCommand { DefaultArgument = "LocalFormatting" }),
                Item("Concept Window", new ViewPaneCommand { DefaultArgument = "ConceptWindow" }));
            mMenu.Items.Add(Item("Table Style", new MenuTableStyleCommand(), NoItems()));
        }

        public bool SupportsReviews { get { return true; } }
        public List<IResponder> ResponderControllers { get; } = new List<IResponder>();
        public AppExecContext ExecContext { get; } = new AppExecContext();
        public CatapultProject Project { get; private set; }
        public ISourceControlProvider SourceControlProvider { get { return Project?.SourceControlProvider; } }
        public UserAlert UA { get; } = new UserAlert();
        public MdiRootEditor RootEditor { get { return this; } }
        public StartPageViewModel CommonViewModel { get; } = new StartPageViewModel();
        public int DisableFileSystemEvents { get; set; }
        public IPaneDock PaneDock { get; } = new PaneDock();
        public List<IProjectTool> Tools { get; } = new List<IProjectTool>();

        public virtual void Init()
        {
            TELTATRO.AppKit.Application.Shared.PrimaryMdiEditor = this;
            LoadPaneView(PaneDock.InstallPane(new Pane { Name = "StartPage", Dock = DockStyle.Left }));
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            OnAfterRootEditorLaunched();
        }

        protected virtual void OnAfterRootEditorLaunched()
        {
        }

        // Menus: each item carries its command; opening a menu updates its items through OnCommand.
        private ToolStripMenuItem Item(string text, Command command, params ToolStripMenuItem[] children)
        {
            var item = new ToolStripMenuItem(text) { Tag = command };
            item.DropDownItems.AddRange(children);
            if (command != null && children.Length == 0)
                item.Click += (s, e) => OnCommand(new CommandContext(command, MenuArgument(command), false));
            item.DropDownOpening += (s, e) => UpdateMenuItems(item);
            return item;
        }

        // Stands in a menu whose items are loaded when it opens, while it has none, so that it still opens.
        private static ToolStripMenuItem NoItems()
        {
            return new ToolStripMenuItem("(none)") { Enabled = false };
        }

        private void AddMenu(string text, params ToolStripMenuItem[] items)
        {
            mMenu.Items.Add(Item(text, null, items));
        }

        private void UpdateMenuItems(ToolStripMenuItem menu)
        {
            if (menu.Tag is Command command)
            {
                var cc = new CommandContext(command, null, true) { LoadNewItems = true };
                OnCommand(cc);
                if (cc.Items != null)
                {
                    menu.DropDownItems.Clear();
                    foreach (Command itemCommand in cc.Items)
                        menu.DropDownItems.Add(Item(itemCommand.ToString(), itemCommand));
                    if (cc.Items.Count == 0)
                        menu.DropDownItems.Add(NoItems());
                }
            }

            foreach (ToolStripMenuItem item in menu.DropDownItems.OfType<ToolStripMenuItem>().Where(i => i.Tag is Command))
            {
                var cc = new CommandContext((Command)item.Tag, MenuArgument((Command)item.Tag), true);
                // Under Mono a handler whose body needs WPF can't be entered: its item is disabled.
                try
                {
                    OnCommand(cc);
                }
                catch (Exception ex) when (ex is System.IO.FileNotFoundException || ex is TypeLoadException)
                {
                    cc.Enabled = false;
                }
                item.Enabled = cc.Enabled;
                item.Checked = cc.Checked;
            }
        }

        // Assign Target Destinations and Publish Target work on the target in front.
        private object MenuArgument(Command command)
        {
            IUrl active = FindActiveContainedEditor()?.FileUrl;
            if (command is ProjectAssignTargetDesinationsCommand || command is TargetPublishCommand)
                return active != null && active.HasExtensionIn(CatapultTargetFile.ExtensionList) ? active : null;
            return null;
        }

        public virtual bool OnCommand(CommandContext cc)
        {
            if (cc.Command is FileOpenCommand)
                return OnFileOpenCommand(cc);

            if (cc.Command is FileOpenThisFileCommand)
            {
                if (!cc.InUpdate && cc.Argument is IUrl)
                    Open((IUrl)cc.Argument);
                return true;
            }

            if (cc.Command is FileAddFrameMakerImportDocumentCommand || cc.Command is FileAddHtmlImportDocumentCommand)
                return OnAddImportDocumentCommand(cc);

            // A pane's item installs the pane that it names, once.
            if (cc.Command is ViewPaneCommand)
            {
                var name = (string)cc.Command.DefaultArgument;
                cc.Checked = PaneDock.FindPane(name) != null;
                if (!cc.InUpdate && !cc.Checked)
                    LoadPaneView(PaneDock.InstallPane(new Pane { Name = name, Dock = DockStyle.Right }));
                return true;
            }

            if (cc.Command is TargetPublishCommand)
            {
                cc.Enabled = cc.Argument is IUrl && Project != null;
                if (!cc.InUpdate && cc.Enabled)
                    PublishTarget(new CatapultTargetFile((IUrl)cc.Argument));
                return true;
            }

            // A command without a branch above runs through its On<Name> method, where the editor has one.
            var handler = GetType().GetMethod("On" + cc.Command.GetType().Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(CommandContext) }, null);
            if (handler != null && handler.ReturnType == typeof(bool))
                return (bool)handler.Invoke(this, new object[] { cc });

            foreach (IResponder responder in ResponderControllers)
            {
                if (responder.OnCommand(cc))
                    return true;
            }
            return false;
        }

        private bool OnFileOpenCommand(CommandContext cc)
        {
            if (cc.InUpdate)
                return true;

            using (var dlg = new OpenFileDialog())
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    Open(new Url(dlg.FileName));
            }
            return true;
        }

        private bool OnAddImportDocumentCommand(CommandContext cc)
        {
            bool frame = cc.Command is FileAddFrameMakerImportDocumentCommand;
            cc.Enabled = Project != null;
            if (cc.InUpdate || Project == null)
                return true;

            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = "Documents|*." + (frame ? CatapultImportFrameFile.ExtensionList : "htm;*.html").Replace(";", ";*.");
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return true;

                if (frame)
                    AddFrameMakerImportDocument(new Url(dlg.FileName));
                else
                    AddHtmlImportDocument(new Url(dlg.FileName));
            }
            return true;
        }

        public bool Open(IUrl url)
        {
            if (url.HasExtensionIn(CatapultProject.Extension))
            {
                Project = new CatapultProject(url);
                Text = "Catapult - " + url.GetFileName();
                WatchProjectFiles();
                return true;
            }

            IUrl converted = OpenConvertedUrl(url);
            return converted != null && OpenContainedEditor(converted, true) != null;
        }

        // Changes to the project's content reach UpdateAlinkCacheIfOpen, once for those before it ends, unless disabled then.
        private void WatchProjectFiles()
        {
            mWatcher?.Dispose();
            mWatcher = new System.IO.FileSystemWatcher(Project.BaseUrl.ToFileSystemPath()) { IncludeSubdirectories = true };
            System.IO.FileSystemEventHandler changed = (s, e) =>
            {
                if (IsHandleCreated && !mChangePending && Project.ContentFolder.IsPrefixOf(new Url(e.FullPath)))
                {
                    mChangePending = true;
                    BeginInvoke((Action)(() => { if (DisableFileSystemEvents == 0) UpdateAlinkCacheIfOpen(); mChangePending = false; }));
                }
            };
            mWatcher.Changed += changed;
            mWatcher.Created += changed;
            mWatcher.Deleted += changed;
            mWatcher.EnableRaisingEvents = true;
        }

        // An editor reports each file that it saved; the watcher's event for that write is passed over.
        public void FileSaved(IUrl url)
        {
            DisableFileSystemEvents++;
            UpdateAlinkCacheIfOpen(url);
            DisableFileSystemEvents--;
        }

        protected virtual void UpdateAlinkCacheIfOpen(IUrl file)
        {
        }

        protected virtual void UpdateAlinkCacheIfOpen()
        {
        }

        public Editor OpenContainedEditor(IUrl url, bool activate)
        {
            Editor editor = FindContainedEditorWithOpenAsCheck(url);
            if (editor == null)
            {
                editor = NewContainedEditor(url);
                if (editor == null)
                    return null;

                if (!String.IsNullOrEmpty(url.OpenAs))
                    editor.OpenAs = url.OpenAs;
                editor.MdiParent = this;
                editor.LoadUrl(url);
                editor.Show();
            }

            if (!String.IsNullOrEmpty(url.PlainFragment))
                editor.GoTo(url.PlainFragment);
            if (activate)
                editor.BringEditorToFront(true);
            return editor;
        }

        protected virtual IUrl OpenConvertedUrl(IUrl url)
        {
            return url;
        }

        protected virtual Editor NewContainedEditor(IUrl url)
        {
            if (url.HasExtensionIn(CatapultProject.ExtensionOf(CatapultFileType.Skin)))
                return new TELTATRO.CatapultSkinEditorKit.CatapultSkinEditor(Project);
            return XmlEditor.CreateEditor(url) ?? new Editor();
        }

        protected virtual bool PublishTarget(CatapultTargetFile file)
        {
            return false;
        }

        protected virtual void AddFrameMakerImportDocument(IUrl url)
        {
        }

        protected virtual void AddHtmlImportDocument(IUrl url)
        {
        }

        public Editor FindActiveContainedEditor()
        {
            return ActiveMdiChild as Editor;
        }

        public Editor FindContainedEditorWithOpenAsCheck(IUrl url)
        {
            return MdiChildren.OfType<Editor>().FirstOrDefault(e => e.FileUrl != null && e.FileUrl.ToString() == url.ToString()
                && (String.IsNullOrEmpty(url.OpenAs) || e.OpenAs == url.OpenAs));
        }

        public bool SaveAndCloseContainedEditors(SaveAndClose mode, bool b1, bool b2, string extensions, object x, out DialogResult result)
        {
            result = DialogResult.OK;
            foreach (Editor editor in MdiChildren.OfType<Editor>().Where(e => e.FileUrl != null && e.FileUrl.HasExtensionIn(extensions)).ToList())
            {
                if (editor is XmlEditor xmlEditor && xmlEditor.Modified > 0)
                    xmlEditor.RunSaveCommand();
                editor.Close();
            }
            return true;
        }

        public DialogAllResult TryCheckOut(UrlList urls, CheckOutAction action)
        {
            return SourceControlProvider?.CheckOut(urls) ?? DialogAllResult.OK;
        }

        public void WaitForContentAnalyzerDatabase(bool b)
        {
            Project?.ContentAnalyzer.Refresh();
        }

        public static string GetWriteFailedMessage(string path, string error)
        {
            return String.Format("Could not write the file {0}.\n\n{1}", path, error);
        }

        public object TryGetProperty(PropertyPath path)
        {
            return Project?.Properties[path];
        }

        public bool CheckFrameMakerInstalled(bool silent)
        {
            string program = Registry.Shared.GetString("FrameMaker");
            if (!String.IsNullOrEmpty(program) && System.IO.File.Exists(program))
                return true;

            if (!silent)
                UA.ReportException("FrameMaker is not installed.");
            return false;
        }

        public CatapultProject GetCurrentProject()
        {
            return Project;
        }

        public static IWin32Window GetParentWindow(object editor)
        {
            return editor as IWin32Window;
        }

        public IPaneView FindPaneView(string name)
        {
            return PaneDock.FindPane(name)?.View as IPaneView;
        }

        public IProjectTool FindTool(string name)
        {
            return Tools.FirstOrDefault(t => (t as Control)?.Name == name);
        }

        public void LoadPaneView(Pane pane)
        {
            Control view = (Control)NewPaneView(pane);
            view.Name = pane.Name;
            view.Dock = pane.Dock;
            view.Width = 260;
            pane.View = view;
            Controls.Add(view);
            // The menu bar docks first, so it spans the whole window above the panes.
            mMenu.SendToBack();
        }

        protected virtual IPaneView NewPaneView(Pane pane)
        {
            if (pane.Name != "StartPage")
                return new DummyPaneView();

            IPaneView view = NewStartPaneView(pane);
            AddStartPageHomeItems();
            ((StartPageView)view).Fill(CommonViewModel, this);
            return view;
        }

        protected virtual IPaneView NewStartPaneView(Pane pane)
        {
            return new StartPageView();
        }

        protected virtual void AddStartPageHomeItems()
        {
        }

        public void UpdatedGlobalConceptSetFile(CatapultGlobalConceptSetFile file)
        {
            new ComputeGlobalConceptSetFileProgressDialog { Computer = new GlobalConceptSetComputer(file) }.Run(this);
        }

        public void UpdateAlinkCache(object file)
        {
            if (Project == null)
                return;

            new ComputeGlobalConceptSetFileProgressDialog { Computer = new GlobalConceptSetComputer(Project.GlobalConceptSetFile), ChangedFile = file as IUrl }.Run(this);
        }

        public IUrl RunAddMicroContentDialog(bool openFile)
        {
            if (Project == null)
                return null;

            using (var dlg = new AddFileDialog(Project))
            {
                dlg.OpenFile = openFile;
                dlg.InitialFileType = CatapultFileType.MicroContent;
                return dlg.Run(this) == DialogResult.OK ? dlg.OutUrl : null;
            }
        }
    }

    public class StartPageView : FlowLayoutPanel, IPaneView
    {
        public StartPageView()
        {
            FlowDirection = FlowDirection.TopDown;
            WrapContents = false;
            AutoScroll = true;
        }

        public void Fill(StartPageViewModel model, CatapultMdiEditor editor)
        {
            foreach (SlideshowItemData item in model.GettingStartedGallery.GalleryItemDataCollection.Concat(model.StartPageHomeGallery.GalleryItemDataCollection))
            {
                if (item.Image != null && System.IO.File.Exists(item.Image))
                    Controls.Add(new PictureBox { Image = Image.FromFile(item.Image), SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(64, 48) });

                var link = new LinkLabel { Text = item.Title, AutoSize = true, Tag = item };
                link.LinkClicked += (s, e) =>
                {
                    if (item == model.Open)
                        editor.OnCommand(new CommandContext(new FileOpenCommand(), null, false));
                    else if (item == model.NewProject)
                        editor.OnCommand(new CommandContext(new TELTATRO.CatapultMdiEditorApi.FileNewProjectCommand(), null, false));
                    else if (item.Url != null)
                        System.Diagnostics.Process.Start(item.Url);
                };
                Controls.Add(link);
            }
        }
    }
}
