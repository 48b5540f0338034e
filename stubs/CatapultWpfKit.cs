// Stands in for TELTATRO.CatapultWpfKit: the micro content editor and its dialogs, meta tag pages, the text analysis and local formatting panes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CatapultMdiEditorKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.WpfKit.Extensions;

namespace TELTATRO.CatapultWpfKit
{
    public static class CatapultWpfEditor
    {
        public static Editor CreateEditor(IUrl url)
        {
            return url.OpenAs == "css-wpf" && url.HasExtensionIn("css") ? new CssEditorWpf() : null;
        }

        public static IPaneView CreatePaneView(Pane pane)
        {
            return pane.Name == "LocalFormatting" ? new LocalFormattingPaneView { Name = pane.Name } : null;
        }
    }

    public class CssEditorWpf : Editor
    {
    }

    public class LocalFormattingPaneView : ListBox, IPaneView, IProjectTool
    {
        public void OpenTool(CatapultProject project)
        {
            Items.Clear();
            if (project != null)
                Items.AddRange(project.CollectContentFiles(project.ContentFolder, "css").Select(u => u.ToRelative(project.ContentFolder).ToString()).ToArray());
        }
    }

    public class LexicalAnalysisPaneView : Panel, IPaneView
    {
        private readonly Label mResult = new Label { Name = "Result", Dock = DockStyle.Fill };

        public LexicalAnalysisPaneView()
        {
            var analyze = new Button { Name = "Analyze", Text = "Analyze", Dock = DockStyle.Top };
            analyze.Click += (s, e) => Analyze();
            Controls.Add(mResult);
            Controls.Add(analyze);
        }

        private void Analyze()
        {
            IUrl url = ((CatapultMdiEditor)TELTATRO.AppKit.Application.Shared.PrimaryMdiEditor).FindActiveContainedEditor()?.FileUrl;
            if (url == null || !url.DoesFileExist())
            {
                mResult.Text = "No text to analyze.";
                return;
            }
            string text = Regex.Replace(File.ReadAllText(url.ToFileSystemPath()), "<[^>]*>", " ");
            mResult.Text = String.Format("Words: {0}\nSentences: {1}", Regex.Matches(text, @"\w+").Count, Regex.Matches(text, @"\w[^.!?]*[.!?]+").Count);
        }
    }

    // One field for each meta tag that the project's meta tag sets name, holding the first file's value; OK writes the
    // changed values into every file.
    public class MetaPropertiesDialogPage : Dialog
    {
        private readonly List<IUrl> mUrls;
        private readonly XmlElement mRoot;
        private readonly Dictionary<string, string> mShown = new Dictionary<string, string>();

        public MetaPropertiesDialogPage(CatapultProject project, IUrl url) : this(project, new[] { url }, null)
        {
        }

        public MetaPropertiesDialogPage(CatapultProject project, IUrl url, XmlElement rootElement) : this(project, new[] { url }, rootElement)
        {
        }

        public MetaPropertiesDialogPage(CatapultProject project, IEnumerable<IUrl> urls) : this(project, urls, null)
        {
        }

        protected MetaPropertiesDialogPage(CatapultProject project, IEnumerable<IUrl> urls, XmlElement rootElement)
        {
            Text = "Meta Tags";
            mUrls = urls.ToList();
            mRoot = rootElement;
            XmlElement first = mRoot ?? (mUrls.Count > 0 ? Load(mUrls[0])?.DocumentElement : null);
            foreach (Url set in project.CollectContentFiles(project.FolderOf(CatapultFileType.MetaTagSet), CatapultMetaTagSetFile.ExtensionList))
            {
                var doc = new XmlDocument();
                doc.Load(set.ToFileSystemPath());
                foreach (XmlElement tag in doc.SelectNodes("//*[@Name]"))
                {
                    string name = tag.GetAttribute("Name");
                    if (mShown.ContainsKey(name))
                        continue;
                    mShown[name] = first == null ? "" : GetMeta(first, name);
                    AddField("meta_" + name, name, mShown[name]);
                }
            }
        }

        protected internal override bool OnAccept()
        {
            if (mRoot != null)
            {
                SetMetas(mRoot);
                return true;
            }
            foreach (IUrl url in mUrls)
            {
                XmlDocument doc = Load(url);
                if (doc == null)
                    continue;
                SetMetas(doc.DocumentElement);
                doc.Save(url.ToFileSystemPath());
            }
            return true;
        }

