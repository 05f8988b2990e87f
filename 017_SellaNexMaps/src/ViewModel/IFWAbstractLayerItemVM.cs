/*
 * Base for layer items in a map view model tree. The constructor subscribes three empty virtual
 * handlers to cascading tree events for zoom-level changes and requests to show or hide labels, so
 * subclasses react by overriding them. Dispose removes the same three subscriptions before running
 * the base disposal.
 */
using System.Windows;

using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel;
using SellaNex.Maps.ViewModel.Events;

namespace SellaNex.Maps.ViewModel
{
    /// <summary>
    /// Defines base class for layer item vm.
    /// </summary>
    public abstract class IFWAbstractLayerItemVM : IFWTreeViewModel, IIFWLayerItemVM
    {
        protected IFWAbstractLayerItemVM()
        {
            AddTreeEventHandler(IFWMapEvents.ZoomLevelChangedCascadingEventTreeEvent, new IFWTreeEventHandler(OnZoomLevelChanged));
            AddTreeEventHandler(IFWMapEvents.DisplayLabelsRequestedCascadingEventTreeEvent, new IFWTreeEventHandler(OnDisplayLabelsRequested));
            AddTreeEventHandler(IFWMapEvents.HideLabelsRequestedCascadingEventTreeEvent, new IFWTreeEventHandler(OnHideLabelsRequested));
        }

        /// <summary>
        /// Does nothing by default; overrides get the source and arguments of each cascading zoom
        /// event that reaches this item.
        /// </summary>
        protected virtual void OnZoomLevelChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
        }

        protected virtual void OnDisplayLabelsRequested(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {

        }

        protected virtual void OnHideLabelsRequested(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {

        }

        public override void Dispose()
        {
            // Unsubscribes all three handlers registered in the constructor before base.Dispose
            // runs.
            RemoveTreeEventHandler(IFWMapEvents.ZoomLevelChangedCascadingEventTreeEvent, new IFWTreeEventHandler(OnZoomLevelChanged));
            RemoveTreeEventHandler(IFWMapEvents.DisplayLabelsRequestedCascadingEventTreeEvent, new IFWTreeEventHandler(OnDisplayLabelsRequested));
            RemoveTreeEventHandler(IFWMapEvents.HideLabelsRequestedCascadingEventTreeEvent, new IFWTreeEventHandler(OnHideLabelsRequested));
            base.Dispose();
        }
    }
}
