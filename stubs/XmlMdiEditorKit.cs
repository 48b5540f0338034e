// Stands in for TELTATRO.XmlMdiEditorKit: package archives and copies into them, frame contents, and the alt-text job's argument.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using TELTATRO.CatapultMdiEditorKit;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlMdiEditorKit
{
    public class ApplyAccessibilityItem
    {
        public string AltText { get; set; }
        public string ScreenTip { get; set; }
        public Dictionary<string, List<int>> FileElementMap { get; set; }
    }

    public class ArchiveInfoDocument
    {
        public UrlList AddedMediaFiles { get; } = new UrlList();
    }

    // A package file; its contents are kept unpacked in the folder "<package>_files" beside it.
    public class FileArchive
    {
        public FileArchive(IUrl sourceUrl)
        {
            SourceUrl = sourceUrl;
        }

        public IUrl SourceUrl { get; private set; }
        public ArchiveInfoDocument InfoDocument { get; } = new ArchiveInfoDocument();
    }

    public class CopyToPackageController
    {
        private readonly CatapultMdiEditor mEditor;
        private readonly FileArchive mArchive;

        public CopyToPackageController(CatapultMdiEditor editor, FileArchive archive)
        {
            mEditor = editor;
            mArchive = archive;
        }

        public IUrl CopySourceToPackage(IUrl source, IUrl packageUrl, object refw)
        {
            return Copy(source, packageUrl);
        }

        public IUrl CopySourceToLocal(IUrl source, object refw)
        {
            return Copy(source, mArchive.SourceUrl);
        }

        private IUrl Copy(IUrl source, IUrl package)
        {
            IUrl folder = package.ToFolder().AddFolder(package.GetFileNameAndExtension() + "_files");
            IUrl target = FileSystem.Shared.GenerateUniqueUrl(folder.AddFile(source.GetFileNameAndExtension()));
            try
            {
                FileSystem.Shared.CreateDirectory(folder);
                File.Copy(source.ToFileSystemPath(), target.ToFileSystemPath());
                return target.ToUrl();
            }
            catch (Exception ex)
            {
                mEditor.UA.ReportException(CatapultMdiEditor.GetWriteFailedMessage(target.ToFileSystemPath(), ex.Message));
                return null;
            }
        }
    }

    public class EditFrameContentsController
    {
        private readonly CatapultMdiEditor mEditor;

        public EditFrameContentsController(CatapultMdiEditor editor)
        {
            mEditor = editor;
        }

        public bool EditFrameContents(Control refw, IUrl doc)
        {
            mEditor.Open(doc);
            return true;
        }
    }
}
