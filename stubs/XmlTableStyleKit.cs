// Stands in for TELTATRO.XmlTableStyleKit: table style files.
using TELTATRO.CoreKit;

namespace TELTATRO.XmlTableStyleKit
{
    public class XmlTableStyle
    {
        public const string Extension = "cattablestyle";

        public static bool IsTableStyle(IUrl url)
        {
            return url.HasExtensionIn(Extension);
        }
    }
}
