/*
 * Exercises parts of the main window: the start page's home links, the File > Import menu, the
 * dockable panes, the table style menu, the page properties dialog and the page flow renderer.
 * Menu state is checked through Ui.Update, which sends a command in update mode and returns its
 * context for Checked, Enabled or loaded Items. Ui.Command runs a command as a click would. The
 * start page and Import menu tests run against the bare main window; the others open the sample
 * project first.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CoreKit;
using TELTATRO.XmlPageEditorKit;
using TELTATRO.XmlPageKit;
using TELTATRO.XmlTextKit;
using Xunit;

namespace Tests
{
    public class PageTests
    {
        [Fact]
        public void TheStartPageShowsTheThreeHomeItems()
        {
            Ui.Run(editor =>
            {
                Control start = editor.Controls["StartPage"];
                string[] links = start.Controls.OfType<LinkLabel>().Select(l => l.Text).ToArray();
                // Only the last three link labels are compared, so the start page may hold other
                // links before them.
                Assert.Equal(new[] { "Getting Started Guide", "Getting Started Video", "Getting Started Tutorial" }, links.Skip(links.Length - 3));
                Assert.Equal(3, start.Controls.OfType<PictureBox>().Count());
            });
        }

        // Opening File > Import updates each of its items.
        [Fact]
        public void TheImportMenuOpensAndOffersItsImports()
        {
            Ui.Run(editor =>
            {
                // Items[0] is taken to be the File menu; Single throws if there is no Import item
                // or more than one.
                var file = (ToolStripMenuItem)editor.MainMenuStrip.Items[0];
                file.ShowDropDown();
                var import = file.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Import");
                import.ShowDropDown();
                Assert.True(import.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "HTML (New)...").Enabled);
            });
        }

        [Fact]
        public void EachPaneOpensOnceAndChecksItsItem()
        {
            Ui.Run(editor =>
            {
                editor.Open(Sample.Project());
                // An empty Styles.css gives the Local Formatting pane exactly one stylesheet to
                // list.
                File.WriteAllText(editor.Project.ContentFolder.AddFile("Styles.css").ToFileSystemPath(), "");
                foreach (string name in new[] { "TextAnalysis", "LocalFormatting", "ConceptWindow" })
                {
                    // Text Analysis has its own command; the other two panes are opened through
                    // ViewPaneCommand with the pane's name as the default argument.
                    var command = name == "TextAnalysis" ? new ToolsTextAnalysisPaneCommand() : (TELTATRO.AppKit.Command)new ViewPaneCommand { DefaultArgument = name };
                    Assert.False(Ui.Update(editor, command).Checked);
                    // Running the command twice shows a second run opens no extra copy: one
                    // control named after the pane is expected, docked right and checked.
                    Ui.Command(editor, command);
                    Ui.Command(editor, command);

                    Assert.Single(editor.Controls.Find(name, false));
                    Assert.Equal(DockStyle.Right, editor.Controls[name].Dock);
                    Assert.True(Ui.Update(editor, command).Checked);
                }
                // The list is expected to hold only the stylesheet's file name.
                Assert.Equal(new[] { "Styles.css" }, ((ListBox)editor.Controls["LocalFormatting"]).Items.Cast<string>());
            });
        }

        [Fact]
        public void TheTableStyleMenuListsTheProjectsTableStyles()
        {
            Ui.Run(editor =>
            {
                editor.Open(Sample.Project());
                IUrl folder = editor.GetCurrentProject().ContentFolder.AddFolder("Resources/TableStyles");
                Directory.CreateDirectory(folder.ToFileSystemPath());
                // Two files with the cattablestyle extension go into Resources/TableStyles; the
                // menu lists them by name without extension, in no set order, hence the sort.
                foreach (string name in new[] { "Basic", "Alternate" })
                    File.WriteAllText(folder.AddFile(name, "cattablestyle").ToFileSystemPath(), "<TableStyle />");

                // Ui.Update sets LoadNewItems, so the context's Items holds the entries the update
                // built.
                var items = Ui.Update(editor, new MenuTableStyleCommand()).Items;
                Assert.Equal(new[] { "Alternate", "Basic" }, items.Select(c => c.ToString()).OrderBy(n => n));
            });
        }

        /// <summary>
        /// Runs the page dialog on a bag with a page width of 8.5in, types 6in into Width and
        /// clicks button; the source bag must stay unchanged either way, and edits come back in the
        /// second bag.
        /// </summary>
        private static PropertyBag RunPageDialog(CatapultMdiFullDependencyKit.CatapultFullDependencyMdiEditor editor, string button)
        {
            var bag = new PropertyBag();
            bag[new PropertyPath("page", "Width")] = "8.5in";
            var newbag = new PropertyBag();
            Ui.Answer<XmlPageDialog>(f => Ui.Field(f, "Width", "6in"), button);
            editor.Run(editor, bag, newbag);
            Assert.Equal("8.5in", bag[new PropertyPath("page", "Width")]);
            return newbag;
        }

        [Fact]
        public void RunCopiesAnEditedPagePropertyOnOkOnly()
        {
            Ui.Run(editor =>
            {
                // With OK the edited width is copied into the new bag; with Cancel the new bag
                // stays empty.
                Assert.Equal("6in", RunPageDialog(editor, "OK")[new PropertyPath("page", "Width")]);
                Assert.Empty(RunPageDialog(editor, "Cancel"));
            });
        }

        [Fact]
        public void LoadFlowSetsARendererInTheProjectsLanguage()
        {
            Ui.Run(editor =>
            {
                editor.Open(Sample.Project());
                var doc = new XmlDocument();
                doc.LoadXml("<Frame><p>One</p><p>Two</p></Frame>");
                var flow = new XmlPageFlow(doc.DocumentElement);
                var resources = new SharedResourcesManager();
                // LoadFlow is expected to give the flow a renderer whose box document uses the
                // project's language and the resources manager passed in.
                editor.LoadFlow(flow, resources);

                BoxDocument boxes = flow.FlowRenderer.BoxLayout.BoxDocument;
                Assert.Equal("en-us", boxes.DefaultLanguage);
                Assert.Same(resources, boxes.SharedResourcesManager);
                // The count of 3 from two paragraphs pins down how the layout turns this frame
                // into boxes.
                Assert.Equal(3, boxes.Boxes.Count);
                Assert.Equal("print", flow.FlowRenderer.BoxLayout.Stylesheet.Medium);
            });
        }
    }
}
