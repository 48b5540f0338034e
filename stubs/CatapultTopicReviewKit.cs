// Stands in for TELTATRO.CatapultTopicReviewKit: the controller of topic reviews.
using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorKit;

namespace TELTATRO.CatapultTopicReviewKit
{
    // Reviews have no commands in the menus, so the controller handles none.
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
