/*
 * Shows the background colour of a SpaceModel owner as an editable property. While the owner is a
 * SpaceModel, its BackgroundColorChanged event rebuilds Value as an explicit value holding the
 * colour. Changes of owner or definition rebuild it too. SetValue writes back: an explicit value
 * becomes a new IFWColor built from its text, and a default value clears the colour to null. For
 * any other owner, Value is null and SetValue does nothing.
 */
using System;

using SellaNex.Composer.Common.Referencing;
using SellaNex.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Composer.Common
{
    public class DesignBackgroundColorPropertyVM: DesignCompositePropertyVM
    {
        protected bool m_bIgnoreBackgroundColorChanges = false;
        protected bool m_bIgnoreValueChanges = false;

        public DesignBackgroundColorPropertyVM(IIFWServicesLocator refServicesLocator,
            CompositeModel refOwnerModel,
            DesignPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        {
        }

        protected void OnBackgroundColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            // During SetValue this is skipped, so the Value just assigned is not replaced by a
            // freshly built explicit value.
            if (!m_bIgnoreBackgroundColorChanges)
            {
                UpdateValue();
            }
        }

        protected override void HandleOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            // The event subscription follows the owner, so only the current SpaceModel can trigger
            // updates.
            base.HandleOwnerModelChanged(refOldValue, refNewValue);

            if (refOldValue != null && refOldValue is SpaceModel)
            {
                (refOldValue as SpaceModel).BackgroundColorChanged -= new IFWPropertyChangedEventHandler<IFWColor>(OnBackgroundColorChanged);
            }

            if (refNewValue != null && refNewValue is SpaceModel)
            {
                (refNewValue as SpaceModel).BackgroundColorChanged += new IFWPropertyChangedEventHandler<IFWColor>(OnBackgroundColorChanged);
            }

            // Refreshed even when neither owner is a SpaceModel, which sets Value to null.
            UpdateValue();
        }

        protected override void HandleDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
        {
            base.HandleDefinitionChanged(refOldValue, refNewValue);

            UpdateValue();
        }

        protected void UpdateValue()
        {
            if (OwnerModel != null &&
                OwnerModel is SpaceModel)
            {
                m_bIgnoreValueChanges = true;
                // A new explicit value is built on each refresh, and it wraps whatever colour the
                // model holds, including null.
                Value = new DesignExplicityValueVM((OwnerModel as SpaceModel).BackgroundColor);
                m_bIgnoreValueChanges = false;
            }
            else
            {
                Value = null;
            }
        }

        public override void SetValue(DesignValueVM refProperty)
        {
            // A value that is neither explicit nor default passes this check but changes nothing.
            if (CheckValueValid(refProperty) &&
                OwnerModel != null &&
                OwnerModel is SpaceModel)
            {
                m_bIgnoreBackgroundColorChanges = true;

                if (refProperty is DesignExplicityValueVM)
                {
                    Value = refProperty;
                    (OwnerModel as SpaceModel).BackgroundColor = new IFWColor((refProperty as DesignExplicityValueVM).ExplicitValue.ToString());
                }
                else if (refProperty is DesignDefaultValueVM)
                {
                    Value = refProperty;
                    (OwnerModel as SpaceModel).BackgroundColor = null;
                }

                m_bIgnoreBackgroundColorChanges = false;

            }
        }

        public override void PerformPropertyRemoving()
        {
            // This property cannot be removed, so this always throws.
            throw new Exception("Cannot remove this property.");
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
