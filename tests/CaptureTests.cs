/*
 * Drives the capture commands through the editor and checks what they leave on disk: rebuilding
 * captures, taking a new capture and launching the mimic program. Picture writes blank bitmaps of
 * a chosen size as fixtures, and SizeOf reads a picture's size back, so a retaken picture is told
 * from an untouched one by its dimensions alone. Each test runs inside a using block of its own
 * Settings, and the first two open a sample project before sending their command.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TELTATRO.CaptureControllerKit;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CoreKit;
using Xunit;

namespace Tests
{
    public class CaptureTests
    {
        /// <summary>
        /// Creates the folder first so fixtures can go into folders that do not exist yet, such as
        /// the preview folder; a path ending in ".gif" is saved as GIF and any other path as PNG.
        /// </summary>
        private static void Picture(string path, int width, int height)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var bitmap = new Bitmap(width, height))
                bitmap.Save(path, path.EndsWith(".gif") ? ImageFormat.Gif : ImageFormat.Png);
        }

        /// <summary>
        /// The image is disposed right after its size is read, so the file is not left locked by
        /// GDI+.
        /// </summary>
        private static Size SizeOf(string path)
        {
            using (Image image = Image.FromFile(path))
                return image.Size;
        }

        /// <summary>
        /// Only shot.png gets a properties file, whose OriginalImage is 40 by 30, while plain.png
        /// gets none. The previews include near-namesakes of shot.png (shot_2.png, shotgun.png) to
        /// pin down which previews a rebuild removes.
        /// </summary>
        [Fact]
        public void RebuildCapturesDeletesTheirPreviewsAndTakesThemAgain()
        {
            using (new Settings("Capture=/bin/true"))
            {
                Ui.Run(editor =>
                {
                    editor.Open(Sample.Project());
                    string content = editor.Project.ContentFolder.ToFileSystemPath();
                    string previews = editor.Project.OutputFolder.AddFolder("Temporary/XmlEditorView").ToFileSystemPath();
                    Picture(Path.Combine(content, "shot.png"), 1, 1);
                    File.WriteAllText(Path.Combine(content, "shot.png.props"),
                        "<CaptureProperties><OriginalImage Alt=\"\" Title=\"\" Left=\"0\" Top=\"0\" Width=\"40\" Height=\"30\"/></CaptureProperties>");
                    Picture(Path.Combine(content, "plain.png"), 1, 1);
                    foreach (string name in new[] { "shot.png", "shot_2.png", "shotgun.png", "plain.png", "other.gif" })
                        Picture(Path.Combine(previews, name), 1, 1);

                    var listed = new List<string>();
                    // The dialog handler copies the names shown in the Captures list box, so the
                    // test can check which pictures were offered for rebuilding.
                    Ui.Answer<RebuildCapturesDialog>(d => listed.AddRange(((ListBox)d.Controls.Find("Captures", true)[0]).Items.Cast<string>()));
                    Ui.Command(editor, new ProjectRebuildCapturesInThisFolderCommand());

                    // Every preview whose name begins with "shot" is expected gone, shot_2.png and
                    // shotgun.png included, while the previews plain.png and other.gif stay.
                    Assert.Equal(new[] { "other.gif", "plain.png" }, Directory.GetFiles(previews).Select(Path.GetFileName).OrderBy(n => n));
                    // Only the picture that has a properties file is expected to be listed as a
                    // capture.
                    Assert.Equal(new[] { "shot.png" }, listed);
                    // The retaken capture takes the Width and Height of its OriginalImage, 40 by
                    // 30, in place of the 1 by 1 fixture; plain.png keeps 1 by 1 because it is not
                    // retaken.
                    Assert.Equal(new Size(40, 30), SizeOf(Path.Combine(content, "shot.png")));
                    Assert.Equal(new Size(1, 1), SizeOf(Path.Combine(content, "plain.png")));
                });
            }
        }

        [Fact]
        public void NewCaptureWritesTheNamedImageAndItsProperties()
        {
            using (new Settings("Capture=/bin/true"))
            {
                Ui.Run(editor =>
                {
                    editor.Open(Sample.Project());
                    Ui.Answer<CaptureDialog>(d =>
                    {
                        // The folder is given relative to the project's Content folder, as the
                        // path checked below shows.
                        Ui.Field(d, "ImageName", "first.png");
                        Ui.Field(d, "Folder", "Resources/Images");
                    });
                    Ui.Command(editor, new ProjectNewCaptureInThisFolderCommand());

                    IUrl image = editor.Project.ContentFolder.AddFile("Resources/Images/first.png");
                    // A new capture is expected to span the whole primary screen, so its size must
                    // equal the screen bounds.
                    Assert.Equal(Screen.PrimaryScreen.Bounds.Size, SizeOf(image.ToFileSystemPath()));
                    // The properties are expected in the file that
                    // FileSystem.Shared.GetFilePropertyFile names for the image, holding an
                    // OriginalImage element like the rebuild test's fixture.
                    string props = File.ReadAllText(FileSystem.Shared.GetFilePropertyFile(image).ToFileSystemPath());
                    Assert.Contains("<OriginalImage", props);
                });
            }
        }

        [Fact]
        public void LaunchMimicStartsTheProgramOfItsSetting()
        {
            string folder = Sample.TempFolder();
            string marker = Path.Combine(folder, "started");
            string program = Path.Combine(folder, "mimic.sh");
            // The script only touches a marker file, so the marker's existence proves the program
            // was started.
            File.WriteAllText(program, "#!/bin/sh\ntouch '" + marker + "'\n");
            // chmod is waited for, so the script is executable before the command tries to start
            // it.
            Process.Start("/bin/chmod", "+x " + program).WaitForExit();

            using (new Settings("Mimic=" + program))
                Ui.Run(editor => Ui.Command(editor, new ToolsLaunchMimicCommand()));
            // Polls up to 50 times at 100 ms, about five seconds in all, because the started
            // program can create the marker after the command has returned.
            for (int i = 0; i < 50 && !File.Exists(marker); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(marker));
        }
    }
}
