// A plain stand-in for the dental CAD engine (DentalGUIHelper): not the engine itself. Its boxes,
// windows and dialogs are WPF's own, without the engine's look.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    /// <summary>
    /// Marks a busy span, from construction to Dispose. The stand-in shows no hourglass cursor, so
    /// that it needs no WPF.
    /// </summary>
    public class HourGlassHolder : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public static class SolverenMessageBox
    {
        public static MessageBoxResult Show(string message)
        {
            return MessageBox.Show(message);
        }

        public static MessageBoxResult Show(string message, string title, MessageBoxButton button)
        {
            return MessageBox.Show(message, title, button);
        }

        public static MessageBoxResult Show(string message, string title, MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(message, title, button, image);
        }
    }

    public static class SolverenNotification
    {
        /// <summary>
        /// Tells the user something that needs no answer. The stand-in shows a message box, which
        /// does not close by itself, whatever autoClose says.
        /// </summary>
        public static void Show(string message, string title, MessageBoxImage image, bool autoClose = false)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, image);
        }
    }

    /// <summary>
    /// One button of a MultiMessageBox.
    /// </summary>
    public class MultiMessageBoxItemData
    {
        public MultiMessageBoxItemData(string text, string description, string icon)
        {
            Text = text;
            Description = description;
            Icon = icon;
        }

        public string Text { get; private set; }
        public string Description { get; private set; }
        public string Icon { get; private set; }
    }

    public static class MultiMessageBox
    {
        /// <summary>
        /// Shows one button per item and gives back the index of the one clicked, or -1 when the
        /// box was closed without a click.
        /// </summary>
        public static int Show(string title, string message, Window owner, List<MultiMessageBoxItemData> items)
        {
            var clicked = -1;
            var window = new Window { Title = title, Owner = owner, SizeToContent = SizeToContent.WidthAndHeight };
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = message, Margin = new Thickness(0, 0, 0, 10) });
            for (int i = 0; i < items.Count; i++)
            {
                var index = i;
                var button = new Button { Content = items[i].Text, ToolTip = items[i].Description, Margin = new Thickness(0, 2, 0, 2) };
                button.Click += (s, e) =>
                {
                    clicked = index;
                    window.Close();
                };
                panel.Children.Add(button);
            }
            window.Content = panel;
            window.ShowDialog();
            return clicked;
        }
    }

    /// <summary>
    /// The main window that hosts the tool windows; the viewer program implements it.
    /// </summary>
    public interface IDentalWindow
    {
        /// <summary>
        /// The open tool window whose content is of the given type, or null.
        /// </summary>
        Window IsToolWindowOpen(Type toolType);

        /// <summary>
        /// Closes the tool window whose content is of the given type; false when none is open.
        /// </summary>
        bool CloseToolWindow(Type toolType);
    }

    /// <summary>
    /// A window that shows one tool or dialog as its content.
    /// </summary>
    public class DentalToolWindowBase : Window
    {
        public DentalToolWindowBase(Window owner, object content, string title, string name = null)
        {
            Owner = owner;
            Content = content;
            Title = title;
            if (name != null)
                Name = name;
        }
    }

    public static class VisualTreeConfigurator
    {
        /// <summary>
        /// Applies the engine's GUI settings to an element tree; the stand-in has none to apply.
        /// </summary>
        public static void Walk(DependencyObject root)
        {
        }
    }

    /// <summary>
    /// WPF's save dialog with the folders offered beside it.
    /// </summary>
    public class SaveFileDialog
    {
        private readonly Microsoft.Win32.SaveFileDialog _dialog = new Microsoft.Win32.SaveFileDialog();

        public void AddCustomPlaces(IEnumerable<string> folders)
        {
            foreach (var folder in folders)
                AddCustomPlace(folder);
        }

        public void AddCustomPlace(string folder)
        {
            _dialog.CustomPlaces.Add(new Microsoft.Win32.FileDialogCustomPlace(folder));
        }

        public string InitialDirectory
        {
            get { return _dialog.InitialDirectory; }
            set { _dialog.InitialDirectory = value; }
        }

        public string FileName
        {
            get { return _dialog.FileName; }
            set { _dialog.FileName = value; }
        }

        public string DefaultExt
        {
            get { return _dialog.DefaultExt; }
            set { _dialog.DefaultExt = value; }
        }

        public string Filter
        {
            get { return _dialog.Filter; }
            set { _dialog.Filter = value; }
        }

        public int FilterIndex
        {
            get { return _dialog.FilterIndex; }
            set { _dialog.FilterIndex = value; }
        }

        public bool AddExtension
        {
            get { return _dialog.AddExtension; }
            set { _dialog.AddExtension = value; }
        }

        public bool OverwritePrompt
        {
            get { return _dialog.OverwritePrompt; }
            set { _dialog.OverwritePrompt = value; }
        }

        /// <summary>
        /// True when the user chose a file.
        /// </summary>
        public bool ShowDialog()
        {
            return _dialog.ShowDialog() == true;
        }
    }
}
