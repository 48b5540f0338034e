// Stands in for TELTATRO.LogFileViewerKit: the viewer of log files.
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.LogFileViewerKit
{
    public class LogFileViewer : Editor
    {
        public static Editor CreateEditor(IUrl url)
        {
            return url.HasExtensionIn("catlog") ? new LogFileViewer() : null;
        }
    }
}
