/*
 * Lets the user mark a face the detection missed. A white frame sits on the annotation panel; it
 * can be dragged by its body or resized by its lower-right corner. A name box and an add button
 * are docked under the frame, or above it when the panel's visible bottom leaves no room below.
 * The drag handlers keep the frame inside the panel. TopOffset keeps the face's own top apart from
 * the control's canvas top, which moves up by the name area's height while that area is above.
 * NormalizedRect turns the frame into fractions of the panel's size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Elnolin.Plugins.FaceRecognition.Resources;

namespace Elnolin.Plugins.FaceRecognition.Controls
{
    /// <summary>
    /// The rectangle the user draws around a face the detection missed, with a box for its name and a button that adds it.
    /// It lies on the annotation panel; its offsets and size are in the panel's coordinates.
    /// </summary>
    public class AddMissingFaceControl : UserControl
    {
        /// <summary>
        /// The canvas the control lies on; its actual size bounds every drag and scales
        /// NormalizedRect.
        /// </summary>
        private readonly Canvas panel;
        private readonly Border frame;
        private readonly Thumb mover;
        private readonly Thumb sizer;
        private readonly StackPanel nameArea;
        private readonly AutoCompleteTextBox nameBox;
        /// <summary>
        /// The face frame's top in panel coordinates, kept apart from Canvas.Top, which differs
        /// from it by the name area's height while that area is docked above.
        /// </summary>
        private double faceTop;
        private bool isNameAreaAbove;

        public AddMissingFaceControl(Canvas panel)
        {
            this.panel = panel;

            frame = new Border { BorderBrush = Brushes.White, BorderThickness = new Thickness(2), Background = Brushes.Transparent };
            mover = new Thumb { Opacity = 0, Cursor = System.Windows.Input.Cursors.SizeAll };
            // Moving keeps the frame fully inside the panel: a 100-wide frame on a 500-wide panel
            // keeps LeftOffset between 0 and 400, and the same is done vertically.
            mover.DragDelta += (sender, e) =>
            {
                LeftOffset = Math.Max(0, Math.Min(panel.ActualWidth - FaceWidth, LeftOffset + e.HorizontalChange));
                TopOffset = Math.Max(0, Math.Min(panel.ActualHeight - FaceHeight, TopOffset + e.VerticalChange));
            };
            sizer = new Thumb { Width = 10, Height = 10, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Cursor = System.Windows.Input.Cursors.SizeNWSE };
            // Resizing keeps the frame at least the sizer's 10 units and no larger than the room
            // left up to the panel's right and bottom edges.
            sizer.DragDelta += (sender, e) =>
            {
                FaceWidth = Math.Max(sizer.Width, Math.Min(panel.ActualWidth - LeftOffset, FaceWidth + e.HorizontalChange));
                FaceHeight = Math.Max(sizer.Height, Math.Min(panel.ActualHeight - TopOffset, FaceHeight + e.VerticalChange));
            };
            var face = new Grid { HorizontalAlignment = HorizontalAlignment.Left };
            face.Children.Add(frame);
            face.Children.Add(mover);
            face.Children.Add(sizer);

            nameBox = new AutoCompleteTextBox { MinWidth = 120 };
            var addButton = new Button { Content = Strings.IDS_PLUGIN_FACES_ADD, Margin = new Thickness(4, 0, 0, 0) };
            // The binding has no source of its own, so the command is looked up on the inherited
            // DataContext.
            addButton.SetBinding(Button.CommandProperty, new Binding("AddMissingFaceCommand"));
            nameArea = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 4) };
            nameArea.Children.Add(nameBox);
            nameArea.Children.Add(addButton);

            var root = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(nameArea, Dock.Bottom);
            root.Children.Add(nameArea);
            root.Children.Add(face);
            Content = root;
        }

        public double FaceWidth
        {
            get { return frame.Width; }
            set { frame.Width = value; }
        }

        public double FaceHeight
        {
            get { return frame.Height; }
            set { frame.Height = value; }
        }

        public double LeftOffset
        {
            get { return Canvas.GetLeft(this); }
            set { Canvas.SetLeft(this, value); }
        }

        public double TopOffset
        {
            get { return faceTop; }
            set
            {
                faceTop = value;
                // While the name area is docked above, the canvas top is raised by that area's
                // height so the face itself stays at faceTop.
                Canvas.SetTop(this, isNameAreaAbove ? faceTop - nameArea.ActualHeight : faceTop);
            }
        }

        public bool IsEditingName
        {
            get { return nameBox.IsEditing; }
            set { nameBox.IsEditing = value; }
        }

        /// <summary>The name typed for the face.</summary>
        public string ActualFaceName
        {
            get { return nameBox.Text; }
        }

        /// <summary>The face's rectangle as parts of the panel's width and height.</summary>
        public Rect NormalizedRect
        {
            get
            {
                // A panel that has not been laid out has no size to divide by, so the rect is
                // Empty.
                if (panel.ActualWidth <= 0 || panel.ActualHeight <= 0)
                {
                    return Rect.Empty;
                }

                return new Rect(LeftOffset / panel.ActualWidth, TopOffset / panel.ActualHeight, FaceWidth / panel.ActualWidth, FaceHeight / panel.ActualHeight);
            }
        }

        /// <summary>Puts the name area above the face where below it would pass the visible bottom of the panel.</summary>
        public void UpdateNameAreaPosition(double visibleBottom)
        {
            // A negative visibleBottom always leaves the name area below; setting TopOffset again
            // then moves the canvas top to match the new docking side.
            isNameAreaAbove = visibleBottom >= 0 && TopOffset + FaceHeight + nameArea.ActualHeight > visibleBottom;
            DockPanel.SetDock(nameArea, isNameAreaAbove ? Dock.Top : Dock.Bottom);
            TopOffset = faceTop;
        }
    }
}
