// Stands in for TELTATRO.CatapultTopicReviewKit: the controller of topic reviews.
using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorKit;

namespace TELTATRO.CatapultTopicReviewKit
{
    public class TopicReviewController : IResponder
    {
        public TopicReviewController(CatapultMdiEditor editor)
        {
        }

        public bool OnCommand(CommandContext cc)
        {
            return false;
        }
    }
}
