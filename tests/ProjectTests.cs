/*
 * Tests project-wide operations of the main window by writing files straight into a sample project
 * on disk: alt text and screen tips for an image, meta tags on several topics, concept collection
 * and its cache, and listing and editing micro content sets. Write puts text at a path relative to
 * the project file's folder and creates folders as needed. Html wraps a body in a minimal XHTML
 * topic, and Attributes reads back one attribute of every img in a topic. Most files are written
 * before editor.Open(project), so they are already there when the project opens.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using Xunit;

namespace Tests
{
    public class ProjectTests
    {
        private static IUrl Write(IUrl project, string path, string text)
        {
            // project is the project file's URL, so ToFolder gives the folder that paths such as
            // Content/A.htm are resolved against.
            IUrl url = project.ToFolder().AddFile(path);
            Directory.CreateDirectory(url.ToFolderPath());
            File.WriteAllText(url.ToFileSystemPath(), text);
            return url;
        }

        private static string Html(string body)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<html><head><title>T</title></head><body>" + body + "</body></html>";
        }

        private static string[] Attributes(IUrl topic, string name)
        {
            var doc = new XmlDocument();
            doc.Load(topic.ToFileSystemPath());
            // Values come back in document order, with an empty string for an img that has no such
            // attribute, since GetAttribute returns empty then.
            return doc.SelectNodes("//img").Cast<XmlElement>().Select(e => e.GetAttribute(name)).ToArray();
        }

        [Fact]
        public void AltAndScreenTipGoToTheElementsThatShowTheImage()
        {
            Ui.Run(editor =>
            {
                IUrl project = Sample.Project();
                // chart.png is linked three times, twice in A (once already with alt="old") and
                // once in B through a ../ path; other.png in B must stay untouched.
                IUrl chart = Write(project, "Content/Resources/Images/chart.png", "png");
                Write(project, "Content/Resources/Images/other.png", "png");
                IUrl a = Write(project, "Content/A.htm", Html("<p><img src=\"Resources/Images/chart.png\" /></p><img src=\"Resources/Images/chart.png\" alt=\"old\" />"));
                IUrl b = Write(project, "Content/Sub/B.htm", Html("<img src=\"../Resources/Images/chart.png\" /><img src=\"../Resources/Images/other.png\" />"));
                editor.Open(project);
                var messages = new List<string>();

                Ui.AnswerMessage(messages, "OK", 1);
                editor.ApplyAltAndScreenTipToProject(chart, "Chart", "Sales chart");
                // Two files and three links: both img tags in A and the first in B, with the old
                // alt replaced.
                Assert.Equal("Files Updated: 2\nLinks Updated: 3", messages.Last());
                Assert.Equal(new[] { "Chart", "Chart" }, Attributes(a, "alt"));
                // In B only the chart image gets a title; the other image reads back empty.
                Assert.Equal(new[] { "Sales chart", "" }, Attributes(b, "title"));

                // Two message boxes are answered this time, and the summary is expected to be the
                // last one.
                Ui.AnswerMessage(messages, "OK", 2);
                // Empty alt and screen tip remove the attributes instead of writing empty ones,
                // and still count as updates of the same three links.
                editor.ApplyAltAndScreenTipToProject(chart, "", "");
                Assert.Equal("Files Updated: 2\nLinks Updated: 3", messages.Last());
                Assert.DoesNotContain("alt=", File.ReadAllText(a.ToFileSystemPath()));
                Assert.DoesNotContain("title=", File.ReadAllText(b.ToFileSystemPath()));

                Ui.AnswerMessage(messages);
                // An image that no topic links to gives the no-links message instead of counts.
                editor.ApplyAltAndScreenTipToProject(Write(project, "Content/Resources/Images/unused.png", "png"), "Chart", "Sales chart");
                Assert.Equal("There were no links that needed to be updated.", messages.Last());
            });
        }

        [Fact]
        public void MetaTagsOfSeveralTopicsTakeOnlyTheChangedValues()
        {
            Ui.Run(editor =>
            {
                IUrl project = Sample.Project();
                // The meta tag set defines Author and Description; each topic starts with only its
                // own Author value.
                Write(project, "Project/MetaTagSets/Tags.catmetatags", "<Tags><Tag Name=\"Author\" /><Tag Name=\"Description\" /></Tags>");
                IUrl[] topics = new[] { "Ann", "Bob" }.Select(n => Write(project, "Content/" + n + ".htm", "<html><head><meta name=\"Author\" content=\"" + n + "\" /></head></html>")).ToArray();
                editor.Open(project);
                // Only Description is typed for both topics, so each file must keep its own Author
                // value with the new Description meta directly after it.
                Ui.Answer<TELTATRO.AppKit.Dialog>(d => Ui.Field(d, "meta_Description", "Sales"));
                ((TELTATRO.AppKit.Dialog)editor.GetMetaPropertiesDialog(topics)).Run(editor);
                foreach (IUrl topic in topics)
                    Assert.Contains("\"" + topic.GetFileName() + "\" /><meta name=\"Description\" content=\"Sales\"", File.ReadAllText(topic.ToFileSystemPath()));
            });
        }

        [Fact]
        public void ConceptsDefinedAndUsedInTopicsComeBack()
        {
            Ui.Run(editor =>
            {
                IUrl project = Sample.Project();
                // A defines Sales and Charts and uses Reports, while B defines Reports and uses
                // Sales; defined concepts come from semicolon-separated data-concepts values and
                // used ones from data-alink.
                Write(project, "Content/A.htm", Html("<span data-concepts=\"Sales;Charts\" /><a data-alink=\"Reports\">See also</a>"));
                IUrl b = Write(project, "Content/Sub/B.htm", Html("<span data-concepts=\"Reports\" /><a data-alink=\"Sales\">See also</a>"));
                editor.Open(project);

                var defined = new AutoCompleteStringCollection();
                var used = new AutoCompleteStringCollection();
                editor.CollectAlinkConcepts(defined);
                editor.CollectUsedAlinkConcepts(used);
                Assert.Equal(new[] { "Charts", "Reports", "Sales" }, defined.Cast<string>().OrderBy(c => c));
                Assert.Equal(new[] { "Reports", "Sales" }, used.Cast<string>().OrderBy(c => c));

                // A changed topic is computed again through the main window's cache update.
                Write(project, "Content/Sub/B.htm", Html("<span data-concepts=\"Forecasts\" />"));
                ((IAlinkProvider)editor).UpdateAlinkCache(b);
                // The collection is cleared so the check sees only what this call adds.
                defined.Clear();
                editor.CollectAlinkConcepts(defined);
                // Reports has gone because B no longer defines it after the cache update.
                Assert.Equal(new[] { "Charts", "Forecasts", "Sales" }, defined.Cast<string>().OrderBy(c => c));

                // With the Concept Window open, a topic changed on disk, or saved by its editor, is computed again too.
                Ui.Command(editor, new TELTATRO.CatapultMdiEditorApi.ViewPaneCommand { DefaultArgument = "ConceptWindow" });
                Write(project, "Content/Sub/B.htm", Html("<span data-concepts=\"Disk\" />"));
                // The change on disk is picked up asynchronously, so the test polls up to 50
                // times, 100 ms apart, pumping messages so the main window can react.
                for (int i = 0; i < 50 && !defined.Contains("Disk"); i++)
                {
                    Thread.Sleep(100);
                    Application.DoEvents();
                    editor.CollectAlinkConcepts(defined);
                }
                Write(project, "Content/Sub/B.htm", Html("<span data-concepts=\"Saved\" />"));
                // FileSaved tells the editor directly, so no wait is needed before Saved shows up.
                editor.FileSaved(b);
                editor.CollectAlinkConcepts(defined);
                // defined is not cleared in this part, so Disk and Saved are expected side by
                // side.
                Assert.True(defined.Contains("Disk") && defined.Contains("Saved"));
            });
        }

        /// <summary>
        /// The first item has two phrases, an empty response and a link to A; the second is
        /// unlinked, with a title, a response and an Audience property.
        /// </summary>
        private const string SetA = "<MicroContentSet><Item><Phrase>What is a chart?</Phrase><Phrase>Chart</Phrase><Response /><Link href=\"Content/A.htm\" /></Item>"
            + "<Item><Phrase>Old phrase</Phrase><Title>Old title</Title><Response><p>Old answer</p></Response><Properties Audience=\"All\" /></Item></MicroContentSet>";

        [Fact]
        public void MicroContentSetsAreListedRelativeToTheirFolder()
        {
            Ui.Run(editor =>
            {
                IUrl project = Sample.Project();
                Write(project, "Project/MicroContent/Answers.catmicro", SetA);
                Write(project, "Project/MicroContent/More/Questions.catmicro", "<MicroContentSet />");
                editor.Open(project);

                var list = new UrlList();
                editor.CollectMicroContent(list);
                // Each URL's Tag is expected to hold its path relative to the MicroContent folder,
                // with / between sub folders.
                Assert.Equal(new[] { "Answers.catmicro", "More/Questions.catmicro" }, list.Select(u => (string)u.Tag).OrderBy(t => t));
            });
        }

        [Fact]
        public void PhrasesAndUnlinkedResponsesAreReadAndUpdatedOnDisk()
        {
            Ui.Run(editor =>
            {
                IUrl project = Sample.Project();
                IUrl set = Write(project, "Project/MicroContent/Answers.catmicro", SetA);
                editor.Open(project);

                var phrases = new List<string>();
                var responses = new Dictionary<string, XmlDocument>();
                var titles = new Dictionary<string, string>();
                var properties = new Dictionary<string, XmlDocument>();
                // Phrases come from every item in order, while responses, titles and properties
                // are keyed by phrase for the unlinked item only.
                Assert.True(editor.GetPhrasesAndUnlinkedResponses(set, phrases, responses, titles, properties));
                Assert.Equal(new[] { "What is a chart?", "Chart", "Old phrase" }, phrases);
                Assert.Equal("<p>Old answer</p>", responses.Single(r => r.Key == "Old phrase").Value.OuterXml);
                Assert.Equal("Old title", titles["Old phrase"]);
                Assert.Equal("All", properties["Old phrase"].DocumentElement.GetAttribute("Audience"));

                var response = new XmlDocument();
                response.LoadXml("<p>New answer</p>");
                // The update takes a map from old to new phrase, responses keyed by the old
                // phrase, and an empty properties map.
                editor.UpdatePhrasesAndUnlinkedResponses(set, new Dictionary<string, string> { { "Old phrase", "New phrase" } },
                    new Dictionary<string, XmlDocument> { { "Old phrase", response } }, new Dictionary<string, XmlDocument>());

                // Only phrases and responses are cleared before reading again; titles and
                // properties keep their earlier entries.
                phrases.Clear();
                responses.Clear();
                editor.GetPhrasesAndUnlinkedResponses(set, phrases, responses, titles, properties);
                // The renamed phrase keeps its place, and its new response is found under the new
                // name.
                Assert.Equal(new[] { "What is a chart?", "Chart", "New phrase" }, phrases);
                Assert.Equal("<p>New answer</p>", responses["New phrase"].OuterXml);
            });
        }
    }
}
