/*
 * Ties a remote composite model to a temporary runtime instance owned by the player perspective's
 * runtime controller. Changing Model releases the old instance and creates one for the new model.
 * Listeners are then told through both the property-changed notification and the typed
 * ModelChanged event. Dispose clears Model so that the temporary instance is released.
 */
using SellaNex.Extensions;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignRemoteCompositeDefinitionVM : DesignCompositeDefinitionVM
    {
        #region Attributes

        protected RemoteCompositeModel m_refModel = null;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the Model property.
        /// </summary>
        /// <value>The Model property.</value>
        public RemoteCompositeModel Model
        {
            get { return m_refModel; }
            set
            {
                RemoteCompositeModel refOldModel = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;
                    // The handler runs before the notifications, so listeners see the new
                    // RuntimeInstanceId already in place.
                    HandleModelChanged(refOldModel, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldModel, m_refModel);
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when [Model changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<RemoteCompositeModel> ModelChanged;

        /// <summary>
        /// Raises the <see cref="E:ModelChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseModelChanged(RemoteCompositeModel refOldValue, RemoteCompositeModel refNewValue)
        {
            if (this.ModelChanged != null)
            {
                this.ModelChanged(this, new IFWPropertyChangedEventArgs<RemoteCompositeModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Constructors

        public DesignRemoteCompositeDefinitionVM(IIFWServicesLocator refServicesLocator, RemoteCompositeModel refCompositeModel)
            : base(refServicesLocator)
        {
            this.Model = refCompositeModel;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handles the model changed.
        /// </summary>
        protected virtual void HandleModelChanged(RemoteCompositeModel refOldValue, RemoteCompositeModel refNewValue)
        {
            if (refOldValue != null)
            {
                // The release runs only when a previous model existed, so the first assignment
                // from the constructor releases nothing.
                this.m_refPlayerPerspective.RuntimeController.ReleaseTemporaryRuntimeInstance(this.RuntimeInstanceId);
                this.RuntimeInstanceId = null;
            }

            if (refNewValue != null)
            {
                // this.Model already equals refNewValue, because the setter stores the field
                // before it calls this handler.
                this.RuntimeInstanceId = this.m_refPlayerPerspective.RuntimeController.CreateTemporaryRuntimeInstance(this.Model);
            }
        }

        protected override bool IsReadyForConsolidation()
        {
            // An id alone is not enough; the base must also have marked it as parsed.
            return (base.m_refRuntimeInstanceId != null && base.m_bHasRuntimeInstanceIdBeenParsed);
        }

        public override void Dispose()
        {
            // Setting Model to null runs HandleModelChanged, which releases the temporary runtime
            // instance before the base is disposed.
            this.Model = null;

            base.Dispose();
        }
        #endregion
    }
}
