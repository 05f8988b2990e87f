/*
 * Wraps a CompositeModel for the designer and keeps a runtime instance id in step with whichever
 * model is assigned. Setting Model to a different reference first runs HandleModelChanged, which
 * releases or unbinds the old model's runtime instance and then creates a temporary instance or
 * looks up and binds the id for the new one. Only after that does it notify the property and raise
 * ModelChanged. The constructor resolves the shared presentation definition and takes a reference
 * on it, which Dispose gives back after clearing Model. Property section editors and popup menu
 * items are fetched from the design library's composite design info for this definition.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SellaNex.SystemCore;
using SellaNex.Composer.Common.Interfaces.Editors;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public abstract class DesignLocalCompositeDefinitionVM : DesignCompositeDefinitionVM
    {
        #region Model

        // The wrapped actual model
        protected CompositeModel m_refModel;
        /// <summary>
        /// Wrap actual model
        /// </summary>
        public CompositeModel Model
        {
            get { return m_refModel; }
            set
            {
                // The old value is captured before assignment so both HandleModelChanged and
                // ModelChanged receive the previous model.
                var refOldValue = m_refModel;
                
                // Assigning the same model again does nothing: no runtime handling and no
                // notifications.
                if (m_refModel != value)
                {
                    m_refModel = value;

                    // Runtime handling runs before listeners are told, so RuntimeInstanceId
                    // already matches the new model when PropertyChanged and ModelChanged fire.
                    HandleModelChanged(refOldValue, m_refModel);

                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        /// <summary>
        /// Raised when Model changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<CompositeModel> ModelChanged;
        protected void RaiseModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (ModelChanged != null)
                ModelChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Set from the new model's composer extensions in HandleModelChanged; it decides whether
        /// the old runtime instance is released or only unbound. When the model becomes null it
        /// keeps its previous value.
        /// </summary>
        public bool IsModelTemporary { get; set; }
        #endregion

        // Presentation definition the composite belongs to
        protected DesignLocalPresentationDefinitionVM m_refPresentationDefinition;

        #region Constructors
        public DesignLocalCompositeDefinitionVM(IIFWServicesLocator refServicesLocator, CompositeModel refCompositeModel)
            : base(refServicesLocator)
        {
            // A presentation definition is its own presentation definition, so it neither resolves
            // the service nor takes a reference on itself.
            if (!(this is DesignLocalPresentationDefinitionVM))
            {
                m_refPresentationDefinition = ServicesLocator.Resolve<IPresentationService>().PresentationDefinition;
                // This key must match the one passed to RemoveReference in Dispose.
                m_refPresentationDefinition.AddReference("DLCD_Constructor");
            }
            else
            {
                m_refPresentationDefinition = this as DesignLocalPresentationDefinitionVM;
            }

            // Going through the setter rather than the field triggers HandleModelChanged. Because
            // the field starts null, any non-null model sets up its runtime instance here.
            Model = refCompositeModel;
        }
        #endregion

        #region DesignPartDefinition handling

        /// <summary>
        /// Register to design part changes and (when needed) link with model
        /// </summary>
        /// <param name="refPartDefinition">the design part definition to register</param>
        protected override void RegisterPartDefinition(DesignPartDefinitionVM refPartDefinition)
        {
            base.RegisterPartDefinition(refPartDefinition);

            // After base registration the part is told it is attached to this definition;
            // unregistering mirrors this in the same order.
            refPartDefinition.AttachedToDefinition(this);
        }

        /// <summary>
        /// Unregister to design part changes and (when needed) unlink with model
        /// </summary>
        /// <param name="refPartDefinition">the design part definition to unregister</param>
        protected override void UnregisterPartDefinition(DesignPartDefinitionVM refPartDefinition)
        {
            base.UnregisterPartDefinition(refPartDefinition);

            refPartDefinition.DetachedFromDefinition(this);
        }
        #endregion

        #region Implement DesignLocalCompositeDefinitionVM

        #region Model handling
        /// <summary>
        /// Manage model change when model change
        /// </summary>
        /// <param name="refOldValue">old model version</param>
        /// <param name="refNewValue">new model version</param>
        protected virtual void HandleModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (refOldValue != null)
            {
                // RuntimeInstanceId still holds the old id here. A temporary instance is released,
                // while a non-temporary model only has its id-change binding dropped.
                if (IsModelTemporary)
                    m_refPlayerPerspective.RuntimeController.ReleaseTemporaryRuntimeInstance(RuntimeInstanceId);
                else
                    m_refPlayerPerspective.RuntimeController.UnbindFromRuntimeInstanceIdChanged(refOldValue, OnCompositRuntimeInstanceIdChangedDelegate);

                // Cleared so that a null new model leaves no stale id behind.
                RuntimeInstanceId = null;
            }

            if (refNewValue != null)
            {
                // The model is temporary when any extension is named "IsTemporary", whatever its
                // value; for example, extensions [Foo, IsTemporary] give true.
                IsModelTemporary = refNewValue.ComposerExtensions.Any(item => item.Name == "IsTemporary");

                // Model already equals refNewValue here because the setter assigned the field
                // before calling this method.
                if (IsModelTemporary)
                    RuntimeInstanceId = m_refPlayerPerspective.RuntimeController.CreateTemporaryRuntimeInstance(Model);
                else
                {
                    RuntimeInstanceId = m_refPlayerPerspective.RuntimeController.GetRuntimeInstanceId(Model);
                    m_refPlayerPerspective.RuntimeController.BindToRuntimeInstanceIdChanged(refNewValue, OnCompositRuntimeInstanceIdChangedDelegate);
                }
            }

        }
        #endregion
        #region Properties
        protected virtual IPropertiesSectionEditor GetGeneralSectionEditor()
        {
            return null;
        }

        protected virtual IPropertiesSectionEditor GetMainSectionEditor()
        {
            // Both a design library and a runtime instance id are required; otherwise null is
            // returned and there is no main section.
            if (m_refPlayerPerspective.DesignLibrary != null && RuntimeInstanceId != null)
            {
                var refInterface = m_refPlayerPerspective.DesignLibrary.GetCompositeDesignInfoProperties<IDesignCompositeDefinitionInfos>(this);
               
                if (refInterface != null)
                    return  refInterface.GetPropertiesSectionEditor();
            }

            return null;   
        }

        protected virtual IPropertiesSectionEditor GetSecondarySectionEditor()
        {
            return null;
        }

        protected virtual IPropertiesSectionEditor GetQuickAccessSectionEditor()
        {
            if (m_refPlayerPerspective.DesignLibrary != null && RuntimeInstanceId != null)
            {
                var refInterface = m_refPlayerPerspective.DesignLibrary.GetCompositeDesignInfoProperties<IDesignCompositeDefinitionInfos>(this);
               
                if (refInterface != null)
                    return  refInterface.GetPropertiesQuickAccessEditor();
            }

            return null;
        }

        public virtual PropertiesSectionDescription GetPropertiesSectionDescription()
        {
            // Editors are passed in the order general, main, secondary, quick access. Here general
            // and secondary are always null unless a subclass overrides them.
            return new PropertiesSectionDescription(GetGeneralSectionEditor(), GetMainSectionEditor(), GetSecondarySectionEditor(), GetQuickAccessSectionEditor());
        }
        #endregion

        #region UI connection
        /// <summary>
        /// Ready once an id exists and the model is either temporary or the player wrapper reports
        /// the runtime instance ready.
        /// </summary>
        protected override bool IsReadyForConsolidation()
        {
            // For static: runtime instance linked to the model once the model has been completely loaded
            // For templates: Model is linked once the runtime instance exists

            return (m_refRuntimeInstanceId != null &&
                (IsModelTemporary || m_refPlayerPerspective.PlayerWrapper.IsRuntimeInstanceReady(m_refRuntimeInstanceId)));
        }
        #endregion

        #region popup menu
        /// <summary>
        /// Returns null rather than an empty list when there is no library or no info interface, so
        /// callers must check for null.
        /// </summary>
        public List<PopUpMenuItemInfos> GetPopUpMenu( )
        {
            // Without a design library there are no menu items, as in the section editor getters.
            if (m_refPlayerPerspective.DesignLibrary == null)
                return null;

            var refInterface = m_refPlayerPerspective.DesignLibrary.GetCompositeDesignInfoProperties<IDesignCompositeDefinitionInfos>(this);

            if (refInterface != null)
                return refInterface.GetPopUpMenu( Model);

            return null;
        }
        #endregion

        #region Dispose
        public override void Dispose()
        {
            // Releases only the reference taken in the constructor; a presentation definition took
            // none on itself.
            if (m_refPresentationDefinition != this)
                m_refPresentationDefinition.RemoveReference("DLCD_Constructor");

            // Clearing Model runs HandleModelChanged with the old model, releasing or unbinding
            // its runtime instance before base disposal.
            Model = null;

            base.Dispose();
        }
        #endregion
        #endregion
    }
}
