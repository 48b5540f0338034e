// Stands in for TELTATRO.CommonInterfacesKit: the services that editors ask of the main window, and the Office checks.
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.CommonInterfacesKit
{
    public interface IAlinkProvider
    {
        void CollectAlinkConcepts(AutoCompleteStringCollection coll);
        void CollectUsedAlinkConcepts(AutoCompleteStringCollection coll);
        void UpdateAlinkCache(object file);
    }

    public interface IGlossaryTermProvider
    {
    }

    public interface IHyperlinkProvider
    {
        IUrl GetLinkableBase();
        string PickBookmark(IUrl file, string current, object refw);
        IUrl PickHyperlink(IUrl current, object refw);
        IContentSelectorControl GetContentSelectorControl(object dlg, string defaultFilter, bool showAllFiles, string allFilesFilter);
        IUrl PickNewTopic(IUrl current, object refw);
        IUrl PickChmFileLink(IUrl current, string enteredTopic, object refw, bool checkTopicLink, ref IUrl target, ref string fragment);
    }

    public interface IImageCaptureProvider
    {
        IUrl CaptureImage(IUrl baseFolder, IUrl startFolder, PropertyBag props, object refw);
        void EditCapturedImage(IUrl url);
    }

    public interface IImageProvider
    {
        IUrl GetImageFromClipboard(object refw);
        void CollectImages(UrlList urls);
        IUrl PickImage(object editor, IUrl current, PropertyBag props, UrlList docUrls, object refw, bool skipDialog);
        IUrl PickImage(object editor, IUrl current, PropertyBag props, UrlList docUrls, object refw, bool skipDialog, bool onlyUseWebSafeImages, ICopyController copyController);
        void ApplyAltAndScreenTipToProject(IUrl sourceMedia, string altText, string screenTip);
    }

    public interface IMultimediaProvider
    {
        IUrl PickMultimedia(object dialog, Control refw, IUrl current);
    }

    public interface IMasterPageProvider
    {
        void CollectMasterPages(UrlList coll);
    }

    public interface IMetaTagProvider
    {
        object GetMetaPropertiesDialog(IUrl url);
        object GetMetaPropertiesDialog(IEnumerable<IUrl> urls);
        object GetMetaTagEditorDialog(object editor, XmlDocument xmlDocument, IUrl url);
    }

    public interface IMicroContentProvider
    {
        void CollectMicroContent(UrlList list);
        bool CreateMicroContent(IUrl url, string phrase, IUrl linkTo);
        bool LinkMicroContent(IUrl url, string phrase, IUrl linkTo);
        bool UnlinkMicroContent(IUrl unlinkFrom, XmlNode microContent);
        bool EditMicroContent(IUrl linkTo);
        bool GetPhrasesAndUnlinkedResponses(IUrl url, List<string> phrases, Dictionary<string, XmlDocument> responses, Dictionary<string, string> titles, Dictionary<string, XmlDocument> properties);
        void UpdatePhrasesAndUnlinkedResponses(IUrl url, Dictionary<string, string> changedPhrases, Dictionary<string, XmlDocument> changedResponses, Dictionary<string, XmlDocument> changedProperties);
        IUrl RunAddMicroContentDialog(bool openFile);
    }

    public interface IPageFlow
    {
    }

    public interface IPageFlowRendererLoader
    {
        void LoadFlow(IPageFlow flowObject, object sharedResourcesManager = null);
    }

    public interface IPageLayoutEditingProvider
    {
        bool EditFrameContents(Control refw, IUrl doc);
    }

    public interface IPrinterPagePropertiesEditor
    {
        DialogResult Run(Control refw, PropertyBag bag, PropertyBag newbag);
    }

    public interface IProxyProvider
    {
    }

    public interface IProxyProviderService
    {
        IProxyProvider ProxyProvider { get; }
    }

    public interface IContentSelectorControl
    {
    }

    public interface ICopyController
    {
        IUrl CopyFile(IUrl source, IUrl target);
    }

    public interface IMsWordWrapper
    {
        bool IsMinimumWordMLVersionInstalled(object editor);
        void Quit(bool save);
    }

    public interface IMsExcelWrapper
    {
        bool IsMinimumVersionInstalled { get; }
    }

    public static class ComponentLoader
    {
        public static IMsExcelWrapper TryLoadMsExcelWrapper(bool disabled)
        {
            return new OfficeProgramWrapper("Excel", disabled);
        }
    }

    // Office is found through its setting, the path of the program; "disabled" means import without Office,
    // which is always possible.
    public class OfficeProgramWrapper : IMsWordWrapper, IMsExcelWrapper
    {
        private readonly bool mInstalled;

        public OfficeProgramWrapper(string program, bool disabled)
        {
            string path = Registry.Shared.GetString(program);
            mInstalled = disabled || (!System.String.IsNullOrEmpty(path) && System.IO.File.Exists(path));
        }

        public bool IsMinimumVersionInstalled { get { return mInstalled; } }

        public bool IsMinimumWordMLVersionInstalled(object editor)
        {
            return mInstalled;
        }

        // The program is only looked up, never started, so there is nothing to quit.
        public void Quit(bool save)
        {
        }
    }
}
