/*
 * Container view model in the default variation of the effects stack container family, holding one
 * editable string, EffectsDefinition. Setting that string runs a fixed sequence. The validate hook
 * decides whether to accept the value, then the field is stored and the handle hook runs. After
 * that the generic property-changed notification is sent, and last the typed
 * EffectsDefinitionChanged event fires with the old and new values. Subclasses can override the
 * two hooks to refuse changes or react to them.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.Variations;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.CollectionViews.EffectsStack
{
    [IFWComposer(DisplayedName = "Default", IsBrowsable = true)]
    [IFWContainerDefinition(Name = "Asset grid container", Variation = typeof(IIFWDefaultContainerVariation), Family = typeof(IIFWEffectsStackContainerFamily))]
    public class IFWEffectsStackContainerVM : IFWContainerVM, IIFWEffectsStackContainerFamily, IIFWDefaultContainerVariation
    {
        //--------------------------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------------------------

        #region EffectsDefinition (IFWEffectsStackContainer)

        protected string m_refEffectsDefinition;

        [IFWEditable(true)]
        [System.ComponentModel.Browsable(true)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Effects definition", IsBrowsable = true)]
        [IFWShowHeaderAttribute(true)]
        public virtual string EffectsDefinition
        {
            get
            {
                return this.m_refEffectsDefinition;
            }
            set
            {
                string refOldValue = this.m_refEffectsDefinition;

                // With the default validation only a differing value passes, so assigning the same
                // string again raises no notification; strings compare by value, so setting null
                // when the field is already null is also ignored.
                if (this.ValidateEffectsDefinitionChange(refOldValue, value))
                {
                    this.m_refEffectsDefinition = value;
                    // The hook runs before either notification, so an override sees the new value
                    // already stored and can adjust state before any listener is told.
                    this.HandleEffectsDefinitionChanged(refOldValue, this.m_refEffectsDefinition);
                    NotifyPropertyChanged("EffectsDefinition");
                    RaiseEffectsDefinitionChanged(refOldValue, m_refEffectsDefinition);
                }
            }
        }

        public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string> EffectsDefinitionChanged;

        protected void RaiseEffectsDefinitionChanged(string refOldValue, string refNewValue)
        {
            // With no subscribers nothing is raised.
            if (this.EffectsDefinitionChanged != null)
            {
                // Listeners receive the previous value and the value that was actually stored.
                EffectsDefinitionChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty by default; it exists as an override point for subclasses.
        /// </summary>
        protected virtual void HandleEffectsDefinitionChanged(string refOldValue, string refNewValue)
        {
        }

        protected virtual bool ValidateEffectsDefinitionChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion
    }
}
