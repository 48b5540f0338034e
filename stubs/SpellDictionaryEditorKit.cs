// Stands in for TELTATRO.SpellDictionaryEditorKit: the editors of spell dictionaries and ignored words.
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.SpellDictionaryEditorKit
{
    public class SpellDictionaryEditor : Editor
    {
        public static Editor CreateEditor(IUrl url)
        {
            return url.HasExtensionIn(FileExtensions.Dictionary) ? new SpellDictionaryEditor() : null;
        }
    }

    public class IgnoredWordsEditor : Editor
    {
        public static Editor CreateEditor(IUrl url)
        {
            return url.HasExtensionIn("catignore") ? new IgnoredWordsEditor() : null;
        }
    }
}
