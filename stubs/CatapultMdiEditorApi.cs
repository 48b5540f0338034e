// Stands in for TELTATRO.CatapultMdiEditorApi: the commands of the main editor.
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultMdiEditorApi
{
    public class FileNewProjectCommand : Command { }
    public class FileImportProjectFromCHMCommand : Command { }
    public class FileImportProjectFromHHPCommand : Command { }
    public class FileImportProjectFromRHCommand : Command { }
    public class FileImportProjectFromDocToHelpCommand : Command { }
    public class FileImportProjectFromSourceControlCommand : Command { }
    public class FileImportProjectFromConfluenceCommand : Command { }
    public class FileImportProjectNewFromConfluenceCommand : Command { }
    public class FileImportProjectFromMarkdownCommand : Command { }
    public class FileImportProjectNewFromMarkdownCommand : Command { }
    public class FileImportProjectFromExcelCommand : Command { }
    public class FileImportProjectNewFromExcelCommand : Command { }
    public class FileImportProjectNewFromWordCommand : Command { }
    public class FileImportProjectNewFromFrameCommand : Command { }
    public class FileImportProjectNewFromDitaCommand : Command { }
    public class FileImportProjectFromHtmlCommand : Command { }
    public class FileImportProjectNewFromHtmlCommand : Command { }
    public class FileImportProjectFromFlareCommand : Command { }
    public class ProjectAssignTargetDesinationsCommand : Command { }
    public class ProjectNewCaptureInThisFolderCommand : Command { }
    public class ProjectRebuildCapturesInThisFolderCommand : Command { }
    public class ToolsLaunchCaptureCommand : Command { }
    public class ToolsLaunchEchoCommand : Command { }
    public class ToolsLaunchMimicCommand : Command { }
    public class ToolsManageTemplatesCommand : Command { }
    public class ToolsTextAnalysisPaneCommand : Command { }
    public class MenuTableStyleCommand : Command { }
    public class FileAddFrameMakerImportDocumentCommand : Command { }
    public class FileAddHtmlImportDocumentCommand : Command { }
    public class TargetPublishCommand : Command { }
    public class ViewPaneCommand : Command { }
    public class MicroContentLinkCommand : Command { }
    public class MicroContentNewPhraseCommand : Command { }
    public class MicroContentRemoveLinkedCommand : Command { }
    public class MicroContentUnlinkCommand : Command { }

    // The import commands that an opened document starts carry that document as their argument.
    public class FileImportProjectFromWordCommand : Command
    {
        public FileImportProjectFromWordCommand() { }
        public FileImportProjectFromWordCommand(IUrl url) { DefaultArgument = url; }
    }

    public class FileImportProjectFromFrameCommand : Command
    {
        public FileImportProjectFromFrameCommand() { }
        public FileImportProjectFromFrameCommand(IUrl url) { DefaultArgument = url; }
    }

    public class FileImportProjectFromDitaCommand : Command
    {
        public FileImportProjectFromDitaCommand() { }
        public FileImportProjectFromDitaCommand(IUrl url) { DefaultArgument = url; }
    }
}
