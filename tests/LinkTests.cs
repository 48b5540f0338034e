/*
 * Drives the editor's link and image pickers end to end. Each test opens a sample project inside
 * Ui.Run, queues the answer for the dialog the picker will show with Ui.Answer or
 * Ui.AnswerMessage, then calls the picker and checks the returned URL and the files on disk.
 * Answers have to be queued before the call, because the picker's dialog is modal and is only
 * filled in from the application's idle handler. The cases are an outside image, an outside help
 * file, a new bookmark, a chosen or new topic, and a clipboard bitmap.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using TELTATRO.CatapultContentExplorerKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.FileBrowserKit;
using TELTATRO.XmlEditorKit;
using Xunit;

namespace Tests
{
    public class LinkTests
    {
        /// <summary>
        /// Writes a 2×2 PNG into a fresh temporary folder outside any project, so the pickers have
        /// a real file to copy. Each call gets its own folder from Sample.TempFolder, so the name
        /// outside.png never clashes.
        /// </summary>
        private static IUrl OutsideImage()
        {
            string path = Path.Combine(Sample.TempFolder(), "outside.png");
            // The bitmap is disposed right after saving, since Bitmap holds unmanaged GDI+
            // resources.
            using (var bitmap = new Bitmap(2, 2))
                bitmap.Save(path, ImageFormat.Png);
            return new Url(path);
        }

        // The picture dialog's pages take the typed file; an image already in the content stays where it is.
        [Fact]
        public void APickedImageIsCopiedIntoContentUnlessItIsThereOrMissing()
        {
            Ui.Run(editor =>
            {
                editor.Open(Sample.Project());
                string typed = OutsideImage().ToFileSystemPath();
                // Queued before PickImage runs; the check inside confirms that, with these
                // arguments, the source field can be typed into.
                Ui.Answer<TELTATRO.AppKit.PropertiesDialog>(d =>
                {
                    Assert.True(d.Controls.Find("src", true)[0].Enabled);
                    Ui.Field(d, "src", typed);
                });
                IUrl res = editor.PickImage(null, null, new PropertyBag(), null, null, false);
                // A file from outside the project is expected to land under Resources/Images in
                // the content folder, keeping its name.
                Assert.Equal(editor.Project.ContentFolder.AddFile("Resources/Images/outside.png").ToString(), res.ToString());

                // Moving the copy to the content root gives an image that already sits in the
                // content, at a path other than the default Resources/Images one.
                IUrl moved = editor.Project.ContentFolder.AddFile("outside.png");
                File.Move(res.ToFileSystemPath(), moved.ToFileSystemPath());
                // No dialog is queued here, so the picker must return the same URL without
                // prompting; a dialog would leave Ui.Run waiting until its timeout.
                Assert.Equal(moved.ToString(), editor.PickImage(null, moved, null, null, null, true).ToString());
                var messages = new List<string>();
                // res now points at a file that was moved away, so the picker is expected to
                // report it in a message box, captured here, and return null.
                Ui.AnswerMessage(messages);
                Assert.Null(editor.PickImage(null, res, null, null, null, true));
                Assert.Contains("File not found", messages[0]);
            });
        }

        /// <summary>
        /// The name help.chm is already taken by Other/help.chm, so the copy placed in the content
        /// folder's root is expected to get another name, keep the outside text, and be preceded by
        /// a message containing "renamed".
        /// </summary>
        [Fact]
        public void AChmWhoseNameIsTakenIsRenamedWithAWarning()
        {
            Ui.Run(editor =>
            {
                editor.Open(Sample.Project());
                Directory.CreateDirectory(editor.Project.ContentFolder.AddFolder("Other").ToFileSystemPath());
                File.WriteAllText(editor.Project.ContentFolder.AddFile("Other/help.chm").ToFileSystemPath(), "in project");
                string outside = Path.Combine(Sample.TempFolder(), "help.chm");
                File.WriteAllText(outside, "outside");

                var messages = new List<string>();
                Ui.AnswerMessage(messages);
                Ui.Answer<SelectHelpFileDialog>(d =>
                {
                    Ui.Field(d, "File", outside);
                    Ui.Field(d, "Topic", "start.htm");
                });
                // target and fragment are passed by ref and filled by the picker; fragment is
                // expected to receive the topic typed into the dialog.
                IUrl target = null;
                string fragment = null;
                IUrl res = editor.PickChmFileLink(null, null, editor, false, ref target, ref fragment);

                Assert.Contains("renamed", messages[0]);
                Assert.NotEqual("help.chm", res.Name);
                Assert.Equal(editor.Project.ContentFolder.ToString(), res.ToFolder().ToString());
                Assert.Equal("outside", File.ReadAllText(res.ToFileSystemPath()));
                Assert.Equal("start.htm", fragment);
            });
        }

        [Fact]
        public void ANewBookmarkIsPickedFromATopicAndSaved()
        {
            Ui.Run(editor =>
            {
                editor.Open(Sample.Project());
                IUrl topic = editor.Project.ContentFolder.AddFile("Topic.htm");
                // A new Url is built so OpenAs can be set on it while topic is left as it is.
                editor.OpenContainedEditor(new Url(topic.ToString()) { OpenAs = "text" }, false);
                Ui.Answer<BookmarkDialog>(d => Ui.Field(d, "NewName", "fresh"));
                // The bookmark named in the dialog is expected back and written into the topic
                // file as a name attribute.
                Assert.Equal("fresh", editor.PickBookmark(topic, null, editor));
                Assert.Contains("name=\"fresh\"", File.ReadAllText(topic.ToFileSystemPath()));
            });
        }

        [Fact]
        public void PickHyperlinkReturnsTheChosenTopic()
        {
            Ui.Run(editor =>
            {
                editor.Open(Sample.Project());
                // The Topics field takes a name relative to the content folder, where
                // Sample.Project placed Topic.htm.
                Ui.Answer<SelectTopicCustomOpenFileDialog>(d => Ui.Field(d, "Topics", "Topic.htm"));
                Assert.Equal(editor.Project.ContentFolder.AddFile("Topic.htm").ToString(), editor.PickHyperlink(null, editor).ToString());
            });
        }

        [Fact]
        public void PickNewTopicCreatesTheTopic()
        {
            Ui.Run(editor =>
            {
                editor.Open(Sample.Project());
                // Only the name Fresh is typed; the picker is expected to add an XHTML extension,
                // create the file and give it a body.
                Ui.Answer<AddFileDialog>(d => Ui.Field(d, "FileName", "Fresh"));
                IUrl res = editor.PickNewTopic(null, editor);
                Assert.True(res.DoesFileExist());
                Assert.True(res.HasExtensionIn(FileExtensions.XhtmlFile));
                Assert.Contains("<body>", File.ReadAllText(res.ToFileSystemPath()));
            });
        }
    
        [Fact]
        public void AClipboardBitmapIsSavedAsPngInTheRememberedFolder()
        {
            Ui.Run(editor =>
            {
                editor.Open(Sample.Project());
                // The image folder is stored in the current user's file and saved before the
                // paste, so the saved image is expected under Shots with the name image.png.
                CatapultUserFile user = editor.Project.LoadCurrentUser();
                user.ImageFolder = editor.Project.ContentFolder.AddFolder("Shots");
                user.Save();
                Clipboard.SetData("System.Drawing.Bitmap", new Bitmap(3, 2));

                // The save dialog is answered with OK and no field changes, so the folder and name
                // it offers are the ones used.
                Ui.Answer<CustomSaveFileDialog>();
                IUrl res = editor.GetImageFromClipboard(editor);
                Assert.Equal(editor.Project.ContentFolder.AddFile("Shots/image.png").ToString(), res.ToString());
                // Comparing RawFormat rejects a file that merely has a .png name; using releases
                // the lock Image.FromFile holds on the file.
                using (Image image = Image.FromFile(res.ToFileSystemPath()))
                    Assert.Equal(ImageFormat.Png, image.RawFormat);
            });
        }
    }
}
