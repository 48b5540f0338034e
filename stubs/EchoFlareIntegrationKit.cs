// Stands in for TELTATRO.EchoFlareIntegrationKit: starts the outside Echo program, found through the "Echo" setting.
using TELTATRO.CaptureControllerKit;

namespace TELTATRO.EchoFlareIntegrationKit
{
    public static class EchoClient
    {
        public static void Launch(object editor)
        {
            OutsideProgram.Start(editor, "Echo", "Echo", null);
        }
    }
}
