/*
 * Provides a name box that suggests the distinct names of the library's persons starting with the
 * typed text, ignoring case, in a popup under the box. Typing updates Text through a two-way
 * binding and reruns the library query. Up and Down move through the suggestions, and Enter, Tab
 * or a click copy the selected name into Text and raise TextConfirmed. Setting IsEditing to true
 * focuses the box and selects its text; setting it to false closes the popup. While loaded, each
 * box forwards its window's mouse presses to one static event shared by all boxes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Nero.MediaLibrary;

namespace Elnolin.Plugins.FaceRecognition.Controls
{
    /// <summary>
    /// A text box for a person's name that suggests the names of the named persons, and tells when the name is confirmed.
    /// </summary>
    public class AutoCompleteTextBox : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(AutoCompleteTextBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register(
            "IsEditing", typeof(bool), typeof(AutoCompleteTextBox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsEditing_Changed));

        public readonly TextBox inputTextBox;

        private readonly Popup popup;
        private readonly ListBox suggestionList;

        public AutoCompleteTextBox()
        {
            inputTextBox = new TextBox();
            // Updating on each property change pushes every keystroke into Text at once, so
            // bindings on Text see the text as it is typed.
            inputTextBox.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            inputTextBox.TextChanged += inputTextBox_TextChanged;
            inputTextBox.PreviewKeyDown += inputTextBox_PreviewKeyDown;

            suggestionList = new ListBox { MaxHeight = 200 };
            suggestionList.PreviewMouseLeftButtonUp += suggestionList_PreviewMouseLeftButtonUp;
            // StaysOpen false lets a click outside the popup close it.
            popup = new Popup { Child = suggestionList, PlacementTarget = inputTextBox, Placement = PlacementMode.Bottom, StaysOpen = false };

            var root = new Grid();
            root.Children.Add(inputTextBox);
            root.Children.Add(popup);
            Content = root;

            // The window is kept from Loaded: once the box has left the visual tree, GetWindow no longer finds it.
            Window window = null;
            Loaded += (sender, e) =>
            {
                window = Window.GetWindow(this);
                if (window != null)
                {
                    window.PreviewMouseLeftButtonDown += Window_PreviewMouseLeftButtonDown;
                }
            };
            Unloaded += (sender, e) =>
            {
                if (window != null)
                {
                    window.PreviewMouseLeftButtonDown -= Window_PreviewMouseLeftButtonDown;
                    window = null;
                }
            };
        }

        /// <summary>Raised when the user confirms the name with Enter or Tab, or picks a suggestion.</summary>
        public event EventHandler<TextConfirmedEventArgs> TextConfirmed;

        /// <summary>Raised when the mouse is pressed in the window of any name box.</summary>
        public static event MouseButtonEventHandler PreviewWindowMouseLeftButtonDown;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        public void ForceClosePopup()
        {
            popup.IsOpen = false;
        }

        private static void IsEditing_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var box = (AutoCompleteTextBox)sender;
            if ((bool)e.NewValue)
            {
                box.inputTextBox.Focus();
                box.inputTextBox.SelectAll();
            }
            else
            {
                box.ForceClosePopup();
            }
        }

        private void inputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = inputTextBox.Text;
            // A change made without keyboard focus, such as one through the Text binding, or blank
            // text only closes the popup and skips the query.
            if (!inputTextBox.IsKeyboardFocused || string.IsNullOrWhiteSpace(text))
            {
                ForceClosePopup();
                return;
            }

            var names = MediaLibraries.LocalLibrary.Invoke(mediaLibrary => mediaLibrary.Entities.Person
                .Where(person => !string.IsNullOrEmpty(person.PersonName) && person.PersonName.StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                .Select(person => person.PersonName).Distinct().OrderBy(name => name).ToList());
            suggestionList.ItemsSource = names;
            // The popup opens only if some suggestion differs from the text: typing "Ann" with
            // names "Ann" and "Anna" opens it, with only "Ann" it stays shut. This comparison is
            // case-sensitive, unlike the prefix match.
            popup.IsOpen = names.Any(name => name != text);
        }

        private void inputTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Down:
                    if (popup.IsOpen)
                    {
                        // From no selection (-1) Down picks the first item; at the last item it
                        // stays there.
                        suggestionList.SelectedIndex = Math.Min(suggestionList.SelectedIndex + 1, suggestionList.Items.Count - 1);
                        e.Handled = true;
                    }

                    break;
                case Key.Up:
                    if (popup.IsOpen)
                    {
                        // Up stops at the first item, and from no selection also lands on it,
                        // since -2 is raised to 0.
                        suggestionList.SelectedIndex = Math.Max(suggestionList.SelectedIndex - 1, 0);
                        e.Handled = true;
                    }

                    break;
                case Key.Enter:
                case Key.Tab:
                    if (popup.IsOpen && suggestionList.SelectedItem != null)
                    {
                        // A highlighted suggestion replaces the typed text before confirming;
                        // without one the typed text is confirmed as it stands.
                        Text = (string)suggestionList.SelectedItem;
                    }

                    Confirm(e.Key);
                    // Only Enter is marked handled, so Tab still moves focus on after confirming.
                    e.Handled = e.Key == Key.Enter;
                    break;
            }
        }

        private void suggestionList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (suggestionList.SelectedItem != null)
            {
                Text = (string)suggestionList.SelectedItem;
                // A click on a suggestion confirms as Enter does.
                Confirm(Key.Enter);
            }
        }

        private void Confirm(Key inputKey)
        {
            // Text is set before this, and that change can reopen the popup with longer names that
            // start with it; closing here shuts it again.
            ForceClosePopup();
            TextConfirmed?.Invoke(this, new TextConfirmedEventArgs { Text = Text, InputKey = inputKey });
        }

        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // the frames mark a click on their own buttons as handled for themselves; the window's click goes on
            var handled = e.Handled;
            // Each loaded box adds this handler to its window, so with several boxes in one window
            // the static event is raised once per box for each press.
            PreviewWindowMouseLeftButtonDown?.Invoke(sender, e);
            e.Handled = handled;
        }
    }

    public class TextConfirmedEventArgs : EventArgs
    {
        public string Text { get; set; }

        public Key InputKey { get; set; }
    }
}
