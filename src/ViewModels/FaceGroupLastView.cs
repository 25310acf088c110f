/*
 * Restores the face-group browsing screen from a saved configuration that holds a group key.
 * Attaching the loaded handler subscribes it to the browsing view model's GroupsLoaded event and
 * then starts loading the groups. Selecting the view copies the saved key into this view's
 * configuration and runs the base selection. If that succeeds, it looks up the group with the
 * saved key and asks the main view to show it in face-browsing mode.
 */
using System;
using System.ComponentModel.Composition;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk.Attributes;
using Elnolin.Sdk.Features.LastView;
using Elnolin.Sdk.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Elnolin.Plugins.FaceRecognition.ViewModels {
    /// <summary>
    /// LastView to restore a FaceGroupViewModel.
    /// </summary>
    [PartCreationPolicy( CreationPolicy.NonShared )]
    [Export( "ImageVideo.FaceGroup", typeof( ILastView ) )]
    [Export( "ImageVideo.FaceGroup", typeof( IKeyedLastView ) )]
    public class FaceGroupLastView : DeferredContentLastView, IKeyedLastView {
        public const string ContractName = "ImageVideo.FaceGroup";
        /// <summary>
        /// Configuration entry name under which the group key is stored.
        /// </summary>
        const string KeyKey = "key";
        readonly FacesBrowsingViewModel facesBrowsingView;

        [ImportingConstructor]
        public FaceGroupLastView( IMainViewModel mainView, [Import( "MainViewMode.ImageVideoLibrary" )] ViewModelBase targetView, FacesBrowsingViewModel facesBrowsingView )
            : base( mainView ) {
            if (facesBrowsingView == null) {
                throw new ArgumentNullException( "facesBrowsingView" );
            }
            if (targetView == null) {
                throw new ArgumentNullException( "targetView" );
            }

            this.facesBrowsingView = facesBrowsingView;

            this.Name = ContractName;
            this.NeededPlugins = new[] { "AppStore.Plugin", "FaceRecognition.Plugin" };
            this.TargetView = targetView as MainViewModelBase;
            this.ViewMode = "MainViewMode.ImageVideoLibrary";
            this.ItemContext = FaceItemViewMode.FaceMainBrowsing;
            this.ContentViewMode = "MainViewMode.FaceBrowsing";
        }

        protected override void AttachLoadedEventHandler( EventHandler handler ) {
            this.facesBrowsingView.GroupsLoaded += handler;
            // Subscribing before LoadGroup means a load that finishes inside this call still
            // reaches the handler.
            this.facesBrowsingView.LoadGroup();
        }

        protected override void DetachLoadedEventHandler( EventHandler handler ) {
            this.facesBrowsingView.GroupsLoaded -= handler;
        }

        public long Key {
            get {
                if (!this.Configuration.ContainsKey( KeyKey )) {
                    // Returns -1 when no key has been stored.
                    return -1;
                }

                // The stored object is unboxed directly, so it must be a boxed long; any other
                // numeric type throws InvalidCastException.
                return (long)this.Configuration[KeyKey];
            }
            set { this.Configuration[KeyKey] = value; }
        }

        public override bool TrySelectView( IDictionary<string, object> configuration ) {
            if ((configuration == null) || !configuration.ContainsKey( KeyKey )) {
                return false;
            }

            this.Configuration[KeyKey] = configuration[KeyKey];
            var result = base.TrySelectView( configuration );
            if (result) {
                // If no group has this key, group is null and is still passed to the main view.
                var group = this.facesBrowsingView.FaceGroups.FirstOrDefault( g => g.GroupKey == this.Key );
                result = this.MainView.TrySelectView( "MainViewMode.FaceBrowsing", group );
            }

            return result;
        }
    }
}
