// Stands in for TELTATRO.ImageViewerKit: the editor that shows a picture, and the list of recently used images.
using System.Drawing;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.ImageViewerKit
{
    public class ImageManager
    {
        private readonly UrlList mRecent = new UrlList();

        public static ImageManager Instance { get; } = new ImageManager();

        public void AddToRecent(Url url)
        {
            if (url == null)
                return;

            mRecent.RemoveAll(u => u.ToString() == url.ToString());
            mRecent.Insert(0, url);
            if (mRecent.Count > 10)
                mRecent.RemoveAt(10);
        }
    }

    public class ImageViewer : Editor
    {
        // Pictures that the drawing library reads; svg is left to the plain editor.
        public static Editor CreateEditor(IUrl url)
        {
            return url.HasExtensionIn(FileExtensions.Image) && !url.HasExtensionIn("svg") ? new ImageViewer() : null;
        }

        public override void LoadUrl(IUrl url)
        {
            base.LoadUrl(url);
            Controls.Clear();
            var picture = new PictureBox { Name = "Picture", Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
            // A copy, so that the file stays free to be taken again.
            if (url.DoesFileExist())
            {
                using (Image image = Image.FromFile(url.ToFileSystemPath()))
                    picture.Image = new Bitmap(image);
            }
            Controls.Add(picture);
        }
    }
}