        private void SetMetas(XmlElement root)
        {
            foreach (string name in mShown.Keys.Where(n => Field("meta_" + n) != mShown[n]))
            {
                string value = Field("meta_" + name);
                XmlElement meta = FindMeta(root, name);
                if (meta == null && value != "")
                {
                    XmlNode head = root.SelectSingleNode("*[local-name()='head']") ?? root.PrependChild(root.OwnerDocument.CreateElement("head", root.NamespaceURI));
                    meta = (XmlElement)head.AppendChild(root.OwnerDocument.CreateElement("meta", root.NamespaceURI));
                    meta.SetAttribute("name", name);
                }
                if (meta != null)
                    meta.SetAttribute("content", value);
            }
        }

        private static XmlDocument Load(IUrl url)
        {
            try
            {
                var doc = new XmlDocument();
                XmlDocumentWrapper.Load(doc, url);
                return doc;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static XmlElement FindMeta(XmlElement root, string name)
        {
            return root.SelectNodes("*[local-name()='head']/*[local-name()='meta']").OfType<XmlElement>().FirstOrDefault(m => m.GetAttribute("name") == name);
        }

        private static string GetMeta(XmlElement root, string name)
        {
            return FindMeta(root, name)?.GetAttribute("content") ?? "";
        }
    }

    public class MetaTagsDialogPage : MetaPropertiesDialogPage
    {
        public MetaTagsDialogPage(CatapultProject project, Editor editor, XmlDocument xmlDocument, IUrl url) : base(project, url, xmlDocument.DocumentElement)
        {
        }
    }

    public class MetaTagsEditor : Editor
    {
        public MetaTagsEditor(CatapultProject project)
        {
        }
    }

    // A micro content set: its items in a list, a Save button; the pane view runs the micro content commands on the set.
    public class MicroContentEditor : Editor
    {
        private readonly MicroContentPaneView mView;

        public MicroContentEditor()
        {
            mView = new MicroContentPaneView(this) { Dock = DockStyle.Fill };
            PaneView = mView;
            ViewModel = new MicroContentEditorViewModel(this, mView);
        }

        public MicroContentSet Set { get; private set; }
        public MicroContentEditorViewModel ViewModel { get; private set; }

        public override void LoadUrl(IUrl url)
        {
            base.LoadUrl(url);
            Controls.Clear();
            Controls.Add(mView);
            Set = new MicroContentSet(((CatapultMdiEditor)TELTATRO.AppKit.Application.Shared.PrimaryMdiEditor).Project, url);
            mView.Fill();
        }
    }

    public class MicroContentPaneView : Panel, IPaneView, IResponder
    {
        private readonly MicroContentEditor mEditor;
        private readonly ListBox mItems = new ListBox { Name = "Items", Dock = DockStyle.Fill };
        private readonly Button mSave = new Button { Name = "Save", Text = "Save", Dock = DockStyle.Bottom, Enabled = false };

        public MicroContentPaneView(MicroContentEditor editor)
        {
            mEditor = editor;
            mSave.Click += (s, e) => Save();
            Controls.Add(mItems);
            Controls.Add(mSave);
        }

        public ListBox Items { get { return mItems; } }

        public void Fill()
        {
            mItems.Items.Clear();
            foreach (MicroContentModel item in mEditor.Set.Model)
                mItems.Items.Add(String.Format("{0} ({1} links)", String.Join(" | ", item.Phrases.Select(p => p.Text)), item.Links.Count));
        }

        private void Save()
        {
            mEditor.Set.Save();
            mSave.Enabled = false;
            mEditor.Text = mEditor.FileUrl.GetFileNameAndExtension();
        }

        private void Changed()
        {
            Fill();
            mSave.Enabled = true;
            mEditor.Text = mEditor.FileUrl.GetFileNameAndExtension() + " *";
        }

        public bool OnCommand(CommandContext cc)
        {
            if (!(cc.Command is MicroContentNewPhraseCommand || cc.Command is MicroContentLinkCommand || cc.Command is MicroContentRemoveLinkedCommand || cc.Command is MicroContentUnlinkCommand))
                return false;
            if (cc.InUpdate)
                return true;

            var link = cc.Argument as Tuple<string, IUrl>;
            if (cc.Command is MicroContentNewPhraseCommand)
            {
                mEditor.Set.AddPhrase(link.Item1, link.Item2);
            }
            else if (cc.Command is MicroContentLinkCommand)
            {
                if (!mEditor.Set.Link(link.Item1, link.Item2))
                {
                    cc.Aborted = true;
                    return true;
                }
            }
            else if (cc.Command is MicroContentRemoveLinkedCommand)
            {
                mEditor.Set.RemoveLinked((IUrl)cc.Argument);
            }
            else
            {
                var unlink = (Tuple<IUrl, string, MicroContentNode>)cc.Argument;
                mEditor.Set.Unlink(unlink.Item1, unlink.Item2);
            }
            Changed();
            return true;
        }
    }

    public class MicroContentEditorViewModel
    {
        private readonly MicroContentEditor mEditor;
        private readonly MicroContentPaneView mView;

        public MicroContentEditorViewModel(MicroContentEditor editor, MicroContentPaneView view)
        {
            mEditor = editor;
            mView = view;
        }

        public int SelectedPath
        {
            set { mView.Items.SelectedIndex = value; }
        }

        // The content may come from another reading of the same file, so items are matched by their phrases.
        public int IndexOf(MicroContentModel content, MicroContentPhraseBaseModel alternative)
        {
            return mEditor.Set.Model.FindIndex(m => m.Phrases.Select(p => p.Text).SequenceEqual(content.Phrases.Select(p => p.Text)));
        }
    }

    public class MicroContentFileItem
    {
        public MicroContentFileItem(IUrl url)
        {
            SourceUrl = url;
        }

        public IUrl SourceUrl { get; private set; }

        public override string ToString()
        {
            return SourceUrl.Name;
        }
    }

    public class MicroContentPhraseDialog : DialogWindow
    {
        public enum DialogMode
        {
            Create
        }

        public MicroContentPhraseDialog(DialogMode mode, CatapultProject project)
        {
            var phrase = new System.Windows.Controls.TextBox();
            var sets = new System.Windows.Controls.ComboBox();
            foreach (Url url in project.CollectMicroContentSets())
                sets.Items.Add(new MicroContentFileItem(url));
            sets.SelectedIndex = sets.Items.Count > 0 ? 0 : -1;
            System.Windows.Controls.StackPanel fields = this.Build("New Micro Content", () =>
            {
                MicroContentPhrase = phrase.Text.Trim();
                SelectedFile = sets.SelectedItem as MicroContentFileItem;
                if (MicroContentPhrase == "" || SelectedFile == null)
                    return false;
                MicroContentItem = new MicroContentSet(project, SelectedFile.SourceUrl).Find(MicroContentPhrase);
                return true;
            });
            fields.AddField("Phrase:", phrase);
            fields.AddField("Micro content set:", sets);
        }

        public IUrl ResponseUrl { get; set; }
        public string ResponseXml { get; set; }
        public IWin32Window ParentWindow { get; set; }
        public string MicroContentPhrase { get; private set; }
        public MicroContentFileItem SelectedFile { get; private set; }
        public MicroContentModel MicroContentItem { get; private set; }
    }

    public class MicroContentSelectDialog : DialogWindow
    {
        public MicroContentSelectDialog(Dictionary<MicroContentSet, MicroContentModel[]> linked)
        {
            var items = new System.Windows.Controls.ListBox { MinHeight = 160 };
            foreach (KeyValuePair<MicroContentSet, MicroContentModel[]> pair in linked)
            {
                foreach (MicroContentModel content in pair.Value)
                    items.Items.Add(new System.Windows.Controls.ListBoxItem { Content = pair.Key.Url.Name + ": " + content, Tag = Tuple.Create(pair.Key, content) });
            }
            items.SelectedIndex = 0;
            this.Build("Edit Micro Content", () =>
            {
                var choice = (Tuple<MicroContentSet, MicroContentModel>)((System.Windows.Controls.ListBoxItem)items.SelectedItem).Tag;
                ActiveSet = choice.Item1;
                ActiveContent = choice.Item2;
                return true;
            }).AddField("Linked micro content:", items);
        }

        public MicroContentSet ActiveSet { get; private set; }
        public MicroContentModel ActiveContent { get; private set; }
        public MicroContentPhraseBaseModel SelectedAlternative { get; private set; }
    }

    // Asks whether the linked items go away with the link, or keep the removed content as their response.
    public class MicroContentUnlinkDialog : DialogWindow
    {
        public MicroContentUnlinkDialog(Dictionary<MicroContentSet, MicroContentModel[]> linked)
        {
            var remove = new System.Windows.Controls.CheckBox { Content = "Remove the linked micro content (" + linked.Values.Sum(v => v.Length) + " items)" };
            this.Build("Unlink Micro Content", () =>
            {
                RemoveLinkedMicroContent = remove.IsChecked == true;
                return true;
            }).Children.Add(remove);
        }

        public bool RemoveLinkedMicroContent { get; private set; }
    }
}
