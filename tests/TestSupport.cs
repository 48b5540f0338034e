using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CatapultMdiFullDependencyKit;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using Application = System.Windows.Forms.Application;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Starts the main window as Program does, on a thread of its own, and answers its dialogs.
    public static class Ui
    {
        private static readonly List<EventHandler> mHandlers = new List<EventHandler>();

        // Answers wait for the application's idle time; those a test left unused are dropped when it ends.
        public static void OnIdle(EventHandler handler)
        {
            mHandlers.Add(handler);
            Application.Idle += handler;
        }

        public static void Run(Action<CatapultFullDependencyMdiEditor> test)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                var editor = new CatapultFullDependencyMdiEditor();
                try
                {
                    editor.Init();
                    editor.Show();
                    Application.DoEvents();
                    test(editor);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    mHandlers.ForEach(h => Application.Idle -= h);
                    mHandlers.Clear();
                    editor.Dispose();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            // A dialog that nothing answers would wait for ever.
            if (!thread.Join(60000))
                throw new TimeoutException("The test did not end within a minute.");
            if (error != null)
                throw new Exception(error.Message, error);
        }

        // Runs a menu command the way a click does.
        public static void Command(CatapultFullDependencyMdiEditor editor, Command command, object argument = null)
        {
            editor.OnCommand(new CommandContext(command, argument, false));
        }

        public static CommandContext Update(CatapultFullDependencyMdiEditor editor, Command command, object argument = null)
        {
            var cc = new CommandContext(command, argument, true) { LoadNewItems = true };
            editor.OnCommand(cc);
            return cc;
        }

        // The next modal form of type T that takes input is answered: fill sets its fields, then its button named button (if any) is clicked.
        public static void Answer<T>(Action<T> fill = null, string button = "OK") where T : Form
        {
            EventHandler handler = null;
            handler = (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible && f.Modal && f.Enabled);
                if (form == null)
                    return;
                Application.Idle -= handler;
                fill?.Invoke(form);
                if (button != null)
                    ((Button)form.Controls.Find(button, true)[0]).PerformClick();
            };
            OnIdle(handler);
        }

        // The next count message boxes (forms with a "Message" label): their texts go to messages, each is answered with button.
        public static void AnswerMessage(List<string> messages, string button = "OK", int count = 1)
        {
            EventHandler handler = null;
            handler = (s, e) =>
            {
                Form box = Application.OpenForms.OfType<Form>().LastOrDefault(f => f.Visible && f.Modal && f.Controls["Message"] != null);
                if (box == null)
                    return;
                messages.Add(box.Controls["Message"].Text);
                if (--count == 0)
                    Application.Idle -= handler;
                ((Button)box.Controls.Find(button, true)[0]).PerformClick();
            };
            OnIdle(handler);
        }

        public static void Field(Form form, string name, string text)
        {
            form.Controls.Find(name, true)[0].Text = text;
        }
    }

    // Replaces the settings file while a test runs, and puts the old one back.
    public sealed class Settings : IDisposable
    {
        private readonly string mSaved;

        public Settings(params string[] lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Registry.SettingsPath));
            mSaved = File.Exists(Registry.SettingsPath) ? File.ReadAllText(Registry.SettingsPath) : null;
            File.WriteAllLines(Registry.SettingsPath, lines);
        }

        public void Dispose()
        {
            if (mSaved == null)
                File.Delete(Registry.SettingsPath);
            else
                File.WriteAllText(Registry.SettingsPath, mSaved);
        }
    }

    public static class Sample
    {
        public static string TempFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "catapult-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        // A small project made by the program's own code, with one topic.
        public static IUrl Project(string name = "Sample")
        {
            IUrl projectFile = CatapultProject.Create(new Url(TempFolder() + "/"), name, null);
            File.WriteAllText(projectFile.ToFolder().AddFile("Content/Topic.htm").ToFileSystemPath(),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<html><head><title>Topic</title></head><body><h1>Topic</h1></body></html>");
            return projectFile;
        }
    }
}
