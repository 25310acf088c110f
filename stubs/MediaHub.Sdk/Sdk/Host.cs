// Stand-in for the host SDK's composition, commands, helpers and services, as the plug-in calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Elnolin.Sdk.Features.LastView;
using Elnolin.Sdk.Helper;
using Nero.MediaLibrary;

namespace Elnolin.Sdk
{
    /// <summary>Holds the host's composition container.</summary>
    public sealed class CompositionHelper
    {
        private static readonly CompositionHelper instance = new CompositionHelper();

        public static CompositionHelper Default
        {
            get { return instance; }
        }

        /// <summary>The container the host composed its parts and the plug-ins' parts in.</summary>
        public CompositionContainer Container { get; set; }
    }

    /// <summary>The host's settings that every view shares.</summary>
    public interface ICoreSettings : System.ComponentModel.INotifyPropertyChanged
    {
        bool HideOfflineFiles { get; }
        bool IsTimelineSortAscending { get; }
    }

    public enum ImageEditMode
    {
        Normal,
        ShowModificationDialog,
    }
}

namespace Elnolin.Sdk.Attributes
{
    /// <summary>Exports a view under the contract of the view mode it shows; the host pairs it with that mode's view model.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ExportViewAttribute : ExportAttribute
    {
        public ExportViewAttribute(string viewMode)
            : base(viewMode, typeof(FrameworkElement))
        {
            ViewMode = viewMode;
        }

        public string ViewMode { get; private set; }
    }

    /// <summary>Exports a view model under the contract of the view mode it serves.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ExportViewModelAttribute : ExportAttribute
    {
        public ExportViewModelAttribute(string viewMode)
            : base(viewMode, typeof(Elnolin.Sdk.ViewModels.ViewModelBase))
        {
            ViewMode = viewMode;
        }

        public string ViewMode { get; private set; }
    }
}

namespace Elnolin.Sdk.ViewModels
{
    /// <summary>A command whose behaviour is given by callbacks.</summary>
    public class GenericCommand : ICommand
    {
        public GenericCommand()
        {
        }

        public GenericCommand(Func<object, bool> canExecuteCallback, Action<object> executeCallback)
        {
            CanExecuteCallback = canExecuteCallback;
            ExecuteCallback = executeCallback;
        }

        public Func<object, bool> CanExecuteCallback { get; set; }

        public Action<object> ExecuteCallback { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return CanExecuteCallback == null || CanExecuteCallback(parameter);
        }

        public void Execute(object parameter)
        {
            ExecuteCallback?.Invoke(parameter);
        }
    }

    /// <summary>A view whose items the host can show in a slideshow.</summary>
    public interface IQuickSlideshowPlayer
    {
        ICommand QuickSlideshowCommand { get; }
    }

    /// <summary>A view whose selected items the host can send by mail.</summary>
    public interface ISendMailer
    {
        ICommand SendByMailCommand { get; }
    }

    /// <summary>A view whose items the host's image editor can open.</summary>
    public interface IEditImageItemsProvider
    {
        IEnumerable Items { get; }
        ImageEditMode ImageEditMode { get; }
        GroupDescription EffectiveGroupDescription { get; }
    }

    /// <summary>The host's panel that shows and edits the selected items' information.</summary>
    public interface IMediaInfoViewModel
    {
        bool IsForceUpdate { get; set; }
        ICommand RenameItemCommand { get; }
        void StartEditingTagName(IEnumerable<IUIMediaItem> items);
    }
}

namespace Elnolin.Sdk.Helper
{
    /// <summary>Usage tracking; the stand-in writes the events to the trace.</summary>
    public static class GAnalyticsHelper
    {
        public static void TrackEvent(string category, params string[] details)
        {
            Trace.WriteLine(category + " / " + string.Join(" / ", details));
        }

        public static void TrackLevelThreeEvent(string category, string action, string label)
        {
            Trace.WriteLine(string.Join(" / ", category, action, label));
        }
    }
}

namespace Elnolin.Sdk.Features.LastView
{
    /// <summary>The view the host reopens at the next start.</summary>
    public static class LastViewHistory
    {
        public static ILastView Current { get; set; }
    }

    /// <summary>A view the host can reopen at the next start.</summary>
    public interface ILastView
    {
    }

    public interface ILastViewSupport
    {
        ILastView LastView { get; }
    }
}
