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
        // The spell checker has no commands of its own in the menus, so it handles nothing ahead of the editor.
        public static bool OnCommand(CatapultMdiEditor editor, CommandContext cc)
        {
            return false;
        }
    }
}
