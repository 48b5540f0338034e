// Stands in for TELTATRO.CatapultLanguageSkinKit: language skin files and their editor.
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultLanguageSkinKit
{
    public class CatapultLanguageSkinFile
    {
        public const string Extension = "catlangskin";
    }

    public class CatapultLanguageSkinEditor : Editor
    {
        public static Editor CreateEditor(IUrl url)
        {
            return url.HasExtensionIn(CatapultLanguageSkinFile.Extension) ? new CatapultLanguageSkinEditor() : null;
        }
    }
}
