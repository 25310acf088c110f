// Stand-in for the host's image editor contracts and taskbar: plain, so that the face-naming part can run
// against them. The host's image editor itself is not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Nero.MediaLibrary;

namespace Elnolin.Sdk.ViewModels
{
    /// <summary>A rectangle of the annotation panel, in the image's normalized coordinates.</summary>
    public interface IAnnotationPanelRect
    {
        /// <summary>The rectangle in the panel's own coordinates.</summary>
        Rect ToPanelCoordinates();
    }

    /// <summary>The image editor's view of the selected image, over which plug-ins lay their annotation panels.</summary>
    public interface IAnnotationPanelHost
    {
        IUIMediaItem SelectedItem { get; }
        IAnnotationPanelRect DisplayRect { get; }
        IAnnotationPanelRect VisiblePanelRect { get; }
        void AddAnnotationPanel(Canvas panel);
        void RemoveAnnotationPanel(Canvas panel);
    }

    /// <summary>The image editor's sidebar, into which plug-ins put their own sidebars.</summary>
    public interface IAnnotationSidebar
    {
        void AddCustomSidebar(FrameworkElement sidebar);
        void RemoveCustomSidebar(FrameworkElement sidebar);
    }

    /// <summary>The image editor's view model.</summary>
    public interface IImageEditViewModel
    {
        bool IsClipSelectionActive { get; set; }
        bool IsFullScreenWindowOpen { get; }

        /// <summary>An action the editor runs once it has opened its image.</summary>
        Action StartupAction { get; set; }

        void SetIsPhotoStripeAllowed(bool isAllowed);

        /// <summary>Adds the edited file to the library where it is not in it, then runs the action.</summary>
        void EnsureFileIsInLibrary(Action action);
    }
}

namespace Elnolin.Sdk.Controls
{
    /// <summary>Shows that work is going on, with a text.</summary>
    public class LoadingIndicator : ContentControl
    {
        public new bool IsVisible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool ShowInstantly { get; set; }

        public string Text
        {
            get { return Content as string; }
            set { Content = value; }
        }
    }
}

namespace Elnolin.Sdk.ComponentModel
{
    /// <summary>An item of the host's taskbar.</summary>
    public interface ITaskbarItem
    {
        Prio1TaskbarItemDescription Prio1 { get; }
    }

    public class TaskbarItem : ITaskbarItem
    {
        public Prio1TaskbarItemDescription Prio1 { get; set; }
    }

    public enum Prio1Placement
    {
        LeftTop,
        LeftBottom,
        RightTop,
        RightBottom,
    }

    public class Prio1TaskbarItemDescription
    {
        public int Priority { get; set; }
        public Prio1Placement Placement { get; set; }
        public double ButtonWidth { get; set; }
        public Prio1ButtonFactory Factory { get; set; }
    }

    public class ButtonIconSet
    {
        public Uri Default { get; set; }
        public Uri Disabled { get; set; }
        public Uri Hover { get; set; }
    }

    /// <summary>Makes the taskbar's button: a button with the caption, tooltip, data context and bindings given.</summary>
    public class Prio1ButtonFactory
    {
        public string AutomationId { get; set; }
        public string Caption { get; set; }
        public ButtonIconSet Icons { get; set; }
        public IDictionary<DependencyProperty, BindingBase> Bindings { get; set; }
        public string ToolTip { get; set; }
        public object DataContext { get; set; }

        public Button CreateButton()
        {
            var button = new Button { Content = Caption, ToolTip = ToolTip, DataContext = DataContext };
            System.Windows.Automation.AutomationProperties.SetAutomationId(button, AutomationId);
            foreach (var binding in Bindings ?? new Dictionary<DependencyProperty, BindingBase>())
            {
                button.SetBinding(binding.Key, binding.Value);
            }

            return button;
        }
    }
}

namespace Elnolin.Sdk.Attributes
{
    /// <summary>Exports an item of the taskbar of a view mode.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public sealed class ExportTaskbarItemAttribute : ExportAttribute
    {
        public ExportTaskbarItemAttribute(string viewMode)
            : base(viewMode, typeof(Elnolin.Sdk.ComponentModel.ITaskbarItem))
        {
            ViewMode = viewMode;
        }

        public string ViewMode { get; private set; }
    }
}

namespace Elnolin.Sdk.ViewModels
{
    using System.Collections.ObjectModel;

    /// <summary>A rectangle of the annotation panel.</summary>
    public class AnnotationPanelRect : IAnnotationPanelRect
    {
        private readonly Rect rect;

        public AnnotationPanelRect(Rect rect)
        {
            this.rect = rect;
        }

        public Rect ToPanelCoordinates()
        {
            return rect;
        }
    }

    /// <summary>
    /// The host's image editor, plain: it keeps the selected image, the annotation panels and sidebars laid over it,
    /// and its clip selection and photo stripe states. It edits nothing.
    /// </summary>
    [Elnolin.Sdk.Attributes.ExportViewModel("MainViewMode.ImageEdit")]
    public class ImageEditViewModel : MainViewModelBase, IImageEditViewModel, IAnnotationPanelHost, IAnnotationSidebar
    {
        private IUIMediaItem selectedItem;

        public ImageEditViewModel()
        {
            AnnotationPanels = new ObservableCollection<Canvas>();
            CustomSidebars = new ObservableCollection<FrameworkElement>();
            IsPhotoStripeAllowed = true;
        }

        public IUIMediaItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                ReportPropertyChanged("SelectedItem");
            }
        }

        public ObservableCollection<Canvas> AnnotationPanels { get; private set; }

        public ObservableCollection<FrameworkElement> CustomSidebars { get; private set; }

        public bool IsClipSelectionActive { get; set; }

        public bool IsFullScreenWindowOpen { get; set; }

        public bool IsPhotoStripeAllowed { get; private set; }

        public Action StartupAction { get; set; }

        /// <summary>The whole image, in the coordinates of the first annotation panel.</summary>
        public IAnnotationPanelRect DisplayRect
        {
            get { return new AnnotationPanelRect(PanelRect()); }
        }

        public IAnnotationPanelRect VisiblePanelRect
        {
            get { return new AnnotationPanelRect(PanelRect()); }
        }

        public void AddAnnotationPanel(Canvas panel)
        {
            if (!AnnotationPanels.Contains(panel))
            {
                AnnotationPanels.Add(panel);
            }
        }

        public void RemoveAnnotationPanel(Canvas panel)
        {
            AnnotationPanels.Remove(panel);
        }

        public void AddCustomSidebar(FrameworkElement sidebar)
        {
            CustomSidebars.Add(sidebar);
        }

        public void RemoveCustomSidebar(FrameworkElement sidebar)
        {
            CustomSidebars.Remove(sidebar);
        }

        public void SetIsPhotoStripeAllowed(bool isAllowed)
        {
            IsPhotoStripeAllowed = isAllowed;
        }

        /// <summary>The edited images are the library's own here, so the action runs at once.</summary>
        public void EnsureFileIsInLibrary(Action action)
        {
            action();
        }

        private Rect PanelRect()
        {
            var panel = AnnotationPanels.FirstOrDefault();
            return panel == null ? Rect.Empty : new Rect(0, 0, panel.ActualWidth, panel.ActualHeight);
        }
    }
}
