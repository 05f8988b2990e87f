#region Using

using System.ComponentModel.Composition;

using SellaNex.Assets.Inputs.Families;
using SellaNex.Assets.Inputs.Variations;
using SellaNex.Common;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Dynamic;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Inputs.Attributes;
#endregion

namespace SellaNex.Assets.Inputs.InputViews
{
    public abstract class IFWAbstractKeyboardViewVM : IFWInputVisualViewVM, IIFWInputControlKeyboardFamily, IIFWLocalizedKeyboardViewVM
    {
        #region Public members
        /// <summary>
        /// Language of the keyboard.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the language for the keyboard",
                DisplayedName = " ",
                Category = " ",
                IsBrowsable = false)]
        public IFWKeyboardLanguage KeyboardLanguage
        {
            get
            {
                return m_refKeyboardLanguage;
            }

            set
            {
                // The old value is kept so validation, the handler and the event all receive it.
                IFWKeyboardLanguage refOldValue = m_refKeyboardLanguage;
                // By default only a different language passes validation, so setting the current
                // language does nothing and raises no notifications.
                if (ValidateKeyboardLanguageChange(refOldValue, value))
                {
                    m_refKeyboardLanguage = value;
                    // Subclasses react in HandleKeyboardLanguageChanged before PropertyChanged and
                    // KeyboardLanguageChanged fire, so listeners observe the state after that
                    // reaction.
                    HandleKeyboardLanguageChanged(refOldValue, m_refKeyboardLanguage);
                    NotifyPropertyChanged("KeyboardLanguage");
                    RaiseKeyboardLanguageChanged(refOldValue, m_refKeyboardLanguage);
                }
            }
        }

        /// <summary>
        /// Language of the keyboard.
        /// </summary>
        protected IFWKeyboardLanguage m_refKeyboardLanguage;

        /// <summary>
        /// Event raised when value of Keyboard Language changed.
        /// </summary>
        /// <param name="refOldValue"> Old Keyboard Language value. </param>
        /// <param name="refRequestedValue"> Requested keyboard language value. </param>
        public event IFWPropertyChangedEventHandler<IFWKeyboardLanguage> KeyboardLanguageChanged;

        /// <summary>
        /// Raise the Keyboard Language Change event.
        /// </summary>
        /// <param name="refOldValue"> Old Keyboard Language value. </param>
        /// <param name="refNewValue"> New Keyboard Language value. </param>
        protected void RaiseKeyboardLanguageChanged(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refNewValue)
        {
            // Check if Keyboard Language change event is bound.
            if (KeyboardLanguageChanged != null)
            {
                // Raise Keyboard Language change event.
                KeyboardLanguageChanged(this, new IFWPropertyChangedEventArgs<IFWKeyboardLanguage>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region Validation Methods
        /// <summary>
        /// Validate a requested change in the keyboard language.
        /// </summary>
        /// <param name="refOldValue"> Old keyboard language.</param>
        /// <param name="refRequestedValue">   Requested keyboard language. </param>
        /// <returns> True if change is to be incorporated. False, otherwise.</returns>
        protected virtual bool ValidateKeyboardLanguageChange(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refRequestedValue)
        {
            // Reference or operator inequality decides; overriding this can block a change, or
            // allow re-applying an equal value.
            return (refOldValue != refRequestedValue);
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Handle a change in the keyboard language.
        /// </summary>
        /// <param name="refOldValue"> Old keyboard language value.</param>
        /// <param name="refNewValue">   New keyboard language value. </param>
        protected virtual void HandleKeyboardLanguageChanged(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refNewValue)
        {
        }
        #endregion
    }
}
