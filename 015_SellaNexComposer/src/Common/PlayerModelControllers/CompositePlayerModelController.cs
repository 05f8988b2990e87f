/*
 * Mirrors an editor-side presentation model tree into a player model held by an
 * AbstractModelControllerVM, building one controller for each node it walks. Each controller
 * registers itself as its model's ModelListener. Model changes then reach it as Notify calls, and
 * a parent reaches a child controller again through the child model's ModelListener rather than
 * storing it. SynchronizePlayerModel gets a ModelInstanceId from a Create call on the VM, then
 * fills that instance through a chain of FullfillCompositePlayerModel overrides, creating and
 * synchronizing child controllers recursively. DeletePlayerModel disposes child controllers,
 * deletes the instance and clears the id, while Dispose only detaches a controller from its model.
 */
using System;
using System.Collections.ObjectModel;

using SellaNex.Composer.Common.Perspective;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.ModelListeners;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Composer.Common.PlayerModelControllers
{
    /// <summary>
    /// Base for every controller here. It pairs one model node with the VM that owns the
    /// player-side model, and its constructor makes it that node's listener, which is how a parent
    /// finds a child controller again after creating it in a local variable.
    /// </summary>
    public abstract class PlayerModelController : IModelListener
    {
        /// <summary>
        /// Target of every create, set, add and delete call made by this controller; cleared in
        /// Dispose.
        /// </summary>
        protected AbstractModelControllerVM m_refModelController = null;

        /// <summary>
        /// Model node this controller mirrors; subclasses cast it to their own model type, which
        /// their constructors enforce by their parameter types.
        /// </summary>
        protected AbstractModel m_refModel = null;

        /// <summary>
        /// Instance controllers here throw when their id is already set, while the provider
        /// controller instead reconciles its nested controller with the current visual, so only the
        /// latter can be called repeatedly.
        /// </summary>
        public abstract void SynchronizePlayerModel( );

        /// <summary>
        /// Every implementation here returns without effect when there is no player-side
        /// counterpart, so a second call does nothing.
        /// </summary>
        public abstract void DeletePlayerModel( );

        public PlayerModelController( AbstractModelControllerVM refModelController, AbstractModel refAbstractModel )
        {
            m_refModelController = refModelController;
            m_refModel = refAbstractModel;
            // From here on the model reports its changes to this controller, and other controllers
            // look this controller up through the same property.
            m_refModel.ModelListener = this;
        }

        /// <summary>
        /// Detaches only: no player-side object is deleted here, so the Notify*Removed handlers
        /// call DeletePlayerModel first and Dispose after.
        /// </summary>
        public virtual void Dispose( )
        {
            m_refModelController = null;
            // The listener is cleared while the model is still reachable; after the next line this
            // controller has no way back to it.
            m_refModel.ModelListener = null;
            m_refModel = null;
        }
    }

    /// <summary>
    /// Controller for one entry of a collection's provider list; the entry's player object is added
    /// into the owning collection rather than standing on its own, so the owner's id is kept.
    /// </summary>
    public abstract class CollectionItemProviderPlayerModelController : PlayerModelController, ICollectionItemProviderModelListener
    {
        /// <summary>
        /// ModelInstanceId of the owning collection at the time this provider controller was built;
        /// used as the target of AddToCollection.
        /// </summary>
        protected object m_refOwnerModelInstanceId = null;

        public CollectionItemProviderPlayerModelController( AbstractModelControllerVM refModelController, Presentation.Model.CollectionItemProviders.CollectionItemProviderModel refProvider, object refOwnerModelInstanceId )
            : base( refModelController, refProvider )
        {
            this.m_refOwnerModelInstanceId = refOwnerModelInstanceId;
        }

        public override void Dispose( )
        {
            m_refOwnerModelInstanceId = null;
            base.Dispose( );
        }
    }

    /// <summary>
    /// Holds at most one nested controller, for the asset or collection the provider currently
    /// holds, and links that nested instance into the owner collection.
    /// </summary>
    public class VisualCollectionItemProviderPlayerModelController : CollectionItemProviderPlayerModelController, IVisualCollectionItemProviderModelListener
    {
        /// <summary>
        /// Null before synchronization and whenever the provider holds no visual; otherwise owns
        /// the nested player instance.
        /// </summary>
        protected ContainableVisualPlayerModelController m_refNestedController = null;

        public VisualCollectionItemProviderPlayerModelController( AbstractModelControllerVM refModelController, Presentation.Model.CollectionItemProviders.VisualCollectionItemProviderModel refProvider, object refOwnerModelInstanceId )
            : base( refModelController, refProvider, refOwnerModelInstanceId )
        {
        }

        /// <summary>
        /// Any change of visual deletes the current player item, then reruns synchronization, which
        /// adds one for the new visual when it is not null.
        /// </summary>
        public void NotifyVisualChanged( Presentation.Model.Visuals.ContainableVisualModel refOldValue, Presentation.Model.Visuals.ContainableVisualModel refNewValue )
        {
            // Deleting first matters: SynchronizePlayerModel leaves an existing nested controller
            // alone while a visual is set, so without this the old visual's instance would stay in
            // the collection.
            DeletePlayerModel( );
            SynchronizePlayerModel( );
        }

        /// <summary>
        /// Handles two cases only: a nested controller whose provider now has no visual is removed,
        /// and a missing nested controller is built when a visual is present; a present controller
        /// with a present visual is left as it is.
        /// </summary>
        public override void SynchronizePlayerModel( )
        {
            if ( m_refNestedController != null )
            {
                if ( ( m_refModel as Presentation.Model.CollectionItemProviders.VisualCollectionItemProviderModel ).Visual == null )
                {
                    // Deleted before being disposed, because Dispose drops the model and VM
                    // references that the nested DeletePlayerModel uses.
                    m_refNestedController.DeletePlayerModel( );
                    m_refNestedController.Dispose( );
                    m_refNestedController = null;
                }
            }
            else
            {
                if ( ( m_refModel as Presentation.Model.CollectionItemProviders.VisualCollectionItemProviderModel ).Visual != null )
                {
                    var visual = ( m_refModel as Presentation.Model.CollectionItemProviders.VisualCollectionItemProviderModel ).Visual;
                    // The provider's position in its parent collection's Providers list becomes
                    // the item's index in the player collection; for example, the third provider
                    // gives index 2. The provider's Parent is expected to be a CollectionModel.
                    int index = ( ( m_refModel.Parent as Presentation.Model.Visuals.CollectionModel ).Providers ).IndexOf( m_refModel as Presentation.Model.CollectionItemProviders.VisualCollectionItemProviderModel );
                    if ( visual is Presentation.Model.Visuals.AssetModel )
                    {
                        m_refNestedController = new AssetPlayerModelController( m_refModelController, visual as Presentation.Model.Visuals.AssetModel );
                        // The nested instance is fully built, with its own fields, properties and
                        // children, before it is added to the owner.
                        m_refNestedController.SynchronizePlayerModel( );
                    }
                    else if ( visual is Presentation.Model.Visuals.CollectionModel )
                    {
                        m_refNestedController = new CollectionPlayerModelController( m_refModelController, visual as Presentation.Model.Visuals.CollectionModel );
                        m_refNestedController.SynchronizePlayerModel( );
                    }
                    // Visuals that are neither asset nor collection leave the nested controller
                    // null, and this line then throws.
                    m_refModelController.AddToCollection( m_refNestedController.ModelInstanceId, m_refOwnerModelInstanceId, index );
                }
            }
        }

        /// <summary>
        /// Removes the nested instance and controller but leaves this controller attached to its
        /// provider, so a later SynchronizePlayerModel can build a new nested controller.
        /// </summary>
        public override void DeletePlayerModel( )
        {
            if ( m_refNestedController != null )
            {
                m_refNestedController.DeletePlayerModel( );
                m_refNestedController.Dispose( );
                m_refNestedController = null;
            }
        }

        /// <summary>
        /// The nested controller is disposed without deleting its player instance, then this
        /// controller detaches from the provider.
        /// </summary>
        public override void Dispose( )
        {
            if ( m_refNestedController != null )
            {
                m_refNestedController.Dispose( );
                m_refNestedController = null;
            }

            base.Dispose( );
        }
    }

    /// <summary>
    /// Adds the id of a player-side instance of its own, as opposed to the provider controllers,
    /// which only place another instance into a collection.
    /// </summary>
    public abstract class PlayerModelInstanceController : PlayerModelController
    {
        /// <summary>
        /// Returned by the VM's Create call and passed back in every later call for this instance;
        /// null before synchronization and after deletion. The resynchronization guards test only
        /// this id, so a deleted instance can be synchronized again to get a new one.
        /// </summary>
        public object ModelInstanceId { get; protected set; }

        public PlayerModelInstanceController( AbstractModelControllerVM refModelController, AbstractModel refAbstractModel )
            : base( refModelController, refAbstractModel )
        {
        }
    }

    /// <summary>
    /// Handles what every composite carries, a name and a list of properties, with each property
    /// getting its own controller bound to this instance's id.
    /// </summary>
    public abstract class CompositePlayerModelController : PlayerModelInstanceController, ICompositeModelListener
    {
        public CompositePlayerModelController( AbstractModelControllerVM refModelController, CompositeModel refCompositeModel )
            : base( refModelController, refCompositeModel )
        {
        }

        public void NotifyNameChanged( string strOldValue, string strNewValue )
        {
            m_refModelController.SetCompositeName( ModelInstanceId, strNewValue );
        }

        public void NotifyPropertyAdded( int nIndex, PropertyModel refPropertyModel )
        {
            // The new controller is not stored here; it stays reachable through the property
            // model's ModelListener, which NotifyPropertyRemoved and DeletePlayerModel rely on.
            PropertyPlayerModelController refController = new PropertyPlayerModelController( m_refModelController, ModelInstanceId, refPropertyModel );
            refController.SynchronizePlayerModel( );
        }

        public void NotifyPropertyRemoved( Presentation.Model.Properties.PropertyModel refPropertyModel )
        {
            // Expects the property's listener to still be the controller made on add or during
            // fill; it is deleted and then disposed.
            PropertyPlayerModelController refController = refPropertyModel.ModelListener as PropertyPlayerModelController;
            refController.DeletePlayerModel( );
            refController.Dispose( );
        }

        public void NotifyAttachmentAdded( int nIndex, AttachmentModel refAttachmentModel )
        {
        }

        public void NotifyAttachmentRemoved( AttachmentModel refAttachmentModel )
        {
        }

        /// <summary>
        /// Bottom of the fill chain. Each override checks the id, sets its own fields, then calls
        /// its base, so for an asset the calls run domain, container, container style, visual,
        /// style, name and finally properties.
        /// </summary>
        protected virtual void FullfillCompositePlayerModel( )
        {
            // Every setter below targets this instance, so filling before a Create call has set
            // the id is refused.
            if ( ModelInstanceId == null )
                throw new Exception( "The model instance isn't initialized !" );

            CompositeModel refCompositeModel = m_refModel as CompositeModel;
            m_refModelController.SetCompositeName( ModelInstanceId, refCompositeModel.Name );

            // Properties present now each get a fresh controller; properties added later arrive
            // through NotifyPropertyAdded instead.
            foreach ( PropertyModel refPropertyModel in refCompositeModel.Properties )
            {
                PropertyPlayerModelController refController = new PropertyPlayerModelController( m_refModelController, ModelInstanceId, refPropertyModel );
                refController.SynchronizePlayerModel( );
            }
        }

        /// <summary>
        /// Property controllers are only disposed, with no delete call of their own, before the
        /// composite instance is removed through DeleteCompositeModel.
        /// </summary>
        public override void DeletePlayerModel( )
        {
            if ( ModelInstanceId != null )
            {
                CompositeModel refCompositeModel = m_refModel as CompositeModel;

                foreach ( PropertyModel refPropertyModel in refCompositeModel.Properties )
                {
                    PropertyPlayerModelController refController = refPropertyModel.ModelListener as PropertyPlayerModelController;
                    refController.Dispose( );
                }

                m_refModelController.DeleteCompositeModel( ModelInstanceId );
                // Clearing the id makes a further call here do nothing and lets
                // SynchronizePlayerModel pass its guard again.
                ModelInstanceId = null;
            }
        }
    }

    /// <summary>
    /// Adds the visual and style names shared by every visual kind; in the fill chain they are set
    /// after the more specific fields and before the composite name and properties.
    /// </summary>
    public abstract class VisualPlayerModelController : CompositePlayerModelController, IVisualModelListener
    {
        public VisualPlayerModelController(AbstractModelControllerVM refModelController, Presentation.Model.Visuals.VisualModel refVisualModel)
            : base(refModelController, refVisualModel)
        {
        }
        
        public void NotifyVisualChanged(string strOldValue, string strNewValue)
        {
            m_refModelController.SetVisualName(ModelInstanceId, strNewValue);
        }

        public void NotifyStyleChanged(string strOldValue, string strNewValue)
        {
            m_refModelController.SetStyleName(ModelInstanceId, strNewValue);
        }

        /// <summary>
        /// Overrides above this one call it after setting their own fields, so visual and style
        /// follow container or presentation settings.
        /// </summary>
        protected override void FullfillCompositePlayerModel()
        {
            if (ModelInstanceId == null)
                throw new Exception("The model instance isn't initialized !");

            Presentation.Model.Visuals.VisualModel refVisualModel = m_refModel as Presentation.Model.Visuals.VisualModel;
            m_refModelController.SetVisualName(ModelInstanceId, refVisualModel.Visual);
            m_refModelController.SetStyleName(ModelInstanceId, refVisualModel.Style);
            base.FullfillCompositePlayerModel();
        }
    }

    /// <summary>
    /// Mirrors one space of a presentation and its ordered layers, each layer handled as a
    /// collection that is added to the space at its position.
    /// </summary>
    public class SpacePlayerModelController : VisualPlayerModelController, ISpaceModelListener
    {
        public SpacePlayerModelController( AbstractModelControllerVM refModelController, Presentation.Model.Visuals.SpaceModel refSpaceVisualModel )
            : base( refModelController, refSpaceVisualModel )
        {
        }

        public void NotifyBackgroundColorChanged( SellaNex.Common.IFWColor refOldValue, SellaNex.Common.IFWColor refNewValue )
        {
        }

        public void NotifyBackgroundAssetChanged( Presentation.Model.Visuals.AssetModel refOldValue, Presentation.Model.Visuals.AssetModel refNewValue )
        {
        }

        /// <summary>
        /// Here the layer's position is taken from the notification's index, while the fill loop
        /// counts positions itself.
        /// </summary>
        public void NotifyLayerAdded( int nIndex, Presentation.Model.Visuals.LayerModel refLayerModel )
        {
            CollectionPlayerModelController refController = new CollectionPlayerModelController( m_refModelController, refLayerModel );
            refController.SynchronizePlayerModel( );

            // The layer instance is complete, with its own providers, before it is linked into the
            // space.
            m_refModelController.AddToSpace( refController.ModelInstanceId, ModelInstanceId, nIndex );
        }

        public void NotifyLayerRemoved( Presentation.Model.Visuals.LayerModel refLayerModel )
        {
            // Expects the layer's listener to be the controller created for it; deleting it
            // removes the layer's player instance before the controller detaches.
            CollectionPlayerModelController refController = refLayerModel.ModelListener as CollectionPlayerModelController;
            refController.DeletePlayerModel( );
            refController.Dispose( );
        }

        /// <summary>
        /// The space's position in its parent presentation's Spaces list is passed to CreateSpace,
        /// so the second space gives index 1; the Parent is expected to be a PresentationModel.
        /// </summary>
        public override void SynchronizePlayerModel( )
        {
            if ( ModelInstanceId != null )
                throw new Exception( "A player model cannot be resynchronized." );

            Presentation.Model.Visuals.SpaceModel refSpaceModel = m_refModel as Presentation.Model.Visuals.SpaceModel;

            Collection<Presentation.Model.Visuals.SpaceModel> lstSpace = ( refSpaceModel.Parent as Presentation.Model.Visuals.PresentationModel ).Spaces;
            ModelInstanceId = m_refModelController.CreateSpace( lstSpace.IndexOf( refSpaceModel ) );
            FullfillCompositePlayerModel( );
        }

        protected override void FullfillCompositePlayerModel( )
        {
            if ( ModelInstanceId == null )
                throw new Exception( "The model instance isn't initialized !" );

            Presentation.Model.Visuals.SpaceModel refSpaceVisualModel = m_refModel as Presentation.Model.Visuals.SpaceModel;
            int nIndexLayer = 0;
            // Layers are numbered by enumeration order, so three layers are added at 0, 1 and 2,
            // all before the visual and composite fields are set.
            foreach ( Presentation.Model.Visuals.LayerModel refLayerModel in refSpaceVisualModel.Layers )
            {
                CollectionPlayerModelController refController = new CollectionPlayerModelController( m_refModelController, refLayerModel );
                refController.SynchronizePlayerModel( );

                m_refModelController.AddToSpace( refController.ModelInstanceId, ModelInstanceId, nIndexLayer++ );
            }

            base.FullfillCompositePlayerModel( );
        }

        /// <summary>
        /// Layer controllers are disposed, which detaches them, then the space instance is deleted
        /// through the composite base.
        /// </summary>
        public override void DeletePlayerModel( )
        {
            if ( ModelInstanceId != null )
            {
                Presentation.Model.Visuals.SpaceModel refSpaceVisualModel = m_refModel as Presentation.Model.Visuals.SpaceModel;
                foreach ( Presentation.Model.Visuals.LayerModel refLayerModel in refSpaceVisualModel.Layers )
                {
                    CollectionPlayerModelController refController = refLayerModel.ModelListener as CollectionPlayerModelController;
                    refController.Dispose( );
                }

                base.DeletePlayerModel( );
            }
        }
    }

    /// <summary>
    /// Adds the container and container style names carried by visuals that can sit inside a
    /// collection.
    /// </summary>
    public abstract class ContainableVisualPlayerModelController : VisualPlayerModelController, IContainableVisualModelListener
    {
        public ContainableVisualPlayerModelController( AbstractModelControllerVM refModelController, Presentation.Model.Visuals.ContainableVisualModel refContainableVisualModel )
            : base( refModelController, refContainableVisualModel )
        {
        }

        public void NotifyContainerChanged( string strOldValue, string strNewValue )
        {
            m_refModelController.SetContainerName( ModelInstanceId, strNewValue );
        }

        public void NotifyContainerStyleChanged( string strOldValue, string strNewValue )
        {
            m_refModelController.SetContainerStyleName( ModelInstanceId, strNewValue );
        }

        protected override void FullfillCompositePlayerModel( )
        {
            if ( ModelInstanceId == null )
                throw new Exception( "The model instance isn't initialized !" );

            Presentation.Model.Visuals.ContainableVisualModel refContainableVisualModel = m_refModel as Presentation.Model.Visuals.ContainableVisualModel;
            m_refModelController.SetContainerName( ModelInstanceId, refContainableVisualModel.Container );
            m_refModelController.SetContainerStyleName( ModelInstanceId, refContainableVisualModel.ContainerStyle );
            base.FullfillCompositePlayerModel( );
        }
    }

    /// <summary>
    /// Mirrors a collection, layers included since they are passed here, together with its
    /// providers; only visual providers get a controller and a player item.
    /// </summary>
    public class CollectionPlayerModelController : ContainableVisualPlayerModelController, ICollectionModelListener
    {
        public CollectionPlayerModelController( AbstractModelControllerVM refModelController, Presentation.Model.Visuals.CollectionModel refContainableVisualModel )
            : base( refModelController, refContainableVisualModel )
        {
        }

        public void NotifyProviderAdded( int nIndex, Presentation.Model.CollectionItemProviders.CollectionItemProviderModel refProviderModel )
        {
            // Before this collection has an instance there is nothing to add into; providers
            // present at synchronization are picked up by FullfillCompositePlayerModel instead.
            if ( ModelInstanceId != null && refProviderModel is Presentation.Model.CollectionItemProviders.VisualCollectionItemProviderModel )
            {
                // The item's index is not taken from the notification; the provider controller
                // looks up the provider's current position in Providers itself.
                var refController = new VisualCollectionItemProviderPlayerModelController( m_refModelController, refProviderModel as Presentation.Model.CollectionItemProviders.VisualCollectionItemProviderModel, this.ModelInstanceId );
                refController.SynchronizePlayerModel( );
            }
        }

        public void NotifyProviderRemoved( Presentation.Model.CollectionItemProviders.CollectionItemProviderModel refProviderModel )
        {
            // Any provider that is not a visual provider has no such controller, so the cast gives
            // null and there is nothing to delete.
            VisualCollectionItemProviderPlayerModelController refController = refProviderModel.ModelListener as VisualCollectionItemProviderPlayerModelController;
            if ( refController == null )
                return;
            refController.DeletePlayerModel( );
            refController.Dispose( );
        }

        /// <summary>
        /// Creates an empty collection and then fills it, so items are added before the container,
        /// visual and composite fields are set.
        /// </summary>
        public override void SynchronizePlayerModel( )
        {
            if ( ModelInstanceId != null )
                throw new Exception( "A player model cannot be resynchronized." );

            ModelInstanceId = m_refModelController.CreateCollection( );
            FullfillCompositePlayerModel( );
        }

        protected override void FullfillCompositePlayerModel( )
        {
            if ( ModelInstanceId == null )
                throw new Exception( "The model instance isn't initialized !" );

            Presentation.Model.Visuals.CollectionModel refContainableVisualModel = m_refModel as Presentation.Model.Visuals.CollectionModel;

            // Each visual provider's controller receives this collection's id as owner and adds
            // its item at the provider's position in Providers.
            foreach ( Presentation.Model.CollectionItemProviders.CollectionItemProviderModel refProviderModel in refContainableVisualModel.Providers )
            {
                if ( refProviderModel is Presentation.Model.CollectionItemProviders.VisualCollectionItemProviderModel )
                {
                    VisualCollectionItemProviderPlayerModelController refController = new VisualCollectionItemProviderPlayerModelController( m_refModelController, refProviderModel as Presentation.Model.CollectionItemProviders.VisualCollectionItemProviderModel, this.ModelInstanceId );
                    refController.SynchronizePlayerModel( );
                }
            }

            base.FullfillCompositePlayerModel( );
        }

        /// <summary>
        /// Provider controllers are disposed, which also disposes their nested controllers, before
        /// the collection instance itself is deleted.
        /// </summary>
        public override void DeletePlayerModel( )
        {
            if ( ModelInstanceId != null )
            {
                Presentation.Model.Visuals.CollectionModel refContainableVisualModel = m_refModel as Presentation.Model.Visuals.CollectionModel;

                foreach ( Presentation.Model.CollectionItemProviders.CollectionItemProviderModel refProviderModel in refContainableVisualModel.Providers )
                {
                    // A provider that never got a controller has a null listener here, and is
                    // skipped.
                    CollectionItemProviderPlayerModelController refController = refProviderModel.ModelListener as CollectionItemProviderPlayerModelController;
                    if ( refController != null )
                        refController.Dispose( );
                }

                base.DeletePlayerModel( );
            }
        }
    }

    /// <summary>
    /// Mirrors an asset, whose extra state beyond the shared visual fields is its domain value.
    /// </summary>
    public class AssetPlayerModelController : ContainableVisualPlayerModelController, IAssetModelListener
    {
        public AssetPlayerModelController( AbstractModelControllerVM refModelController, Presentation.Model.Visuals.AssetModel refContainableVisualModel )
            : base( refModelController, refContainableVisualModel )
        {
        }

        public void NotifyDomainChanged( PropertyValueModel refOldValue, PropertyValueModel refNewValue )
        {
            m_refModelController.SetAssetDomainComponent( this.ModelInstanceId, refNewValue );
        }

        /// <summary>
        /// The domain is set right after CreateAsset and again by FullfillCompositePlayerModel, so
        /// the VM receives it twice in one synchronization.
        /// </summary>
        public override void SynchronizePlayerModel( )
        {
            if ( ModelInstanceId != null )
                throw new Exception( "A player model cannot be resynchronized." );
            Presentation.Model.Visuals.AssetModel refAssetModel = m_refModel as Presentation.Model.Visuals.AssetModel;

            ModelInstanceId = m_refModelController.CreateAsset( );
            m_refModelController.SetAssetDomainComponent( ModelInstanceId, refAssetModel.Domain );
            FullfillCompositePlayerModel( );
        }

        /// <summary>
        /// Assets have no child controllers here, so deletion is left to the composite base.
        /// </summary>
        public override void DeletePlayerModel( )
        {
            base.DeletePlayerModel( );
        }

        protected override void FullfillCompositePlayerModel( )
        {
            if ( ModelInstanceId == null )
                throw new Exception( "The model instance isn't initialized !" );

            Presentation.Model.Visuals.AssetModel refAssetModel = m_refModel as Presentation.Model.Visuals.AssetModel;
            m_refModelController.SetAssetDomainComponent( ModelInstanceId, refAssetModel.Domain );

            base.FullfillCompositePlayerModel( );
        }
    }

    /// <summary>
    /// Root of the tree: synchronizing it builds the whole player model, with resources, spaces,
    /// layers and collection items beneath it.
    /// </summary>
    public class PresentationPlayerModelController : VisualPlayerModelController, IPresentationModelListener
    {
        public PresentationPlayerModelController( AbstractModelControllerVM refModelController, Presentation.Model.Visuals.PresentationModel refPresentationModel )
            : base( refModelController, refPresentationModel )
        {
        }

        public void NotifyLoadingIndicatorStyleChanged( string strOldValue, string strNewValue )
        {
            m_refModelController.SetPresentationLoadingIndicator( ModelInstanceId, strNewValue );
        }

        public void NotifyWidthChanged( double dOldValue, double dNewValue )
        {
            m_refModelController.SetPresentationWidth( ModelInstanceId, dNewValue );
        }

        public void NotifyHeightChanged( double dOldValue, double dNewValue )
        {
            m_refModelController.SetPresentationHeight( ModelInstanceId, dNewValue );
        }

        public void NotifyPlatformChanged( Presentation.Common.Helpers.Platform oldValue, Presentation.Common.Helpers.Platform newValue )
        {
            m_refModelController.SetPresentationPlatform( ModelInstanceId, newValue );
        }

        /// <summary>
        /// The one place a presentation instance is created; everything below it is created
        /// recursively while filling.
        /// </summary>
        public override void SynchronizePlayerModel( )
        {
            if ( ModelInstanceId != null )
                throw new Exception( "A presentation model cannot be resynchronized." );

            ModelInstanceId = m_refModelController.CreatePresentation( );

            FullfillCompositePlayerModel( );
        }

        /// <summary>
        /// Sets the four presentation settings first, then every resource, then every space with
        /// its layers, then the visual, style, name and properties.
        /// </summary>
        protected override void FullfillCompositePlayerModel( )
        {
            if ( ModelInstanceId == null )
                throw new Exception( "The model instance isn't initialized !" );

            Presentation.Model.Visuals.PresentationModel refPresentationVisualModel = m_refModel as Presentation.Model.Visuals.PresentationModel;
            m_refModelController.SetPresentationWidth( ModelInstanceId, refPresentationVisualModel.Width );
            m_refModelController.SetPresentationHeight( ModelInstanceId, refPresentationVisualModel.Height );
            m_refModelController.SetPresentationLoadingIndicator( ModelInstanceId, refPresentationVisualModel.LoadingIndicatorStyle );
            m_refModelController.SetPresentationPlatform( ModelInstanceId, refPresentationVisualModel.Platform );

            foreach ( Presentation.Model.Resources.ResourceModel refResourceModel in refPresentationVisualModel.Resources )
            {
                ResourcePlayerModelController refController = new ResourcePlayerModelController( m_refModelController, refResourceModel );
                refController.SynchronizePlayerModel( );
            }

            // No add call links a space here; each space controller passes its own position to
            // CreateSpace instead.
            foreach ( Presentation.Model.Visuals.SpaceModel refSpaceModel in refPresentationVisualModel.Spaces )
            {
                SpacePlayerModelController refController = new SpacePlayerModelController( m_refModelController, refSpaceModel );
                refController.SynchronizePlayerModel( );
            }

            base.FullfillCompositePlayerModel( );
        }

        /// <summary>
        /// Resource and space controllers are disposed, not deleted one by one, before the
        /// presentation instance is deleted.
        /// </summary>
        public override void DeletePlayerModel( )
        {
            if ( ModelInstanceId != null )
            {
                Presentation.Model.Visuals.PresentationModel refPresentationVisualModel = m_refModel as Presentation.Model.Visuals.PresentationModel;
                foreach ( Presentation.Model.Resources.ResourceModel refResourceModel in refPresentationVisualModel.Resources )
                {
                    ResourcePlayerModelController refController = refResourceModel.ModelListener as ResourcePlayerModelController;
                    refController.Dispose( );
                }

                foreach ( Presentation.Model.Visuals.SpaceModel refSpaceModel in refPresentationVisualModel.Spaces )
                {
                    SpacePlayerModelController refController = refSpaceModel.ModelListener as SpacePlayerModelController;
                    refController.Dispose( );
                }

                base.DeletePlayerModel( );
            }
        }

        /// <summary>
        /// The index given to CreateSpace is the space's current position in Spaces, looked up by
        /// the space controller rather than taken from this notification.
        /// </summary>
        public void NotifySpaceAdded( int nIndex, Presentation.Model.Visuals.SpaceModel refSpaceModel )
        {
            SpacePlayerModelController refController = new SpacePlayerModelController( m_refModelController, refSpaceModel );
            refController.SynchronizePlayerModel( );
        }

        public void NotifySpaceRemoved( Presentation.Model.Visuals.SpaceModel refSpaceModel )
        {
            // Expects the space's listener to be the controller created on add or during fill; its
            // deletion disposes the layer controllers before the space instance is removed.
            SpacePlayerModelController refController = refSpaceModel.ModelListener as SpacePlayerModelController;
            refController.DeletePlayerModel( );
            refController.Dispose( );
        }

        public void NotifyResourceAdded( int nIndex, Presentation.Model.Resources.ResourceModel refResourceModel )
        {
            ResourcePlayerModelController refController = new ResourcePlayerModelController( m_refModelController, refResourceModel );
            refController.SynchronizePlayerModel( );
        }

        public void NotifyResourceRemoved( Presentation.Model.Resources.ResourceModel refResourceModel )
        {
            // Expects the resource's listener to be the controller created on add or during fill;
            // it is deleted and then disposed.
            ResourcePlayerModelController refController = refResourceModel.ModelListener as ResourcePlayerModelController;
            refController.DeletePlayerModel( );
            refController.Dispose( );
        }
    }
}
