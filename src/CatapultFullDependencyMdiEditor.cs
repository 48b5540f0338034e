/*
 * Wires a full set of content tools into the base MDI editor and serves as the provider object
 * that dialogs and helper controllers call back into. Init registers extra responder controllers.
 * OnCommand tries a chain of command type checks and falls back to the base handler.
 * NewContainedEditor and OpenConvertedUrl decide, from extension and OpenAs, which editor or
 * external tool handles an opened URL. The provider methods for links, images, media, captures,
 * concepts, master pages, page flows, micro content and meta tags mostly return null or do nothing
 * when no project is open. Image and media picking follow one path: choose, check the file exists,
 * pass http through, then copy into a review package when there is no project, or into project
 * content otherwise.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using TELTATRO.AppKit;
using TELTATRO.CaptureControllerKit;
using TELTATRO.CatapultLanguageSkinKit;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CatapultMdiEditorKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using TELTATRO.CatapultTocEditorKit;
using TELTATRO.CatapultTocLocatorKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using TELTATRO.FileBrowserKit;
using TELTATRO.ImageViewerKit;
using TELTATRO.LogFileViewerKit;
using TELTATRO.SpellCheckKit;
using TELTATRO.SpellDictionaryEditorKit;
using TELTATRO.XmlEditorKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlMdiEditorKit;
using TELTATRO.XmlPageKit;
using TELTATRO.XmlTableStyleEditorKit;
using TELTATRO.XmlTableStyleKit;
using TELTATRO.XmlTextKit;
using TELTATRO.XmlPageEditorKit;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.CatapultWpfKit;
using TELTATRO.WpfKit.Extensions;

namespace CatapultMdiFullDependencyKit {
    /// <summary>
    /// The editor passes itself as the owner or provider argument to the capture, locator,
    /// pane-view and dialog helpers it creates. Those helpers therefore reach the provider methods
    /// below through this instance rather than through separate objects.
    /// </summary>
    public class CatapultFullDependencyMdiEditor :
        CatapultMdiEditor,
        IHyperlinkProvider,
        IImageProvider,
        IMultimediaProvider,
        IImageCaptureProvider,
        IAlinkProvider,
        IMasterPageProvider,
        IGlossaryTermProvider,
        IPrinterPagePropertiesEditor,
        IPageLayoutEditingProvider,
        IPageFlowRendererLoader,
        IMicroContentProvider,
        IMetaTagProvider,
        IProxyProviderService
    {
        private SpellDictionaryManager mDictionaryManager = new SpellDictionaryManager();
        private IgnoredWordsManager mIgnoredWordsManager = new IgnoredWordsManager();

        /// <summary>
        /// Created in Init and used by the capture commands, CaptureImage and EditCapturedImage.
        /// Any of those calls made before Init has run would dereference a null field.
        /// </summary>
        private CaptureController mCaptureController;
        /// <summary>
        /// Constructed in Init with a null project. OnCommand assigns the current Project to it
        /// before every dispatch, so it follows projects as they are opened and closed without
        /// separate bookkeeping.
        /// </summary>
        private LocatorController mLocator;
        /// <summary>
        /// Kept only so it can be registered with ResponderControllers. NewPaneView uses the static
        /// PaneViewsController.CreatePaneView rather than this instance.
        /// </summary>
        private PaneViewsController mXmlTextPaneViewsController;

        public CatapultFullDependencyMdiEditor()
        {
        }

        /// <summary>
        /// Builds the responder controller list before calling base.Init. Because base.Init runs
        /// last, the base initialisation already sees the review, capture, pane-view, locator and
        /// box-view controllers in ResponderControllers. The review controller is added first, and
        /// only when SupportsReviews is true, so with reviews off the capture controller heads the
        /// added entries.
        /// </summary>
        public override void Init()
        {
            if (SupportsReviews)
                ResponderControllers.Add(new TELTATRO.CatapultTopicReviewKit.TopicReviewController(this));

            mCaptureController = new CaptureController(this);
            mCaptureController.CheckCaptureInstalled = true;
            ResponderControllers.Add(mCaptureController);

            mXmlTextPaneViewsController = new PaneViewsController(this);
            ResponderControllers.Add(mXmlTextPaneViewsController);

            // The project is deliberately left null here. OnCommand sets it before each command,
            // so the locator never holds a project reference longer than one dispatch cycle
            // without refreshing it.
            mLocator = new LocatorController(null, this);
            ResponderControllers.Add(mLocator);

            ResponderControllers.Add(new BoxViewController());

            // Must stay after the registrations above, since base initialisation expects the list
            // to be complete.
            base.Init();
        }

        protected override void OnAfterRootEditorLaunched()
        {
            // XmlEditor.Startup receives the execution context before the base hook runs. Anything
            // the base hook triggers that depends on the XML editor therefore finds it already
            // started.
            XmlEditor.Startup(ExecContext);
            base.OnAfterRootEditorLaunched();
        }

        /// <summary>
        /// Follows the two-pass pattern shared by the command handlers here. When cc.InUpdate is
        /// set, only the enabled state is computed, and it is true only while a project is open. On
        /// execution the command argument, if it is an IUrl, is the starting folder; otherwise the
        /// project's content folder is used. An empty PropertyBag is passed so the dialog has
        /// somewhere to record its settings.
        /// </summary>
        protected bool OnProjectNewCaptureInThisFolderCommand(CommandContext cc)
        {
            IUrl startFolder = cc.Argument as IUrl;
            if (cc.InUpdate)
            {
                cc.Enabled = Project != null;
                return true;
            }

            if (startFolder == null)
            {
                startFolder = Project.ContentFolder;
            }

            PropertyBag captureProperties = new PropertyBag();
            // Compared with CaptureImage, which passes false and a props-driven flag, this call
            // passes true for both trailing flags. The base folder is always the project content
            // folder, while the start folder may be any folder the argument names.
            mCaptureController.RunCaptureDialog(Project.ContentFolder, startFolder, captureProperties, this, true, true);

            return true;
        }

        /// <summary>
        /// Gathers every file under the start folder, searching deep and including hidden files,
        /// and lets CaptureController.GetCaptureImages reduce that list to capture images. When a
        /// source control provider exists, all of them are checked out at once before anything is
        /// changed. Preview files for those images are then deleted, and the rebuild dialog runs
        /// last.
        /// </summary>
        protected bool OnProjectRebuildCapturesInThisFolderCommand(CommandContext cc)
        {
            IUrl startFolder = cc.Argument as IUrl;
            if (cc.InUpdate)
            {
                cc.Enabled = Project != null;
                return true;
            }

            if (startFolder == null)
            {
                startFolder = Project.ContentFolder;
            }

            UrlList selectedRebuildUrls = CaptureController.GetCaptureImages(
                FileSystem.Shared.CollectFiles(startFolder, "*", FileTreeOperation.Deep, HiddenAttributeOperation.Include));

            if (SourceControlProvider != null)
            {
                // A Cancel from the checkout prompt marks the command aborted and stops before any
                // preview file is deleted or any rebuild starts.
                if (TryCheckOut(selectedRebuildUrls, CheckOutAction.Modify) == DialogAllResult.Cancel)
                {
                    cc.Aborted = true;
                    return true;
                }
            }

            // Removes cached previews so the rebuilt images are not shadowed by old renderings. A
            // preview is deleted when its name starts with the image's base name and it has the
            // same extension. For shot.png, the previews shot.png and shot_2.png are removed, but
            // shot.jpg is kept. The preview folder is listed again for each image, so the cost
            // grows with images times previews.
            IUrl previewFolder = Project.OutputFolder.AddFolder("Temporary/XmlEditorView");
            foreach (var url in selectedRebuildUrls)
            {
                foreach (var urlToDelete in FileSystem.Shared.CollectFiles(previewFolder))
                {
                    if (urlToDelete.Name.StartsWith(url.NameWithoutExtension) && urlToDelete.Extension == url.Extension)
                    {
                        FileSystem.Shared.TryDeleteFile(urlToDelete);
                    }
                }
            }

            // Runs only after checkout succeeded and previews were cleared, so the rebuilt
            // captures regenerate fresh previews.
            mCaptureController.RunRebuildDialog(selectedRebuildUrls, this);

            return true;
        }

        /// <summary>
        /// The launch handlers for Mimic, Echo and capture share one shape. The update pass always
        /// enables the command, and the execute pass hands off to the client or controller. Each
        /// returns true so OnCommand treats the command as handled.
        /// </summary>
        protected bool OnToolsLaunchMimicCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            TELTATRO.MimicFlareIntegrationKit.MimicClient.Launch(this);
            return true;
        }

        protected bool OnToolsLaunchEchoCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            TELTATRO.EchoFlareIntegrationKit.EchoClient.Launch(this);
            return true;
        }

        protected bool OnToolsLaunchCaptureCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            this.mCaptureController.Launch();
            return true;
        }

        /// <summary>
        /// Enabled only when the command argument is an IUrl, which is the target file. On
        /// execution the target is opened in a contained editor with the plain fragment
        /// "Publishing", so the editor shows its publishing section.
        /// </summary>
        protected bool OnProjectAssignTargetDesinationsCommand(CommandContext cc)
        {
            IUrl targetFile = cc.Argument as IUrl;
            if (cc.InUpdate)
            {
                cc.Enabled = targetFile != null;
                return true;
            }

            Url url = targetFile.ToUrl();
            url.PlainFragment = "Publishing";
            OpenContainedEditor(url, true);

            return true;
        }

        protected override bool PublishTarget(CatapultTargetFile file)
        {
            // The target file is updated before the publisher reads it, so the TargetPublisher run
            // uses the file's refreshed state. The publisher's boolean result is returned
            // unchanged as the publish outcome.
            file.Update();
            return new TELTATRO.CatapultPublishingKit.TargetPublisher(this, Project).Run(file);
        }

        /// <summary>
        /// All the work happens in the update pass. When the menu asks for new items, the list of
        /// apply-table-style commands is built from BoxView with this editor as both sources. The
        /// execute pass does nothing, because selecting an item runs that item's own command.
        /// </summary>
        protected bool OnMenuTableStyleCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                if (cc.LoadNewItems)
                {
                    cc.Items = BoxView.GetApplyTableStyleCommands(this, this, null, true);
                }

                return true;
            }

            return true;
        }

        public override bool OnCommand(CommandContext cc)
        {
            // Runs before any routing, so every handler, including SpellCheckPaneViews and the
            // base class, sees a locator bound to the current project.
            mLocator.Project = Project;

            // Spell-check pane commands get the first chance. If they claim the command, none of
            // the type checks below run.
            if (SpellCheckPaneViews.OnCommand(this, cc))
                return true;

            if (cc.Command is ToolsLaunchMimicCommand)
                return OnToolsLaunchMimicCommand(cc);

            if (cc.Command is ToolsLaunchEchoCommand)
                return OnToolsLaunchEchoCommand(cc);

            if (cc.Command is ToolsLaunchCaptureCommand)
                return OnToolsLaunchCaptureCommand(cc);  

            // Two FileNewProjectCommand types from different namespaces and the plain
            // FileNewCommand all open the same new-project wizard.
            if (cc.Command is TELTATRO.CatapultMdiEditorApi.FileNewProjectCommand || cc.Command is TELTATRO.AppKit.FileNewProjectCommand || cc.Command is FileNewCommand)
                return OnFileNewProjectCommand(cc);

            if (cc.Command is FileImportProjectFromCHMCommand)
                return OnFileImportFromCHMCommand(cc);

            if (cc.Command is FileImportProjectFromHHPCommand)
                return OnFileImportFromHHPCommand(cc);

            if (cc.Command is FileImportProjectFromDocToHelpCommand)
                return OnFileImportFromDocToHelpCommand(cc);

            // For each importer with a New and a plain variant, the New command passes Project ==
            // null as fromNew, and the plain command always passes true. With no project open,
            // both variants therefore pass true. With a project open, only the New variant passes
            // false.
            if (cc.Command is FileImportProjectNewFromConfluenceCommand)
                return OnFileImportFromConfluenceCommand(cc, Project == null);

            if (cc.Command is FileImportProjectFromConfluenceCommand)
                return OnFileImportFromConfluenceCommand(cc, true);

            if (cc.Command is FileImportProjectNewFromMarkdownCommand)
                return OnFileImportFromMarkdownCommand(cc, Project == null);

            if (cc.Command is FileImportProjectFromMarkdownCommand)
                return OnFileImportFromMarkdownCommand(cc, true);

            if (cc.Command is FileImportProjectFromRHCommand)
                return OnFileImportFromRHCommand(cc);

            if (cc.Command is FileImportProjectFromSourceControlCommand)
                return OnFileImportProjectFromSourceControlCommand(cc);

            if (cc.Command is FileImportProjectNewFromWordCommand)
                return OnFileImportProjectFromWordCommand(cc, Project == null);

            if (cc.Command is FileImportProjectFromWordCommand)
                return OnFileImportProjectFromWordCommand(cc, true);

            if (cc.Command is FileImportProjectNewFromExcelCommand)
                return OnFileImportProjectFromExcelCommand(cc, Project == null);

            if (cc.Command is FileImportProjectFromExcelCommand)
                return OnFileImportProjectFromExcelCommand(cc, true);

            if (cc.Command is FileImportProjectNewFromFrameCommand)
                return OnFileImportProjectFromFrameCommand(cc, Project == null);

            if (cc.Command is FileImportProjectFromFrameCommand)
                return OnFileImportProjectFromFrameCommand(cc, true);

            if (cc.Command is FileImportProjectNewFromDitaCommand)
                return OnFileImportProjectFromDitaCommand(cc, Project == null);

            if (cc.Command is FileImportProjectFromDitaCommand)
                return OnFileImportProjectFromDitaCommand(cc, true);

            if (cc.Command is FileImportProjectNewFromHtmlCommand)
                return OnFileImportProjectFromHtmlCommand(cc, Project == null);

            if (cc.Command is FileImportProjectFromHtmlCommand)
                return OnFileImportProjectFromHtmlCommand(cc, true);

            if (cc.Command is FileImportProjectFromFlareCommand)
                return OnFileImportProjectFromFlareCommand(cc);

            if (cc.Command is ProjectAssignTargetDesinationsCommand)
                return OnProjectAssignTargetDesinationsCommand(cc);

            if (cc.Command is ProjectNewCaptureInThisFolderCommand)
                return OnProjectNewCaptureInThisFolderCommand(cc);

            if (cc.Command is ProjectRebuildCapturesInThisFolderCommand)
                return OnProjectRebuildCapturesInThisFolderCommand(cc);

            if (cc.Command is ToolsManageTemplatesCommand)
                return OnToolsManageTemplatesCommand(cc);

            if (cc.Command is ToolsTextAnalysisPaneCommand)
                return OnToolsTextAnalysisCommand(cc);

            // Reached only when no check above matched. The first matching check wins, so the
            // order of the checks decides which handler runs.
            return base.OnCommand(cc);
        }

        /// <summary>
        /// Chooses the editor for an opened URL by trying factories in a fixed order and returning
        /// the first non-null result. Many branches accept a URL only when its OpenAs is empty or
        /// names that file type, and some also accept find-replace opens. A URL that matches
        /// nothing reaches base.NewContainedEditor.
        /// </summary>
        protected override Editor NewContainedEditor(IUrl url)
        {
            // These extensions skip the whole chain and go straight to the base implementation.
            if (url.HasExtensionIn("mcwebhelp;mchyph;mcchart;mcappstrings"))
            {
                return base.NewContainedEditor(url);
            }

            // Only find-replace opens carry a FindSelection in Tag. For any other Tag the cast
            // gives null, and the null tests in the guards below rely on that.
            FindSelection findSelection = url.Tag as FindSelection;

            // The page-layout and language-skin factories run before any OpenAs test, so they see
            // every URL and decline by returning null.
            Editor pageEditor = XmlPageEditor.CreateEditor(url);
            if (pageEditor != null)
            {
                return pageEditor;
            }

            Editor skinEditor = CatapultLanguageSkinEditor.CreateEditor(url);
            if (skinEditor != null)
            {
                return skinEditor;
            }

            // check if glossary
            if (url.OpenAs == "find-replace" && (findSelection == null || findSelection.NodeRange != null) || (url.OpenAs == CatapultGlossaryFile.Extension || String.IsNullOrEmpty(url.OpenAs)))
            {
                // Because && binds tighter than ||, the guard above reads as: a find-replace open
                // with either no FindSelection or one that has a NodeRange, or an OpenAs equal to
                // the glossary extension or empty. A find-replace open whose selection lacks a
                // NodeRange skips this editor and continues down the chain.
                if (url.HasExtensionIn(CatapultGlossaryFile.ExtensionList))
                {
                    return new TELTATRO.CatapultGlossaryEditorKit.CatapultGlossaryEditor(Project);
                }
            }

            // check if import file
            if (url.OpenAs == CatapultImportCatapultProjectFile.Extension || String.IsNullOrEmpty(url.OpenAs))
            {
                // The import-file branches have no find-replace clause, so a find-replace open
                // never produces an import editor. Such an open falls through to later factories.
                if (url.HasExtensionIn(CatapultImportCatapultProjectFile.Extension))
                {
                    return new TELTATRO.CatapultImportFileEditorKit.CatapultImportCatapultProjectFileEditor(Project);
                }
            }

            if (url.OpenAs == CatapultImportDitaFile.Extension || String.IsNullOrEmpty(url.OpenAs))
            {
                if (url.HasExtensionIn(CatapultImportDitaFile.Extension))
                {
                    return new TELTATRO.CatapultImportFileEditorKit.CatapultImportDitaFileEditor(Project);
                }
            }

            if (url.OpenAs == CatapultImportFrameFile.Extension || String.IsNullOrEmpty(url.OpenAs))
            {
                if (url.HasExtensionIn(CatapultImportFrameFile.Extension))
                {
                    return new TELTATRO.CatapultImportFileEditorKit.CatapultImportFrameFileEditor(Project);
                }
            }

            if (url.OpenAs == CatapultImportWordFile.Extension || String.IsNullOrEmpty(url.OpenAs))
            {
                if (url.HasExtensionIn(CatapultImportWordFile.ExtensionList))
                {
                    return new TELTATRO.CatapultImportFileEditorKit.CatapultImportWordFileEditor(Project);
                }
            }

            if (url.OpenAs == CatapultImportExcelFile.Extension || String.IsNullOrEmpty(url.OpenAs))
            {
                if (url.HasExtensionIn(CatapultImportExcelFile.ExtensionList))
                {
                    return new TELTATRO.CatapultImportFileEditorKit.CatapultImportExcelFileEditor(Project);
                }
            }

            if (url.OpenAs == CatapultImportHtmlFile.Extension || String.IsNullOrEmpty(url.OpenAs))
            {
                if (url.HasExtensionIn(CatapultImportHtmlFile.ExtensionList))
                {
                    return new TELTATRO.CatapultImportFileEditorKit.CatapultImportHtmlFileEditor(Project);
                }
            }

            if (url.OpenAs == CatapultImportConfluenceFile.Extension || String.IsNullOrEmpty(url.OpenAs))
            {
                if (url.HasExtensionIn(CatapultImportConfluenceFile.ExtensionList))
                {
                    return new TELTATRO.CatapultImportFileEditorKit.CatapultImportConfluenceFileEditor(Project);
                }
            }

            if (url.OpenAs == CatapultImportMarkdownFile.Extension || String.IsNullOrEmpty(url.OpenAs))
            {
                if (url.HasExtensionIn(CatapultImportMarkdownFile.ExtensionList))
                {
                    return new TELTATRO.CatapultImportFileEditorKit.CatapultImportMarkdownFileEditor(Project);
                }
            }

            if (url.OpenAs == "find-replace" && (findSelection == null || findSelection.NodeRange != null) || (url.OpenAs == CatapultConditionTagSetFile.Extension || String.IsNullOrEmpty(url.OpenAs)))
            {
                // The condition-tag-set, variable-set, meta-tag-set and target branches use the
                // same find-replace guard as the glossary branch.
                if (url.HasExtensionIn(CatapultConditionTagSetFile.ExtensionList))
                {
                    return new TELTATRO.CatapultConditionTagSetEditorKit.CatapultConditionTagSetEditor(Project);
                }
            }

            if (url.OpenAs == "find-replace" && (findSelection == null || findSelection.NodeRange != null) || (url.OpenAs == CatapultVariableSetFile.Extension || String.IsNullOrEmpty(url.OpenAs)))
            {
                if (url.HasExtensionIn(CatapultVariableSetFile.ExtensionList))
                {
                    return new TELTATRO.CatapultVariableSetEditorKit.CatapultVariableSetEditor(Project);
                }
            }

            if (url.OpenAs == "find-replace" && (findSelection == null || findSelection.NodeRange != null) || (url.OpenAs == CatapultMetaTagSetFile.Extension || String.IsNullOrEmpty(url.OpenAs)))
            {
                if (url.HasExtensionIn(CatapultMetaTagSetFile.ExtensionList))
                {
                    return new TELTATRO.CatapultWpfKit.MetaTagsEditor(Project);
                }
            }

            if (url.OpenAs == "find-replace" && (findSelection == null || findSelection.NodeRange != null) || (url.OpenAs == CatapultTargetFile.Extension || String.IsNullOrEmpty(url.OpenAs)))
            {
                if (url.HasExtensionIn(CatapultTargetFile.ExtensionList))
                {
                    return new TELTATRO.CatapultTargetEditorKit.CatapultTargetEditor(Project);
                }
            }

            // Micro content tests IsSimpleTextSelection instead of NodeRange. A find-replace open
            // with a simple text selection therefore skips this editor, while no selection or a
            // structured one is accepted.
            if (url.OpenAs == "find-replace" && (findSelection == null || !findSelection.IsSimpleTextSelection) || (url.OpenAs == CatapultMicroContentFile.Extension || String.IsNullOrEmpty(url.OpenAs)))
            {
                if (url.HasExtensionIn(CatapultMicroContentFile.ExtensionList))
                {
                    // The micro content editor is constructed without the project, unlike the
                    // project-bound editors around it.
                    return new MicroContentEditor();
                }
            }

            if (url.OpenAs == CatapultBatchTargetFile.Extension || String.IsNullOrEmpty(url.OpenAs))
            {
                if (url.HasExtensionIn(CatapultBatchTargetFile.ExtensionList))
                {
                    return new TELTATRO.CatapultBatchTargetEditorKit.CatapultBatchTargetEditor(Project);
                }
            }

            if (url.OpenAs == CatapultDestinationFile.Extension || String.IsNullOrEmpty(url.OpenAs))
            {
                if (url.HasExtensionIn(CatapultDestinationFile.ExtensionList))
                {
                    return new TELTATRO.CatapultDestinationEditorKit.CatapultDestinationEditor(Project);
                }
            }

            if (url.OpenAs == CatapultTocFile.Extension || String.IsNullOrEmpty(url.OpenAs))
            {
                if (url.HasExtensionIn(CatapultTocFile.ExtensionList))
                {
                    return new TELTATRO.CatapultTocEditorKit.CatapultTocEditor(Project);
                }
            }

            // Snippets and master pages open in XmlEditor for empty, edithtml or find-replace
            // opens. If XmlEditor.CreateEditor returns null, the URL continues down the chain
            // instead of stopping here.
            if (String.IsNullOrEmpty(url.OpenAs) || url.OpenAs == "edithtml" || url.OpenAs == "find-replace")
            {
                if (url.HasExtensionIn(CatapultSnippetFile.ExtensionList) || url.HasExtensionIn(CatapultMasterPageFile.ExtensionList))
                {
                    Editor editor = XmlEditor.CreateEditor(url);
                    if (editor != null)
                    {
                        return editor;
                    }
                }
            }

            // This editor creation logic needs to execute after our generic html editing logic since they depend on opened as html before this point.
            // Need to do this because the html ext is in both the workspace and table style tab list
            if (!XmlTableStyle.IsTableStyle(url))
            {
                // Table-style URLs skip the WPF editor factory so they can reach
                // XmlTableStyleEditor further down. Without this check the WPF factory could claim
                // them first.
                Editor res = CatapultWpfEditor.CreateEditor(url);
                if (res != null)
                {
                    return res;
                }
            }

            // The remaining viewers and editors each return null for URLs they do not handle.
            // Their order matters: the log, dictionary and image viewers are tried before the
            // table-style and CSS editors.
            Editor logFileEditor = LogFileViewer.CreateEditor(url);
            if (logFileEditor != null)
            {
                return logFileEditor;
            }

            Editor spellDictionaryEditor = SpellDictionaryEditor.CreateEditor(url);
            if (spellDictionaryEditor != null)
            {
                return spellDictionaryEditor;
            }

            Editor ignoredWordsEditor = IgnoredWordsEditor.CreateEditor(url);
            if (ignoredWordsEditor != null)
            {
                return ignoredWordsEditor;
            }

            Editor imageEditor = ImageViewer.CreateEditor(url);
            if (imageEditor != null)
            {
                return imageEditor;
            }

            Editor styleEditor = XmlTableStyleEditor.CreateEditor(url);
            if (styleEditor != null)
            {
                return styleEditor;
            }

            Editor cssEditor = CssEditor.CreateEditor(url);
            if (cssEditor != null)
            {
                return cssEditor;
            }

            return base.NewContainedEditor(url);
        }

        /// <summary>
        /// Shows the page dialog seeded from bag. The dialog's values are written into newbag only
        /// when the result is OK, so on Cancel newbag stays as the caller supplied it. The dialog
        /// is disposed on every path by the using block.
        /// </summary>
        public virtual DialogResult Run(Control refw, PropertyBag bag, PropertyBag newbag)
        {
            using (var dlg = new XmlPageDialog())
            {
                dlg.PropertyBag = bag;
                DialogResult result = dlg.Run(refw);
                if (result == DialogResult.OK)
                    dlg.SaveToPropertyBag(newbag);

                return result;
            }
        }

        /// <summary>
        /// Used by the Link Dialog to select where links should be relative to
        /// </summary>
        public IUrl GetLinkableBase()
        {
            if (this.Project == null)
                return null;

            return this.Project.ContentFolder;
        }

        /// <summary>
        /// Returns a bookmark name from an XML file, or null. Non-XML and non-local files are
        /// rejected with a message. Otherwise the file is opened as edithtml and the XmlEditor
        /// showing it is asked to select or create a bookmark. Focus then goes back to the editor
        /// that was active before.
        /// </summary>
        public string PickBookmark(IUrl file, string current, object refw)
        {
            if (!XmlDocumentWrapper.IsXmlFile(file, true))
            {
                // The message is formatted into UA first, and the argument-less ReportException
                // then shows what Format prepared.
                this.UA.Format(LocalizedStrings.Get(3, "'{0}'\n\nCould not retrieve bookmarks from this kind of file.\n\n(File is not an xml file)"), file.ToFileSystemPath());
                this.UA.ReportException();
                return null;
            }

            if (file.IsLocalFile == false)
            {
                this.UA.Format(LocalizedStrings.Get(4, "'{0}'\n\nCan't retrieve bookmarks from non-local files"), file.ToString());
                this.UA.ReportException();
                return null;
            }

            // Read before opening the file, because opening it makes the new editor active and the
            // original could no longer be found.
            Editor currenteditor = this.FindActiveContainedEditor();

            Url edithtml = file.ToUrl();
            edithtml.OpenAs = "edithtml";

            this.OpenContainedEditor(edithtml, true);
            Editor editor = this.FindContainedEditorWithOpenAsCheck(edithtml);
            if (editor == null)
                return null;

            string res = null;

            // Only an XmlEditor can supply a bookmark. Any other editor type leaves res null, but
            // the earlier editor is still brought back to the front below.
            if (editor is XmlEditor xmleditor)
            {
                res = xmleditor.TrySelectOrCreateBookmark(refw);
                // The file is saved only when a bookmark came back and the editor reports unsaved
                // changes. A newly created bookmark is then on disk before the caller links to it.
                if (res != null && xmleditor.Modified > 0)
                {
                    xmleditor.RunSaveCommand();
                }
            }

            if (currenteditor != null)
            {
                currenteditor.BringEditorToFront(true);
                currenteditor.SelectPrimary();
            }

            return res;
        }

        /// <summary>
        /// Without a project there is nothing to browse and null is returned. Otherwise the
        /// single-selection topic dialog runs, and Cancel returns null.
        /// </summary>
        public IUrl PickHyperlink(IUrl current, object refw)
        {
            if (this.Project == null)
                return null;

            using (var dlg = new TELTATRO.CatapultContentExplorerKit.SelectTopicCustomOpenFileDialog(Project))
            {
                dlg.MultiSelect = false;

                if (dlg.Run(this) == DialogResult.Cancel)
                    return null;

                return dlg.SelectedFile;
            }
        }

        /// <summary>
        /// The content selector user control for the custom selector dialog
        /// </summary>
        public IContentSelectorControl GetContentSelectorControl(Object dlg, string defaultFilter, bool showAllFiles, string allFilesFilter)
        {
            if (this.Project == null)
                return null;

            // The dlg argument must be a Dialog, because the cast throws InvalidCastException for
            // any other type.
            return new TELTATRO.CatapultContentExplorerKit.CatapultContentSelector(Project, (Dialog)dlg, defaultFilter, showAllFiles, allFilesFilter);
        }

        public IUrl PickNewTopic(IUrl current, object refw)
        {
            if (this.Project == null)
                return null;

            // Opens the add-file dialog fixed to help topics. The file-type drop-down is disabled
            // so the user cannot switch type, and the new file is opened. The returned URL is null
            // when the user cancels.
            return this.RunAddFileDialog(CatapultFileType.HelpTopic, true, current, false);
        }

        /// <summary>
        /// The out parameters are reset first, so every early null return leaves target null and
        /// fragment empty. A file already under the project base becomes the target directly. An
        /// outside file is placed in the dialog's target folder under its own name. The result is
        /// the copy produced by CopyToProjectContent.
        /// </summary>
        public IUrl PickChmFileLink(IUrl current, string enteredTopic, object refw, bool checkTopicLink, ref IUrl target, ref string fragment)
        {
            target = null;
            fragment = String.Empty;

            if (this.Project == null)
                return null;

            using (var dlg = new SelectHelpFileDialog())
            {
                dlg.EnteredUrl = current;
                dlg.EnteredTopic = enteredTopic;
                dlg.Project = Project;
                dlg.CheckTopicLink = checkTopicLink;

                if (dlg.Run(this) == DialogResult.Cancel)
                    return null;

                IUrl topicFile = dlg.GetSelectedFile();
                if (this.Project.BaseUrl.IsPrefixOf(topicFile))
                {
                    target = topicFile;
                }
                else
                {
                    target = dlg.TargetUrl.AddFile(topicFile.GetFileNameAndExtension());
                }
                fragment = dlg.Fragment;
                // Looks under the content folder, skipping the output folder, for other files with
                // the target's name, then drops the selected file itself. For example, picking an
                // outside help.chm while Content/Old/help.chm already exists leaves one conflict,
                // so the target is renamed and a warning is shown.
                UrlList filesToExclude = Project.RootRfs.CollectFilesDeep(Project.ContentFolder, target.GetFileNameAndExtension(), Project.OutputFolder.ToUrlList());
                filesToExclude.RemoveUrls(topicFile.ToUrlList());
                if (filesToExclude != null && filesToExclude.Count > 0)
                {
                    UrlList outputChmFiles = Project.RootRfs.CollectFilesDeep(Project.BaseUrl, "*.chm", Project.SourceControlProvider?.ExcludeFolders);
                    UrlList names = new UrlList();
                    foreach (var chmFile in outputChmFiles)
                    {
                        // Every CHM found under the project base is re-rooted into the target
                        // folder by name. GenerateUniqueUrl can then avoid any name that a CHM
                        // elsewhere in the project already uses, not just names inside the target
                        // folder.
                        names.AddUnique(target.ToFolder().AddFile(chmFile.GetFileNameAndExtension()).ToUrl());
                    }
                    Url uniqueUrl = this.Project.RootRfs.GenerateUniqueUrl(target, names);
                    target = uniqueUrl;

                    UA.ReportWarning(String.Format(LocalizedStrings.Get(30, "The selected CHM file will be renamed {0} due to a naming conflict with another CHM file."), uniqueUrl.GetFileNameAndExtension()));
                }
                // CanCreateMapping is enabled so the copy controller may create a mapping for the
                // copied file.
                return new CopyToProjectController(this, Project) { CanCreateMapping = true }.CopyToProjectContent(topicFile, target, refw);
            }
        }

        /// <summary>
        /// Turns clipboard contents into a PNG saved inside the project and returns its URL, or
        /// null. The image is taken from the first available of: a single dropped local image file,
        /// a Bitmap format, or an "image" format. A suggested name comes from a URL text, an HTML
        /// img tag, an explorer file name or "image.png". The user confirms where to save before
        /// anything is written.
        /// </summary>
        public IUrl GetImageFromClipboard(object refw)
        {
            Image image = null;
            try
            {
                Pasteboard pb = Pasteboard.Shared;

                if (pb.Contains("FileDrop"))
                {
                    string[] fileDropList = pb.GetData("FileDrop") as string[];
                    if (fileDropList != null)
                    {
                        // Only a drop of exactly one file is used. Several dropped files are
                        // ignored, and the clipboard formats below are tried instead.
                        if (fileDropList.Length == 1)
                        {
                            IUrl url = new Url(fileDropList[0]);
                            if (url.IsLocalFile && url.HasExtensionIn(FileExtensions.Image))
                            {
                                try
                                {
                                    image = new Bitmap(url.ToFileSystemPath());
                                }
                                catch
                                {
                                    // A file that cannot be read as a bitmap is not an error. The
                                    // image is left null so the other clipboard formats get their
                                    // turn.
                                    image = null;
                                }
                            }
                        }
                    }
                }

                if (image == null)
                    image = pb.GetData("System.Drawing.Bitmap") as Image;

                if (image == null)
                    image = pb.GetData("image") as Image;

                // Returns before any dialog or file-system change when the clipboard holds no
                // usable image.
                if (image == null)
                    return null;

                IUrl imageurl = null;

                // this is from paint.net
                if (pb.Contains("UniformResourceLocatorW"))
                {
                    using (MemoryStream memstream = pb.GetData("UniformResourceLocatorW") as MemoryStream)
                    {
                        if (memstream != null)
                        {
                            using (StreamReader streamreader = new StreamReader(memstream, Encoding.Unicode))
                            {
                                string text = streamreader.ReadToEnd();
                                if (!String.IsNullOrEmpty(text))
                                {
                                    // The Unicode text is cleaned of NUL characters and cut to
                                    // what follows its last newline. "caption\nshot.jpg" becomes
                                    // "shot.jpg", and a single-line text is kept whole.
                                    text = text.Replace("\0", "");
                                    int index = text.LastIndexOf('\n');
                                    if (index != -1)
                                        text = text.Substring(index + 1);

                                    imageurl = new Url(text);
                                }
                            }
                        }
                    }
                }

                if (imageurl == null)
                {
                    // this is from a browser, this data is not always set in snagit capture
                    if (pb.Contains("html"))
                    {
                        try
                        {
                            // Takes the src of the first img tag that closes with "/>". When
                            // nothing matches, Groups[1].Value is empty and imageurl stays null.
                            // The catch covers html data that is not a string, since the cast then
                            // throws.
                            string url = Regex.Match((string)pb.GetData("html"), "<img [^>]*src=\"([^>]+?)\"[^>]*/>").Groups[1].Value;
                            if (!String.IsNullOrEmpty(url))
                                imageurl = new Url(url);
                        }
                        catch
                        {
                            imageurl = null;
                        }
                    }
                }

                if (imageurl == null)
                {
                    // this is from windows explorer
                    if (pb.Contains("FileNameW"))
                    {
                        string[] filenames = pb.GetData("FileNameW") as string[];
                        if (filenames != null && filenames.Length > 0)
                        {
                            if (!String.IsNullOrEmpty(filenames[0]))
                                imageurl = new Url(filenames[0]);
                        }
                    }
                }

                if (imageurl == null)
                {
                    // default image name
                    imageurl = new Url("image.png");
                }

                // Only the name survives from the suggested source. pic.gif becomes pic.png,
                // matching the PNG format the image is saved in below.
                imageurl = imageurl.ToExtension("png");

                IUrl defaultsaveurl = null;

                CatapultUserFile userdata = Project.LoadCurrentUser();
                IUrl referencedirectory = userdata.ImageFolder;

                // The folder remembered for the current user is preferred. When none is stored,
                // the default is Content/Resources plus the picture file type folder under the
                // project base.
                if (referencedirectory == null)
                {
                    var baseUrl = Project.BaseUrl.ToUrl();
                    baseUrl.AppendFolder("Content");
                    baseUrl.AppendFolder("Resources");
                    baseUrl.AppendFolder(CatapultPictureFile.TypeFolder);
                    referencedirectory = baseUrl;
                }

                if (!referencedirectory.DoesDirectoryExist())
                    FileSystem.Shared.CreateDirectory(referencedirectory);

                // Makes the suggested name free in the chosen folder, so accepting the default
                // never overwrites an existing image.
                defaultsaveurl = FileSystem.Shared.GenerateUniqueUrl(new Url(referencedirectory, imageurl.GetFileNameAndExtension()));

                IUrl selectedimageurl = null;

                // get a file name to save it
                using (var dlg = new CustomSaveFileDialog(Project.RootRfs))
                {
                    dlg.InitialDirectory = defaultsaveurl.ToFolderPath();
                    dlg.TopDirectory = "Content";
                    dlg.DisplayFolders = true;
                    dlg.CanDrag = false;
                    dlg.FileName = defaultsaveurl.NameWithoutExtension;
                    dlg.Text = LocalizedStrings.Get(26, "Save Image"); // overridden title
                    dlg.AddFilterExtensionList("PNG", "png");

                    // With PNG the only filter added, index 0 selects it.
                    if (defaultsaveurl.HasExtensionIn("png"))
                        dlg.FilterIndex = 0;

                    if (dlg.Run(refw as Control) == DialogResult.Cancel)
                        return null;

                    // The extension is forced to png whatever the user typed, so the saved bytes
                    // and the file name agree.
                    selectedimageurl = new Url(dlg.FileName).ToExtension("png");
                }

                // A folder is remembered for next time only when it lies under the project base.
                // Saving outside the project clears the stored folder, so the next paste returns
                // to the default.
                userdata.ImageFolder = (Project.BaseUrl.IsPrefixOf(selectedimageurl)) ? selectedimageurl.ToFolder() : null;
                userdata.Save();

                IUrl selecteddirectory = selectedimageurl.ToFolder();
                // The chosen folder is created if missing, because Image.Save does not create
                // directories.
                if (!selecteddirectory.DoesDirectoryExist())
                    FileSystem.Shared.CreateDirectory(selecteddirectory);

                image.Save(selectedimageurl.ToFileSystemPath(), ImageFormat.Png);

                return selectedimageurl;
            }
            finally
            {
                // Runs on every exit, including Cancel and exceptions. A Bitmap loaded from a file
                // keeps that file locked until it is disposed.
                if (image != null)
                    image.Dispose();
            }
        }

        public void CollectImages(UrlList urls)
        {
            if (Project == null)
                return;

            // Appends to the caller's list rather than replacing it, so several providers can
            // contribute to one list.
            urls.AddRange(Project.CollectImages());
        }

        /// <summary>
        /// The overloads funnel into the full version, defaulting to non-web-safe images, no copy
        /// controller, and no filter name or filter.
        /// </summary>
        public IUrl PickImage(Object editor, IUrl current, PropertyBag props, UrlList docUrls, Object refw, bool skipDialog)
        {
            return PickImage(editor, current, props, docUrls, refw, skipDialog, false);
        }

        public IUrl PickImage(Object editor, IUrl current, PropertyBag props, UrlList docUrls, Object refw, bool skipDialog, bool onlyUseWebSafeImages)
        {
            return PickImage(editor, current, props, docUrls, refw, skipDialog, onlyUseWebSafeImages, null);
        }

        public IUrl PickImage(Object editor, IUrl current, PropertyBag props, UrlList docUrls, Object refw, bool skipDialog, bool onlyUseWebSafeImages, ICopyController copyController)
        {
            return PickImage(editor, current, props, docUrls, refw, skipDialog, onlyUseWebSafeImages, copyController, null, null);
        }

        /// <summary>
        /// Returns the URL the caller should reference, or null. A dialog is skipped when
        /// skipDialog is set. Otherwise a tabbed properties dialog is shown when props is given,
        /// and just the general image page when it is not. The chosen file is checked, http URLs
        /// pass through, and the file is then copied into a review package when there is no
        /// project, or into project content.
        /// </summary>
        public IUrl PickImage(Object editor,
                              IUrl current,
                              PropertyBag props,
                              UrlList docUrls,
                              Object refw,
                              bool skipDialog,
                              bool onlyUseWebSafeImages,
                              ICopyController copyController,
                              string filterName,
                              string filter)
        {
            Editor ed = editor as Editor;

            if (this.Project == null)
            {
                // Without a project, picking works only for an editor backed by a package archive.
                // In every other case null is returned at once.
                if (ed == null || ed.RootFileArchive == null)
                    return null;
            }

            IUrl res = null;

            if (skipDialog)
            {
                // With the dialog skipped, current is taken as the result and still goes through
                // the existence check and copying below.
                res = current;
            }
            else
            {
                Dialog dlg = null;
                if (props != null)
                {
                    PropertiesDialog dlgNew = new PropertiesDialog();
                    dlg = dlgNew;
                    dlgNew.RunOperationOnAccept = false;
                    dlgNew.RememberLastTab = false;

                    // The help topic id tells inserting a new picture apart from editing an
                    // existing one.
                    if (current == null)
                    {
                        dlgNew.HelpSystemCSHID = "Insert_Picture_Dialog";
                    }
                    else
                    {
                        dlgNew.HelpSystemCSHID = "Edit_Picture_Dialog";
                    }

                    // When the call comes from a BoxView with one node selected, that element's
                    // computed style becomes the dialog's CSS variable provider. The background
                    // page below uses it.
                    if (refw is BoxView boxView)
                    {
                        var box = boxView.BoxSelection?.SingleNodeBox;
                        if (box?.SourceElement != null)
                        {
                            dlgNew.CssVariableProvider = boxView.CurrentLayout?.Stylesheet?.GetStyle(box.SourceElement);
                        }
                    }

                    // It is fine that everything for the image dlg will initialize itself by reading
                    // values from the property bag.  The pages will store the properties in the new
                    // property bag.  We need to make sure we don't store the initial defaults.
                    ImageGeneralDialogPage srcPage = new ImageGeneralDialogPage(editor, true, current, docUrls, onlyUseWebSafeImages);
                    // With a project, the image page browses the project's content and user
                    // folders. Without one, only the user's documents path is set.
                    if (Project != null)
                    {
                        srcPage.ProjectUrl = Project.ContentFolder;
                        srcPage.UserDataUrl = Project.UserFolder;
                    }
                    else
                    {
                        srcPage.UserDataUrl = Url.UserDocumentsPath;
                    }

                    dlgNew.AddPage(srcPage);
                    dlgNew.AddPage(new MediaSizeDialogPage());

                    // Print-size and thumbnail pages are left out when Branding.Name equals the
                    // brand tested here. The other pages are always added.
                    if (Branding.Name != Brand.TorbeTra)
                        dlgNew.AddPage(new MediaPrintSizeDialogPage());

                    dlgNew.AddPage(new MediaPositionDialogPage());

                    if (Branding.Name != Brand.TorbeTra)
                        dlgNew.AddPage(new ThumbnailDialogPage());

                    BordersDialogPage pgBorders = new BordersDialogPage();
                    pgBorders.SourceTag = "img";
                    dlgNew.AddPage(pgBorders);

                    // dlg already points to dlgNew, so this passes the provider assigned from the
                    // BoxView above, or null if none was set.
                    BackgroundDialogPage pgBackground = new BackgroundDialogPage(dlg.CssVariableProvider);
                    pgBackground.SourceTag = "img";
                    dlgNew.AddPage(pgBackground);
                }
                else
                {
                    ImageGeneralDialogPage src = new ImageGeneralDialogPage(editor, false, current, docUrls, onlyUseWebSafeImages, filterName, filter);
                    src.HelpSystemCSHID = "Insert_Picture_Dialog2";
                    src.UserDataUrl = Project != null ? Project.UserFolder : Url.UserDocumentsPath;
                    dlg = src;
                }
                dlg.PropertyBag = props;

                using (dlg)
                {
                    if (dlg.Run(refw as Control) != DialogResult.OK)
                        return null;

                    if (props == null)
                    {
                        // Without props the general page is itself the dialog and reports
                        // SelectedUrl. With props the result is the src attribute written into the
                        // dialog's property bag.
                        res = ((ImageGeneralDialogPage)dlg).SelectedUrl;
                    }
                    else
                    {
                        res = dlg.GetUrlFromPropertyBag(new DialogPropertyPath("attribute", "src"), null);
                    }

                    // The caller's bag is cleared and refilled from the dialog's new bag. A caller
                    // holding a reference to props therefore sees the edited values without a
                    // return value.
                    if (props != null && dlg.NewPropertyBag != null)
                    {
                        props.Clear();
                        props.Include(dlg.NewPropertyBag);
                    }

                    // An image already under the content folder needs no copy. When no copy
                    // controller was supplied and a project is open, it is added to the recent
                    // list and returned as is.
                    if (copyController == null && Project != null && Project.ContentFolder.IsPrefixOf(res))
                    {
                        ImageManager.Instance.AddToRecent(res as Url);
                        return res;
                    }
                }
            }

            // External files are exempt from the existence check, and any other missing file is
            // reported and gives null.
            if (!res.IsExternalFile && !res.DoesFileExist())
            {
                UA.ReportException(String.Format(LocalizedStrings.Get(23, "{0}\nFile not found.\nCheck the file name and try again."), res.ToFileSystemPath()));
                return null;
            }

            if (res.IsHttp)
                return res;

            if (Project == null && ed != null && ed.RootFileArchive != null)
            {
                if (!res.IsZipFile)
                {
                    CopyToPackageController packageController = new CopyToPackageController(this, ed.RootFileArchive);
                    // In a review package the source is copied into the package, the props are
                    // flagged mcNewContent, and the URL is recorded in AddedMediaFiles. Other
                    // packages copy the source to a local location instead.
                    if (ed.RootFileArchive.SourceUrl.HasExtensionIn(FileExtensions.ReviewPackage))
                    {
                        IUrl copyUrl = packageController.CopySourceToPackage(res, ed.RootFileArchive.SourceUrl, refw);
                        if (props != null)
                        {
                            props.SetProperty(new DialogPropertyPath("attribute", "mcNewContent"), 1);
                        }
                        ed.RootFileArchive.InfoDocument.AddedMediaFiles.AddUnique(copyUrl.ToUrl());
                        return copyUrl;
                    }

                    return packageController.CopySourceToLocal(res, refw);
                }
                else
                {
                    // A zip URL is already inside the archive. It is flagged as new content only
                    // when it was added earlier in this package session.
                    if (ed.RootFileArchive.InfoDocument.AddedMediaFiles.ContainsNormalized(res))
                    {
                        if (props != null)
                        {
                            props.SetProperty(new DialogPropertyPath("attribute", "mcNewContent"), 1);
                        }
                    }

                    return res;
                }
            }

            // Works out where an external source file belongs inside the project, based on the
            // project base URL.
            IUrl projectUrl = CatapultProject.GetProjectFileForExternalSourceFile(this.Project.BaseUrl, res);
            IUrl url;
            if (copyController == null)
            {
                url = new CopyToProjectController(this, Project) { CanCreateMapping = true }.CopyToProjectContent(res, projectUrl, refw);
                if (url != null)
                {
                    UpdateMacroCommandArgument(res, url);

                    // PDF results always carry a fragment. manual.pdf#7 keeps 7, while manual.pdf
                    // or a blank fragment gets "1".
                    if (res.HasExtensionIn("pdf"))
                    {
                        string fragment = "1";
                        if (!String.IsNullOrWhiteSpace(res.PlainFragment))
                        {
                            fragment = res.PlainFragment;
                        }
                        ((Url)url).PlainFragment = fragment;
                    }

                    ImageManager.Instance.AddToRecent(url as Url);
                }
            }
            else
            {
                // A caller-supplied copy controller decides the destination. The macro argument is
                // updated before the null check, so it can be rewritten with a null result.
                url = copyController.CopyFile(res, projectUrl);

                UpdateMacroCommandArgument(res, url);
                //returning the file with Url prefix is causing problems when table/skin editors try to modify the css.
                if (ed is TELTATRO.CatapultWpfKit.CssEditorWpf || ed is TELTATRO.CatapultSkinEditorKit.CatapultSkinEditor)
                    return url;

                if (url == null)
                    return null;

                // Other editors receive the file-only form of the copied URL.
                return url.ToFileOnly();
            }

            return url;
        }

        /// <summary>
        /// When a macro has a pending command whose argument is a PropertyBag, every entry whose
        /// string equals the source URL is rewritten to the copied URL. Replaying the macro then
        /// refers to the project copy. Matching paths are gathered first and written in a second
        /// loop, so the bag is not changed while it is being enumerated.
        /// </summary>
        private void UpdateMacroCommandArgument(IUrl src, IUrl result)
        {
            if (TELTATRO.AppKit.Application.Shared.PrimaryMdiEditor.MacroController != null && TELTATRO.AppKit.Application.Shared.PrimaryMdiEditor.MacroController.PendingCommand != null)
            {
                if (TELTATRO.AppKit.Application.Shared.PrimaryMdiEditor.MacroController.PendingCommand.Argument is PropertyBag bag)
                {
                    var paths = new List<PropertyPath>();

                    foreach (PropertyPath path in bag)
                    {
                        var data = bag[path];
                        if (data != null && src.ToString() == data.ToString())
                        {
                            paths.Add(path);
                        }
                    }

                    foreach (PropertyPath path in paths)
                    {
                        bag[path] = result.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Follows PickImage, with two differences. Without a dialog, current is required. With a
        /// dialog, the project and user folders are passed in the dialog's bag and the result is
        /// read from CurrentMediaUrl. Where PickImage sets a bag property, this method tags the URL
        /// with "mcNewContent" when no dialog exists to carry the flag.
        /// </summary>
        public IUrl PickMultimedia(object dialog, Control refw, IUrl current)
        {
            Dialog dlg = dialog as Dialog;
            IUrl res = null;

            if (dlg == null)
            {
                if (current == null)
                    return null;

                res = current;
            }
            else
            {
                if (this.Project != null)
                {
                    dlg.PropertyBag["ProjectUrl"] = this.Project.ContentFolder;
                    dlg.PropertyBag["UserDataUrl"] = this.Project.UserFolder;
                }
                else
                {
                    dlg.PropertyBag["UserDataUrl"] = Url.UserDocumentsPath;
                }

                if (dlg.Run(refw) != DialogResult.OK)
                    return null;

                res = dlg.GetUrlFromPropertyBag(new DialogPropertyPath("CurrentMediaUrl"), null);

                // A file already under the project's content folder is returned immediately,
                // skipping the existence check and any copy.
                if (this.Project != null && this.Project.ContentFolder.IsPrefixOf(res))
                {
                    return res;
                }
            }

            if (!res.IsExternalFile && !res.DoesFileExist())
            {
                UA.ReportException(String.Format(LocalizedStrings.Get(23, "{0}\nFile not found.\nCheck the file name and try again."), res.ToFileSystemPath()));
                return null;
            }

            // The editor is taken from refw here, whereas PickImage takes it from its editor
            // argument.
            Editor ed = refw as Editor;
            if (res.IsHttp)
                return res;

            if (this.Project == null && ed != null && ed.RootFileArchive != null)
            {
                if (!res.IsZipFile)
                {
                    CopyToPackageController packageController = new CopyToPackageController(this, ed.RootFileArchive);
                    if (ed.RootFileArchive.SourceUrl.HasExtensionIn(FileExtensions.ReviewPackage))
                    {
                        IUrl copyUrl = packageController.CopySourceToPackage(res, ed.RootFileArchive.SourceUrl, refw);
                        if (dlg != null)
                        {
                            dlg.PropertyBag.SetProperty(new DialogPropertyPath("attribute", "mcNewContent"), 1);
                        }
                        else
                        {
                            ((Url)copyUrl).Tag = "mcNewContent";
                        }
                        return copyUrl;
                    }

                    return packageController.CopySourceToLocal(res, refw);
                }
                else
                {
                    if (ed.RootFileArchive.InfoDocument.AddedMediaFiles.ContainsNormalized(res))
                    {
                        if (dlg != null)
                        {
                            dlg.PropertyBag.SetProperty(new DialogPropertyPath("attribute", "mcNewContent"), 1);
                        }
                        else
                        {
                            ((Url)res).Tag = "mcNewContent";
                        }
                    }
                    return res;
                }
            }

            IUrl projectUrl = CatapultProject.GetProjectFileForExternalSourceFile(this.Project.BaseUrl, res);
            // There is no copy-controller choice, no macro update and no recent-list entry. The
            // project copy is the result.
            return new CopyToProjectController(this, Project) { CanCreateMapping = true }.CopyToProjectContent(res, projectUrl, refw);
        }

        public void CollectAlinkConcepts(AutoCompleteStringCollection coll)
        {
            if (this.Project == null)
                return;

            var file = this.Project.GlobalConceptSetFile;
            // Holding the monitor of the shared concept set file keeps this read from interleaving
            // with other code that locks the same GlobalConceptSetFile instance.
            lock (file)
            {
                file.CollectAlinkConcepts(coll);
            }
        }

        public void CollectUsedAlinkConcepts(AutoCompleteStringCollection coll)
        {
            if (this.Project == null)
                return;

            var file = this.Project.GlobalConceptSetFile;
            lock (file)
            {
                file.CollectUsedAlinkConcepts(coll);
            }
        }

        /// <summary>
        /// The global concept set is recomputed only while the ConceptWindow pane exists and is
        /// visible. With the pane hidden, the cost is skipped entirely. This overload passes the
        /// changed file, and the one below passes none.
        /// </summary>
        protected override void UpdateAlinkCacheIfOpen(IUrl file)
        {
            if (this.Project == null)
                return;

            // check if concept window pane is open and update alink concepts in memory

            IPaneView pane = this.FindPaneView("ConceptWindow");
            if (pane != null && ((Control)pane).Visible == true)
                UpdatedGlobalConceptSetFile(this.Project.GlobalConceptSetFile, file);
        }

        protected override void UpdateAlinkCacheIfOpen()
        {
            if (this.Project == null)
                return;
            
            // check if concept window pane is open and update alink concepts in memory

            IPaneView pane = this.FindPaneView("ConceptWindow");
            if (pane != null && ((Control)pane).Visible == true)
                UpdatedGlobalConceptSetFile(this.Project.GlobalConceptSetFile);
        }

        public void UpdatedGlobalConceptSetFile(TELTATRO.CatapultProjectKit.CatapultGlobalConceptSetFile file, IUrl changedFile)
        {
            if (this.Project == null)
                return;

            // The computation runs inside a progress dialog owned by this editor. The changed
            // file, which may be null, is handed to the dialog along with the computer.
            GlobalConceptSetComputer computer = new GlobalConceptSetComputer(file);
            new ComputeGlobalConceptSetFileProgressDialog() { Computer = computer, ChangedFile = changedFile }.Run(this);
        }

        /// <summary>
        /// Sets alt text and screen tip on every element that links to the media file across the
        /// project. Incoming links are gathered from the content analyzer and grouped per file. The
        /// files are rewritten into memory on a background thread, checked out in one step, and
        /// then written to disk on this thread, with a summary of files and links changed.
        /// </summary>
        public void ApplyAltAndScreenTipToProject(IUrl sourceMedia, string altText, string screenTip)
        {
            if (this.Project == null)
                return;

            DialogResult result;
            // Open XHTML editors are saved or left unsaved and closed first, so the background job
            // reads current files from disk. Declining stops the whole operation.
            if (!this.SaveAndCloseContainedEditors(SaveAndClose.SaveOrDoNotSave, true, false, FileExtensions.XhtmlFile, null, out result))
                return;

            this.WaitForContentAnalyzerDatabase(true);

            var tables = this.Project.ContentAnalyzer.LookupIncomingFileLinks(sourceMedia.ToRelative(this.Project.BaseUrl));
            if (tables == null || tables.Rows.Count == 0)
            {
                UA.ConfirmOK(LocalizedStrings.Get(29, "There were no links that needed to be updated."));
                return;
            }

            UrlList urlList = new UrlList();
            List<MemoryStream> list;

            Dictionary<string, List<int>> fileElementMap = new Dictionary<string, List<int>>();

            // Rows are grouped by file system path, because one file can link to the media several
            // times. The rows (Topic1, 4), (Topic1, 9) and (Topic2, 2) give a map of Topic1 to [4,
            // 9] and Topic2 to [2].
            foreach (System.Data.DataRow row in tables.Rows)
            {
                string path = row["Path"] as string;
                int element = (int)row["Element"];
                if (!String.IsNullOrEmpty(path))
                {
                    Url url = new Url(this.Project.BaseUrl, path);
                    urlList.AddUnique(url);

                    List<int> elements;
                    if (!fileElementMap.TryGetValue(url.ToFileSystemPath(), out elements))
                    {
                        elements = new List<int>();
                        fileElementMap.Add(url.ToFileSystemPath(), elements);
                    }

                    elements.Add(element);
                }
            }

            ApplyAccessibilityItem argument = new ApplyAccessibilityItem();
            argument.AltText = altText;
            argument.ScreenTip = screenTip;
            argument.FileElementMap = fileElementMap;

            using (ThreadProgressDialog dlg = new ThreadProgressDialog())
            {
                dlg.InitLocalizedStrings();
                dlg.Text = LocalizedStrings.Get(27, "Applying Alt Text and Screen Tips...");
                dlg.StartArgument = argument;
                // The job receives the item through StartArgument. It hands back the changed URLs
                // in StartArgument and their streams in ThreadResult, index for index.
                dlg.BackgroundJob += dlg_BackgroundJob;
                DialogResult jobResult = dlg.Run(this);

                // The list built above is replaced by the job's list, so position i in urlList
                // matches stream i in list. The write loop relies on that pairing.
                urlList = dlg.StartArgument as UrlList;
                list = dlg.ThreadResult as List<MemoryStream>;

                if (jobResult != DialogResult.OK)
                {
                    // Streams produced before a cancel or failure are disposed, and nothing is
                    // written to disk.
                    if (list != null)
                    {
                        foreach (var ms in list)
                            ms.Dispose();
                    }
                    return;
                }
            }

            // Appends the image's properties file, if it changes, to both lists together. This
            // keeps the index pairing and puts it into the same checkout.
            this.ApplyAltAndScreenTipToPropsFile(sourceMedia, altText, screenTip, urlList, list);

            DialogAllResult allResult = TryCheckOut(urlList, CheckOutAction.Modify);
            int counter = 0;
            int totalChanged = 0;
            // Every stream is disposed whether or not it was written. When the checkout does not
            // return OK, no file is written and no summary is shown.
            for (int i = 0; i < urlList.Count; ++i)
            {
                Url url = urlList[i];
                MemoryStream ms = list[i];
                if (allResult == DialogAllResult.OK)
                {
                    if (FileSystem.Shared.TryWriteToDisk(ms, url))
                    {
                        // Tag holds the element count the job stored for that file, so the
                        // properties file, tagged 0, adds to the file count but not to the link
                        // count.
                        totalChanged += (int)url.Tag;
                        ++counter;
                    }
                    else
                    {
                        UA.ReportException(GetWriteFailedMessage(url.ToFileSystemPath(), FileSystem.Shared.LastExceptionString));
                    }
                }
                ms.Dispose();
            }

            if (list != null)
            {
                list.Clear();
            }

            if (allResult == DialogAllResult.OK)
                UA.ConfirmOK(String.Format(LocalizedStrings.Get(28, "Files Updated: {0}\nLinks Updated: {1}"), counter, totalChanged));

        }

        /// <summary>
        /// Updates the Alt and Title attributes of the first OriginalImage element in the media's
        /// properties file. It returns silently when both texts are empty, when the file is
        /// missing, or when no node can be read. It also returns when the values already match or
        /// the user declines the prompt.
        /// </summary>
        private void ApplyAltAndScreenTipToPropsFile(IUrl sourceMedia, string altText, string screenTip, UrlList selectedUrls, List<MemoryStream> fileStreams)
        {
            if (String.IsNullOrEmpty(altText) && String.IsNullOrEmpty(screenTip))
                return;

            IUrl propsFile = FileSystem.Shared.GetFilePropertyFile(sourceMedia);
            if (!propsFile.DoesFileExist())
                return;

            XmlNodeWrapper node = null;
            XmlDocument document = new XmlDocument();
            try
            {
                XmlDocumentWrapper.Load(document, propsFile);
                node = new XmlNodeWrapper(new XmlNodeWrapper(document.DocumentElement).LookupDecendants("OriginalImage")[0]);
            }
            catch (Exception ex)
            {
                // A missing file, malformed XML or a missing element are all treated as no node to
                // update. Any other exception propagates to the caller.
                if (ex is FileNotFoundException || ex is XmlException || ex is NullReferenceException)
                {
                    node = null;
                }
                else
                {
                    throw;
                }
            }

            if (node == null)
                return;

            if (node.GetAttributeString("Alt", null) == altText && node.GetAttributeString("Title", null) == screenTip)
                return;

            if (!UA.ConfirmYesNo(LocalizedStrings.Get(31, "Would you like to apply the new screen tip and alternate text to the TorbeTra Capture image?")))
                return;

            node.SetAttribute("Alt", altText);
            node.SetAttribute("Title", screenTip);

            Url item = propsFile.ToUrl();
            // Tag 0 means this entry adds no links to the summary count in the write loop.
            item.Tag = 0;

            selectedUrls.Add(item);
            MemoryStream ms = new MemoryStream();
            XmlDocumentWrapper.SaveAsXhtml(document, ms);
            fileStreams.Add(ms);
        }

        /// <summary>
        /// Runs on the progress dialog's worker thread and produces only memory streams, so nothing
        /// touches disk here. Page-layout files load through XmlPageDocument, and other files load
        /// as plain XML. Progress moves by one per file, including files that fail, and a user
        /// abort stops before the next file.
        /// </summary>
        private void dlg_BackgroundJob(object sender, EventArgs e)
        {
            ThreadProgressDialog dlg = (ThreadProgressDialog)sender;
            ApplyAccessibilityItem info = dlg.StartArgument as ApplyAccessibilityItem;

            UrlList urls = new UrlList();
            List<MemoryStream> msList = new List<MemoryStream>();

            // get out of thread if null
            if (info == null)
                return;

            dlg.AutoIncrement = false;
            dlg.SetProgress(0, info.FileElementMap.Count);

            foreach (var item in info.FileElementMap)
            {
                if (dlg.UserAborted)
                    break;

                try
                {
                    Url url = new Url(item.Key);

                    XmlDocument xmlDoc;
                    if (url.HasExtensionIn(FileExtensions.PageLayout))
                    {
                        XmlPageDocument pageDoc = new XmlPageDocument();
                        pageDoc.Load(url);
                        xmlDoc = pageDoc.Document;
                    }
                    else
                    {
                        xmlDoc = new XmlDocument();
                        XmlDocumentWrapper.Load(xmlDoc, url);
                    }

                    List<int> elements = item.Value;
                    // Files with no element indices produce no output entry.
                    if (elements.Count > 0)
                    {
                        // reverse the list to not break the xml element path in loop
                        elements.Reverse();

                        // Counts only elements that were actually found. An index that no longer
                        // resolves to a node is skipped and not counted.
                        int count = 0;
                        foreach (int element in elements)
                        {
                            XmlNode node = XmlDocumentWrapper.GetElementAt(xmlDoc, element, true);
                            if (node != null)
                            {
                                // set or remove attributes
                                SetRemoveAccessibilityAttribute(node, "alt", info.AltText);
                                SetRemoveAccessibilityAttribute(node, "title", info.ScreenTip);
                                ++count;
                            }
                        }

                        MemoryStream ms = new MemoryStream();
                        XmlDocumentWrapper.SaveAsXhtml(xmlDoc, ms);

                        // The count is carried on the URL's Tag, and the write loop adds it to the
                        // total of links updated.
                        url.Tag = count;

                        urls.Add(url);
                        msList.Add(ms);
                    }
                }
                catch (Exception)
                {
                    // may have ran into invalid files, just skip it
                    continue;
                }
                finally
                {
                    dlg.IncProgress(1);
                }
            }

            // store result in dialog and retrieve it later
            dlg.StartArgument = urls;
            dlg.ThreadResult = msList;
        }

        /// <summary>
        /// An empty or null text removes the attribute instead of writing an empty value. For
        /// example, clearing the screen tip deletes the title attribute from each linked element.
        /// </summary>
        private void SetRemoveAccessibilityAttribute(XmlNode node, string attribute, string text)
        {
            if (String.IsNullOrEmpty(text))
                XmlNodeWrapper.RemoveAttribute(node, attribute);
            else
                XmlNodeWrapper.SetAttribute(node, attribute, text);
        }

		public void CollectMasterPages(UrlList coll)
		{
            if (this.Project == null)
                return;

            // Appends the project's master pages to the caller's collection, and adds nothing when
            // no project is open.
            coll.AddRange(this.Project.CollectMasterPages());
        }

        /// <summary>
        /// When a project is open, its content folder replaces whatever base folder was passed.
        /// props must not be null, since FolderCustomizable is read from it directly with a default
        /// of true.
        /// </summary>
        public virtual IUrl CaptureImage(IUrl baseFolder, IUrl startFolder, PropertyBag props, Object refw)
        {
            if (Project != null)
            {
                baseFolder = Project.ContentFolder;
            }
            bool folderCustomizable = props.GetBoolean("FolderCustomizable", true);
            return mCaptureController.RunCaptureDialog(baseFolder, startFolder, props, refw, false, folderCustomizable);
        }

        public virtual void EditCapturedImage(IUrl url)
        {
            mCaptureController.EditCapture(url);
        }

        public virtual bool EditFrameContents(Control refw, IUrl doc)
        {
            return new EditFrameContentsController(this).EditFrameContents(refw, doc);
        }

        /// <summary>
        /// Builds a print-medium renderer for the page flow, styled by the project's master or
        /// first stylesheet and its branding stylesheet when a project is open. An optional shared
        /// resources manager is attached to the box document. The document language comes from the
        /// xml:lang property, and variables render as their names. Layout runs before the renderer
        /// is assigned to the flow.
        /// </summary>
        public virtual void LoadFlow(IPageFlow flowObject, Object sharedResourcesManager = null)
        {
            TELTATRO.XmlTextKit.PageFlowRenderer renderer;

            XmlPageFlow xmlpageflow = flowObject as XmlPageFlow;

            IUrl masterPageUrl = null;
            IUrl brandingUrl = null;

            if (Project != null)
            {
                masterPageUrl = Project.GetMasterOrFirstStylesheetUrl(null);
                brandingUrl = Project.GetBrandingStylesheetUrl(null);
            }

            renderer = new TELTATRO.XmlTextKit.PageFlowRenderer(xmlpageflow,
                                                       this,
                                                       masterPageUrl,
                                                       brandingUrl,
                                                       null,
                                                       null,
                                                       "print",
                                                       BoxDocument.Mode.Normal);
            
            SharedResourcesManager resourceManager = sharedResourcesManager as SharedResourcesManager;
            if (resourceManager != null)
            {
                if (renderer.BoxLayout?.BoxDocument != null)
                {
                    renderer.BoxLayout.BoxDocument.SharedResourcesManager = resourceManager;
                }
            }

            // A missing or non-string xml:lang value becomes null through the as cast.
            renderer.BoxLayout.BoxDocument.DefaultLanguage = TryGetProperty(new PropertyPath("prop", "xml:lang")) as String;
            renderer.LayoutSettings.ResolveVariablesToTheirNames = true;
            renderer.Layout();

            xmlpageflow.FlowRenderer = renderer;
        }

        /// <summary>
        /// The meta properties overloads build the page for one URL, for one URL with its root
        /// element, or for a set of URLs. Each returns null without a project.
        /// </summary>
        public virtual object GetMetaPropertiesDialog(IUrl url)
        {
            if (Project == null)
                return null;

            return new TELTATRO.CatapultWpfKit.MetaPropertiesDialogPage(Project, url);
        }

        public virtual object GetMetaPropertiesDialog(IUrl url, XmlElement rootElement)
        {
            if (Project == null)
            {
                return null;
            }

            return new TELTATRO.CatapultWpfKit.MetaPropertiesDialogPage(Project, url, rootElement);
        }

        public virtual object GetMetaPropertiesDialog(IEnumerable<IUrl> urls)
        {
            if (Project == null)
            {
                return null;
            }

            return new TELTATRO.CatapultWpfKit.MetaPropertiesDialogPage(Project, urls);
        }

        public virtual object GetMetaTagEditorDialog(object editor, XmlDocument xmlDocument, IUrl url)
        {
            if (Project == null)
            {
                return null;
            }

            // The editor argument must be an Editor, since the cast throws otherwise.
            return new TELTATRO.CatapultWpfKit.MetaTagsDialogPage(Project, (Editor)editor, xmlDocument, url);
        }

        public IProxyProvider ProxyProvider
        {
            // Each read constructs a new controller bound to the current project, so callers
            // should not expect one shared instance.
            get { return new TELTATRO.CatapultProjectUserInterfaceKit.ProxyProviderController(this, this.Project); }
        }

        /// <summary>
        /// Collects the project's micro content set files. Each file's Tag is set to its path
        /// relative to the micro content folder. GetLinkedMicroContents also calls this method, so
        /// the URLs it receives carry that Tag too.
        /// </summary>
        public virtual void CollectMicroContent(UrlList list)
        {
            if (Project == null) return;

            foreach (var file in Project.CollectMicroContentSets())
            {
                // Update the tag value to flag dialog to return the relative path
                file.Tag = file.ToRelative(Project.MicroContentFolder).ToString();
                list.Add(file);
            }
        }

        /// <summary>
        /// Shows the create-phrase dialog owned by the WPF main window. Only an explicit false
        /// result cancels; a null result goes down the accept branch. On acceptance the out values
        /// come from the dialog. The chosen set is optionally emptied and saved, and the return
        /// value is whether opening it succeeded.
        /// </summary>
        public virtual bool RunCreateMicroContentDialog(IUrl responseUrl, string responseXml, bool clearSet, out IUrl url, out string phrase, out bool existingMicroContent)
        {
            url = null;
            phrase = null;
            existingMicroContent = false;

            using (MicroContentPhraseDialog dlgMicroContentPhrase = new MicroContentPhraseDialog(MicroContentPhraseDialog.DialogMode.Create, Project))
            {
                dlgMicroContentPhrase.Owner = System.Windows.Application.Current.MainWindow;
                dlgMicroContentPhrase.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                dlgMicroContentPhrase.ResponseUrl = responseUrl;
                dlgMicroContentPhrase.ResponseXml = responseXml;
                dlgMicroContentPhrase.ParentWindow = this;
                bool? dialogResult = dlgMicroContentPhrase.ShowDialog();

                if (dialogResult == false)
                {
                    return false;
                }
                else
                {
                    phrase = dlgMicroContentPhrase.MicroContentPhrase;
                    url = dlgMicroContentPhrase.SelectedFile.SourceUrl;
                    existingMicroContent = dlgMicroContentPhrase.MicroContentItem != null;
                    if (clearSet)
                    {
                        // With clearSet, the set's model is emptied and saved before Open, so the
                        // editor that opens shows an empty set.
                        MicroContentSet microContentSet = new MicroContentSet(Project, url);
                        microContentSet.Model.Clear();
                        microContentSet.Save();
                    }
                    return Open(url);
                }
            }
        }

        /// <summary>
        /// Works only when the set is already open in a MicroContentEditor, for example after
        /// RunCreateMicroContentDialog opened it. The phrase and link target travel as a tuple
        /// argument of the command sent to the editor's pane view. The result is true unless the
        /// command was aborted.
        /// </summary>
        public virtual bool CreateMicroContent(IUrl url, string phrase, IUrl linkTo)
        {
            MicroContentEditor microContentEditor = RootEditor.FindContainedEditor(url) as MicroContentEditor;
            if (microContentEditor == null)
            {
                return false;
            }

            IResponder responder = (IResponder)microContentEditor.PaneView;

            Tuple<string, IUrl> microContentLinkTo = new Tuple<string, IUrl>(phrase, linkTo);
            CommandRouter.TryInvoke(responder, responder, new MicroContentNewPhraseCommand(), microContentLinkTo, out bool aborted);
            return !aborted;
        }

        /// <summary>
        /// Mirrors CreateMicroContent but sends the link command, so the phrase is linked to linkTo
        /// instead of being created.
        /// </summary>
        public virtual bool LinkMicroContent(IUrl url, string phrase, IUrl linkTo)
        {
            MicroContentEditor microContentEditor = RootEditor.FindContainedEditor(url) as MicroContentEditor;
            if (microContentEditor == null)
            {
                return false;
            }

            IResponder responder = (IResponder)microContentEditor.PaneView;

            Tuple<string, IUrl> microContentLinkTo = new Tuple<string, IUrl>(phrase, linkTo);
            CommandRouter.TryInvoke(responder, responder, new MicroContentLinkCommand(), microContentLinkTo, out bool aborted);
            return !aborted;
        }

        /// <summary>
        /// Removes links to unlinkFrom from every micro content set that references it. Returns
        /// true at once when none do. Otherwise the user chooses between removing the linked
        /// entries and only unlinking them, and a false dialog result cancels with false. A save
        /// failure on a closed set also returns false.
        /// </summary>
        public virtual bool UnlinkMicroContent(IUrl unlinkFrom, XmlNode microContent)
        {
            Dictionary<MicroContentSet, MicroContentModel[]> linkedMicroContents = GetLinkedMicroContents(unlinkFrom);

            if (linkedMicroContents.Count == 0)
            {
                return true;
            }

            bool removeLinkedMicroContent = false;

            using (MicroContentUnlinkDialog dlgMicroContentUnlink = new MicroContentUnlinkDialog(linkedMicroContents))
            {
                dlgMicroContentUnlink.Owner = System.Windows.Application.Current.MainWindow;
                dlgMicroContentUnlink.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                bool? dialogResult = dlgMicroContentUnlink.ShowDialog();

                if (dialogResult == false)
                {
                    return false;
                }
                else
                {
                    removeLinkedMicroContent = dlgMicroContentUnlink.RemoveLinkedMicroContent;
                }
            }

            foreach (KeyValuePair<MicroContentSet, MicroContentModel[]> microContentSetPair in linkedMicroContents)
            {
                MicroContentSet microContentSet = microContentSetPair.Key;
                Editor microContentEditor = (Editor)microContentSet.Editor;

                if (removeLinkedMicroContent)
                {
                    // A set with no open editor is changed and saved on disk directly, and a failed
                    // save fails the unlink. An open set is changed through its editor's command so
                    // the editor's copy stays current.
                    if (microContentEditor == null)
                    {
                        microContentSet.RemoveLinked(unlinkFrom);
                        try { microContentSet.Save(); } catch { return false; }
                    }
                    else
                    {
                        IResponder responder = (IResponder)microContentEditor.PaneView;
                        CommandRouter.TryInvoke(responder, responder, new MicroContentRemoveLinkedCommand(), unlinkFrom);
                    }
                }
                else
                {
                    // The micro content node's outer XML is what gets passed on as the element
                    // removed from the set.
                    string removedElement = microContent.OuterXml;

                    if (microContentEditor == null)
                    {
                        microContentSet.Unlink(unlinkFrom, removedElement);
                        try { microContentSet.Save(); } catch { return false; }
                    }
                    else
                    {
                        IResponder responder = (IResponder)microContentEditor.PaneView;
                        Tuple<IUrl, string, MicroContentNode> unlinkTag = new Tuple<IUrl, string, MicroContentNode>(unlinkFrom, removedElement, null);
                        CommandRouter.TryInvoke(responder, responder, new MicroContentUnlinkCommand(), unlinkTag);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Opens the set that links to linkTo and selects the linked entry. One set with one match
        /// is used directly. Anything else, even two sets with one match each, goes through a
        /// selection dialog that also yields the chosen alternative. The result is false when
        /// nothing is linked, the dialog is cancelled, or no editor opens.
        /// </summary>
        public virtual bool EditMicroContent(IUrl linkTo)
        {
            MicroContentSet microContentSet = null;
            MicroContentModel microContent = null;
            MicroContentPhraseBaseModel microContentModel = null;

            Dictionary<MicroContentSet, MicroContentModel[]> linkedMicroContents = GetLinkedMicroContents(linkTo);
            if (linkedMicroContents.Count == 0)
            {
                UA.Format(LocalizedStrings.Get(48, "Linked micro content phrases not found."));
                UA.ConfirmOK();
                return false;
            }

            // In the direct case microContentModel stays null, so IndexOf receives only the
            // content item.
            if (linkedMicroContents.Count == 1 && linkedMicroContents[linkedMicroContents.Keys.ToArray()[0]].Length == 1)
            {
                microContentSet = linkedMicroContents.Keys.ToArray()[0];
                microContent = linkedMicroContents[microContentSet][0];
            }
            else
            {
                using (MicroContentSelectDialog dlgMicroContentSelect = new MicroContentSelectDialog(linkedMicroContents))
                {
                    dlgMicroContentSelect.Owner = System.Windows.Application.Current.MainWindow;
                    dlgMicroContentSelect.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    bool? dialogResult = dlgMicroContentSelect.ShowDialog();

                    if (dialogResult == false)
                    {
                        return false;
                    }
                    else
                    {
                        microContentSet = dlgMicroContentSelect.ActiveSet;
                        microContent = dlgMicroContentSelect.ActiveContent;
                        microContentModel = dlgMicroContentSelect.SelectedAlternative;
                    }
                }
            }

            // Open's result is not checked. The editor lookup that follows decides whether the
            // call can succeed.
            Open(microContentSet.Url);
            MicroContentEditor microContentEditor = RootEditor.FindContainedEditor(microContentSet.Url) as MicroContentEditor;

            if (microContentEditor == null)
                return false;

            microContentEditor.ViewModel.SelectedPath = microContentEditor.ViewModel.IndexOf(microContent, microContentModel);    

            return true;
        }

        public virtual bool GetPhrasesAndUnlinkedResponses(IUrl url, List<string> phrases, Dictionary<string, XmlDocument> responses, Dictionary<string, string> titles, Dictionary<string, XmlDocument> properties)
        {
            return TELTATRO.CatapultProjectKit.MicroContentHelper.GetPhrasesAndUnlinkedResponses(url, phrases, responses, titles, properties);
        }

        public virtual void UpdatePhrasesAndUnlinkedResponses(IUrl url, Dictionary<string, string> changedPhrases, Dictionary<string, XmlDocument> changedResponses, Dictionary<string, XmlDocument> changedProperties)
        {
            TELTATRO.CatapultProjectKit.MicroContentHelper.TryUpdatePhrasesAndUnlinkedResponses(url, changedPhrases, changedResponses, changedProperties);
        }

        /// <summary>
        /// Builds a map from each micro content set to its entries linked to linkTo. A set that
        /// cannot be loaded, or that throws while searching, is skipped silently. Sets with no
        /// matches are left out, so an empty map means nothing links to linkTo.
        /// </summary>
        private Dictionary<MicroContentSet, MicroContentModel[]> GetLinkedMicroContents(IUrl linkTo)
        {
            Dictionary<MicroContentSet, MicroContentModel[]> linkedMicroContents = new Dictionary<MicroContentSet, MicroContentModel[]>();

            UrlList microContentUrls = new UrlList();
            CollectMicroContent(microContentUrls);

            if (microContentUrls.Count == 0)
            {
                return linkedMicroContents;
            }

            foreach (IUrl microContentUrl in microContentUrls)
            {
                try
                {
                    MicroContentSet microContentSet = new MicroContentSet(Project, microContentUrl);
                    MicroContentModel[] microContents = microContentSet.FindLinkedContents(linkTo);
                    if (microContents.Length != 0)
                    {
                        linkedMicroContents.Add(microContentSet, microContents);
                    }
                }
                catch
                {
                    continue;
                }
            }

            return linkedMicroContents;
        }

        /// <summary>
        /// Returns the dialog's output URL, or null on Cancel. fileType and startupSubfolder preset
        /// the dialog, and enableDropDown controls whether the type can be changed.
        /// </summary>
        private IUrl RunAddFileDialog(CatapultFileType? fileType, bool openFile, IUrl startupSubfolder, bool enableDropDown = true)
        {
            using (var dlg = new AddFileDialog(Project))
            {
                dlg.OpenFile = openFile;
                dlg.InitialFileType = fileType;
                dlg.StartupSubfolder = startupSubfolder;
                dlg.EnableFileTypeDropDown = enableDropDown;
                if (dlg.Run(this) == DialogResult.Cancel)
                    return null;

                return dlg.OutUrl;
            }
        }

        /// <summary>
        /// Offers to convert a non-XML HTML file. After the user agrees, conversion runs in preview
        /// mode on a worker thread, and the original is shown beside the result. Only on OK in the
        /// preview is the file backed up, if asked, and saved. The same URL is then returned for
        /// opening, and every other path returns null.
        /// </summary>
        protected IUrl ConvertHtmlFile(IUrl url)
        {
            // When Tag holds a Url, that name is shown in the prompt instead of the URL's own file
            // name.
            UA.Format(LocalizedStrings.Get(5, "The file {0} is not an XML file.\n\nDo you want to start the \"Convert To XML Wizard\" ?"), url.Tag is Url ? ((Url)url.Tag).GetFileNameAndExtension() : url.GetFileNameAndExtension());
            if (!UA.ConfirmYesNo())
                return null;

            // start the convert to xml wizard

            UrlList res = url.ToUrlList();
            TELTATRO.HtmlConversionKit.HtmlConverter converter = new TELTATRO.HtmlConversionKit.HtmlConverter();
            converter.RootEditor = RootEditor;
            converter.PreviewMode = true;
            Exception error = null;
            using (ThreadProgressDialog dlg = new ThreadProgressDialog())
            {
                dlg.InitLocalizedStrings();
                dlg.Text = LocalizedStrings.Get(42, "Converting Files...");
                // The worker catches its own exception into error, so it can be reported here on
                // the calling thread after the dialog closes.
                dlg.BackgroundJob += delegate (object sender, EventArgs e)
                {
                    try
                    {
                        converter.Convert(res);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                };
                if (dlg.Run(this) != DialogResult.OK)
                    return null;
            }
            // No converted files counts as failure and is reported from the execution context's
            // last exception, even if error was also set. error is consulted only when at least
            // one file converted.
            if (converter.ConvertedFiles.Count == 0)
            {
                UA.ReportException(converter.ExecContext.LastExceptionString);
                return null;
            }
            else if (error != null)
            {
                UA.ReportException(error.Message);
                return null;
            }

            using (TELTATRO.HtmlConversionKit.ConversionPreviewDialog dlg = new TELTATRO.HtmlConversionKit.ConversionPreviewDialog(converter.OriginalPreviewFiles[0], converter.ConvertedFiles[0]))
            {
                if (dlg.Run(this) == DialogResult.OK)
                {
                    if (dlg.BackupFile)
                    {
                        converter.EnableBackup = true;
                        converter.Backup(res);
                    }
                    converter.Save(res);
                    return url;
                }
                else
                {
                    return null;
                }
            }
        }

        protected IUrl CopyToSelectedProject(IUrl url)
        {
            using (var dlg = new CopyToSelectedProjectDialog())
            {
                dlg.SourceUrl = url;
                if (dlg.Run(this) == DialogResult.OK)
                    return dlg.TargetUrl;
                else
                    return null;
            }
        }
        /// <summary>
        /// Delegates to CatapultProject.LocateProjectUrl for the given folder.
        /// </summary>
        protected IUrl LocateProjectUrl(IUrl folder)
        {
            return CatapultProject.LocateProjectUrl(folder);
        }

        /// <summary>
        /// Decides what happens when a URL is opened. It returns the URL to open normally, or null
        /// when the URL has been handed off elsewhere or the user cancelled. Movie, Mimic and
        /// import-source extensions are dispatched first. A list of schemes, types and OpenAs
        /// values pass straight through. With no project, a project is opened or chosen. Plain HTML
        /// can be routed to the conversion wizard.
        /// </summary>
        protected override IUrl OpenConvertedUrl(IUrl url)
        {
            // MovieViewer and MoviePlayer handle mcmv, mcmovie, mcmoviesys
            if (url.HasExtensionIn("mcmv")) 
            {
                // Opening as text or xml skips the viewer and continues to the generic handling
                // below.
                if ((url.OpenAs != "text") && (url.OpenAs != "xml")) 
                {
                    var mcmv = new TELTATRO.MovieViewerKit.MovieViewer();
                    mcmv.StartUpUrl = url;
                    mcmv.StandaloneViewer = false;
                    TELTATRO.AppKit.Application.Shared.RunEditor(mcmv);
                    return null;
                }
            }
            else if (url.HasExtensionIn("mcmovie;mcmoviesys"))
            {
                if ((url.OpenAs != "text") && (url.OpenAs != "xml"))
                {
                    var mcmovie = new TELTATRO.MoviePlayerKit.MoviePlayer();
                    mcmovie.StartUpUrl = url;
                    TELTATRO.AppKit.Application.Shared.RunEditor(mcmovie);
                    return null;
                }
            }
            // MimicClient handles miprj, mimov
            else if (url.HasExtensionIn("miprj;mimov")) 
            {
                if (url.OpenAs == "mcmovie")
                {
                    var mcmovie = new TELTATRO.MoviePlayerKit.MoviePlayer();
                    mcmovie.StartUpUrl = url;
                    TELTATRO.AppKit.Application.Shared.RunEditor(mcmovie);
                    return null;
                }
                else
                {
                    TELTATRO.MimicFlareIntegrationKit.MimicClient.Open(this, url);
                    return null;
                }
            }
            else if (url.HasExtensionIn(CatapultImportWordFile.ExtensionList))
            {
                // Import sources start the import command unless the file sits in the project's
                // import folder, in a folder named Imports, or beside a Skins folder. A.docx on a
                // desktop with no Skins folder starts the import, while one in an Imports folder
                // opens normally.
                if ((Project == null || !Project.ImportFileFolder.IsPrefixOf(url)) &&
                    url.ToFolder().Name != "Imports"
                    && !url.ToFolder().AddFolder("Skins").DoesDirectoryExist())
                {
                    CommandRouter.TryInvoke(this, this, new FileImportProjectFromWordCommand(url));
                    return null;
                }
            }
            else if (url.HasExtensionIn(CatapultImportFrameFile.ExtensionList))
            {
                if ((Project == null || !Project.ImportFileFolder.IsPrefixOf(url)) &&
                    url.ToFolder().Name != "Imports"
                    && !url.ToFolder().AddFolder("Skins").DoesDirectoryExist())
                {
                    CommandRouter.TryInvoke(this, this, new FileImportProjectFromFrameCommand(url));
                    return null;
                }
            }
            else if (url.HasExtensionIn(CatapultImportDitaFile.ExtensionList))
            {
                if (Project != null && Project.ImportFileFolder.IsPrefixOf(url))
                {
                    // leave the file opened
                }
                else
                {
                    if (url.ToFolder().Name != "Imports"
                        && !url.ToFolder().AddFolder("Skins").DoesDirectoryExist())
                    {
                        CommandRouter.TryInvoke(this, this, new FileImportProjectFromDitaCommand(url));
                        return null;
                    }
                }
            }

            // Each of these checks returns the URL unchanged, before the project lookup and HTML
            // conversion below can run.
            if (url.OpenAs == "helptopic")
                return url;

            if (url.OpenAs == "dita" && GlobalVariables.IsDitaEditingSupported == true)
                return url;

            if (url.OpenAs == "html")
                return url;

            if (url.Scheme == "http")
                return url;

            if (url.Scheme == "https")
                return url;

            if (url.HasExtensionIn(CatapultLanguageSkinFile.Extension))
                return url;

            if (url.HasExtensionIn("mccot"))
                return url;

            if (url.HasExtensionIn("mcdoct"))
                return url;

            if (url.OpenAs == "mcidb")
                return url;

            if (url.IsZipFile)
                return url;

            // With no project open, and unless the open is a sharepoint one, the project
            // containing the file is opened first. A file outside any project is copied into a
            // project the user selects, and then that project is opened. Cancelling either step
            // returns null.
            if (Project == null && url.OpenAs != "sharepoint")
            {
                IUrl projectFile = LocateProjectUrl(url.ToFolder());
                if (projectFile != null)
                {
                    if (!Open(projectFile))
                        return null;
                }
                else
                {
                    // open dictionary file without question
                    if (url.HasExtensionIn(FileExtensions.Dictionary))
                    {
                        // The editor returned here is not kept. Execution continues, and the URL
                        // is still returned at the end.
                        NewContainedEditor(url);
                    }
                    else
                    {
                        // reassign url
                        url = CopyToSelectedProject(url);
                        if (url == null)
                            return null;

                        projectFile = LocateProjectUrl(url.ToFolder());
                        if (projectFile == null)
                            return null;

                        Open(projectFile);
                    }
                }
            }

            // For Office online, supported files are opened in separate tabs. Therefore, we don't want to use the files specified
            // open as. For example, when opening a txt file, we will convert it to html and we will set openas as sharepoint
            // when it goes to Office online to edit. However, we don't want to open the html file as a sharepoint file so we set
            // the openas as null
            if (url.OpenAs == "sharepoint")
                ((Url)url).OpenAs = null;

            // For edithtml or unspecified opens, XML files, non-HTML files and missing files are
            // returned unchanged. Only an existing .htm or .html file that is not XML goes to the
            // conversion wizard.
            if (url.OpenAs == "edithtml" || String.IsNullOrEmpty(url.OpenAs))
            {
                if (XmlDocumentWrapper.IsXmlFile(url, true))
                    return url; // xml file try parsing it

                if (!url.HasExtensionIn("htm;html"))
                    return url;

                if (!url.DoesFileExist())
                    return url;

                return ConvertHtmlFile(url);
            }

            return url;
        }

        protected override IPaneView NewStartPaneView(Pane pane)
        {
            // The base view is created first, and only then are the start-page flags and
            // getting-started items set on the shared view model.
            IPaneView paneView = base.NewStartPaneView(pane);
                
            CommonViewModel.HasHomeTab = true;
            CommonViewModel.HasProjectTemplates = true;
            CommonViewModel.HasVideoTutorials = false;

            CommonViewModel.GettingStartedGallery.GalleryItemDataCollection.Add(CommonViewModel.Open);
            CommonViewModel.GettingStartedGallery.GalleryItemDataCollection.Add(CommonViewModel.NewProject);

            return paneView;
        }

        protected override void AddStartPageHomeItems()
        {
            // Each gallery item's address is built by inserting ProductConfiguration.UrlPath into
            // a fixed path. Its image is a resources: URL converted to a file system path.
            string urlpath = TELTATRO.AppKit.Application.Shared.ProductConfiguration.UrlPath;

            SlideshowItemData gettingstarteddocitem = new SlideshowItemData()
            {
                Title = LocalizedStrings.Get(43, "Getting Started Guide"),
                Url = "http://docs.vendor.example/" + urlpath + "/FlareGettingStartedGuide.pdf",
                Image = new Url("resources:Images/StartPage/GettingStartedGuide.png").ToFileSystemPath()
            };
            CommonViewModel.StartPageHomeGallery.GalleryItemDataCollection.Add(gettingstarteddocitem);

            SlideshowItemData gettingstartedvideoitem = new SlideshowItemData()
            {
                Title = LocalizedStrings.Get(44, "Getting Started Video"),
                Url = "http://www.vendor.example/videos/flare/?videoid=flaregettingstarted&playersize=small&productversion=" + urlpath,
                Image = new Url("resources:Images/StartPage/GettingStartedVideo.png").ToFileSystemPath()
            };
            CommonViewModel.StartPageHomeGallery.GalleryItemDataCollection.Add(gettingstartedvideoitem);

            SlideshowItemData gettingstartedtutorialitem = new SlideshowItemData()
            {
                Title = LocalizedStrings.Get(45, "Getting Started Tutorial"),
                Url = "http://docs.vendor.example/" + urlpath + "/FlareGettingStartedTutorial.pdf",
                Image = new Url("resources:Images/StartPage/TutorialGuide.png").ToFileSystemPath()
            };
            CommonViewModel.StartPageHomeGallery.GalleryItemDataCollection.Add(gettingstartedtutorialitem);
        }
        /// <summary>
        /// The TextAnalysis and LocalFormatting panes are built here. For any other pane, a
        /// DummyPaneView from the base is replaced by a PaneViewsController view when one exists
        /// for that pane.
        /// </summary>
        protected override IPaneView NewPaneView(Pane pane)
        {
            if (pane.Name == "TextAnalysis")
                return NewTextAnalysisView(pane);

            if (pane.Name == "LocalFormatting")
                return NewLocalFormattingView(pane);

            IPaneView pv = base.NewPaneView(pane);

            if (pv is DummyPaneView)
            {
                IPaneView view = PaneViewsController.CreatePaneView(pane);
                if (view != null)
                    return view;
            }

            return pv;
        }

        /// <summary>
        /// Shared by the HHP, CHM and RH imports, which differ only in the project filter. A
        /// successful wizard opens the new project by routing a FileOpenThisFileCommand through
        /// CommandRouter, the same way the other import handlers do.
        /// </summary>
        protected bool OnFileImportProjectCommand(CommandContext cc, string filter)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            using (TELTATRO.CatapultRhtKit.ImportProjectWizardDialog dlg = new TELTATRO.CatapultRhtKit.ImportProjectWizardDialog())
            {
                dlg.ProjectFilter = filter;
                if (dlg.Run(this) == DialogResult.OK)
                {
                    FileOpenThisFileCommand cmdOpen = new FileOpenThisFileCommand();
                    cmdOpen.DefaultArgument = dlg.NewProjectFileUrl;
                    CommandRouter.TryInvoke(this, this, cmdOpen, null);
                }
            }
            return true;
        }

        protected bool OnFileImportFromHHPCommand(CommandContext cc)
        {
            return OnFileImportProjectCommand(cc, "hhp");
        }

        protected bool OnFileImportFromCHMCommand(CommandContext cc)
        {
            return OnFileImportProjectCommand(cc, "chm");
        }

        protected bool OnFileImportFromRHCommand(CommandContext cc)
        {
            return OnFileImportProjectCommand(cc, "rh");
        }

        /// <summary>
        /// Opens the project file the source control wizard produced, using the same
        /// FileOpenThisFileCommand routing as the other imports.
        /// </summary>
        protected bool OnFileImportProjectFromSourceControlCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            using (TELTATRO.CatapultGettingStartedKit.ImportFromSourceControlWizardDialog dialog = new TELTATRO.CatapultGettingStartedKit.ImportFromSourceControlWizardDialog())
            {
                if (dialog.Run(this) == DialogResult.OK)
                {
                    FileOpenThisFileCommand cmdOpen = new FileOpenThisFileCommand();
                    cmdOpen.DefaultArgument = dialog.ProjectFile;
                    CommandRouter.TryInvoke(this, this, cmdOpen, null);
                }
            }

            return true;
        }

        /// <summary>
        /// A UrlList argument from a drag is split: its first entry becomes the import folder, made
        /// relative to the project's content folder, and the rest become the files to import. A
        /// list of [folder, a.docx, b.docx] imports two files. This path needs an open project, and
        /// a list of one item is ignored.
        /// </summary>
        protected bool OnFileImportProjectFromWordCommand(CommandContext cc, bool fromNew = false)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            UrlList dragUrlList = cc.Argument as UrlList;
            bool wordDocOnlyInstalled = false;

            // The wrapper is loaded with the Office/DontUseWord registry setting. It is asked
            // whether the minimum version is installed and then quit before any wizard opens.
            IMsWordWrapper wrapper = AppComponentLoader.TryLoadMsWordWrapper(Registry.Shared.GetBool("Office/DontUseWord", false));
            wordDocOnlyInstalled = wrapper.IsMinimumWordMLVersionInstalled(this);
            wrapper.Quit(false);

            if (!wordDocOnlyInstalled)
            {
                UA.ReportException(LocalizedStrings.Get(35, "Microsoft Word is not installed. To import/export Word documents without Microsoft Word installed, open the Options dialog and on the General tab click \"Import/Export Word Files Without MS Office.\""));
                return true;
            }
            
            CatapultImportWordFile importFile = new CatapultImportWordFile(null);
            importFile.OperationManager = new OperationManager(new Editor());

            if (dragUrlList?.Count > 1)
            {
                importFile.ImportFolder = dragUrlList[0].ToRelative(Project.ContentFolder).ToFileSystemPath();
                dragUrlList.RemoveAt(0);
                foreach (var url in dragUrlList)
                {
                    importFile.Files.Add(url);
                }
            }

            using (var dialog = new TELTATRO.CatapultMsWordImportUserInterfaceKit.WordImportWizardWindow(new TELTATRO.CatapultMsWordImportUserInterfaceKit.WordImportWizardViewModel(importFile, new PropertyBag(), false, fromNew, false)))
            {
                dialog.SetOwner();
                dialog.ShowDialog();
            }

            return true;
        }

        protected bool OnFileImportProjectFromExcelCommand(CommandContext cc, bool fromNew = false)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            // The wrapper is loaded with the Office/DontUseExcel registry setting. When the
            // minimum version is not installed, the user is told how to import without it and the
            // command still returns true.
            var wrapper = TELTATRO.CommonInterfacesKit.ComponentLoader.TryLoadMsExcelWrapper(Registry.Shared.GetBool("Office/DontUseExcel", false));
            if (wrapper.IsMinimumVersionInstalled == false)
            {
                UA.ReportException(LocalizedStrings.Get(46, "Microsoft Excel is not installed. To import Excel workbooks without Microsoft Excel installed, open the Options dialog and on the General tab click \"Import Excel Files Without MS Office.\""));
                return true;
            }

            using (var dlg = new TELTATRO.CatapultMsExcelImportUserInterfaceKit.ImportWizardDialog(fromNew))
            {
                // A single IUrl argument starts the wizard on that file, and a UrlList argument is
                // passed as dropped files. Other arguments leave both unset. The Frame, HTML and
                // DITA imports follow the same pattern.
                if (cc.Argument is IUrl)
                {
                    dlg.StartupUrl = cc.Argument as IUrl;
                }

                if (cc.Argument is UrlList)
                {
                    dlg.DroppedUrls = cc.Argument as UrlList;
                }

                if (dlg.Run(this) == DialogResult.OK)
                {
                    FileOpenThisFileCommand cmdOpen = new FileOpenThisFileCommand();
                    cmdOpen.DefaultArgument = dlg.NewProjectFileUrl;
                    CommandRouter.TryInvoke(this, this, cmdOpen, null);
                }
            }

            return true;
        }

        protected bool OnFileImportProjectFromFrameCommand(CommandContext cc, bool fromNew = false)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            // When the install check fails, the command is marked aborted instead of opening the
            // wizard.
            if (CheckFrameMakerInstalled(false) == false)
            {
                cc.Aborted = true;
                return true;
            }

            using (var dlg = new TELTATRO.CatapultFrameImportUserInterfaceKit.ImportWizardDialog(fromNew))
            {
                if (cc.Argument is IUrl)
                {
                    dlg.StartupUrl = cc.Argument as IUrl;
                }

                if (cc.Argument is UrlList)
                {
                    dlg.DroppedUrls = cc.Argument as UrlList;
                }

                if (dlg.Run(this) == DialogResult.OK)
                {
                    FileOpenThisFileCommand cmdOpen = new FileOpenThisFileCommand();
                    cmdOpen.DefaultArgument = dlg.NewProjectFileUrl;
                    CommandRouter.TryInvoke(this, this, cmdOpen, null);
                }
            }
            return true;
        }

        protected bool OnFileImportProjectFromHtmlCommand(CommandContext cc, bool fromNew = false)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            // Unlike the other wizard imports, this wizard is also handed the current project and
            // the FileImportProject and SkipPasteCheck flags.
            using (var dlg = new TELTATRO.CatapultHtmlImportUserInterfaceKit.ImportWizardDialog(fromNew, false))
            {
                dlg.Project = Project;
                dlg.FileImportProject = true;
                dlg.SkipPasteCheck = true;

                if (cc.Argument is IUrl)
                {
                    dlg.StartupUrl = cc.Argument as IUrl;
                }

                if (cc.Argument is UrlList)
                {
                    dlg.DroppedUrls = cc.Argument as UrlList;
                }

                if (dlg.Run(this) == DialogResult.OK)
                {
                    FileOpenThisFileCommand cmdOpen = new FileOpenThisFileCommand();
                    cmdOpen.DefaultArgument = dlg.NewProjectFileUrl;
                    CommandRouter.TryInvoke(this, this, cmdOpen, null);
                }
            }
            return true;
        }

        protected bool OnFileImportFromDocToHelpCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            using (var dlg = new TELTATRO.CatapultD2HImportKit.DocToHelpImportWizardDialog())
            {
                dlg.ProjectFilter = "d2h";

                if (dlg.Run(this) == DialogResult.OK)
                {
                    FileOpenThisFileCommand cmdOpen = new FileOpenThisFileCommand();
                    cmdOpen.DefaultArgument = dlg.ProjectFile;
                    CommandRouter.TryInvoke(this, this, cmdOpen, null);
                }
            }

            return true;
        }

        /// <summary>
        /// Each run builds a fresh import file with no project and an empty property bag, and shows
        /// the wizard modally.
        /// </summary>
        protected bool OnFileImportFromConfluenceCommand(CommandContext cc, bool fromNew = false)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }          

            using (var dlg = new TELTATRO.CatapultConfluenceImportUserInterfaceKit.ConfluenceImportWizardWindow(new TELTATRO.CatapultConfluenceImportUserInterfaceKit.ConfluenceImportWizardViewModel(new CatapultImportConfluenceFile(null), new PropertyBag(), false, fromNew, false)))
            {
                dlg.SetOwner();
                dlg.ShowDialog();
            }

            return true;
        }

        /// <summary>
        /// Uses the same drag-list handling as OnFileImportProjectFromWordCommand, without the
        /// install check, so a multi-item drag also needs an open project.
        /// </summary>
        protected bool OnFileImportFromMarkdownCommand(CommandContext cc, bool fromNew = false)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            UrlList dragUrlList = cc.Argument as UrlList;

            CatapultImportMarkdownFile importFile = new CatapultImportMarkdownFile(null);
            importFile.OperationManager = new OperationManager(new Editor());

            if (dragUrlList?.Count > 1)
            {
                importFile.ImportFolder = dragUrlList[0].ToRelative(Project.ContentFolder).ToFileSystemPath();
                dragUrlList.RemoveAt(0);
                foreach (var url in dragUrlList)
                {
                    importFile.Files.Add(url);
                }
            }

            using (var dialog = new TELTATRO.CatapultMarkdownImportUserInterfaceKit.MarkdownImportWizardWindow(new TELTATRO.CatapultMarkdownImportUserInterfaceKit.MarkdownImportWizardViewModel(importFile, new PropertyBag(), false, fromNew, false)))
            {
                dialog.SetOwner();
                dialog.ShowDialog();
            }

            return true;
        }

        protected bool OnFileImportProjectFromDitaCommand(CommandContext cc, bool fromNew = false)
        {
            if (cc.InUpdate)
            {
                // Availability follows GlobalVariables.IsDitaSupported rather than being always
                // on.
                cc.Enabled = GlobalVariables.IsDitaSupported;
                return true;
            }

            using (var dlg = new TELTATRO.CatapultDitaImportUserInterfaceKit.ImportWizardDialog(fromNew))
            {
                if (cc.Argument is IUrl)
                {
                    dlg.StartupUrl = cc.Argument as IUrl;
                }

                if (cc.Argument is UrlList)
                {
                    dlg.DroppedUrls = cc.Argument as UrlList;
                }

                if (dlg.Run(this) == DialogResult.OK)
                {
                    FileOpenThisFileCommand cmdOpen = new FileOpenThisFileCommand();
                    cmdOpen.DefaultArgument = dlg.NewProjectFileUrl;
                    CommandRouter.TryInvoke(this, this, cmdOpen, null);
                }
            }
            return true;
        }

        /// <summary>
        /// Enabled only while a project is current. DisableFileSystemEvents is raised for the whole
        /// wizard and the follow-up open, and lowered in finally even if either throws. Nested
        /// handlers that also raise the counter therefore stay balanced.
        /// </summary>
        protected bool OnFileImportProjectFromFlareCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = this.GetCurrentProject() != null;
                return true;
            }

            using (var dlg = new TELTATRO.CatapultProjectImportUserInterfaceKit.ImportWizardDialog())
            {
                try
                {
                    DisableFileSystemEvents++;

                    if (cc.Argument is IUrl)
                    {
                        dlg.NewProjectFileUrl = cc.Argument as IUrl;
                    }

                    if (dlg.Run(this) == DialogResult.OK)
                    {
                        FileOpenThisFileCommand cmdOpen = new FileOpenThisFileCommand();
                        cmdOpen.DefaultArgument = dlg.NewProjectFileUrl;
                        CommandRouter.TryInvoke(this, this, cmdOpen, null);
                    }
                }
                finally
                {
                    DisableFileSystemEvents--;
                }
            }

            return true;
        }

        protected bool OnToolsManageTemplatesCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = Project != null;
                return true;
            }

            using (var dlg = new TELTATRO.CatapultProjectTemplateKit.ManageTemplatesDialog())
            {
                dlg.Run(this);
            }

            return true;
        }

        /// <summary>
        /// The command's checked state reflects whether a TextAnalysis pane exists. Executing
        /// brings an existing pane forward, or installs, loads and focuses a new one.
        /// </summary>
        protected bool OnToolsTextAnalysisCommand(CommandContext cc)
        {
            Pane pane = PaneDock.FindPane("TextAnalysis");
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                cc.Checked = pane != null;
                return true;
            }

            if (pane != null)
            {
                pane.BringPaneToFrontAndFocus(null);
                return true;
            }

            pane = InstallTextAnalysisPaneView(PaneDock);
            LoadPaneView(pane);
            pane.BringPaneToFrontAndFocus(null);

            return true;
        }

        /// <summary>
        /// The pane is installed as a pinned docking window on the right. Its title and image are
        /// set later, when NewPaneView builds the view for a pane named TextAnalysis.
        /// </summary>
        protected Pane InstallTextAnalysisPaneView(IPaneDock paneDock)
        {
            var pane = new Pane();
            pane.Name = "TextAnalysis";
            pane.PaneStyle = PaneStyle.DockingWindow;
            pane.PaneState = PaneState.DockPinned;
            pane.Dock = DockStyle.Right;
            return paneDock.InstallPane(pane);
        }

        protected IPaneView NewTextAnalysisView(Pane pane)
        {
            pane.Title = LocalizedStrings.Get(47, "Text Analysis");
            pane.Image = new ToolsTextAnalysisPaneCommand().Image;
            return new TELTATRO.CatapultWpfKit.LexicalAnalysisPaneView();
        }

        /// <summary>
        /// The LocalFormatting tool is created and added to Tools only once. Later panes reuse it,
        /// and OpenTool is called with the current project each time.
        /// </summary>
        protected IPaneView NewLocalFormattingView(Pane pane)
        {
            IProjectTool projectTool = this.FindTool("LocalFormatting");
            if (projectTool == null)
            {
                projectTool = CatapultWpfEditor.CreatePaneView(pane) as IProjectTool;
                this.Tools.Add(projectTool);
            }

            projectTool.OpenTool(this.Project);
            return projectTool as IPaneView;
        }

        /// <summary>
        /// An argument naming an existing file becomes the wizard's template. Other arguments are
        /// ignored. The wizard is parented to the parent window when one is found, and to this
        /// editor otherwise.
        /// </summary>
        protected bool OnFileNewProjectCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            IWin32Window refWindow = GetParentWindow(this);

            using (var dlg = new TELTATRO.CatapultGettingStartedKit.NewProjectWizardDialog())
            {
                if (cc.Argument != null)
                {
                    var url = cc.Argument.ToString();
                    if (!String.IsNullOrWhiteSpace(url))
                    {
                        var template = new Url(url);
                        if (FileSystem.DoesFileExist(template))
                        {
                            dlg.PropertyBag["attribute_Template"] = template;
                        }
                    }
                }

                dlg.Run(refWindow ?? this);
            }

            return true;
        }

        /// <summary>
        /// Finds a free name in the project's import folder. If guide.ext exists, guide1.ext is
        /// tried, then guide2.ext, until one does not exist.
        /// </summary>
        protected IUrl GetNewUrl(IUrl url, string extension)
        {
            int count = 1;
            IUrl targetUrl = Project.ImportFileFolder.AddFile(url.GetFileName(), extension);
            while (targetUrl.DoesFileExist())
            {
                targetUrl = Project.ImportFileFolder.AddFile(url.GetFileName() + count.ToString(), extension);
                count++;
            }

            return targetUrl;
        }

        /// <summary>
        /// Creates an import file that lists the source document, saves it under a free name in the
        /// import folder, and opens it in its editor. AddHtmlImportDocument does the same for HTML
        /// sources.
        /// </summary>
        protected override void AddFrameMakerImportDocument(IUrl url)
        {
            IUrl targetUrl = GetNewUrl(url, CatapultImportFrameFile.Extension);

            CatapultImportFrameFile file = new CatapultImportFrameFile(Project);
            file.Files.Add(url.ToUrl());
            file.Save(targetUrl);
            OpenContainedEditor(targetUrl, true);
        }
        protected override void AddHtmlImportDocument(IUrl url)
        {
            IUrl targetUrl = GetNewUrl(url, CatapultImportHtmlFile.Extension);

            CatapultImportHtmlFile file = new CatapultImportHtmlFile(Project);
            file.Files.Add(url.ToUrl());
            file.Save(targetUrl);
            OpenContainedEditor(targetUrl, true);
        }
        #region IAlinkProvider Interface

        /// <summary>
        /// The explicit interface member forwards to the UpdateAlinkCache overload that takes an
        /// object.
        /// </summary>
        void IAlinkProvider.UpdateAlinkCache(object file)
        {
            UpdateAlinkCache(file);
        }

        #endregion

        IUrl IMicroContentProvider.RunAddMicroContentDialog(bool openFile)
        {
            return RunAddMicroContentDialog(openFile);
        }
    }
}
