using System.Linq;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using Xunit;

namespace Tests
{
    public class MainWindowTests
    {
        private static ToolStripMenuItem OpenMenu(Form editor, string menu, string item)
        {
            var top = editor.MainMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => i.Text == menu);
            top.ShowDropDown();
            var res = top.DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == item);
            top.HideDropDown();
            return res;
        }

        [Fact]
        public void ManageTemplatesFollowsTheProjectThroughTheMenu()
        {
            Ui.Run(editor =>
            {
                Assert.False(OpenMenu(editor, "Tools", "Manage Templates...").Enabled);
                editor.Open(Sample.Project());
                Assert.True(OpenMenu(editor, "Tools", "Manage Templates...").Enabled);
            });
        }

        [Fact]
        public void OpeningAProjectThenATopicShowsTheTopicInAChildWindow()
        {
            Ui.Run(editor =>
            {
                IUrl project = Sample.Project();
                Assert.True(editor.Open(project));
                Assert.Equal(project.ToString(), editor.GetCurrentProject().BaseUrl.AddFile("Sample.catprj").ToString());

                Assert.True(editor.Open(editor.GetCurrentProject().ContentFolder.AddFile("Topic.htm")));
                Editor child = editor.MdiChildren.OfType<Editor>().Single();
                Assert.Equal("Topic.htm", child.Text);
                Assert.True(child.Visible);
            });
        }
    }
}
