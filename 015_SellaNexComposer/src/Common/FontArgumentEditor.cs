/*
 * Keeps the edited argument value, a selected typeface and that typeface's font in step, in both
 * directions. A new edition value is converted to an IFWTypeface and becomes SelectedTypeface.
 * Setting SelectedTypeface writes it back as the edition value and sets SelectedFont to its font.
 * Choosing a different font replaces the typeface with that font's default typeface. Each setter
 * stores its field before running its handler, so when a handler chain sets the same value again,
 * the validator rejects it and the chain stops.
 */
using System;
using System.Collections.Generic;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Common;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common
{
    public class FontArgumentEditor : DefaultActionArgumentEditor, IFontEditor
    {
        protected IFWFontInfo m_refSelectedFont = null;
        public event IFWPropertyChangedEventHandler<IFWFontInfo> SelectedFontChanged;
        public List<IFWFontInfo> AvailableFonts { get { return IFWFontHelper.AvailableFonts; } }
        public IFWFontInfo SelectedFont
        {
            get
            {
                return this.m_refSelectedFont;
            }
            set
            {
                // Order matters: the field is stored first, then the handler runs, then listeners
                // are notified and the typed event fires with the old and new values.
                var refOldValue = this.m_refSelectedFont;
                if (ValidateSelectedFontChange(refOldValue, value))
                {
                    this.m_refSelectedFont = value;
                    HandleSelectedFontChanged(refOldValue, this.m_refSelectedFont);
                    NotifyPropertyChanged("SelectedFont");
                    RaiseSelectedFontChanged(refOldValue, this.m_refSelectedFont);
                }
            }
        }

        protected void RaiseSelectedFontChanged(IFWFontInfo refOldValue, IFWFontInfo refNewValue)
        {
            if(SelectedFontChanged != null)
                SelectedFontChanged(this, new IFWPropertyChangedEventArgs<IFWFontInfo>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Only a different reference counts as a change, so assigning the current font again is a
        /// no-op.
        /// </summary>
        protected virtual Boolean ValidateSelectedFontChange(IFWFontInfo refOldValue, IFWFontInfo refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleSelectedFontChanged(IFWFontInfo refOldValue, IFWFontInfo refNewValue)
        {
            // While the inherited ignore flag is set, font changes coming from a typeface update
            // do not pick a replacement typeface.
            if (m_bIgnoreEditionValueChanges)
                return;

            // With no typeface selected yet, picking a font selects no typeface. Example: typeface
            // T of font F is selected and the user picks font G, so the default typeface of G
            // replaces T, and that setter then sets SelectedFont to G again, which is rejected as
            // unchanged.
            if(refNewValue != null && SelectedTypeface != null && SelectedTypeface.Font != refNewValue)
                SelectedTypeface = refNewValue.GetDefaultTypeface();
        }

        protected IFWTypeface m_refSelectedTypeface = null;
        public event IFWPropertyChangedEventHandler<IFWTypeface> SelectedTypefaceChanged;
        public IFWTypeface SelectedTypeface
        {
            get
            {
                return this.m_refSelectedTypeface;
            }
            set
            {
                var refOldValue = this.m_refSelectedTypeface;
                if (ValidateSelectedTypefaceChange(refOldValue, value))
                {
                    this.m_refSelectedTypeface = value;
                    HandleSelectedTypefaceChanged(refOldValue, this.m_refSelectedTypeface);
                    NotifyPropertyChanged("SelectedTypeface");
                    RaiseSelectedTypefaceChanged(refOldValue, this.m_refSelectedTypeface);
                }
            }
        }

        protected void RaiseSelectedTypefaceChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
        {
            if (SelectedTypefaceChanged != null)
                SelectedTypefaceChanged(this, new IFWPropertyChangedEventArgs<IFWTypeface>(refOldValue, refNewValue));
        }

        protected virtual Boolean ValidateSelectedTypefaceChange(IFWTypeface refOldValue, IFWTypeface refRequestedValue)
        {
            // A null typeface is refused, so SelectedTypeface never goes from a value back to null
            // through this setter.
            return refOldValue != refRequestedValue && refRequestedValue != null;
        }

        protected virtual void HandleSelectedTypefaceChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
        {
            if (refNewValue != null)
            {
                if (!m_bIgnoreEditionValueChanges)
                    EditionValue = refNewValue;
                // Keeps the font list selection matching the typeface; if the font is unchanged
                // the font setter rejects it and nothing further happens.
                SelectedFont = refNewValue.Font;
            }
        }

        public FontArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument) : base(refServicesLocator, refDesignActionArgument)
        {
            
        }

        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            base.HandleEditionValueChanged(refOldValue, refNewValue);

            // A null edition value leaves the current selection untouched; a value the conversion
            // cannot turn into an IFWTypeface yields null, which the typeface validator rejects.
            if (refNewValue != null)
                SelectedTypeface = IFWReflection.ConvertToType(typeof(IFWTypeface), refNewValue) as IFWTypeface;
        }
    }
}
