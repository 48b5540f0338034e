// Stands in for TELTATRO.CatapultPublishingKit: the publisher, which copies the project's topics into the target's output folder.
using System;
using System.IO;
using TELTATRO.CatapultMdiEditorKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultPublishingKit
{
    public class TargetPublisher
    {
        private readonly CatapultMdiEditor mEditor;
        private readonly CatapultProject mProject;

        public TargetPublisher(CatapultMdiEditor editor, CatapultProject project)
        {
            mEditor = editor;
            mProject = project;
        }

        public bool Run(CatapultTargetFile file)
        {
            IUrl output = mProject.OutputFolder.AddFolder(file.Url.GetFileName());
            UrlList topics = mProject.CollectContentFiles(mProject.ContentFolder, FileExtensions.XhtmlFile);
            foreach (Url topic in topics)
            {
                IUrl target = new Url(output, topic.ToRelative(mProject.ContentFolder).ToString());
                Directory.CreateDirectory(target.ToFolderPath());
                File.Copy(topic.ToFileSystemPath(), target.ToFileSystemPath(), true);
            }

            mEditor.UA.ConfirmOK(String.Format("Published {0} topics of target {1} to {2}", topics.Count, file.Url.GetFileName(), output.ToFileSystemPath()));
            return true;
        }
    }
}
