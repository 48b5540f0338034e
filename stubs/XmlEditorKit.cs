// Stands in for TELTATRO.XmlEditorKit: the XML editor of topics, snippets and master pages, and the picture dialog pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.XmlEditorKit
{
    // Set as a url's Tag when the url was opened from a find operation.
    public class FindSelection
    {
        public object NodeRange { get; set; }
        public bool IsSimpleTextSelection { get; set; }
    }

    public class ImageGeneralDialogPage : Dialog
    {
        public ImageGeneralDialogPage(object editor, bool full, IUrl current, UrlList docUrls, bool onlyUseWebSafeImages)
            : this(editor, full, current, docUrls, onlyUseWebSafeImages, null, null)
        {
        }

        public ImageGeneralDialogPage(object editor, bool full, IUrl current, UrlList docUrls, bool onlyUseWebSafeImages, string filterName, string filter)
        {
            Text = "General";
            AddField("src", "Image file:", current?.ToString());
        }

        public IUrl ProjectUrl { get; set; }
        public IUrl UserDataUrl { get; set; }
        public IUrl SelectedUrl { get; private set; }

        protected internal override bool OnAccept()
        {
            if (String.IsNullOrEmpty(Field("src")))
                return false;

            SelectedUrl = ProjectUrl != null ? new Url(ProjectUrl, Field("src")) : new Url(Field("src"));
            NewPropertyBag = new PropertyBag();
            NewPropertyBag[new DialogPropertyPath("attribute", "src")] = SelectedUrl;
            return true;
        }
    }

    public class MediaSizeDialogPage : Dialog
    {
        public MediaSizeDialogPage()
        {
            Text = "Size";
        }
    }

    public class MediaPrintSizeDialogPage : Dialog
    {
        public MediaPrintSizeDialogPage()
        {
            Text = "Print Size";
        }
    }

    public class MediaPositionDialogPage : Dialog
    {
        public MediaPositionDialogPage()
        {
            Text = "Position";
        }
    }

    public class ThumbnailDialogPage : Dialog
    {
        public ThumbnailDialogPage()
        {
            Text = "Thumbnail";
        }
    }

    // Lists the topic's bookmarks; a name typed in the field is a new bookmark.
    public class BookmarkDialog : Dialog
    {
        private readonly ListBox mBookmarks = new ListBox { Name = "Bookmarks", Width = 300, Height = 120 };

        public BookmarkDialog(IEnumerable<string> bookmarks)
        {
            Text = "Bookmarks";
            mBookmarks.Items.AddRange(bookmarks.Cast<object>().ToArray());
            FieldsPanel.Controls.Add(new Label { Text = "Bookmarks:", AutoSize = true });
            FieldsPanel.Controls.Add(mBookmarks);
            AddField("NewName", "New bookmark:");
        }

        public string Bookmark { get; private set; }
        public bool IsNew { get; private set; }

        protected internal override bool OnAccept()
        {
            IsNew = !String.IsNullOrEmpty(Field("NewName"));
            Bookmark = IsNew ? Field("NewName") : mBookmarks.SelectedItem as string;
            return Bookmark != null;
        }
    }

    public class XmlEditor : Editor
    {
        private static AppExecContext mContext;
        private readonly XmlDocument mDocument = new XmlDocument();

        public XmlEditor()
        {
            OpenAs = "edithtml";
        }

        public int Modified { get; private set; }

        public static Editor CreateEditor(IUrl url)
        {
            return url.HasExtensionIn(FileExtensions.XhtmlFile + ";xml") || url.HasExtensionIn(CatapultSnippetFile.ExtensionList) || url.HasExtensionIn(CatapultMasterPageFile.ExtensionList) ? new XmlEditor() : null;
        }

        public static void Startup(AppExecContext context)
        {
            if (mContext == null)
                mContext = context;
        }

        public override void LoadUrl(IUrl url)
        {
            base.LoadUrl(url);
            if (!url.DoesFileExist())
                return;

            try
            {
                XmlDocumentWrapper.Load(mDocument, url);
            }
            catch (XmlException ex)
            {
                if (mContext != null)
                    mContext.LastExceptionString = ex.Message;
            }
        }

        public void RunSaveCommand()
        {
            mDocument.Save(FileUrl.ToFileSystemPath());
            Modified = 0;
            (MdiParent as TELTATRO.CatapultMdiEditorKit.CatapultMdiEditor)?.FileSaved(FileUrl);
        }

        public string TrySelectOrCreateBookmark(object refw)
        {
            if (mDocument.DocumentElement == null)
                return null;

            var names = mDocument.GetElementsByTagName("a").OfType<XmlElement>().Where(a => a.HasAttribute("name")).Select(a => a.GetAttribute("name"));
            using (var dlg = new BookmarkDialog(names))
            {
                if (dlg.Run(refw as IWin32Window) != DialogResult.OK)
                    return null;

                if (dlg.IsNew)
                {
                    XmlElement body = mDocument.GetElementsByTagName("body").OfType<XmlElement>().FirstOrDefault() ?? mDocument.DocumentElement;
                    XmlElement bookmark = mDocument.CreateElement("a", body.NamespaceURI);
                    bookmark.SetAttribute("name", dlg.Bookmark);
                    body.PrependChild(bookmark);
                    Changed();
                }
                return dlg.Bookmark;
            }
        }

        // The table style goes to the first table as its style class.
        public void ApplyTableStyle(string styleName)
        {
            XmlElement table = mDocument.GetElementsByTagName("table").OfType<XmlElement>().FirstOrDefault();
            if (table == null)
                return;

            table.SetAttribute("class", styleName);
            Changed();
        }

        private void Changed()
        {
            Modified++;
            if (Controls["Content"] != null)
                Controls["Content"].Text = mDocument.OuterXml;
        }
    }
}
