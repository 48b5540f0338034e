// Stands in for TELTATRO.AppKit: commands and their routing, editors, dialogs, panes, alerts and the application.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.XmlMdiEditorKit;

namespace TELTATRO.AppKit
{
    public class Command
    {
        public virtual Image Image { get { return null; } }

        // The argument that the command runs with when the caller gives none.
        public object DefaultArgument { get; set; }
    }

    public class FileNewCommand : Command
    {
    }

    public class FileNewProjectCommand : Command
    {
    }

    public class FileOpenCommand : Command
    {
    }

    public class FileOpenThisFileCommand : Command
    {
    }

    public class CommandContext
    {
        public CommandContext(Command command, object argument, bool inUpdate)
        {
            Command = command;
            Argument = argument;
            InUpdate = inUpdate;
            Enabled = true;
        }

        public Command Command { get; private set; }
        public object Argument { get; private set; }
        public bool InUpdate { get; private set; }
        public bool LoadNewItems { get; set; }
        public bool Enabled { get; set; }
        public bool Checked { get; set; }
        public bool Aborted { get; set; }
        public List<Command> Items { get; set; }
    }

    public interface IResponder
    {
        bool OnCommand(CommandContext cc);
    }

    public static class CommandRouter
    {
        public static bool TryInvoke(IResponder first, IResponder target, Command command, object argument = null)
        {
            return TryInvoke(first, target, command, argument, out _);
        }

        public static bool TryInvoke(IResponder first, IResponder target, Command command, object argument, out bool aborted)
        {
            var cc = new CommandContext(command, argument ?? command.DefaultArgument, false);
            bool handled = first.OnCommand(cc) || (target != first && target.OnCommand(cc));
            aborted = cc.Aborted || !handled;
            return handled;
        }
    }

    public class MacroController
    {
        public CommandContext PendingCommand { get; set; }
    }

    public class AppExecContext
    {
        public string LastExceptionString { get; set; }
    }

    public class ProductConfiguration
    {
        public string UrlPath { get { return "2026"; } }
    }

    public class Application
    {
        public static Application Shared { get; } = new Application();

        public MdiEditor PrimaryMdiEditor { get; set; }

        public ProductConfiguration ProductConfiguration { get; } = new ProductConfiguration();

        public void RunEditor(Editor editor)
        {
            editor.Show();
        }
    }

    public enum Brand
    {
        Catapult,
        TorbeTra
    }

    public static class Branding
    {
        public static Brand Name { get { return Brand.Catapult; } }
    }

    public enum CheckOutAction
    {
        Modify
    }

    public enum DialogAllResult
    {
        OK,
        Cancel
    }

    public enum SaveAndClose
    {
        SaveOrDoNotSave
    }

    public enum PaneState
    {
        DockPinned
    }

    public enum PaneStyle
    {
        DockingWindow
    }

    public static class AppComponentLoader
    {
        public static IMsWordWrapper TryLoadMsWordWrapper(bool disabled)
        {
            return new OfficeProgramWrapper("Word", disabled);
        }
    }

    public class OperationManager
    {
        public OperationManager(Editor editor)
        {
            Editor = editor;
        }

        public Editor Editor { get; private set; }
    }

    // The base editor shows the file that it opened: its title is the file name, its text in a read-only box.
    public class Editor : Form
    {
        public IUrl FileUrl { get; private set; }
        public string OpenAs { get; set; }
        public FileArchive RootFileArchive { get; private set; }
        public IPaneView PaneView { get; protected set; }

        public virtual void LoadUrl(IUrl url)
        {
            FileUrl = url;
            Text = url.GetFileNameAndExtension();
            if (url.HasExtensionIn(FileExtensions.ReviewPackage))
                RootFileArchive = new FileArchive(url);
            if (url.DoesFileExist())
                Controls.Add(new TextBox { Name = "Content", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = File.ReadAllText(url.ToFileSystemPath()) });
        }

        // Shows the part of the file that a url's fragment names.
        public virtual void GoTo(string part)
        {
        }

        public void BringEditorToFront(bool activate)
        {
            BringToFront();
            if (activate)
                Activate();
        }

        public void SelectPrimary()
        {
            if (Controls.Count > 0)
                Controls[0].Select();
        }
    }

    public class MdiEditor : Editor
    {
        public MacroController MacroController { get; } = new MacroController();
    }

    public class MdiRootEditor : MdiEditor
    {
        public Editor FindContainedEditor(IUrl url)
        {
            return MdiChildren.OfType<Editor>().FirstOrDefault(e => e.FileUrl != null && e.FileUrl.ToString() == url.ToString());
        }
    }

