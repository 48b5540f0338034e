// Stands in for TELTATRO.SpellCheckKit: the spell checker's dictionaries and its pane commands.
using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorKit;

namespace TELTATRO.SpellCheckKit
{
    public class SpellDictionaryManager
    {
    }

    public class IgnoredWordsManager
    {
    }

    public static class SpellCheckPaneViews
    {
        public static bool OnCommand(CatapultMdiEditor editor, CommandContext cc)
        {
            return false;
        }
    }
}
