// Stands in for TELTATRO.CatapultProjectKit: the project on disk, its folders and file types, its content analysis,
// concept sets and micro content sets.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultProjectKit
{
    /// <summary>
    /// In this stub the project and its parts are plain XML files under the project folder, read in
    /// constructors and written by Save methods through XmlDocument. CatapultProject builds its
    /// concept set file and content analyzer on first use and keeps them. A missing concept set
    /// file is computed from the topics under Content/ and saved at once. The content analyzer
    /// scans topics and page layouts on its first lookup and reuses that scan until Refresh is
    /// called. MicroContentHelper reads and rewrites a set through MicroContentSet and gives false
    /// for a set that fails to parse.
    /// </summary>
    public enum CatapultFileType
    {
        HelpTopic,
        Snippet,
        MasterPage,
        PageLayout,
        Stylesheet,
        TableStyle,
        Toc,
        Target,
        BatchTarget,
        Destination,
        Glossary,
        ConditionTagSet,
        VariableSet,
        MetaTagSet,
        MicroContent,
        Skin
    }

    // A project is a folder <Name>/ holding <Name>.catprj (XML whose root attributes are the project's
    // properties), Content/, Project/ and Output/.
    public class CatapultProject
    {
        public const string Extension = "catprj";

        // The extension and the project-relative folder of each kind of file that the add-file dialog makes.
        private static readonly Dictionary<CatapultFileType, string[]> mFileTypes = new Dictionary<CatapultFileType, string[]>
        {
            { CatapultFileType.HelpTopic, new[] { "htm", "Content/" } },
            { CatapultFileType.Snippet, new[] { CatapultSnippetFile.Extension, "Content/Resources/Snippets/" } },
            { CatapultFileType.MasterPage, new[] { CatapultMasterPageFile.Extension, "Content/Resources/MasterPages/" } },
            { CatapultFileType.PageLayout, new[] { FileExtensions.PageLayout, "Content/Resources/PageLayouts/" } },
            { CatapultFileType.Stylesheet, new[] { "css", "Content/Resources/Stylesheets/" } },
            { CatapultFileType.TableStyle, new[] { "cattablestyle", "Content/Resources/TableStyles/" } },
            { CatapultFileType.Toc, new[] { CatapultTocFile.Extension, "Project/TOCs/" } },
            { CatapultFileType.Target, new[] { CatapultTargetFile.Extension, "Project/Targets/" } },
            { CatapultFileType.BatchTarget, new[] { CatapultBatchTargetFile.Extension, "Project/Targets/" } },
            { CatapultFileType.Destination, new[] { CatapultDestinationFile.Extension, "Project/Destinations/" } },
            { CatapultFileType.Glossary, new[] { CatapultGlossaryFile.Extension, "Project/Glossaries/" } },
            { CatapultFileType.ConditionTagSet, new[] { CatapultConditionTagSetFile.Extension, "Project/ConditionTagSets/" } },
            { CatapultFileType.VariableSet, new[] { CatapultVariableSetFile.Extension, "Project/VariableSets/" } },
            { CatapultFileType.MetaTagSet, new[] { CatapultMetaTagSetFile.Extension, "Project/MetaTagSets/" } },
            { CatapultFileType.MicroContent, new[] { CatapultMicroContentFile.Extension, "Project/MicroContent/" } },
            { CatapultFileType.Skin, new[] { "catskin", "Project/Skins/" } }
        };

        private readonly XmlElement mRoot;
        private CatapultGlobalConceptSetFile mGlobalConceptSetFile;
        private ProjectContentAnalyzer mContentAnalyzer;

        public CatapultProject(IUrl projectFile)
        {
            BaseUrl = projectFile.ToFolder();
            var doc = new XmlDocument();
            doc.Load(projectFile.ToFileSystemPath());
            mRoot = doc.DocumentElement;
            foreach (XmlAttribute attribute in mRoot.Attributes)
                Properties[new PropertyPath("prop", attribute.Name)] = attribute.Value;
        }

        public IUrl BaseUrl { get; private set; }
        public IUrl ContentFolder { get { return BaseUrl.AddFolder("Content"); } }
        public IUrl OutputFolder { get { return BaseUrl.AddFolder("Output"); } }
        public IUrl UserFolder { get { return BaseUrl.AddFolder("Project/Users"); } }
        public IUrl MicroContentFolder { get { return BaseUrl.AddFolder("Project/MicroContent"); } }
        public IUrl ImportFileFolder { get { return BaseUrl.AddFolder("Project/Imports"); } }
        public PropertyBag Properties { get; } = new PropertyBag();
        public ProjectRfs RootRfs { get; } = new ProjectRfs();

        public ISourceControlProvider SourceControlProvider
        {
            get { return mRoot.HasAttribute("SourceControl") ? new ExternalSourceControlProvider(this) : null; }
        }

        public CatapultGlobalConceptSetFile GlobalConceptSetFile
        {
            get { return mGlobalConceptSetFile ?? (mGlobalConceptSetFile = new CatapultGlobalConceptSetFile(this)); }
        }

        public ProjectContentAnalyzer ContentAnalyzer
        {
            get { return mContentAnalyzer ?? (mContentAnalyzer = new ProjectContentAnalyzer(this)); }
        }

        // Makes <parentFolder>/<name>/ with <name>.catprj and Content/; a template project lends its project
        // file, Content/ and Project/.
        public static IUrl Create(IUrl parentFolder, string name, IUrl template)
        {
            IUrl folder = parentFolder.AddFolder(name);
            IUrl projectFile = folder.AddFile(name, Extension);
            FileSystem.Shared.CreateDirectory(folder.AddFolder("Content"));
            if (template == null)
            {
                File.WriteAllText(projectFile.ToFileSystemPath(), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<CatapultProject xml:lang=\"en-us\" />\n");
                return projectFile;
            }

            File.Copy(template.ToFileSystemPath(), projectFile.ToFileSystemPath(), true);
            foreach (string sub in new[] { "Content", "Project" })
            {
                string source = template.ToFolder().AddFolder(sub).ToFileSystemPath();
                foreach (Url file in FileSystem.Shared.CollectFiles(new Url(source), "*", FileTreeOperation.Deep, HiddenAttributeOperation.Include))
                {
                    IUrl target = folder.AddFolder(sub).AddFile(file.ToFileSystemPath().Substring(source.Length));
                    FileSystem.Shared.CreateDirectory(target);
                    File.Copy(file.ToFileSystemPath(), target.ToFileSystemPath(), true);
                }
            }
            return projectFile;
        }

        public static IUrl LocateProjectUrl(IUrl folder)
        {
            for (var dir = new DirectoryInfo(folder.ToFolderPath()); dir != null; dir = dir.Parent)
            {
                FileInfo file = dir.Exists ? dir.GetFiles("*." + Extension).FirstOrDefault() : null;
                if (file != null)
                    return new Url(file.FullName);
            }
            return null;
        }

        // A file in Content/ stays where it is; from outside, images go under Content/Resources/Images/, the rest in Content/.
        public static IUrl GetProjectFileForExternalSourceFile(IUrl baseUrl, IUrl source)
        {
            if (baseUrl.AddFolder("Content").IsPrefixOf(source))
                return source;
            string folder = source.HasExtensionIn(FileExtensions.Image) ? "Content/Resources/" + CatapultPictureFile.TypeFolder : "Content";
            return baseUrl.AddFolder(folder).AddFile(source.GetFileNameAndExtension());
        }

        public static string ExtensionOf(CatapultFileType type)
        {
            return mFileTypes[type][0];
        }

        public IUrl FolderOf(CatapultFileType type)
        {
            return BaseUrl.AddFolder(mFileTypes[type][1]);
        }

        public CatapultUserFile LoadCurrentUser()
        {
            return new CatapultUserFile(UserFolder.AddFile(Environment.UserName, "xml"));
        }

        public UrlList CollectImages()
        {
            return CollectContentFiles(ContentFolder, FileExtensions.Image);
        }

        public UrlList CollectMasterPages()
        {
            return CollectContentFiles(ContentFolder, CatapultMasterPageFile.ExtensionList);
        }

        public UrlList CollectMicroContentSets()
        {
            return CollectContentFiles(MicroContentFolder, CatapultMicroContentFile.ExtensionList);
        }

        public UrlList CollectContentFiles(IUrl folder, string extensions)
        {
            var res = new UrlList();
            res.AddRange(FileSystem.Shared.CollectFiles(folder, "*", FileTreeOperation.Deep).Where(u => u.HasExtensionIn(extensions)).OrderBy(u => u.ToString()));
            return res;
        }

        public IUrl GetMasterOrFirstStylesheetUrl(object medium)
        {
            return PropertyUrl("MasterStylesheet") ?? CollectContentFiles(ContentFolder, "css").FirstOrDefault();
        }

        public IUrl GetBrandingStylesheetUrl(object medium)
        {
            return PropertyUrl("BrandingStylesheet");
        }

        private IUrl PropertyUrl(string name)
        {
            string path = mRoot.GetAttribute(name);
            return String.IsNullOrEmpty(path) ? null : new Url(BaseUrl, path);
        }
    }

    public class ProjectRfs
    {
        public UrlList CollectFilesDeep(IUrl folder, string pattern, UrlList excludeFolders)
        {
            var res = FileSystem.Shared.CollectFiles(folder, pattern, FileTreeOperation.Deep);
            if (excludeFolders != null)
                res.RemoveAll(u => excludeFolders.Any(f => f.IsPrefixOf(u)));
            return res;
        }

        // help.chm, else help1.chm, help2.chm ... : the first that is neither in names nor on disk.
        public Url GenerateUniqueUrl(IUrl url, UrlList names)
        {
            Url res = url.ToUrl();
            for (int i = 1; names.ContainsNormalized(res) || res.DoesFileExist(); i++)
                res = url.ToFolder().AddFile(url.NameWithoutExtension + i, url.Extension).ToUrl();
            return res;
        }
    }

    public interface ISourceControlProvider
    {
        UrlList ExcludeFolders { get; }
        DialogAllResult CheckOut(UrlList urls);
    }

    // Source control is an outside program, found through the "SourceControl" setting; a check-out runs it
    // and leaves the files writable.
    public class ExternalSourceControlProvider : ISourceControlProvider
    {
        public ExternalSourceControlProvider(CatapultProject project)
        {
            ExcludeFolders = project.OutputFolder.ToUrlList();
        }

        public UrlList ExcludeFolders { get; private set; }

        public DialogAllResult CheckOut(UrlList urls)
        {
            var alert = new UserAlert();
            string program = Registry.Shared.GetString("SourceControl");
            if (String.IsNullOrEmpty(program))
            {
                alert.ReportException("The source control program is not installed.");
                return DialogAllResult.Cancel;
            }

            if (!alert.ConfirmYesNo(String.Format("Check out {0} file(s)?", urls.Count)))
                return DialogAllResult.Cancel;

            System.Diagnostics.Process.Start(program, "checkout " + String.Join(" ", urls.Select(u => "\"" + u.ToFileSystemPath() + "\"")));
            foreach (Url url in urls.Where(u => u.DoesFileExist()))
                File.SetAttributes(url.ToFileSystemPath(), File.GetAttributes(url.ToFileSystemPath()) & ~FileAttributes.ReadOnly);
            return DialogAllResult.OK;
        }
    }

    // Finds, by scanning the project's topics and page layouts, the elements whose src or href names a file.
    public class ProjectContentAnalyzer
    {
        private readonly CatapultProject mProject;
        private List<Tuple<string, int, string>> mLinks;

        public ProjectContentAnalyzer(CatapultProject project)
        {
            mProject = project;
        }

        public void Refresh()
        {
            var links = new List<Tuple<string, int, string>>();
            foreach (Url file in mProject.CollectContentFiles(mProject.ContentFolder, FileExtensions.XhtmlFile + ";" + FileExtensions.PageLayout))
            {
                var doc = new XmlDocument();
                try
                {
                    XmlDocumentWrapper.Load(doc, file);
                }
                catch (XmlException)
                {
                    continue;
                }

                string path = file.ToRelative(mProject.BaseUrl).ToString();
                XmlNodeList elements = doc.SelectNodes("//*");
                for (int i = 0; i < elements.Count; i++)
                {
                    foreach (string name in new[] { "src", "href" })
                    {
                        string target = Resolve(file.ToFolder(), ((XmlElement)elements[i]).GetAttribute(name));
                        if (target != null)
                            links.Add(Tuple.Create(path, i, target));
                    }
                }
            }
            mLinks = links;
        }

        public DataTable LookupIncomingFileLinks(IUrl relativeUrl)
        {
            if (mLinks == null)
                Refresh();

            var table = new DataTable();
            table.Columns.Add("Path", typeof(string));
            table.Columns.Add("Element", typeof(int));
            string target = Path.GetFullPath(new Url(mProject.BaseUrl, relativeUrl.ToString()).ToFileSystemPath());
            foreach (var link in mLinks.Where(l => String.Equals(l.Item3, target, StringComparison.OrdinalIgnoreCase)).Distinct())
                table.Rows.Add(link.Item1, link.Item2);
            return table;
        }

        // The full path that a link names, or null for an empty, bookmark-only or outside (scheme) link.
        private static string Resolve(IUrl folder, string link)
        {
            int cut = link.IndexOfAny(new[] { '#', '?' });
            if (cut >= 0)
                link = link.Substring(0, cut);
            if (link.Length == 0 || link.Contains("://") || link.StartsWith("mailto:"))
                return null;
            return Path.GetFullPath(new Url(folder, Uri.UnescapeDataString(link)).ToFileSystemPath());
        }
    }

    // The concepts of the project, per topic, kept in Project/GlobalConceptSet.xml:
    // <ConceptSet><File Path="Content/a.htm"><Defined>A</Defined><Used>B</Used></File>...</ConceptSet>.
    // A missing file is computed from the whole project when the project first asks for it.
    public class CatapultGlobalConceptSetFile
    {
        public CatapultGlobalConceptSetFile(CatapultProject project)
        {
            Project = project;
            Url = project.BaseUrl.AddFile("Project/GlobalConceptSet.xml");
            if (Url.DoesFileExist())
            {
                Document.Load(Url.ToFileSystemPath());
            }
            else
            {
                Document.LoadXml("<ConceptSet />");
                new GlobalConceptSetComputer(this).Compute(null);
            }
        }

        public CatapultProject Project { get; private set; }
        public IUrl Url { get; private set; }
        public XmlDocument Document { get; } = new XmlDocument();

        public void CollectAlinkConcepts(AutoCompleteStringCollection coll)
        {
            Collect(coll, "Defined");
        }

        public void CollectUsedAlinkConcepts(AutoCompleteStringCollection coll)
        {
            Collect(coll, "Used");
        }

        private void Collect(AutoCompleteStringCollection coll, string kind)
        {
            foreach (XmlNode node in Document.SelectNodes("//" + kind))
            {
                if (!coll.Contains(node.InnerText))
                    coll.Add(node.InnerText);
            }
        }

        public void Save()
        {
            FileSystem.Shared.CreateDirectory(Url);
            Document.Save(Url.ToFileSystemPath());
        }
    }

    // Topics define concepts with concept markers, any element with data-concepts="A;B" (the topic belongs to A
    // and B), and use them with A-links, any element with data-alink="A;B" (a link to the topics of A and B).
    public class GlobalConceptSetComputer
    {
        private readonly CatapultGlobalConceptSetFile mFile;

        public GlobalConceptSetComputer(CatapultGlobalConceptSetFile file)
        {
            mFile = file;
        }

        // Recomputes the entry of changedFile, or of every topic when changedFile is null, and saves the set.
        public void Compute(IUrl changedFile)
        {
            CatapultProject project = mFile.Project;
            UrlList topics = changedFile == null ? project.CollectContentFiles(project.ContentFolder, FileExtensions.XhtmlFile) : changedFile.ToUrlList();
            lock (mFile)
            {
                XmlElement root = mFile.Document.DocumentElement;
                if (changedFile == null)
                    root.RemoveAll();
                foreach (Url topic in topics)
                {
                    string path = topic.ToRelative(project.BaseUrl).ToString();
                    foreach (XmlElement old in root.SelectNodes("File").Cast<XmlElement>().Where(n => n.GetAttribute("Path") == path).ToList())
                        root.RemoveChild(old);
                    if (topic.HasExtensionIn(FileExtensions.XhtmlFile) && topic.DoesFileExist())
                        AddTopic(root, topic, path);
                }
                mFile.Save();
            }
        }

        private static void AddTopic(XmlElement root, Url topic, string path)
        {
            var doc = new XmlDocument();
            try
            {
                XmlDocumentWrapper.Load(doc, topic);
            }
            catch (XmlException)
            {
                return;
            }

            XmlElement entry = root.OwnerDocument.CreateElement("File");
            entry.SetAttribute("Path", path);
            foreach (XmlElement element in doc.SelectNodes("//*[@data-concepts or @data-alink]"))
            {
                AddConcepts(entry, "Defined", element.GetAttribute("data-concepts"));
                AddConcepts(entry, "Used", element.GetAttribute("data-alink"));
            }
            root.AppendChild(entry);
        }

        private static void AddConcepts(XmlElement entry, string kind, string concepts)
        {
            foreach (string concept in concepts.Split(';').Select(c => c.Trim()).Where(c => c.Length > 0))
                entry.AppendChild(entry.OwnerDocument.CreateElement(kind)).InnerText = concept;
        }
    }

    // <CatapultUser ImageFolder="..." />, one per user under Project/Users/.
    public class CatapultUserFile
    {
        private readonly IUrl mUrl;

        public CatapultUserFile(IUrl url)
        {
            mUrl = url;
            if (url.DoesFileExist())
            {
                var doc = new XmlDocument();
                doc.Load(url.ToFileSystemPath());
                string folder = doc.DocumentElement.GetAttribute("ImageFolder");
                ImageFolder = String.IsNullOrEmpty(folder) ? null : new Url(folder);
            }
        }

        public IUrl ImageFolder { get; set; }

        public void Save()
        {
            var doc = new XmlDocument();
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("CatapultUser"));
            if (ImageFolder != null)
                root.SetAttribute("ImageFolder", ImageFolder.ToString());
            FileSystem.Shared.CreateDirectory(mUrl);
            doc.Save(mUrl.ToFileSystemPath());
        }
    }

    public class CatapultTargetFile
    {
        public const string Extension = "cattarget";
        public const string ExtensionList = Extension;

        public CatapultTargetFile(IUrl url)
        {
            Url = url;
        }

        public IUrl Url { get; private set; }

        // Stamps the target with the time it was last made ready for publishing.
        public void Update()
        {
            var doc = new XmlDocument();
            if (Url.DoesFileExist())
                doc.Load(Url.ToFileSystemPath());
            else
                doc.AppendChild(doc.CreateElement("CatapultTarget"));
            doc.DocumentElement.SetAttribute("LastUpdated", DateTime.Now.ToString("s"));
            FileSystem.Shared.CreateDirectory(Url);
            doc.Save(Url.ToFileSystemPath());
        }
    }

    // An import file lists the source documents of an import:
    // <CatapultImport ImportFolder="..."><File href="full path" />...</CatapultImport>.
    public class CatapultImportFile
    {
        public UrlList Files { get; } = new UrlList();
        public OperationManager OperationManager { get; set; }
        public string ImportFolder { get; set; }

        public void Save(IUrl target)
        {
            var doc = new XmlDocument();
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("CatapultImport"));
            if (!String.IsNullOrEmpty(ImportFolder))
                root.SetAttribute("ImportFolder", ImportFolder);
            foreach (Url file in Files)
                ((XmlElement)root.AppendChild(doc.CreateElement("File"))).SetAttribute("href", file.ToString());
            FileSystem.Shared.CreateDirectory(target);
            doc.Save(target.ToFileSystemPath());
        }
    }

    public class CatapultImportFrameFile : CatapultImportFile
    {
        public const string Extension = "catframeimport";
        public const string ExtensionList = "fm;book";

        public CatapultImportFrameFile(CatapultProject project)
        {
        }
    }

    public class CatapultImportHtmlFile : CatapultImportFile
    {
        public const string Extension = "cathtmlimport";
        public const string ExtensionList = Extension;

        public CatapultImportHtmlFile(CatapultProject project)
        {
        }
    }

    public class CatapultImportWordFile : CatapultImportFile
    {
        public const string Extension = "catwordimport";
        public const string ExtensionList = "catwordimport;docx;doc";

        public CatapultImportWordFile(CatapultProject project)
        {
        }
    }

    public class CatapultImportMarkdownFile : CatapultImportFile
    {
        public const string Extension = "catmarkdownimport";
        public const string ExtensionList = Extension;

        public CatapultImportMarkdownFile(CatapultProject project)
        {
        }
    }

    public class CatapultImportConfluenceFile : CatapultImportFile
    {
        public const string Extension = "catconfluenceimport";
        public const string ExtensionList = Extension;

        public CatapultImportConfluenceFile(CatapultProject project)
        {
        }
    }

    public class CatapultImportCatapultProjectFile
    {
        public const string Extension = "catimport";
    }

    public class CatapultImportDitaFile
    {
        public const string Extension = "catditaimport";
        public const string ExtensionList = "dita;ditamap";
    }

    public class CatapultImportExcelFile
    {
        public const string Extension = "catexcelimport";
        public const string ExtensionList = Extension;
    }

    public class CatapultBatchTargetFile
    {
        public const string Extension = "catbatch";
        public const string ExtensionList = Extension;
    }

    public class CatapultConditionTagSetFile
    {
        public const string Extension = "catconditions";
        public const string ExtensionList = Extension;
    }

    public class CatapultDestinationFile
    {
        public const string Extension = "catdest";
        public const string ExtensionList = Extension;
    }

    public class CatapultGlossaryFile
    {
        public const string Extension = "catglossary";
        public const string ExtensionList = Extension;
    }

    public class CatapultMasterPageFile
    {
        public const string Extension = "catmaster";
        public const string ExtensionList = Extension;
    }

    public class CatapultMetaTagSetFile
    {
        public const string Extension = "catmetatags";
        public const string ExtensionList = Extension;
    }

    public class CatapultMicroContentFile
    {
        public const string Extension = "catmicro";
        public const string ExtensionList = Extension;
    }

    public class CatapultPictureFile
    {
        public const string TypeFolder = "Images";
    }

    public class CatapultSnippetFile
    {
        public const string Extension = "catsnippet";
        public const string ExtensionList = Extension;
    }

    public class CatapultTocFile
    {
        public const string Extension = "cattoc";
        public const string ExtensionList = Extension;
    }

    public class CatapultVariableSetFile
    {
        public const string Extension = "catvariables";
        public const string ExtensionList = Extension;
    }

    public class MicroContentNode
    {
    }

    public class MicroContentPhraseBaseModel : MicroContentNode
    {
        public MicroContentPhraseBaseModel(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }

    // An item: its phrases, its response (an XHTML fragment), an optional title and properties (the XML of a
    // <Properties> element), and the topics that it is linked to.
    public class MicroContentModel : MicroContentNode
    {
        public List<MicroContentPhraseBaseModel> Phrases { get; } = new List<MicroContentPhraseBaseModel>();
        public string Response { get; set; }
        public string Title { get; set; }
        public string Properties { get; set; }
        public UrlList Links { get; } = new UrlList();
    }

    // A set file: <MicroContentSet><Item><Phrase>...</Phrase>...<Title>...</Title><Response>XHTML</Response>
    // <Properties>...</Properties><Link href="Content/A.htm" />...</Item>...</MicroContentSet>.
    // Link paths are relative to the project folder.
    public class MicroContentSet
    {
        private readonly IUrl mBaseUrl;

        public MicroContentSet(CatapultProject project, IUrl url)
        {
            Url = url;
            mBaseUrl = project?.BaseUrl ?? CatapultProject.LocateProjectUrl(url.ToFolder())?.ToFolder() ?? url.ToFolder();
            if (!url.DoesFileExist())
                return;

            var doc = new XmlDocument();
            XmlDocumentWrapper.Load(doc, url);
            foreach (XmlElement item in doc.DocumentElement.SelectNodes("Item"))
            {
                var model = new MicroContentModel
                {
                    Response = item["Response"]?.InnerXml,
                    Title = item["Title"]?.InnerText,
                    Properties = item["Properties"]?.OuterXml
                };
                foreach (XmlElement phrase in item.SelectNodes("Phrase"))
                    model.Phrases.Add(new MicroContentPhraseBaseModel(phrase.InnerText));
                foreach (XmlElement link in item.SelectNodes("Link"))
                    model.Links.Add(new Url(mBaseUrl, link.GetAttribute("href")));
                Model.Add(model);
            }
        }

        public IUrl Url { get; private set; }
        public List<MicroContentModel> Model { get; } = new List<MicroContentModel>();

        public object Editor
        {
            get { return (TELTATRO.AppKit.Application.Shared.PrimaryMdiEditor as MdiRootEditor)?.FindContainedEditor(Url); }
        }

        public void Save()
        {
            var doc = new XmlDocument();
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("MicroContentSet"));
            foreach (MicroContentModel model in Model)
            {
                XmlElement item = (XmlElement)root.AppendChild(doc.CreateElement("Item"));
                foreach (MicroContentPhraseBaseModel phrase in model.Phrases)
                    item.AppendChild(doc.CreateElement("Phrase")).InnerText = phrase.Text;
                if (model.Title != null)
                    item.AppendChild(doc.CreateElement("Title")).InnerText = model.Title;
                item.AppendChild(doc.CreateElement("Response")).InnerXml = model.Response ?? "";
                if (model.Properties != null)
                    item.AppendChild(doc.ImportNode(MicroContentHelper.ToDocument(model.Properties).DocumentElement, true));
                foreach (Url link in model.Links)
                    ((XmlElement)item.AppendChild(doc.CreateElement("Link"))).SetAttribute("href", link.ToRelative(mBaseUrl).ToString());
            }
            FileSystem.Shared.CreateDirectory(Url);
            doc.Save(Url.ToFileSystemPath());
        }

        public MicroContentModel[] FindLinkedContents(IUrl linkTo)
        {
            return Model.Where(m => m.Links.ContainsNormalized(linkTo)).ToArray();
        }

        public void RemoveLinked(IUrl url)
        {
            Model.RemoveAll(m => m.Links.ContainsNormalized(url));
        }

        // Drops the link to url; the content removed from that topic becomes the item's own response.
        public void Unlink(IUrl url, string removedElementXml)
        {
            foreach (MicroContentModel model in FindLinkedContents(url))
            {
                model.Links.RemoveUrls(url.ToUrlList());
                model.Response = removedElementXml;
            }
        }

        public MicroContentModel AddPhrase(string phrase, IUrl linkTo)
        {
            var model = new MicroContentModel();
            model.Phrases.Add(new MicroContentPhraseBaseModel(phrase));
            if (linkTo != null)
                model.Links.Add(linkTo.ToUrl());
            Model.Add(model);
            return model;
        }

        public bool Link(string phrase, IUrl linkTo)
        {
            MicroContentModel model = Find(phrase);
            if (model == null)
                return false;

            if (!model.Links.ContainsNormalized(linkTo))
                model.Links.Add(linkTo.ToUrl());
            return true;
        }

        public MicroContentModel Find(string phrase)
        {
            return Model.FirstOrDefault(m => m.Phrases.Any(p => p.Text == phrase));
        }
    }

    // Reads and writes a set's phrases and the responses, titles and properties of its items that link nowhere,
    // each keyed by the item's first phrase. A response document's root is the response's element.
    public static class MicroContentHelper
    {
        public static bool GetPhrasesAndUnlinkedResponses(IUrl url, List<string> phrases, Dictionary<string, XmlDocument> responses, Dictionary<string, string> titles, Dictionary<string, XmlDocument> properties)
        {
            MicroContentSet set;
            try
            {
                set = new MicroContentSet(null, url);
            }
            catch (XmlException)
            {
                return false;
            }

            foreach (MicroContentModel model in set.Model)
            {
                phrases.AddRange(model.Phrases.Select(p => p.Text));
                if (model.Links.Count > 0 || model.Phrases.Count == 0)
                    continue;

                string key = model.Phrases[0].Text;
                if (!String.IsNullOrEmpty(model.Response))
                    responses[key] = ToDocument(model.Response);
                if (model.Title != null)
                    titles[key] = model.Title;
                if (model.Properties != null)
                    properties[key] = ToDocument(model.Properties);
            }
            return true;
        }

        // changedPhrases maps an old phrase to its new text; responses and properties are keyed by the old phrase.
        public static bool TryUpdatePhrasesAndUnlinkedResponses(IUrl url, Dictionary<string, string> changedPhrases, Dictionary<string, XmlDocument> changedResponses, Dictionary<string, XmlDocument> changedProperties)
        {
            try
            {
                var set = new MicroContentSet(null, url);
                foreach (MicroContentModel model in set.Model.Where(m => m.Links.Count == 0 && m.Phrases.Count > 0))
                {
                    if (changedResponses != null && changedResponses.TryGetValue(model.Phrases[0].Text, out XmlDocument doc))
                        model.Response = doc.DocumentElement?.OuterXml;
                    if (changedProperties != null && changedProperties.TryGetValue(model.Phrases[0].Text, out doc))
                        model.Properties = doc.DocumentElement?.OuterXml;
                }

                foreach (MicroContentPhraseBaseModel phrase in set.Model.SelectMany(m => m.Phrases))
                {
                    if (changedPhrases != null && changedPhrases.TryGetValue(phrase.Text, out string text))
                        phrase.Text = text;
                }
                set.Save();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static XmlDocument ToDocument(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }
    }
}
