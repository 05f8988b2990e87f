/*
 * Holds the view model for an asset view whose class attributes tie the name HTML5Greybox to the
 * IIFWHTML5GreyboxContract contract, and exposes one string property, InstructionText. A write to
 * InstructionText passes ValidateInstructionTextChange, stores the value and calls the
 * HandleInstructionTextChanged hook. It then calls NotifyPropertyChanged with the property name
 * and raises the typed InstructionTextChanged event, which carries the old and new text. Derived
 * classes can override the two virtual methods to veto a change or react to it.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;


using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Attributes;

using SellaNex.Assets.Medias.Contracts;

namespace SellaNex.Assets.Medias.AssetViews
{
    [IFWComposerAttribute(DisplayedName = "Default", IsBrowsable = true)]
    [IFWAssetViewDefinition(Name = "HTML5Greybox", ContractType = typeof(IIFWHTML5GreyboxContract))]
    public class IFWHTML5GreyboxViewVM : IFWAssetViewVM<IIFWHTML5GreyboxContract>
    {
        #region Private members

        /// <summary>
        /// The field starts with a fixed guidance sentence, so the property is non-null until a
        /// caller assigns null.
        /// </summary>
        protected string m_refInstructionText = "Use the HTML Content property to add your own HTML. Test your work using Player for iPad or Player for Android.";
        #endregion

        #region IIFWHTML5GreyboxVMContract implementation
        /// <summary>
        /// The composer attribute sets IsBrowsable to false here, while the class-level attribute
        /// sets it to true. The property is still marked as a view-model interface property.
        /// </summary>
        [IFWComposerAttribute(Category = "Guidance", Description = "Indicates the instruction text", DisplayedName = "Instruction text", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public String InstructionText
        {
            get { return m_refInstructionText; }

            set
            {
                String refOldValue = m_refInstructionText;
                // String != compares content, so assigning equal text is dropped without a
                // notification or event. For example, null to null or "a" to "a" is skipped, while
                // "a" to "b" runs all four steps.
                if (ValidateInstructionTextChange(refOldValue, value))
                {
                    m_refInstructionText = value;
                    // The hook runs after the field is written and before both notifications, so
                    // an override already sees the new text and acts before any listener.
                    HandleInstructionTextChanged(refOldValue, m_refInstructionText);
                    NotifyPropertyChanged("InstructionText");
                    RaiseInstructionTextChanged(refOldValue, m_refInstructionText);
                }
            }
        }
        /// <inheritdoc/>
        public event IFWPropertyChangedEventHandler<String> InstructionTextChanged;

        /// <inheritdoc />
        protected void RaiseInstructionTextChanged(String refOldValue, String refNewValue)
        {
            if (InstructionTextChanged != null)
            {
                InstructionTextChanged(this, new IFWPropertyChangedEventArgs<String>(refOldValue, refNewValue));
            }
        }

        /// <inheritdoc />
        protected virtual bool ValidateInstructionTextChange(String refOldValue, String refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <inheritdoc />
        protected virtual void HandleInstructionTextChanged(String refOldValue, String refNewValue)
        {
            // Nothing to do in base implementation
        }
        #endregion
    }
}
