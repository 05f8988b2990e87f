using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Helpers;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Implementation of a property editor for a property that referenced a font or typeface
    /// </summary>
    public class FontPropertyEditor : DefaultPropertyEditor, IFontEditor
    {
        #region Public API

        /// <summary>
        /// Gets a list of available fonts
        /// </summary>
        public List<IFWFontInfo> AvailableFonts { get { return IFWFontHelper.AvailableFonts; } }

        /// <summary>
        /// Gets or sets the currently selected font
        /// </summary>
        public IFWFontInfo SelectedFont
        {
            get { return m_refSelectedFont; }
            set
            {
                IFWFontInfo refOldValue = m_refSelectedFont;
                if (ValidateSelectedFontChange(refOldValue, value))
                {
                    m_refSelectedFont = value;
                    HandleSelectedFontChanged(refOldValue, m_refSelectedFont);
                    NotifyPropertyChanged("SelectedFont");
                    RaiseSelectedFontChanged(refOldValue, m_refSelectedFont);
                }
            }
        }

        /// <summary>
        /// Event occured when the 'SelectedFont' property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWFontInfo> SelectedFontChanged;

        /// <summary>
        /// Raise the 'SelectedFontChanged' event
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseSelectedFontChanged(IFWFontInfo refOldValue, IFWFontInfo refNewValue)
        {
            if (SelectedFontChanged != null)
            {
                SelectedFontChanged(this,
                    new IFWPropertyChangedEventArgs<IFWFontInfo>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Invoked when user attempts to change the 'SelectedFont' property
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refRequestedValue">The value from user interface</param>
        /// <returns>True if operation allowed, false otherwise</returns>
        protected virtual bool ValidateSelectedFontChange(IFWFontInfo refOldValue, IFWFontInfo refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Invoked when the 'SelectedFont' property has changed
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected virtual void HandleSelectedFontChanged(IFWFontInfo refOldValue, IFWFontInfo refNewValue)
        {
            // Set while this editor itself is writing the value or syncing from it, so a typeface
            // change caused by that sync does not re-pick a default typeface.
            if (m_bIgnoreEditionValueChangedForFont)
            {
                return;
            }
            // Only replaces a typeface that belongs to another font; with no typeface selected
            // yet, the font changes alone and no value is written.
            if (refNewValue != null && SelectedTypeface != null && SelectedTypeface.Font != refNewValue)
            {
                // Assigning the typeface writes the property value and sets SelectedFont back to
                // the same font, which the equality check then stops.
                SelectedTypeface = refNewValue.GetDefaultTypeface();
            }
        }

        /// <summary>
        /// Gets or sets the currently selected typeface
        /// </summary>
        public IFWTypeface SelectedTypeface
        {
            get { return m_refSelectedTypeface; }
            set
            {
                IFWTypeface refOldValue = m_refSelectedTypeface;
                if (ValidateSelectedTypefaceChange(refOldValue, value))
                {
                    m_refSelectedTypeface = value;
                    HandleSelectedTypefaceChanged(refOldValue, m_refSelectedTypeface);
                    NotifyPropertyChanged("SelectedTypeface");
                    RaiseSelectedTypefaceChanged(refOldValue, m_refSelectedTypeface);
                }
            }
        }

        /// <summary>
        /// Event occured when the 'SelectedTypeface' property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWTypeface> SelectedTypefaceChanged;

        /// <summary>
        /// Raise the 'SelectedTypefaceChanged' event
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseSelectedTypefaceChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
        {
            if (SelectedTypefaceChanged != null)
            {
                SelectedTypefaceChanged(this,
                    new IFWPropertyChangedEventArgs<IFWTypeface>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Invoked when user attempts to change the 'SelectedTypeface' property
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refRequestedValue">The value from user interface</param>
        /// <returns>True if operation allowed, false otherwise</returns>
        protected virtual bool ValidateSelectedTypefaceChange(IFWTypeface refOldValue, IFWTypeface refRequestedValue)
        {
            // Null is rejected, so the typeface can never be cleared once set, and the value stays
            // a real typeface.
            return refOldValue != refRequestedValue && refRequestedValue != null;
        }

        /// <summary>
        /// Invoked when the 'SelectedTypeface' property has changed
        /// </summary>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected virtual void HandleSelectedTypefaceChanged(IFWTypeface refOldValue, IFWTypeface refNewValue)
        {
            if (refNewValue != null)
            {
                if (!m_bIgnoreEditionValueChangedForFont && DesignNamedValue != null)
                {
                    object refCurDesignValue = null;
                    // Only an explicit value carries a typeface to compare against; other value
                    // kinds leave the current value null, which forces a write.
                    if (DesignNamedValue.Value != null && DesignNamedValue.Value is DesignExplicityValueVM)
                    {
                        refCurDesignValue = (DesignNamedValue.Value as DesignExplicityValueVM).ExplicitValue;
                    }

                    // A bound value is never overwritten by picking a typeface, so the binding
                    // survives.
                    if (DesignNamedValue.Value == null ||
                        !(DesignNamedValue.Value is DesignBindingValueVM))
                    {
                        // Skips the write and the undo entry when the stored value already equals
                        // the new typeface.
                        if (refCurDesignValue == null || !refCurDesignValue.Equals(refNewValue))
                        {
                            UndoHelper.TryStartActionRecording(ServicesLocator, "Set font property in editor");
                            // Blocks HandleEditionValueChanged from feeding this same value back
                            // into SelectedTypeface while it is being stored.
                            m_bIgnoreEditionValueChangedForFont = true;
                            DesignExplicityValueVM refValue = new DesignExplicityValueVM(refNewValue);
                            DesignNamedValue.SetValue(refValue);
                            m_bIgnoreEditionValueChangedForFont = false;
                            // Stopping must follow the write so the single SetValue lands in one
                            // undo step; an exception in SetValue leaves the flag set and
                            // recording open.
                            UndoHelper.TryStopActionRecording(ServicesLocator);
                        }
                    }
                }
                // Keeps the font in step with the typeface even when no value was written.
                SelectedFont = refNewValue.Font;
            }
        }
        #endregion

        #region Members
        /// <summary>
        /// The member variable for the 'SelectedFont' property
        /// </summary>
        protected IFWFontInfo m_refSelectedFont = null;

        /// <summary>
        /// The member variable for the 'SelectedTypeface' property
        /// </summary>
        protected IFWTypeface m_refSelectedTypeface = null;

        /// <summary>
        /// Re-entrancy guard shared by the font, typeface and edition-value paths.
        /// </summary>
        bool m_bIgnoreEditionValueChangedForFont = false;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the 'FontPropertyEditor' class
        /// </summary>
        public FontPropertyEditor()
        { }

        /// <summary>
        /// Initializes a new instance of the 'FontPropertyEditor' class
        /// </summary>
        /// <param name="refServicesLocator">Services locator</param>
        /// <param name="refProperty">The property to edit</param>
        public FontPropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty)
            : base(refServicesLocator, refProperty)
        { }
        #endregion

        #region DesignValueEditorVM members
        /// <inheritdoc />
        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            // Base handling runs first; then a non-null value from outside is mirrored into the
            // typeface without writing it back.
            base.HandleEditionValueChanged(refOldValue, refNewValue);
            if (!m_bIgnoreEditionValueChangedForFont && refNewValue != null)
            {
                m_bIgnoreEditionValueChangedForFont = true;
                // A value that is not a typeface becomes null here and is refused by the typeface
                // check, so the selection is kept.
                SelectedTypeface = refNewValue as IFWTypeface;
                m_bIgnoreEditionValueChangedForFont = false;
            }
        }

        /// <inheritdoc />
        override public void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
