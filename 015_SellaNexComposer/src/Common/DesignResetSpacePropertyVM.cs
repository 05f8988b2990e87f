/*
 * Exposes a space model's IsAutoResetEnabled flag as a design property and keeps the two in step
 * both ways. When the owner model changes, the handler subscribes to the new SpaceModel's
 * IsAutoResetEnabledChanged event and reloads Value from the flag. A change of definition also
 * reloads Value, and an owner that is not a SpaceModel gives a null Value. SetValue writes
 * explicit values, or true for a default value, back to the model, while a guard flag keeps the
 * resulting change event from reloading Value mid-write. Removing the property is refused with an
 * exception.
 */
using SellaNex.Composer.Common.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Composer.Common
{
    public class DesignResetSpacePropertyVM : DesignCompositePropertyVM
    {
        #region Fields

        // To avoid get in a loop when updating this property
        protected bool m_bIgnoreIsAutoResetEnabledChanges = false;
        /// <summary>
        /// Set to true only while UpdateValue assigns Value.
        /// </summary>
        protected bool m_bIgnoreValueChanges = false;

        #endregion


        #region Methods

        public DesignResetSpacePropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        {
        }


        protected void OnIsAutoResetEnabledChanged(object sender, IFWPropertyChangedEventArgs<Boolean> args)
        {
            if (!m_bIgnoreIsAutoResetEnabledChanges)
            {
                UpdateValue();
            }
        }


        /// <summary>
        /// Uses the same guard as the auto-reset handler, so a style change raised during SetValue
        /// does not reload Value.
        /// </summary>
        protected void OnContainerStyleChanged(object sender, IFWPropertyChangedEventArgs<String> args)
        {
            if (!m_bIgnoreIsAutoResetEnabledChanges)
            {
                UpdateValue();
            }
        }


        /// <summary>
        /// Detaching from the old space model stops its later flag changes from overwriting this
        /// property, and the final reload makes Value match the new owner at once.
        /// </summary>
        protected override void HandleOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            base.HandleOwnerModelChanged(refOldValue, refNewValue);

            // Unsubscribe from old event
            if (refOldValue != null && refOldValue is SpaceModel)
            {
                (refOldValue as SpaceModel).IsAutoResetEnabledChanged -= OnIsAutoResetEnabledChanged;
            }

            // Subscribe to new event
            if (refNewValue != null && refNewValue is SpaceModel)
            {
                (refNewValue as SpaceModel).IsAutoResetEnabledChanged += OnIsAutoResetEnabledChanged;
            }

            // Update value
            UpdateValue();
        }


        protected override void HandleDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
        {
            base.HandleDefinitionChanged(refOldValue, refNewValue);

            // Update value
            UpdateValue();
        }


        protected void UpdateValue()
        {
            if (OwnerModel != null && OwnerModel is SpaceModel)
            {
                m_bIgnoreValueChanges = true;
                // Wraps the current flag, so a model with auto-reset on gives an explicit value of
                // true.
                Value = new DesignExplicityValueVM((OwnerModel as SpaceModel).IsAutoResetEnabled);
                m_bIgnoreValueChanges = false;
            }
            else
            {
                Value = null;
            }
        }


        public override void SetValue(DesignValueVM refProperty)
        {
            if (CheckValueValid(refProperty))
            {
                if (OwnerModel != null && OwnerModel is SpaceModel)
                {
                    // While this is true, the model's change event skips UpdateValue, which would
                    // otherwise replace the just-assigned Value with a newly built explicit value.
                    m_bIgnoreIsAutoResetEnabledChanges = true;

                    if (refProperty is DesignExplicityValueVM)
                    {
                        // The explicit value is cast straight to Boolean, so it must hold a boxed
                        // bool.
                        Value = refProperty;
                        (OwnerModel as SpaceModel).IsAutoResetEnabled = (Boolean)(refProperty as DesignExplicityValueVM).ExplicitValue;
                    }
                    else if (refProperty is DesignDefaultValueVM)
                    {
                        // A default value turns auto-reset on in the model.
                        Value = refProperty;
                        (OwnerModel as SpaceModel).IsAutoResetEnabled = true;
                    }

                    m_bIgnoreIsAutoResetEnabledChanges = false;
                }
            }
        }


        public override void PerformPropertyRemoving()
        {
            // Every call throws, so this property can never be removed from a space.
            throw new Exception("Cannot remove this property.");
        }


        public override void Dispose()
        {
            base.Dispose();
        }


        #endregion
    }
}
