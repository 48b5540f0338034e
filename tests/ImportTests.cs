/*
 * Exercises making and importing projects through the editor's commands and checks the projects
 * they leave on disk and open. AnswerWizard fills in the project wizard's name, parent folder and
 * optional source, and AssertOpen checks both that <parent>/<name>/<name>.catprj exists and that
 * the editor's open project is based in that folder. Several tests collect the messages shown into
 * a list and then assert how many there were or what they said.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CatapultMdiFullDependencyKit;
using TELTATRO.AppKit;
using TELTATRO.CatapultGettingStartedKit;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CoreKit;
using TELTATRO.HtmlConversionKit;
using Xunit;

namespace Tests
{
    public class ImportTests
    {
        // The next wizard gets a project name and parent folder (and a source where given); [0] gets the source it showed.
        private static string[] AnswerWizard(string name, string parent, string source = null)
        {
            // An array, rather than a string, lets the caller read what the handler saw after the
            // handler has run.
            var shown = new string[1];
            Ui.Answer<ProjectWizardDialog>(d =>
            {
                Control box = d.Controls.Find("Source", true).FirstOrDefault();
                // A wizard with no Source control leaves shown[0] null; giving a source to such a
                // wizard would throw a NullReferenceException at box.Text.
                shown[0] = box?.Text;
                if (source != null)
                    box.Text = source;
                Ui.Field(d, "ProjectName", name);
                Ui.Field(d, "ParentFolder", parent);
            });
            return shown;
        }

        private static void AssertOpen(CatapultFullDependencyMdiEditor editor, string parent, string name)
        {
            Assert.True(File.Exists(Path.Combine(parent, name, name + ".catprj")));
            // The base URL is compared with a trailing slash: for parent /tmp/p and name Fresh the
            // project must be based at the folder URL of /tmp/p/Fresh/.
            Assert.Equal(new Url(Path.Combine(parent, name) + "/").ToString(), editor.Project.BaseUrl.ToString());
        }

        [Fact]
        public void NewProjectFromTheMenuMakesAndOpensAProjectFromItsTemplate()
        {
            Ui.Run(editor =>
            {
                string parent = Sample.TempFolder();
                string template = Sample.Project("Template").ToFileSystemPath();
                var messages = new List<string>();
                // Three wizard handlers are set up in turn: the first gives the template path with
                // an x appended, the second the name Fresh and the parent folder, the last the
                // real template path.
                Ui.Answer<ProjectWizardDialog>(d => Ui.Field(d, "Template", template + "x"), null);
                AnswerWizard("Fresh", parent);
                Ui.AnswerMessage(messages);
                // The last handler asserts that no Fresh folder exists yet when it runs.
                Ui.Answer<ProjectWizardDialog>(d =>
                {
                    Assert.False(Directory.Exists(Path.Combine(parent, "Fresh")));
                    Ui.Field(d, "Template", template);
                });
                // The template path is also passed along with the command.
                Ui.Command(editor, new TELTATRO.CatapultMdiEditorApi.FileNewProjectCommand(), template);
                // Exactly one message is expected, and the project made from the template must be
                // open and hold Content/Topic.htm.
                Assert.Single(messages);
                AssertOpen(editor, parent, "Fresh");
                Assert.True(File.Exists(Path.Combine(parent, "Fresh", "Content", "Topic.htm")));
            });
        }

        /// <summary>
        /// Each import command gets its own project name (Imported0, Imported1 and so on) and a new
        /// parent folder, and must leave its project open with the source's file name under
        /// Content; the source-control import, which has no source file, is expected to leave
        /// Topic.htm there instead.
        /// </summary>
        [Fact]
        public void EachImportEndsWithItsNewProjectOpen()
        {
            string sources = Sample.TempFolder();
            string frameMaker = Path.Combine(sources, "framemaker.exe");
            File.WriteAllText(frameMaker, "");
            // Maps each import command to the name of the source file it is given; null marks the
            // source-control import.
            var imports = new Dictionary<Command, string>
            {
                { new FileImportProjectFromCHMCommand(), "help.chm" },
                { new FileImportProjectFromHHPCommand(), "help.hhp" },
                { new FileImportProjectFromRHCommand(), "help.xpj" },
                { new FileImportProjectFromDocToHelpCommand(), "help.d2h" },
                { new FileImportProjectFromSourceControlCommand(), null },
                { new FileImportProjectFromExcelCommand(), "book.xlsx" },
                { new FileImportProjectFromFrameCommand(), "guide.fm" },
                { new FileImportProjectFromDitaCommand(), "topic.dita" },
                { new FileImportProjectFromHtmlCommand(), "page.htm" },
            };
            // Excel use is switched off and FrameMaker is set to the empty framemaker.exe made
            // above; ExcelImportWithoutExcelSaysItIsNotInstalled, which runs with no settings,
            // expects the Excel import to stop instead.
            using (new Settings("Office/DontUseExcel=true", "FrameMaker=" + frameMaker))
            Ui.Run(editor =>
            {
                int i = 0;
                foreach (KeyValuePair<Command, string> import in imports)
                {
                    string name = "Imported" + i++;
                    string parent = Sample.TempFolder();
                    // A source-control repository is fetched as a folder that holds a project.
                    string source = import.Value == null ? Sample.Project("Repo").ToFolder().ToFileSystemPath() : Path.Combine(sources, import.Value);
                    // Each source file holds a line naming itself, so it is never empty.
                    if (import.Value != null)
                        File.WriteAllText(source, "source " + import.Value);
                    AnswerWizard(name, parent, source);
                    Ui.Command(editor, import.Key);
                    AssertOpen(editor, parent, name);
                    // The command's type name is the assertion message, so a failure names the
                    // import that failed.
                    Assert.True(File.Exists(Path.Combine(parent, name, "Content", import.Value ?? "Topic.htm")), import.Key.GetType().Name);
                }
            });
        }

        /// <summary>
        /// With a project open, the Dita import's New variant is expected to copy the source into
        /// that project's Content folder and keep that project open, not to make the Unused project
        /// that the wizard is given.
        /// </summary>
        [Fact]
        public void TheNewVariantWithAProjectOpenImportsIntoThatProject()
        {
            Ui.Run(editor =>
            {
                IUrl project = Sample.Project();
                editor.Open(project);
                string source = Path.Combine(Sample.TempFolder(), "topic.dita");
                IUrl copy = project.ToFolder().AddFile("Content/topic.dita");
                var messages = new List<string>();
                AnswerWizard("Unused", Sample.TempFolder(), source);
                Ui.AnswerMessage(messages);
                // The source file is written only inside this later handler, so it exists only
                // from that point on.
                Ui.Answer<ProjectWizardDialog>(d =>
                {
                    Assert.False(copy.DoesDirectoryExist());
                    File.WriteAllText(source, "<topic/>");
                });
                Ui.Command(editor, new FileImportProjectNewFromDitaCommand());
                Assert.Single(messages);
                // The open project must still be the one opened above, with the copied topic in
                // its Content folder.
                Assert.Equal(project.ToFolder().ToString(), editor.Project.BaseUrl.ToString());
                Assert.True(copy.DoesFileExist());
            });
        }

        /// <summary>
        /// With no settings given, the Excel import is expected to stop with a single "Excel is not
        /// installed" message and to open no project.
        /// </summary>
        [Fact]
        public void ExcelImportWithoutExcelSaysItIsNotInstalled()
        {
            using (new Settings())
            Ui.Run(editor =>
            {
                var messages = new List<string>();
                Ui.AnswerMessage(messages);
                Ui.Command(editor, new FileImportProjectFromExcelCommand());
                Assert.Contains("Excel is not installed", messages.Single());
                Assert.Null(editor.Project);
            });
        }

        [Fact]
        public void ManageTemplatesNeedsAProjectAndListsItsTemplates()
        {
            Ui.Run(editor =>
            {
                // With no project open the command is expected to be disabled.
                Assert.False(Ui.Update(editor, new ToolsManageTemplatesCommand()).Enabled);
                IUrl project = Sample.Project();
                // A template named Manual is created in the project's Project/Templates folder
                // before the project is opened; the dialog handler copies the Templates list box
                // items, so the template's file path can be looked for among them.
                IUrl template = TELTATRO.CatapultProjectKit.CatapultProject.Create(project.ToFolder().AddFolder("Project/Templates"), "Manual", null);
                editor.Open(project);
                var listed = new List<string>();
                Ui.Answer<TELTATRO.CatapultProjectTemplateKit.ManageTemplatesDialog>(d => listed.AddRange(((ListBox)d.Controls.Find("Templates", true)[0]).Items.Cast<string>()));
                Ui.Command(editor, new ToolsManageTemplatesCommand());
                Assert.Contains(template.ToFileSystemPath(), listed);
            });
        }

        [Fact]
        public void TagSoupTopicIsConvertedPreviewedAndOpensAsXhtml()
        {
            Ui.Run(editor =>
            {
                IUrl project = Sample.Project();
                editor.Open(project);
                IUrl topic = project.ToFolder().AddFile("Content/Soup.htm");
                // The topic is not well-formed XML: it has unclosed HTML, p and br elements, an
                // &nbsp; entity that XML does not define, and b and i closed in the wrong order.
                File.WriteAllText(topic.ToFileSystemPath(), "<HTML><body><p>One<br>two &nbsp;<b>bold<i>x</b></i><p>Three</body>");
                var messages = new List<string>();
                // The message is answered Yes, and the preview handler records the converted text
                // and ticks Backup, so the original is kept as Soup.htm.bak.
                Ui.AnswerMessage(messages, "Yes");
                string preview = null;
                Ui.Answer<ConversionPreviewDialog>(d =>
                {
                    preview = d.Controls.Find("Converted", true)[0].Text;
                    ((CheckBox)d.Controls.Find("Backup", true)[0]).Checked = true;
                });
                // Open is expected to succeed once the topic is converted, and the written file
                // must match the previewed text exactly.
                Assert.True(editor.Open(topic));
                Assert.Contains("Convert To XML Wizard", messages.Single());
                string converted = File.ReadAllText(topic.ToFileSystemPath());
                Assert.Equal(preview, converted);
                // LoadXml throws XmlException on text that is not well-formed, so this line is the
                // well-formedness check.
                new XmlDocument().LoadXml(converted);
                // The misnested b and i are expected to come out properly nested, with i closed
                // inside b.
                Assert.Contains("<b>bold<i>x</i></b>", converted);
                // The backup keeps the original text, which starts with <HTML>.
                Assert.StartsWith("<HTML>", File.ReadAllText(topic.ToFileSystemPath() + ".bak"));
                Assert.NotNull(editor.RootEditor.FindContainedEditor(topic));
            });
        }

        /// <summary>
        /// Opening a .dita file that belongs to no project is expected to return false and start
        /// the Dita import instead. Its wizard shows the file in the Source box, and the import
        /// ends with project FromDita open and the file copied into its Content folder.
        /// </summary>
        [Fact]
        public void DitaFileOutsideImportsStartsTheDitaImportWithIt()
        {
            Ui.Run(editor =>
            {
                string dita = Path.Combine(Sample.TempFolder(), "concept.dita");
                File.WriteAllText(dita, "<concept id=\"c\"><title>C</title></concept>");
                string parent = Sample.TempFolder();
                string[] shown = AnswerWizard("FromDita", parent);
                Assert.False(editor.Open(new Url(dita)));
                Assert.Equal(dita, shown[0]);
                AssertOpen(editor, parent, "FromDita");
                Assert.True(File.Exists(Path.Combine(parent, "FromDita", "Content", "concept.dita")));
            });
        }
    }
}
