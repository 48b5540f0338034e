// Stands in for TELTATRO.MovieViewerKit: the movie viewer, a window that shows the movie file.
using System;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.MovieViewerKit
{
    public class MovieViewer : Editor
    {
        public IUrl StartUpUrl { get; set; }
        public bool StandaloneViewer { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadUrl(StartUpUrl);
        }
    }
}
