/*
 * Code-behind for a dialog that asks for a group name, keeps characters that are invalid in file
 * names out of it, and reports through IsTextValid whether the name is usable. Each edit passes
 * through textBox_TextChanged, which strips the added text if it brought an invalid character and
 * then revalidates. When a button is clicked, its Tag becomes Result before the window closes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Elnolin.Plugins.FaceRecognition.Dialogs
{
   using Nero.Framework.UXLibrary.Controls;

   /// <summary>
   /// Interaction logic for CreateGroupDialog.xaml
   /// </summary>
   public partial class CreateGroupDialog : ToolWindow
   {
      #region Constructors;

      public CreateGroupDialog()
      {
         InitializeComponent();
         Loaded += Self_Loaded;
      }

      void Self_Loaded(object sender, RoutedEventArgs e)
      {
         // A preset name is selected on load so that typing replaces it instead of appending to
         // it.
         if (!string.IsNullOrEmpty(GroupName))
         {
            groupNameTextBox.SelectAll();
         }
      }

      #endregion;

      #region Public Properties;

      public MessageBoxResult Result { get; private set; }

      /// <summary>
      /// Starts false, so the name counts as invalid until the first text change runs Validate.
      /// </summary>
      public static readonly DependencyProperty IsTextValidProperty = DependencyProperty.Register("IsTextValid", typeof(bool), typeof(CreateGroupDialog), new UIPropertyMetadata(false));

      public bool IsTextValid
      {
         get { return (bool)GetValue(IsTextValidProperty); }
         set { SetValue(IsTextValidProperty, value); }
      }

      public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register("GroupName", typeof(string), typeof(CreateGroupDialog));

      public string GroupName
      {
         get { return (string)GetValue(GroupNameProperty); }
         set { SetValue(GroupNameProperty, value); }
      }

      #endregion;

      #region Methods;

      #region Event Handlers;

      [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Ignore.")]
      private void Button_Click(object sender, RoutedEventArgs e)
      {
         // Each button carries its MessageBoxResult in Tag; that value becomes Result for the
         // caller to read after the dialog closes.
         Result = (MessageBoxResult)(sender as FrameworkElement).Tag;
         Close();
      }

      [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Ignore.")]
      [SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails", Justification = "Not yet.")]
      [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not yet.")]
      private void textBox_TextChanged(object sender, TextChangedEventArgs e)
      {
         var textBox = (sender as TextBox);

         var changes = new TextChange[e.Changes.Count];
         e.Changes.CopyTo(changes, 0);

         int offset = changes[0].Offset;
         // Only the first change is examined, and only when it added characters; the whole text is
         // then searched for any character that Path.GetInvalidFileNameChars reports.
         bool hasInvalidChar = changes[0].AddedLength > 0 && Path.GetInvalidFileNameChars().Any(item => textBox.Text.Contains(item));
         if (hasInvalidChar)
         {
            // Removes exactly the added span and puts the caret where that span began: typing a
            // slash at offset 3 deletes that one character and leaves the caret at 3.
            textBox.Text = textBox.Text.Remove(offset, changes[0].AddedLength);
            textBox.Select(offset, 0);
         }

         IsTextValid = Validate(textBox.Text);
      }

      [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not yet.")]
      private static bool Validate(string text)
      {
         return !string.IsNullOrWhiteSpace(text);
      }

      #endregion;

      #endregion
   }
}
