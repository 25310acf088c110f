/*
 * Overlays one detected face on an image: it keeps the face's position and size, shows a clickable
 * name label, and swaps that label for an autocomplete box while IsEditingName is true. Clicking
 * the label starts editing. Confirming text in the box asks the FaceRecognitionNameFaceViewModel
 * in DataContext to name the face, then leaves edit mode, which restores or clears the label from
 * the faceName field. Mouse enter and leave, and changes to edit mode, go through CheckState,
 * which reports only changes of the combined hover-or-editing state to the view model. ImageHeight
 * must be set before Loaded, where it decides where the name area goes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elnolin.Plugin.FaceScannerLib;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Plugins.FaceRecognition.ViewModels;

namespace Elnolin.Plugins.FaceRecognition.Controls
{
    /// <summary>
    /// Interaction logic for FaceFrameControl.xaml
    /// </summary>
    public partial class FaceFrameControl
    {
        public static readonly DependencyProperty FaceWidthProperty = DependencyProperty.Register("FaceWidth", typeof(int), typeof(FaceFrameControl));
        public static readonly DependencyProperty FaceHeightProperty = DependencyProperty.Register("FaceHeight", typeof(int), typeof(FaceFrameControl));
        public static readonly DependencyProperty DisplayTextProperty = DependencyProperty.Register("DisplayText", typeof(string), typeof(FaceFrameControl));
        public static readonly DependencyProperty IsUnnamedProperty = DependencyProperty.Register("IsUnnamed", typeof(bool), typeof(FaceFrameControl), new PropertyMetadata(false));
        /// <summary>
        /// IsSuggested and IsEditingName both drive FaceNameTextBox visibility through their change
        /// callbacks. IsEditingName binds two-way by default, so a bound source sees editing that
        /// starts or ends here.
        /// </summary>
        public static readonly DependencyProperty IsSuggestedProperty = DependencyProperty.Register("IsSuggested", typeof(bool), typeof(FaceFrameControl), new FrameworkPropertyMetadata(false, IsSuggested_Changed));
        public static readonly DependencyProperty IsEditingNameProperty = DependencyProperty.Register("IsEditingName", typeof(bool), typeof(FaceFrameControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsEditingName_Changed));

        /// <summary>
        /// The name shown while not editing. It is saved when editing starts, replaced after a
        /// successful NameFace call, and written back to DisplayText when editing ends.
        /// </summary>
        private string faceName;
        /// <summary>
        /// The last hover-or-editing state passed to ProcessShowHideFaceFrames; CheckState compares
        /// against it so the view model hears only transitions.
        /// </summary>
        private bool isProcessing;
        private bool isMouseOverControl;

        public FaceFrameControl(FaceLocation location)
        {
            // A null location throws ArgumentNullException. Position and size are copied before
            // InitializeComponent builds the XAML.
            if (location == null)
                throw new ArgumentNullException("location");

            this.TopLeft = new Point { X = location.X, Y = location.Y };
            this.OriginWidth = location.Width;
            this.OriginHeight = location.Height;

            this.InitializeComponent();
        }

        public int Row { get; set; }
        public Point TopLeft { get; private set; }
        public int OriginWidth { get; private set; }
        public int OriginHeight { get; private set; }
        /// <summary>
        /// The vertical middle of the face in image coordinates. Dividing by 2.0 keeps half pixels:
        /// Y 40 with height 101 gives 90.5.
        /// </summary>
        public double CenterY { get { return this.TopLeft.Y + (this.OriginHeight / 2.0); } }

        public int FaceWidth
        {
            get { return (int)this.GetValue(FaceWidthProperty); }
            set { this.SetValue(FaceWidthProperty, value); }
        }

        public int FaceHeight
        {
            get { return (int)this.GetValue(FaceHeightProperty); }
            set { this.SetValue(FaceHeightProperty, value); }
        }

        public string DisplayText
        {
            get { return (string)this.GetValue(DisplayTextProperty); }
            set
            {
                // Blank or whitespace text becomes the add-face resource string, so assigning
                // string.Empty here shows that placeholder. Values set on DisplayTextProperty
                // directly, such as through a binding, skip this substitution.
                if (string.IsNullOrWhiteSpace(value))
                    value = Strings.IDS_PLUGIN_FACES_ADD_FACE;

                this.SetValue(DisplayTextProperty, value);
            }
        }

        public bool IsUnnamed
        {
            get { return (bool)this.GetValue(IsUnnamedProperty); }
            set { this.SetValue(IsUnnamedProperty, value); }
        }

        public bool IsSuggested
        {
            get { return (bool)this.GetValue(IsSuggestedProperty); }
            set { this.SetValue(IsSuggestedProperty, value); }
        }

        private static void IsSuggested_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!e.NewValue.Equals(e.OldValue))
                ((FaceFrameControl)sender).IsSuggested_Changed((bool)e.NewValue);
        }

        private void IsSuggested_Changed(bool newValue)
        {
            // The label is visible only when the face is neither suggested nor being edited;
            // otherwise it is Hidden and keeps its layout space.
            this.FaceNameTextBox.Visibility = (!newValue && !this.IsEditingName) ? Visibility.Visible : Visibility.Hidden;
        }

        public bool IsEditingName
        {
            get { return (bool)this.GetValue(IsEditingNameProperty); }
            set { this.SetValue(IsEditingNameProperty, value); }
        }

        private static void IsEditingName_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!e.NewValue.Equals(e.OldValue))
                ((FaceFrameControl)sender).IsEditingName_Changed((bool)e.NewValue);
        }

        private void IsEditingName_Changed(bool newValue)
        {
            // Entering edit mode: an unnamed face first gets the placeholder through the
            // DisplayText setter, then the current label is saved in faceName and the autocomplete
            // box is emptied.
            if (newValue)
            {
                if (this.IsUnnamed)
                    this.DisplayText = string.Empty;

                this.faceName = this.DisplayText;
                this.autoCompleteTextBox.Text = string.Empty;
            }
            else
            {
                // Leaving edit mode: an unnamed face is reset to the placeholder, and a named one
                // gets back faceName, which autoCompleteTextBox_TextConfirmed may have just
                // replaced.
                if (this.IsUnnamed)
                {
                    this.faceName = string.Empty;
                    this.DisplayText = string.Empty;
                }
                else
                {
                    this.DisplayText = this.faceName;
                }
            }

            this.FaceNameTextBox.Visibility = (!this.IsSuggested && !this.IsEditingName) ? Visibility.Visible : Visibility.Hidden;

            // Editing alone counts as the active state in CheckState, so every edit-mode change is
            // reported here.
            this.CheckState();
        }

        public long FaceKey { get; set; }
        public int ImageHeight { get; set; }

        #region Event Handling
        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            // AutoCompleteTextBox.PreviewWindowMouseLeftButtonDown is static. Every loaded frame
            // therefore receives each such press, and the subscription keeps this control
            // referenced until self_Unloaded removes it.
            AutoCompleteTextBox.PreviewWindowMouseLeftButtonDown += this.AutoCompleteTextBox_PreviewWindowMouseLeftButtonDown;
            this.autoCompleteTextBox.TextConfirmed += this.autoCompleteTextBox_TextConfirmed;
            this.FaceNameTextBox.Visibility = (!this.IsSuggested && !this.IsEditingName) ? Visibility.Visible : Visibility.Hidden;

            // When the face bottom plus the name area's height exceeds the image height, the name
            // area moves to grid row 0, bottom-aligned with a 3-pixel margin. For example, Y 400 +
            // height 80 + name area 30 = 510, which exceeds an ImageHeight of 500.
            if (this.TopLeft.Y + this.OriginHeight + this.nameArea.ActualHeight > this.ImageHeight)
            {
                Grid.SetRow(this.nameArea, 0);
                this.nameArea.VerticalAlignment = VerticalAlignment.Bottom;
                this.nameArea.Margin = new Thickness { Left = 3, Bottom = 3};
            }
        }

        private void AutoCompleteTextBox_PreviewWindowMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The position is measured relative to RemoveFaceButton. A press inside its
            // 0..ActualWidth by 0..ActualHeight bounds is marked handled; other presses are left
            // untouched.
            var pos = e.GetPosition(this.RemoveFaceButton);
            if (pos.X >= 0 && pos.X <= this.RemoveFaceButton.ActualWidth && pos.Y >= 0 && pos.Y <= this.RemoveFaceButton.ActualHeight)
            {
                e.Handled = true;
            }
        }

        private void self_Unloaded(object sender, RoutedEventArgs e)
        {
            this.autoCompleteTextBox.TextConfirmed -= this.autoCompleteTextBox_TextConfirmed;
            AutoCompleteTextBox.PreviewWindowMouseLeftButtonDown -= this.AutoCompleteTextBox_PreviewWindowMouseLeftButtonDown;
        }

        private void autoCompleteTextBox_TextConfirmed(object sender, TextConfirmedEventArgs e)
        {
            if (e != null)
            {
                // Confirming with Tab sets the isSaveFacesOnSessionClosed argument; any other key
                // passes false.
                var isSaveFacesOnSessionClosed = e.InputKey == Key.Tab;

                // DataContext must be a FaceRecognitionNameFaceViewModel or the cast throws.
                // faceName is updated only when NameFace returns true, and before IsEditingName is
                // cleared, because leaving edit mode copies faceName back to DisplayText.
                var model = (FaceRecognitionNameFaceViewModel)this.DataContext;
                if (model.NameFace(this, e.Text, isSaveFacesOnSessionClosed))
                    this.faceName = e.Text;

                this.IsEditingName = false;
            }
        }
        
        private void FaceNameTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.IsEditingName = true;
        }

        private void FaceNameTextBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marks double clicks handled so later handlers do not act on them; the first press
            // has already entered edit mode.
            e.Handled = true;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Hover is ignored while the frame is not visible: the base handler is not called and
            // isMouseOverControl stays unchanged.
            if (this.Visibility != Visibility.Visible)
                return;

            base.OnMouseEnter(e);

            this.isMouseOverControl = true;

            this.CheckState();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            this.isMouseOverControl = false;

            this.CheckState();
        }
        #endregion

        private void CheckState()
        {
            // The work is queued on the dispatcher, so state is read when the action runs, not
            // when CheckState is called. Active means editing, or visible with the mouse over it,
            // so a hidden frame that is not being edited is inactive even if isMouseOverControl is
            // still true.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var isEnter = this.IsEditingName || (this.Visibility == Visibility.Visible && this.isMouseOverControl);

                if (this.isProcessing != isEnter)
                {
                    this.isProcessing = isEnter;
                    ((FaceRecognitionNameFaceViewModel)this.DataContext).ProcessShowHideFaceFrames(this, this.isProcessing);
                }
            }));
        }

        internal Tuple<Rect, Rect> GetRects()
        {
            // Both rectangles are in Canvas coordinates and need Canvas.Left and Canvas.Top set on
            // this control. The first covers the whole control.
            var nameRect = new Rect(Canvas.GetLeft(this), Canvas.GetTop(this), this.ActualWidth, this.ActualHeight);

            var width = (int)(this.FaceRectangle.ActualWidth - nameArea.ActualWidth);
            // The second rectangle depends on FaceRectangle width minus nameArea width. A positive
            // result gives the strip right of FaceRectangle at its height, and zero gives a
            // zero-width rectangle at its right edge. A negative result gives the area below it: a
            // control at (10,20) sized 160x130, with FaceRectangle 100x100 and nameArea 150 wide,
            // gives Rect(110,120,10,30).
            var faceRect = width > 0 ? new Rect(nameRect.Left + this.FaceRectangle.ActualWidth, nameRect.Top, nameRect.Width - this.FaceRectangle.ActualWidth, this.FaceRectangle.ActualHeight) :
                               width < 0 ? new Rect(nameRect.Left + this.FaceRectangle.ActualWidth, nameRect.Top + this.FaceRectangle.ActualHeight, nameRect.Width - nameArea.ActualWidth, nameRect.Height - this.FaceRectangle.ActualHeight) :
                                           new Rect(nameRect.Left + this.FaceRectangle.ActualWidth, nameRect.Top, 0, this.FaceRectangle.ActualHeight);

            return new Tuple<Rect, Rect>(nameRect, faceRect);
        }

        public bool ShowHideControl(bool isShow)
        {
            // A frame being edited stays Visible and returns false. Otherwise visibility follows
            // isShow (Hidden, not Collapsed) and the method returns true.
            if (this.IsEditingName)
            {
                this.Visibility = Visibility.Visible;
                return false;
            }

            this.Visibility = isShow ? Visibility.Visible : Visibility.Hidden;
            return true;
        }

        public void ForceCloseNameList()
        {
            if (this.autoCompleteTextBox != null)
            {
                this.autoCompleteTextBox.ForceClosePopup();
            }
        }
    }
}