    public class Dialog : Form
    {
        private readonly TableLayoutPanel mFields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };

        public Dialog()
        {
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            Size = new Size(480, 320);
            var buttons = new FlowLayoutPanel { Name = "Buttons", Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var cancel = new Button { Name = "Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Name = "OK", Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(mFields);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public PropertyBag PropertyBag { get; set; } = new PropertyBag();
        public PropertyBag NewPropertyBag { get; protected set; }
        public ICssVariableProvider CssVariableProvider { get; set; }
        public string HelpSystemCSHID { get; set; }

        public virtual DialogResult Run(IWin32Window owner)
        {
            return ShowDialog(owner);
        }

        public IUrl GetUrlFromPropertyBag(PropertyPath path, IUrl defaultValue)
        {
            object value = (NewPropertyBag ?? PropertyBag)?[path];
            if (value is IUrl)
                return (IUrl)value;
            return value == null || value.ToString() == "" ? defaultValue : new Url(value.ToString());
        }

        protected TextBox AddField(string name, string label, string value = null)
        {
            var box = new TextBox { Name = name, Text = value ?? "", Width = 300 };
            mFields.Controls.Add(new Label { Text = label, AutoSize = true });
            mFields.Controls.Add(box);
            return box;
        }

        protected string Field(string name)
        {
            return mFields.Controls[name].Text;
        }

        protected Control FieldsPanel { get { return mFields; } }

        // Called when the user accepts; returning false keeps the dialog open.
        protected internal virtual bool OnAccept()
        {
            return true;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK && !OnAccept())
                e.Cancel = true;
            base.OnFormClosing(e);
        }
    }

    public class PropertiesDialog : Dialog
    {
        private readonly TabControl mTabs = new TabControl { Dock = DockStyle.Fill, Size = new Size(460, 230) };
        private readonly List<Dialog> mPages = new List<Dialog>();

        public PropertiesDialog()
        {
            FieldsPanel.Controls.Add(mTabs);
        }

        public bool RunOperationOnAccept { get; set; }
        public bool RememberLastTab { get; set; }

        public void AddPage(Dialog page)
        {
            page.TopLevel = false;
            page.FormBorderStyle = FormBorderStyle.None;
            page.Dock = DockStyle.Fill;
            page.Visible = true;
            page.Controls.RemoveByKey("Buttons");
            var tab = new TabPage(page.Text);
            tab.Controls.Add(page);
            mTabs.TabPages.Add(tab);
            mPages.Add(page);
        }

        // Under Mono a modal dialog disables every other form, its own pages among them.
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            mPages.ForEach(p => p.Enabled = true);
        }

        protected internal override bool OnAccept()
        {
            NewPropertyBag = new PropertyBag();
            foreach (var page in mPages)
            {
                page.PropertyBag = PropertyBag;
                page.DialogResult = DialogResult.OK;
                if (!page.OnAccept())
                    return false;
                if (page.NewPropertyBag != null)
                    NewPropertyBag.Include(page.NewPropertyBag);
            }
            return true;
        }
    }

    public class DialogPropertyPath : PropertyPath
    {
        public DialogPropertyPath(string name) : base(null, name)
        {
        }

        public DialogPropertyPath(string kind, string name) : base(kind, name)
        {
        }
    }

    public class ThreadProgressDialog : Dialog
    {
        private readonly ProgressBar mProgress = new ProgressBar { Dock = DockStyle.Top };
        private volatile bool mUserAborted;

        public ThreadProgressDialog()
        {
            FieldsPanel.Controls.Add(mProgress);
            AcceptButton = null;
            Controls.Find("OK", true)[0].Visible = false;
            var cancel = (Button)Controls.Find("Cancel", true)[0];
            cancel.DialogResult = DialogResult.None;
            cancel.Click += (s, e) => mUserAborted = true;
        }

        public event EventHandler BackgroundJob;
        public object StartArgument { get; set; }
        public object ThreadResult { get; set; }
        public bool AutoIncrement { get; set; }
        public bool UserAborted { get { return mUserAborted; } }

        public void InitLocalizedStrings()
        {
            Controls.Find("Cancel", true)[0].Text = "Cancel";
        }

        public void SetProgress(int value, int max)
        {
            BeginInvoke((Action)(() => { mProgress.Maximum = Math.Max(max, 1); mProgress.Value = Math.Min(value, mProgress.Maximum); }));
        }

