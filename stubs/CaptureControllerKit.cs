// Stands in for TELTATRO.CaptureControllerKit: screen captures into the project, their rebuild, and the outside capture tool.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CaptureControllerKit
{
    // An outside program is the executable that its setting names; unset (or gone) means not installed.
    public static class OutsideProgram
    {
        public static bool IsInstalled(string setting)
        {
            string path = Registry.Shared.GetString(setting);
            return !String.IsNullOrEmpty(path) && File.Exists(path);
        }

        public static void NotInstalled(object editor, string name)
        {
            ((editor as CatapultMdiEditor)?.UA ?? new UserAlert()).ReportException(name + " is not installed.");
        }

        public static void Start(object editor, string setting, string name, string file)
        {
            if (!IsInstalled(setting))
            {
                NotInstalled(editor, name);
                return;
            }

            string args = file == null ? "" : "\"" + file + "\"";
            Process.Start(new ProcessStartInfo(Registry.Shared.GetString(setting), args) { UseShellExecute = false });
        }
    }

    public class CaptureController : IResponder
    {
        private const string Setting = "Capture";
        private const string ToolName = "The capture tool";
        private readonly CatapultMdiEditor mEditor;

        public CaptureController(CatapultMdiEditor editor)
        {
            mEditor = editor;
        }

        public bool CheckCaptureInstalled { get; set; }

        public bool OnCommand(CommandContext cc)
        {
            return false;
        }

        public void Launch()
        {
            OutsideProgram.Start(mEditor, Setting, ToolName, null);
        }

        public void EditCapture(IUrl url)
        {
            OutsideProgram.Start(mEditor, Setting, ToolName, url.ToFileSystemPath());
        }

        // The captures are the images that have a capture properties file beside them.
        public static UrlList GetCaptureImages(UrlList files)
        {
            var res = new UrlList();
            foreach (Url url in files)
            {
                if (url.HasExtensionIn(FileExtensions.Image) && FileSystem.Shared.GetFilePropertyFile(url).DoesFileExist())
                    res.Add(url);
            }
            return res;
        }

        // The capture is of the whole screen; openImage opens the new image in the main window.
        public IUrl RunCaptureDialog(IUrl baseFolder, IUrl startFolder, PropertyBag props, object refw, bool openImage, bool folderCustomizable)
        {
            if (!CheckInstalled())
                return null;

            IUrl folder = baseFolder ?? startFolder ?? Url.UserDocumentsPath;
            using (var dlg = new CaptureDialog(folder, startFolder ?? folder, folderCustomizable))
            {
                if (dlg.Run(refw as IWin32Window ?? mEditor) != DialogResult.OK)
                    return null;

                Rectangle area = Screen.PrimaryScreen.Bounds;
                Take(dlg.ImageUrl, area);
                new XElement("CaptureProperties", new XElement("OriginalImage",
                    new XAttribute("Alt", ""), new XAttribute("Title", ""),
                    new XAttribute("Left", area.Left), new XAttribute("Top", area.Top),
                    new XAttribute("Width", area.Width), new XAttribute("Height", area.Height)))
                    .Save(FileSystem.Shared.GetFilePropertyFile(dlg.ImageUrl).ToFileSystemPath());

                if (openImage)
                    mEditor.Open(dlg.ImageUrl);
                return dlg.ImageUrl;
            }
        }

        public void RunRebuildDialog(UrlList urls, CatapultMdiEditor editor)
        {
            if (!CheckInstalled())
                return;

            using (var dlg = new RebuildCapturesDialog(urls))
            {
                if (dlg.Run(editor) != DialogResult.OK)
                    return;
            }

            foreach (Url url in urls)
            {
                XElement image = XElement.Load(FileSystem.Shared.GetFilePropertyFile(url).ToFileSystemPath()).Element("OriginalImage");
                Rectangle area = Screen.PrimaryScreen.Bounds;
                if (image != null && image.Attribute("Width") != null)
                    area = new Rectangle((int)image.Attribute("Left"), (int)image.Attribute("Top"), (int)image.Attribute("Width"), (int)image.Attribute("Height"));
                Take(url, area);
            }
        }

        private bool CheckInstalled()
        {
            if (!CheckCaptureInstalled || OutsideProgram.IsInstalled(Setting))
                return true;

            OutsideProgram.NotInstalled(mEditor, ToolName);
            return false;
        }

        private static void Take(IUrl image, Rectangle area)
        {
            ImageFormat format = image.HasExtensionIn("jpg;jpeg") ? ImageFormat.Jpeg : image.HasExtensionIn("gif") ? ImageFormat.Gif
                : image.HasExtensionIn("bmp") ? ImageFormat.Bmp : ImageFormat.Png;
            using (var bitmap = new Bitmap(area.Width, area.Height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.CopyFromScreen(area.Location, Point.Empty, area.Size);
                bitmap.Save(image.ToFileSystemPath(), format);
            }
        }
    }

    public class CaptureDialog : Dialog
    {
        private readonly IUrl mBaseFolder;
        private readonly IUrl mStartFolder;
        private readonly bool mFolderCustomizable;

        public CaptureDialog(IUrl baseFolder, IUrl startFolder, bool folderCustomizable)
        {
            mBaseFolder = baseFolder;
            mStartFolder = startFolder;
            mFolderCustomizable = folderCustomizable;
            Text = "New Capture";
            AddField("ImageName", "Image name:", "Capture.png");
            if (folderCustomizable)
                AddField("Folder", "Folder:", startFolder.ToRelative(baseFolder).ToString());
        }

        public IUrl ImageUrl { get; private set; }

        protected internal override bool OnAccept()
        {
            string name = Field("ImageName").Trim();
            if (name.Length == 0)
                return false;

            IUrl folder = mStartFolder.ToFolder();
            if (mFolderCustomizable)
                folder = Field("Folder").Trim().Length == 0 ? mBaseFolder : mBaseFolder.AddFolder(Field("Folder").Trim());
            ImageUrl = new Url(folder, name);
            if (!ImageUrl.HasExtensionIn(FileExtensions.Image))
                ImageUrl = folder.AddFile(name, "png");
            FileSystem.Shared.CreateDirectory(ImageUrl.ToFolder());
            return true;
        }
    }

    public class RebuildCapturesDialog : Dialog
    {
        public RebuildCapturesDialog(UrlList urls)
        {
            Text = "Rebuild Captures";
            var list = new ListBox { Name = "Captures", Width = 440, Height = 220 };
            foreach (Url url in urls)
                list.Items.Add(url.GetFileNameAndExtension());
            FieldsPanel.Controls.Add(list);
        }
    }
}
