/*
 * Shows the text of a text contract in a templated TextBlock and mirrors the view model's font,
 * colour, size, weight, style, underline, wrapping and alignment onto it. Two sources feed it: the
 * domain component supplies the text through TextChanged, and the typed view model supplies every
 * formatting value through one change event per property. When either source is replaced, handlers
 * move from the old object to the new one, and the current values are pushed at once. Each Manage
 * method writes a single TextBlock property and does nothing while the template part is missing.
 * Change handlers marshal their Manage call to the UI thread.
 */
using System;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.ViewControls;
using SellaNex.Common;
using SellaNex.Converters;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SellaNex.Assets.Medias.AssetViewControls
{
    [TemplatePart(Name = "PART_Text", Type = typeof(TextBlock))]
    [IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultTextViewVM))]
    public class IFWDefaultTextViewControl : IFWAbstractAssetViewControl<IFWDefaultTextViewVM, IIFWTextContract>
    {
        #region Fields

        /// <summary>
        /// Converter that turns the view model's IFWColor into the brush assigned to Foreground;
        /// Dispose sets it to null.
        /// </summary>
        protected IFWColorToSolidColorBrush m_refColorToSolidColorBrushConverter = new IFWColorToSolidColorBrush();

        /// <summary>
        /// The TextBlock found as PART_Text; it stays null until GetTemplateParts runs and after
        /// ClearTemplateParts, so every Manage method checks it first.
        /// </summary>
        protected TextBlock m_refPARTText;

        #endregion

        #region Constructors and Destructors

        static IFWDefaultTextViewControl()
        {
            // Points the default style key at this type, so the theme style that supplies
            // PART_Text is the one applied.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(IFWDefaultTextViewControl),
                    new FrameworkPropertyMetadata(typeof(IFWDefaultTextViewControl)));
        }

        public IFWDefaultTextViewControl()
        {
            // The snapshot settings keep text at its natural size, anchored at the top-left,
            // rather than stretched to fill the area.
            SnapshotStretchMode = Stretch.None;
            SnapshotAlignmentX = AlignmentX.Left;
            SnapshotAlignmentY = AlignmentY.Top;
        }

        #endregion

        #region Methods

        protected override void OnDomainComponentChanged(IIFWTextContract refOldValue, IIFWTextContract refNewValue)
        {
            // The old component is unsubscribed before the base switch, so a replaced component
            // can no longer push its text into this control.
            if (refOldValue != null)
            {
                refOldValue.TextChanged -= OnDomainComponentTextChanged;
            }

            base.OnDomainComponentChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.TextChanged += OnDomainComponentTextChanged;

                // It is fundamental that ManageText be in OnDomainComponentChanged,
                // and not in OnTypedInterfaceChanged. This is to solve the issue
                // of a textboxcontrol that's not visible while the VM's Text changes.
                // Without it, the initial text in the textbox will remain untill the VM's
                // text changes once more.
                ManageText(refNewValue);
            }
        }
        /// <summary>
        /// The base runs first, then all eight formatting handlers move from the old view model to
        /// the new one; every value is then pushed at once, because the events only report later
        /// changes.
        /// </summary>
        protected override void OnTypedInterfaceChanged(IFWDefaultTextViewVM refOldValue, IFWDefaultTextViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.FontChanged -= OnAssetViewVMFontTypefaceChanged;
                refOldValue.ResultingFontStyleChanged -= OnAssetViewVMResultingFontStyleChanged;
                refOldValue.ResultingFontWeightChanged -= OnAssetViewVMResultingFontWeightChanged;
                refOldValue.FontColorChanged -= OnAssetViewVMFontColorChanged;
                refOldValue.FontSizeChanged -= OnAssetViewVMFontSizeChanged;
                refOldValue.LineWrapChanged -= OnAssetViewVMLineWrapChanged;
                refOldValue.UnderlineChanged -= OnAssetViewVMUnderlineChanged;
                refOldValue.AlignmentChanged -= OnAssetViewVMAlignmentChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.FontChanged += OnAssetViewVMFontTypefaceChanged;
                refNewValue.ResultingFontStyleChanged += OnAssetViewVMResultingFontStyleChanged;
                refNewValue.ResultingFontWeightChanged += OnAssetViewVMResultingFontWeightChanged;
                refNewValue.FontColorChanged += OnAssetViewVMFontColorChanged;
                refNewValue.FontSizeChanged += OnAssetViewVMFontSizeChanged;
                refNewValue.LineWrapChanged += OnAssetViewVMLineWrapChanged;
                refNewValue.UnderlineChanged += OnAssetViewVMUnderlineChanged;
                refNewValue.AlignmentChanged += OnAssetViewVMAlignmentChanged;

                // This applies all current values in one pass, including the text of the new view
                // model's DomainComponent and its alignment.
                InitializeTemplatePartsFromAssetViewVM(refNewValue);
            }
        }


        protected override void InitializeTemplatePartsFromAssetViewVM(IFWDefaultTextViewVM refAssetViewVM)
        {
            // A null view model leaves the TextBlock with its last applied formatting.
            if (refAssetViewVM == null)
            {
                return;
            }

            ManageFontColor(refAssetViewVM.FontColor);
            ManageFontSize(refAssetViewVM.FontSize);
            ManageFontTypeface(refAssetViewVM.Font);
            ManageFontWeight(refAssetViewVM.ResultingFontWeight);
            ManageFontStyle(refAssetViewVM.ResultingFontStyle);
            ManageUnderline(refAssetViewVM.Underline);
            ManageLineWrap(refAssetViewVM.LineWrap);
            ManageText(refAssetViewVM.DomainComponent);
            ManageAlignment(refAssetViewVM.Alignment);
        }

        /// <summary>
        /// No template part events need handlers here; values are pushed into the TextBlock
        /// directly.
        /// </summary>
        protected override void BindToTemplateParts()
        {
        }

        protected override void UnbindFromTemplateParts()
        {
        }

        protected override void GetTemplateParts()
        {
            // The "as" cast leaves the field null when the part is missing or is not a TextBlock,
            // and the Manage methods then do nothing.
            m_refPARTText = GetTemplateChild("PART_Text") as TextBlock;
        }
        protected override void ClearTemplateParts()
        {
            m_refPARTText = null;
        }

        protected void OnDomainComponentTextChanged(object sender, IFWTreeEventArgs e)
        {
            // This event must be dispatched to the UI thread.
            this.InvokeOnUIThread(() =>
            {
                // This reads the control's current DomainComponent instead of the sender, so the
                // text always comes from the component now attached.
                ManageText(DomainComponent);
            });
        }

        private void OnAssetViewVMFontTypefaceChanged(object sender, IFWPropertyChangedEventArgs<IFWTypeface> e)
        {
            // This event must be dispatched to the UI thread.
            this.InvokeOnUIThread(() =>
            {   
                // The event's NewValue is passed as it arrives; a null typeface, or one without a
                // Font, is ignored by ManageFontTypeface.
                ManageFontTypeface(e.NewValue);
            });
        }


        protected void OnAssetViewVMResultingFontWeightChanged(object sender, IFWPropertyChangedEventArgs<FontWeight> e)
        {
            // This event must be dispatched to the UI thread.
            this.InvokeOnUIThread(() =>
            {
                ManageFontWeight(e.NewValue);
            });
        }

        protected void OnAssetViewVMResultingFontStyleChanged(object sender, IFWPropertyChangedEventArgs<FontStyle> e)
        {
            // This event must be dispatched to the UI thread.
            this.InvokeOnUIThread(() =>
            {
                ManageFontStyle(e.NewValue);
            });
        }

        protected void OnAssetViewVMFontColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> e)
        {
            // This event must be dispatched to the UI thread.
            this.InvokeOnUIThread(() =>
            {
                ManageFontColor(e.NewValue);
            });
        }

        protected void OnAssetViewVMFontSizeChanged(object sender, IFWPropertyChangedEventArgs<int> e)
        {
            // This event must be dispatched to the UI thread.
            this.InvokeOnUIThread(() =>
            {
                // The int from the event widens to the double ManageFontSize takes; for example,
                // 12 becomes 12.0.
                ManageFontSize(e.NewValue);
            });
        }

        protected void OnAssetViewVMLineWrapChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            // This event must be dispatched to the UI thread.
            this.InvokeOnUIThread(() =>
            {
                ManageLineWrap(e.NewValue);
            });
        }

        protected void OnAssetViewVMUnderlineChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            // This event must be dispatched to the UI thread.
            this.InvokeOnUIThread(() =>
            {
                ManageUnderline(e.NewValue);
            });
        }

        protected void OnAssetViewVMAlignmentChanged(object sender, IFWPropertyChangedEventArgs<IFWTextAlignment> e)
        {
            // This event must be dispatched to the UI thread.
            this.InvokeOnUIThread(() =>
            {
                ManageAlignment(e.NewValue);
            });
        }

        protected void ManageFontColor(IFWColor refFontColor)
        {
            if (m_refPARTText != null)
            {
                // The converter is called with no target type, parameter or culture, and its
                // result is cast to SolidColorBrush before it is assigned.
                m_refPARTText.Foreground = (SolidColorBrush)m_refColorToSolidColorBrushConverter.Convert(refFontColor, null, null, null);
            }
        }

        protected void ManageFontSize(double dFontSize)
        {
            if (m_refPARTText != null)
            {
                m_refPARTText.FontSize = dFontSize;
            }
        }

        protected void ManageFontTypeface(IFWTypeface typeface)
        {
            // Family and stretch change only when the typeface and its Font are both present;
            // otherwise the TextBlock keeps its previous family and stretch.
            if (null != m_refPARTText && null != typeface && null != typeface.Font)
            {
                m_refPARTText.FontFamily = typeface.Font.FontFamily;
                m_refPARTText.FontStretch = typeface.Stretch;
            }
        }
        
        protected void ManageFontWeight(FontWeight weight)
        {
            if (m_refPARTText != null)
            {
                // Weight and style come from the view model's separate Resulting properties, not
                // from the typeface.
                m_refPARTText.FontWeight = weight;
            }
        }

        protected void ManageFontStyle(FontStyle style)
        {
            if (m_refPARTText != null)
            {
                m_refPARTText.FontStyle = style;
            }
        }

        protected void ManageUnderline(bool bIsUnderline)
        {
            if (m_refPARTText != null)
            {
                // Null clears every decoration, so turning underline off also removes any other
                // decoration on the TextBlock.
                m_refPARTText.TextDecorations = bIsUnderline ? TextDecorations.Underline : null;
            }
        }
        protected void ManageLineWrap(bool bIsLineWrap)
        {
            if (m_refPARTText != null)
            {
                // True maps to Wrap and false to NoWrap; no other wrapping mode is used.
                m_refPARTText.TextWrapping = bIsLineWrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
            }
        }
  
        protected void ManageText(IIFWTextContract refTextContract)
        {
            // A null contract leaves the text that was last shown.
            if ((null != m_refPARTText) && (null != refTextContract))
            {
                m_refPARTText.Text = refTextContract.Text;
            }
        }

        protected void ManageAlignment(IFWTextAlignment eAlignment)
        {
            if (m_refPARTText != null)
            {
                // Each of the four IFWTextAlignment values maps to the TextAlignment of the same
                // name; any other value leaves the current alignment unchanged.
                if (eAlignment == IFWTextAlignment.Left)
                {
                    m_refPARTText.TextAlignment = TextAlignment.Left;
                }
                else if (eAlignment == IFWTextAlignment.Center)
                {
                    m_refPARTText.TextAlignment = TextAlignment.Center;
                }
                else if (eAlignment == IFWTextAlignment.Right)
                {
                    m_refPARTText.TextAlignment = TextAlignment.Right;
                }
                else if (eAlignment == IFWTextAlignment.Justify)
                {
                    m_refPARTText.TextAlignment = TextAlignment.Justify;
                }
            }
        }

        public override void Dispose()
        {
            // The converter is dropped before the base cleanup runs.
            m_refColorToSolidColorBrushConverter = null;

            base.Dispose();
        }

        #endregion
    }
}
