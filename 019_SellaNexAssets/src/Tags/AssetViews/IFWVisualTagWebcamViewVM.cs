/*
 * A webcam view model for visual tags with an opacity property and two routed tree events, raised
 * when a tag is added or removed. Opacity changes pass through an overridable validation predicate
 * before they are stored and announced. The tag events are bound to two static tree-event objects:
 * subscriptions register handlers under those objects, and the Raise methods log a debug line,
 * then route an IFWVisualTagTreeEventArgs carrying the tag ID with this view model as the source.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Tags.AssetViews.Events;
using SellaNex.Assets.Tags.Contracts;
using SellaNex.Attributes;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Assets.Tags.AssetViews
{
    [IFWAssetViewDefinition(Name = "Webcam", ContractType = typeof(IIFWVisualTagContract), Priority = 0)]
    [IFWComposer(DisplayedName = "Default", IsBrowsable = false)]
    public class IFWVisualTagWebcamViewVM : IFWAssetViewVM<IIFWVisualTagContract>
    {
        #region Fields
        /// <summary>
        /// Starts fully opaque at 1.
        /// </summary>
        protected double m_refOpacity = 1;

        /// <summary>
        /// These are static, so every instance keys its handlers and raised events by the same two
        /// objects. Reassigning either field would separate later subscriptions from earlier ones.
        /// </summary>
        public static IFWTreeEvent VisualTagAddedTreeEvent = new IFWTreeEvent("VisualTagAdded", IFWRoutingMode.Direct);
        public static IFWTreeEvent VisualTagRemovedTreeEvent = new IFWTreeEvent("VisualTagRemoved", IFWRoutingMode.Direct);
        #endregion

        #region ViewModel properties

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the opacity of visual tag asset",
            DisplayedName = "Opacity",
            Category = "Visual",
            IsBrowsable = true)]
        public double Opacity
        {
            get
            {
                return m_refOpacity;
            }

            set
            {
                double refOldValue = m_refOpacity;

                // Unlike the string properties, the check is delegated to ValidateOpacityChange,
                // so a subclass can refuse or allow values. With the default predicate, 1 to 0.5
                // passes and notifies with (1, 0.5), while a value IFWMathHelper treats as equal
                // to 1 is dropped silently.
                if (this.ValidateOpacityChange(refOldValue, value))
                {
                    m_refOpacity = value;
                    HandleOpacityChanged(refOldValue, m_refOpacity);
                    NotifyPropertyChanged("Opacity");
                    RaiseOpacityChanged(refOldValue, m_refOpacity);
                }
            }
        }

        /// <summary>
        /// @ctor
        /// </summary>
        public IFWVisualTagWebcamViewVM()
        {
        }

        #endregion

        #region Methods

        #region Opacity

        public event IFWPropertyChangedEventHandler<double> OpacityChanged;

        /// <summary>
        /// The call is skipped when nobody subscribed. The arguments carry the old and new doubles.
        /// </summary>
        protected void RaiseOpacityChanged(double refOldValue, double refNewValue)
        {
            if (OpacityChanged != null)
            {
                OpacityChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Predicat de validation de Opacity
        /// </summary>
        /// <param name="refOldValue">Opacity actuelle</param>
        /// <param name="refRequestedValue">Opacity voulue</param>
        /// <returns>Retourne vrai si la nouvelle valeur de l'Opacity est valide</returns>
        protected virtual bool ValidateOpacityChange(double refOldValue, double refRequestedValue)
        {
            // The default accepts any value that the helper does not consider equal to the current
            // one. There is no range check here, so overriding is the place to limit values.
            return (!IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }

        /// <summary>
        /// Prise en compte du changement de valeur de la propriété Opacity
        /// </summary>
        /// <param name="refOldValue">Opacity actuelle</param>
        /// <param name="refNewValue">Opacity voulue</param>
        protected virtual void HandleOpacityChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion  // Opacity

        #region VisualTagTreeEvent

        [IFWViewModelInterfaceEvent(Description = "Raised when a visual tag has been added")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Triggers", SubCategory = " ", Family = " ", DisplayedName = "VisualTagAdded", Description = "Raised when a visual tag has been added", IsBrowsable = true)]
        public event IFWVisualTagTreeEventHandler VisualTagAdded
        {
            // No delegate is stored on the instance. The handler is registered with the tree-event
            // system under VisualTagAddedTreeEvent, so it is reached only through RaiseEvent with
            // that event.
            add
            {
                this.AddTreeEventHandler(VisualTagAddedTreeEvent, value);
            }
            remove
            {
                this.RemoveTreeEventHandler(VisualTagAddedTreeEvent, value);
            }
        }

        /// <summary>
        /// The debug entry is written before routing, so it is logged even when no handler is
        /// registered. The tag ID is passed through unchanged in the event arguments.
        /// </summary>
        public void RaiseVisualTagAdded(int nTagID)
        {
            IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "VisualTagAdded !!! nTagID: " + nTagID, IFWLogPriority.Low);
            this.RaiseEvent(new IFWVisualTagTreeEventArgs(VisualTagAddedTreeEvent, this, nTagID));
        }

        [IFWViewModelInterfaceEvent(Description = "Raised when a visual tag has been removed")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Triggers", SubCategory = " ", Family = " ", DisplayedName = "VisualTagRemoved", Description = "Raised when a visual tag has been removed", IsBrowsable = true)]
        public event IFWVisualTagTreeEventHandler VisualTagRemoved
        {
            add
            {
                this.AddTreeEventHandler(VisualTagRemovedTreeEvent, value);
            }
            remove
            {
                this.RemoveTreeEventHandler(VisualTagRemovedTreeEvent, value);
            }
        }

        /// <summary>
        /// Mirrors RaiseVisualTagAdded, but uses VisualTagRemovedTreeEvent, so only handlers added
        /// through VisualTagRemoved receive it.
        /// </summary>
        public void RaiseVisualTagRemoved(int nTagID)
        {
            IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "VisualTagRemoved !!! nTagID: " + nTagID, IFWLogPriority.Low);
            this.RaiseEvent(new IFWVisualTagTreeEventArgs(VisualTagRemovedTreeEvent, this, nTagID));
        }

        #endregion

        #endregion
    }
}