        public void IncProgress(int step)
        {
            BeginInvoke((Action)(() => mProgress.Value = Math.Min(mProgress.Value + step, mProgress.Maximum)));
        }

        // A plain thread: under Mono a BackgroundWorker reports its end to the first UI thread of the process.
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            new System.Threading.Thread(() =>
            {
                try
                {
                    BackgroundJob?.Invoke(this, EventArgs.Empty);
                }
                finally
                {
                    BeginInvoke((Action)(() =>
                    {
                        DialogResult = mUserAborted ? DialogResult.Cancel : DialogResult.OK;
                        Close();
                    }));
                }
            }) { IsBackground = true }.Start();
        }
    }

    // Message boxes: the text is shown in a label named "Message".
    public class UserAlert
    {
        private string mPending;

        public void Format(string format, params object[] args)
        {
            mPending = String.Format(format, args);
        }

        public void ReportException()
        {
            ReportException(mPending);
        }

        public void ReportException(string message)
        {
            Show(message, "Error", MessageBoxButtons.OK);
        }

        public void ReportWarning(string message)
        {
            Show(message, "Warning", MessageBoxButtons.OK);
        }

        public void ConfirmOK()
        {
            ConfirmOK(mPending);
        }

        public void ConfirmOK(string message)
        {
            Show(message, "Information", MessageBoxButtons.OK);
        }

        public bool ConfirmYesNo()
        {
            return ConfirmYesNo(mPending);
        }

        public bool ConfirmYesNo(string message)
        {
            return Show(message, "Question", MessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        private static DialogResult Show(string message, string title, MessageBoxButtons buttons)
        {
            using (var form = new Form { Text = title, Size = new Size(420, 200), StartPosition = FormStartPosition.CenterParent, ShowInTaskbar = false })
            {
                var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
                if (buttons == MessageBoxButtons.YesNo)
                {
                    panel.Controls.Add(new Button { Name = "No", Text = "No", DialogResult = DialogResult.No });
                    panel.Controls.Add(new Button { Name = "Yes", Text = "Yes", DialogResult = DialogResult.Yes });
                }
                else
                {
                    panel.Controls.Add(new Button { Name = "OK", Text = "OK", DialogResult = DialogResult.OK });
                }
                form.Controls.Add(new Label { Name = "Message", Text = message, Dock = DockStyle.Fill });
                form.Controls.Add(panel);
                return form.ShowDialog();
            }
        }
    }

    public interface IPaneView
    {
    }

    public class DummyPaneView : Control, IPaneView
    {
    }

    public class Pane
    {
        public string Name { get; set; }
        public PaneStyle PaneStyle { get; set; }
        public PaneState PaneState { get; set; }
        public DockStyle Dock { get; set; }
        public string Title { get; set; }
        public Image Image { get; set; }
        public Control View { get; set; }

        public void BringPaneToFrontAndFocus(object x)
        {
            if (View == null)
                return;
            View.Visible = true;
            View.BringToFront();
            View.Focus();
        }
    }

    public interface IPaneDock
    {
        Pane FindPane(string name);
        Pane InstallPane(Pane pane);
    }

    public class PaneDock : IPaneDock
    {
        private readonly List<Pane> mPanes = new List<Pane>();

        public Pane FindPane(string name)
        {
            return mPanes.FirstOrDefault(p => p.Name == name);
        }

        public Pane InstallPane(Pane pane)
        {
            mPanes.Add(pane);
            return pane;
        }
    }

    public class Pasteboard
    {
        public static Pasteboard Shared { get; } = new Pasteboard();

        public bool Contains(string format)
        {
            return Clipboard.ContainsData(format);
        }

        public object GetData(string format)
        {
            return Clipboard.GetData(format);
        }
    }

    public class SlideshowItemData
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public string Image { get; set; }
    }

    public class StartPageGallery
    {
        public List<SlideshowItemData> GalleryItemDataCollection { get; } = new List<SlideshowItemData>();
    }

    public class StartPageViewModel
    {
        public bool HasHomeTab { get; set; }
        public bool HasProjectTemplates { get; set; }
        public bool HasVideoTutorials { get; set; }
        public StartPageGallery GettingStartedGallery { get; } = new StartPageGallery();
        public StartPageGallery StartPageHomeGallery { get; } = new StartPageGallery();
        public SlideshowItemData Open { get; } = new SlideshowItemData { Title = "Open Project" };
        public SlideshowItemData NewProject { get; } = new SlideshowItemData { Title = "New Project" };
    }
}
