using System;
using TELTATRO.CoreKit;

namespace CatapultMdiFullDependencyKit
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            try
            {
                StartWpfApplication();
            }
            catch (System.IO.FileNotFoundException)
            {
                // Mono has no WPF.
            }
            var editor = new CatapultFullDependencyMdiEditor();
            editor.Init();
            // The optional argument is a file or project that opens once the window is shown.
            if (args.Length > 0)
                editor.Shown += (s, e) => editor.Open(new Url(System.IO.Path.GetFullPath(args[0])));
            System.Windows.Forms.Application.Run(editor);
        }

        // The WPF dialogs take their owner from the current WPF application.
        static void StartWpfApplication()
        {
            new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
        }
    }
}
