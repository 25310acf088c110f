// Stand-in for the host SDK's last views: what the host needs to reopen a view at the next start.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Threading;
using Elnolin.Sdk.ViewModels;

namespace Elnolin.Sdk.Features.LastView
{
    /// <summary>Reopens a view with a content view inside it.</summary>
    public class ContentLastView : ILastView
    {
        public ContentLastView(IMainViewModel mainView)
        {
            MainView = mainView;
            Configuration = new Dictionary<string, object>();
        }

        public string Name { get; set; }
        public string[] NeededPlugins { get; set; }
        public MainViewModelBase TargetView { get; set; }
        public string ViewMode { get; set; }
        public object ItemContext { get; set; }
        public string ContentViewMode { get; set; }
        public IDictionary<string, object> Configuration { get; private set; }

        protected IMainViewModel MainView { get; private set; }

        /// <summary>Shows the target view with its content view and item context.</summary>
        public virtual bool TrySelectView(IDictionary<string, object> configuration)
        {
            if (!MainView.TrySelectOverview(ViewMode))
            {
                return false;
            }

            if (TargetView != null)
            {
                TargetView.ContentViewMode = ContentViewMode;
            }

            return MainView.TrySelectView(ContentViewMode, ItemContext);
        }
    }

    /// <summary>A content last view that can only reopen once the content view has loaded its data.</summary>
    public abstract class DeferredContentLastView : ContentLastView
    {
        protected DeferredContentLastView(IMainViewModel mainView)
            : base(mainView)
        {
        }

        /// <summary>Waits up to five seconds for the content view to load, running the dispatcher meanwhile, then selects the view.</summary>
        public override bool TrySelectView(IDictionary<string, object> configuration)
        {
            var frame = new DispatcherFrame();
            EventHandler handler = (sender, e) => frame.Continue = false;
            var timeout = new DispatcherTimer(TimeSpan.FromSeconds(5), DispatcherPriority.Normal, handler, Dispatcher.CurrentDispatcher);
            AttachLoadedEventHandler(handler);
            Dispatcher.PushFrame(frame);
            timeout.Stop();
            DetachLoadedEventHandler(handler);
            return base.TrySelectView(configuration);
        }

        protected abstract void AttachLoadedEventHandler(EventHandler handler);

        protected abstract void DetachLoadedEventHandler(EventHandler handler);
    }
}
