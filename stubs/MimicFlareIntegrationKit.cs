// Stands in for TELTATRO.MimicFlareIntegrationKit: starts the outside Mimic program, found through the "Mimic" setting.
using TELTATRO.CaptureControllerKit;
using TELTATRO.CoreKit;

namespace TELTATRO.MimicFlareIntegrationKit
{
    public static class MimicClient
    {
        public static void Launch(object editor)
        {
            OutsideProgram.Start(editor, "Mimic", "Mimic", null);
        }

        public static void Open(object editor, IUrl url)
        {
            OutsideProgram.Start(editor, "Mimic", "Mimic", url.ToFileSystemPath());
        }
    }
}
