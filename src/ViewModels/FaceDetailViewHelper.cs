using System.Windows;
using Elnolin.Sdk.Interfaces;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    /// <summary>The state of the face detail view that its view model reads.</summary>
    public sealed class FaceDetailViewHelper
    {
        /// <summary>Marks an element of the detail view as the panel that confirms the suggested faces dropped on it.</summary>
        public static readonly DependencyProperty IsConfirmGroupPanelProperty = DependencyProperty.RegisterAttached(
            "IsConfirmGroupPanel", typeof(bool), typeof(FaceDetailViewHelper), new PropertyMetadata(false, IsConfirmGroupPanel_Changed));

        private static readonly FaceDetailViewHelper instance = new FaceDetailViewHelper();

        public static FaceDetailViewHelper Instance
        {
            get { return instance; }
        }

        /// <summary>Whether the pointer is over the panel that confirms the faces dropped on it.</summary>
        public bool IsConfirmGroupPanelHover { get; set; }

        public static bool GetIsConfirmGroupPanel(DependencyObject element)
        {
            return (bool)element.GetValue(IsConfirmGroupPanelProperty);
        }

        public static void SetIsConfirmGroupPanel(DependencyObject element, bool value)
        {
            element.SetValue(IsConfirmGroupPanelProperty, value);
        }

        private static void IsConfirmGroupPanel_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var panel = sender as FrameworkElement;
            // Nothing is wired for false or for an element that is not a FrameworkElement.
            if (panel == null || !(bool)e.NewValue)
            {
                return;
            }

            panel.AllowDrop = true;
            // The hover flag is shared by all panels, so the view model reads a single value.
            panel.DragEnter += (s, args) => Instance.IsConfirmGroupPanelHover = true;
            panel.DragLeave += (s, args) => Instance.IsConfirmGroupPanelHover = false;
            panel.DragOver += (s, args) =>
            {
                args.Effects = DragDropEffects.Move;
                // Marking DragOver handled stops later handlers from changing the Move effect
                // shown while dragging.
                args.Handled = true;
            };
            panel.Drop += (s, args) =>
            {
                var target = panel.DataContext as IDropTargetExtension;
                if (target != null)
                {
                    args.Effects = DragDropEffects.Move;
                    // The drop goes to the panel's data context, with 0 and null as the other
                    // arguments.
                    target.Drop(args, 0, null);
                }

                // A drop ends the drag without a DragLeave, so the hover flag is cleared here.
                Instance.IsConfirmGroupPanelHover = false;
                args.Handled = true;
            };
        }
    }
}
