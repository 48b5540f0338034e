// Stands in for TELTATRO.CommonInterfacesKit: the services that editors ask of the main window, and the Office checks.
using TELTATRO.CoreKit;

namespace TELTATRO.CommonInterfacesKit
{
    public interface IAlinkProvider
    {
        void UpdateAlinkCache(object file);
    }

    public interface IGlossaryTermProvider
    {
    }

    public interface IHyperlinkProvider
    {
    }

    public interface IImageCaptureProvider
    {
    }

    public interface IImageProvider
    {
    }

    public interface IMultimediaProvider
    {
    }

    public interface IMasterPageProvider
    {
    }

    public interface IMetaTagProvider
    {
    }

    public interface IMicroContentProvider
    {
        IUrl RunAddMicroContentDialog(bool openFile);
    }

    public interface IPageFlow
    {
    }

    public interface IPageFlowRendererLoader
    {
    }

    public interface IPageLayoutEditingProvider
    {
    }

    public interface IPrinterPagePropertiesEditor
    {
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
            mInstalled = disabled || CaptureControllerKit.OutsideProgram.IsInstalled(program);
        }

        public bool IsMinimumVersionInstalled { get { return mInstalled; } }

        public bool IsMinimumWordMLVersionInstalled(object editor)
        {
            return mInstalled;
        }

        public void Quit(bool save)
        {
        }
    }
}
