/*
 * Code-behind for a dialog that edits a person's name in a custom text box and closes with OK or
 * Cancel stored in Result. OK stays disabled until the input holds non-blank text. Confirming the
 * text, pressing Escape or clicking a button each close the window. The keyboard, activation and
 * text handlers are attached on Loaded and detached on Unloaded, so they are live only while the
 * window is shown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Nero.Framework.UXLibrary.Controls;
using Elnolin.Plugins.FaceRecognition.Controls;

namespace Elnolin.Plugins.FaceRecognition.Dialogs
{
   /// <summary>
   /// Interaction logic for RenamePersonDialog.xaml
   /// </summary>
   public partial class RenamePersonDialog : ToolWindow
   {
      #region Constructors;

      public RenamePersonDialog()
      {
         InitializeComponent();

         // Disabled before any text exists; inputTextBox_TextChanged enables it once the input has
         // a non-blank character.
         okButton.IsEnabled = false;
         Loaded += self_Loaded;
         Unloaded += self_Unloaded;
      }

      #endregion;

      #region EventHandlers;

      private void self_Unloaded(object sender, RoutedEventArgs e)
      {
         Activated -= self_Activated;
         personNameTextBox.inputTextBox.TextChanged -= inputTextBox_TextChanged;
         personNameTextBox.TextConfirmed -= personNameTextBox_TextConfirmed;
         PreviewKeyDown -= self_PreviewKeyDown;
      }

      void self_Loaded(object sender, RoutedEventArgs e)
      {
         Activated += self_Activated;
         personNameTextBox.inputTextBox.TextChanged += inputTextBox_TextChanged;
         personNameTextBox.TextConfirmed += personNameTextBox_TextConfirmed;
         PreviewKeyDown += self_PreviewKeyDown;
      }

      private void self_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         switch (e.Key)
         {
            case Key.Escape:
               e.Handled = true;
               Result = MessageBoxResult.Cancel;
               Close();
               break;

            case Key.Tab:
               // Tab is taken over only while the inner input has focus: the text box's popup is
               // closed, and focus jumps to OK when it is enabled, otherwise to Cancel.
               if (personNameTextBox.inputTextBox.IsFocused)
               {
                  e.Handled = true;
                  personNameTextBox.ForceClosePopup();

                  if (okButton.IsEnabled)
                  {
                     FocusManager.SetFocusedElement(this, okButton);
                  }
                  else
                  {
                     FocusManager.SetFocusedElement(this, cancelButton);
                  }
               }
               break;
         }
      }

      void personNameTextBox_TextConfirmed(object sender, TextConfirmedEventArgs e)
      {
         // Confirming blank text does nothing, because the enabled state of OK already records
         // whether the text is acceptable.
         if (okButton.IsEnabled)
         {
            Result = MessageBoxResult.OK;
            Close();
         }
      }

      void self_Activated(object sender, EventArgs e)
      {
         // Each activation puts the name box back into editing mode so the user can type straight
         // away.
         personNameTextBox.IsEditing = true;
      }

      void inputTextBox_TextChanged(object sender, TextChangedEventArgs e)
      {
         okButton.IsEnabled = !string.IsNullOrWhiteSpace(personNameTextBox.inputTextBox.Text);
      }

      #endregion

      #region Public Properties;

      public MessageBoxResult Result { get; private set; }

      public static readonly DependencyProperty PersonNameProperty = DependencyProperty.Register("PersonName", typeof(string), typeof(RenamePersonDialog));

      public string PersonName
      {
         get { return (string)GetValue(PersonNameProperty); }
         set { SetValue(PersonNameProperty, value); }
      }

      #endregion;

      #region Methods;

      #region Event Handlers;

      [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Ignore.")]
      private void Button_Click(object sender, RoutedEventArgs e)
      {
         Result = (MessageBoxResult)(sender as FrameworkElement).Tag;
         Close();
      }

      #endregion;

      #endregion
   }
}
