/*
 * Checks that linking and unlinking micro content through the editor reach the set file only once
 * the set's open editor saves. OpenProjectWithSet builds the shared starting state: a sample
 * project, a second topic B copied from Topic.htm, and a set file whose single phrase is linked to
 * topic A. SetEditor finds the open set's editor, and ClickSave presses its Save button the way a
 * user would.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CatapultMdiFullDependencyKit;
using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultWpfKit;
using TELTATRO.CoreKit;
using Xunit;

namespace Tests
{
    public class MicroContentEditorTests
    {
        /// <summary>
        /// Used both to build the set and to link it, so LinkMicroContent can find the phrase.
        /// </summary>
        private const string Phrase = "what is a topic";

        // A project with topics A and B, and a set whose one item is linked to A.
        private static IUrl OpenProjectWithSet(CatapultFullDependencyMdiEditor editor, out IUrl a, out IUrl b)
        {
            editor.Open(Sample.Project());
            a = editor.Project.ContentFolder.AddFile("Topic.htm");
            b = editor.Project.ContentFolder.AddFile("B.htm");
            // B is a copy of Topic.htm, so it is a valid topic that can be linked to.
            File.Copy(a.ToFileSystemPath(), b.ToFileSystemPath());
            IUrl url = editor.Project.MicroContentFolder.AddFile("Answers.catmicro");
            // The set's folder is created first so Save has somewhere to write.
            Directory.CreateDirectory(url.ToFolderPath());
            var set = new MicroContentSet(editor.Project, url);
            set.AddPhrase(Phrase, a);
            set.Save();
            return url;
        }

        private static MicroContentEditor SetEditor(CatapultFullDependencyMdiEditor editor, IUrl url)
        {
            // The contained editor exists only after editor.Open(url) has opened the set.
            return (MicroContentEditor)editor.RootEditor.FindContainedEditor(url);
        }

        private static void ClickSave(MicroContentEditor setEditor)
        {
            ((Button)setEditor.Controls.Find("Save", true)[0]).PerformClick();
        }

        [Fact]
        public void LinkingAPhraseInTheOpenSetReachesTheDiskOnSave()
        {
            Ui.Run(editor =>
            {
                IUrl url = OpenProjectWithSet(editor, out IUrl a, out IUrl b);
                // Before the set is open LinkMicroContent returns false; once open, it returns
                // true for the known phrase and false for an unknown one.
                Assert.False(editor.LinkMicroContent(url, Phrase, b));
                Assert.True(editor.Open(url));

                Assert.True(editor.LinkMicroContent(url, Phrase, b));
                Assert.False(editor.LinkMicroContent(url, "no such phrase", b));
                // A MicroContentSet read fresh from disk shows nothing linked to B yet, so the
                // link lives only in the open editor until Save is clicked.
                Assert.Empty(new MicroContentSet(editor.Project, url).FindLinkedContents(b));
                ClickSave(SetEditor(editor, url));
                Assert.Single(new MicroContentSet(editor.Project, url).FindLinkedContents(b));
            });
        }

        [Fact]
        public void UnlinkingThroughTheOpenEditorKeepsTheRemovedContent()
        {
            Ui.Run(editor =>
            {
                IUrl url = OpenProjectWithSet(editor, out IUrl a, out IUrl b);
                Assert.True(editor.Open(url));
                MicroContentEditor setEditor = SetEditor(editor, url);

                // What EditMicroContent does with an item found on disk: select it in the open editor.
                MicroContentModel linked = new MicroContentSet(editor.Project, url).FindLinkedContents(a)[0];
                // IndexOf maps the item read from disk to the view model's path, and setting
                // SelectedPath is expected to select it in the Items list.
                setEditor.ViewModel.SelectedPath = setEditor.ViewModel.IndexOf(linked, null);
                Assert.Equal(0, ((ListBox)setEditor.Controls.Find("Items", true)[0]).SelectedIndex);

                var view = (IResponder)setEditor.PaneView;
                var unlink = new Tuple<IUrl, string, MicroContentNode>(a, "<p>The removed answer</p>", null);
                // The command is routed to the pane view with the topic to unlink and the content
                // removed with it; true means a handler took it.
                Assert.True(CommandRouter.TryInvoke(view, view, new MicroContentUnlinkCommand(), unlink));
                ClickSave(setEditor);

                Assert.Empty(new MicroContentSet(editor.Project, url).FindLinkedContents(a));
                // After saving, the link to A is gone but the removed content's text is still
                // stored in the set file.
                Assert.Contains("The removed answer", File.ReadAllText(url.ToFileSystemPath()));
            });
        }
    }
}
