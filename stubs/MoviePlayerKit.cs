// Stands in for TELTATRO.MoviePlayerKit: the movie player, a window that shows the movie file.
using System;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.MoviePlayerKit
{
    public class MoviePlayer : Editor
    {
        public IUrl StartUpUrl { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadUrl(StartUpUrl);
        }
    }
}
