// Stands in for TELTATRO.WpfKit.Extensions: owner and layout helpers for the WPF windows.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using TELTATRO.CatapultGettingStartedKit;

namespace TELTATRO.WpfKit.Extensions
{
    // ShowDialog has closed the window before its using block ends; it holds nothing else to release.
    public class DialogWindow : Window, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public static class WindowExtensions
    {
        // The main window is a Windows Forms form, so it owns the WPF window through its handle.
        public static void SetOwner(this Window window)
        {
            new WindowInteropHelper(window).Owner = AppKit.Application.Shared.PrimaryMdiEditor.Handle;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public static StackPanel Build(this Window window, string title, Func<bool> accept)
        {
            var fields = new StackPanel { Margin = new Thickness(8), MinWidth = 380 };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(8) };
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 72 };
            ok.Click += (s, e) =>
            {
                if (accept())
                    window.DialogResult = true;
            };
            buttons.Children.Add(ok);
            buttons.Children.Add(new Button { Content = "Cancel", IsCancel = true, MinWidth = 72 });
            var root = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);
            root.Children.Add(fields);
            window.Title = title;
            window.Content = root;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            return fields;
        }

        public static T AddField<T>(this Panel panel, string label, T control) where T : UIElement
        {
            panel.Children.Add(new Label { Content = label });
            panel.Children.Add(control);
            return control;
        }

        public static void BuildImport(this Window window, string title, ImportWizardViewModel model)
        {
            TextBox source = null, name = null, folder = null;
            StackPanel fields = window.Build(title, () =>
            {
                model.Source = source.Text;
                model.ProjectName = name.Text;
                model.ParentFolder = folder.Text;
                return model.Accept();
            });
            source = fields.AddField("Source documents or folder:", new TextBox { Text = model.Source });
            name = fields.AddField("Project name:", new TextBox());
            folder = fields.AddField("Parent folder:", new TextBox { Text = model.ParentFolder });
        }
    }
}
