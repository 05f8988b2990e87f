/*
 * Ties the IsInputVisible editor to the ManuallyChangeInputVisibility property of a space view,
 * showing the editor only while that property is true. Initialize subscribes to the SpaceModel's
 * VisualChanged event and to the property's ValueChanged event, then applies the rule once. Either
 * event reapplies it. Clear removes both handlers and forgets the composite, the properties view
 * and the property.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    public class SpaceViewEditionImpactor : IPropertiesViewImpactor
    {
        #region Properties
        
        public DesignLocalCompositeVM Composite { get; set; }

        public PropertiesViewVM PropertiesView { get; set; }

        public DesignPropertyVM ManuallyChangeInputVisibilityProperty { get; set; }

        #endregion

        #region IPropertiesViewImpactor members

        public void Initialize(DesignLocalCompositeVM refComposite,
                                    PropertiesViewVM refPropertiesView)
        {
            Composite = refComposite;
            PropertiesView = refPropertiesView;

            var spaceModel = Composite.Model as SpaceModel;
            if (spaceModel != null)
                spaceModel.VisualChanged += OnVisualChanged;

            // Fetched under the tag "SVEI_I", which is released right after the handler is
            // attached. If no property is bound to View/ManuallyChangeInputVisibility, the update
            // below leaves the editor as it is.
            ManuallyChangeInputVisibilityProperty = Composite.GetPropertyForBindingPath("View/ManuallyChangeInputVisibility", "SVEI_I");
            if (ManuallyChangeInputVisibilityProperty != null)
            {
                ManuallyChangeInputVisibilityProperty.ValueChanged += OnManuallyChangeInputVisibilityValueChanged;
                ManuallyChangeInputVisibilityProperty.RemoveReference("SVEI_I");
            }

            UpdateManuallyChangeInputVisibilityDependencies();
        }

        public void Clear()
        {
            // The model is reached through Composite, so the VisualChanged handler must be removed
            // before Composite is set to null. Reversing these steps would leave the handler
            // attached to the model.
            if (Composite != null)
            {
                var spaceModel = Composite.Model as SpaceModel;
                if (spaceModel != null)
                    spaceModel.VisualChanged -= OnVisualChanged;
            }

            Composite = null;
            PropertiesView = null;

            if (ManuallyChangeInputVisibilityProperty != null)
            {
                ManuallyChangeInputVisibilityProperty.ValueChanged -= OnManuallyChangeInputVisibilityValueChanged;
                ManuallyChangeInputVisibilityProperty = null;
            }
        }

        #endregion

        #region Eventhandlers

        private void OnVisualChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            UpdateManuallyChangeInputVisibilityDependencies();
        }

        private void OnManuallyChangeInputVisibilityValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdateManuallyChangeInputVisibilityDependencies();
        }

        /// <summary>
        /// Does nothing unless the composite's model is a SpaceModel and the property exists. The
        /// property's current value is cast to bool: true shows the IsInputVisible editor and false
        /// hides it.
        /// </summary>
        private void UpdateManuallyChangeInputVisibilityDependencies()
        {
            var spaceModel = Composite.Model as SpaceModel;

            if (spaceModel != null &&
                    ManuallyChangeInputVisibilityProperty != null)
            {
                var manuallyChangeInputVisibilityValue = (bool)ManuallyChangeInputVisibilityProperty.CurrentValue;

                var isInputVisibleProperty = PropertiesView.GetPropertyEditor("IsInputVisible");
                if (isInputVisibleProperty != null)
                    isInputVisibleProperty.IsVisible = manuallyChangeInputVisibilityValue;
            }
        }

        #endregion
    }
}
