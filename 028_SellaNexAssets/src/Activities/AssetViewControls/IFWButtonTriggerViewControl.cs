/*
 * Connects a templated button control to an IFWButtonTriggerViewVM view model by copying the
 * model's flat, radius, outline colour, shadow and background settings onto the template's
 * PART_TriggerButton. When the typed interface changes, handlers come off the old model, the new
 * model's current values are pushed onto the part, and only then are its change handlers attached
 * so that later updates follow. Template parts are looked up, bound to click and press events,
 * unbound and cleared through overrides that each call the base first. Every styling method checks
 * that the part exists and which button type it is, so calls made before the part is found have no
 * effect.
 */
using System;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Events;
using SellaNex.Assets.Activities.AssetViews;
using SellaNex.Controls;
using SellaNex.Controls.Common;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SellaNex.Styles.Strato.Controls;
using SellaNex.Styles.Strato.Interfaces;
using SellaNex.Assets.Attributes;

namespace SellaNex.Assets.Activities.AssetViewControls
{
    /// <summary>
    /// The attribute ties this control to the view model interface it serves, and TemplatePart
    /// declares the named button the template is expected to supply.
    /// </summary>
    [IFWViewControlDefinitionAttribute(InterfaceType = typeof(IFWButtonTriggerViewVM))]
    [TemplatePart(Name = "PART_TriggerButton", Type = typeof(IFWButton))]
    public class IFWButtonTriggerViewControl : IFWAbstractButtonTriggerViewControl<IFWButtonTriggerViewVM>
    {
        /// <summary>
        /// Stays null until GetTemplateParts finds the part, and becomes null again after
        /// ClearTemplateParts, which is why every user of it checks for null.
        /// </summary>
        protected IFWButton m_refPARTTriggerButton;

        #region Asset View VM Handlers

        void OnAssetViewVMShadowChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            ManageShadow(args.NewValue);
        }

        #endregion

        #region Asset View VM Handlers

        void OnAssetViewVMOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            ManageOutlineColor(args.NewValue);
        }

        #endregion

        #region Asset View VM Handlers

        void OnAssetViewVMRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            ManageRadius(args.NewValue);
        }

        #endregion

        #region Asset View VM Handlers

        void OnAssetViewVMFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            ManageFlat(args.NewValue);
        }

        #endregion

        #region Type Interface management
        /// <summary>
        /// The old model is detached before the new one is attached, so a control never reacts to
        /// two models at once.
        /// </summary>
        protected override void OnTypedInterfaceChanged(IFWButtonTriggerViewVM refOldValue, IFWButtonTriggerViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.FlatChanged -= OnAssetViewVMFlatChanged;
                refOldValue.RadiusChanged -= OnAssetViewVMRadiusChanged;
                refOldValue.OutlineColorChanged -= OnAssetViewVMOutlineColorChanged;
                refOldValue.ShadowChanged -= OnAssetViewVMShadowChanged;
            }

            if (refNewValue != null)
            {
                // Current values are applied before subscribing, so the part starts out matching
                // the model instead of waiting for the first change event.
                InitializeTemplatePartsFromAssetViewVM(refNewValue);

                refNewValue.FlatChanged += OnAssetViewVMFlatChanged;
                refNewValue.RadiusChanged += OnAssetViewVMRadiusChanged;
                refNewValue.OutlineColorChanged += OnAssetViewVMOutlineColorChanged;
                refNewValue.ShadowChanged += OnAssetViewVMShadowChanged;
            }
        }

        #endregion

        #region Asset View VM management
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWButtonTriggerViewVM refAssetViewVM)
        {
            base.InitializeTemplatePartsFromAssetViewVM(refAssetViewVM);

            // A null model leaves the part's current styling unchanged.
            if (refAssetViewVM == null)
                return;

            ManageOutlineColor(refAssetViewVM.OutlineColor);
            ManageRadius(refAssetViewVM.Radius);
            ManageShadow(refAssetViewVM.Shadow);
            ManageFlat(refAssetViewVM.Flat);
        }
        #endregion

        #region UI Event Handlers management

        protected override void BindToTemplateParts()
        {
            base.BindToTemplateParts();

			if (m_refPARTTriggerButton != null)
			{
                // Bind and Unbind add and remove the same two handlers, so calling them in pairs
                // keeps each handler attached at most once.
                m_refPARTTriggerButton.Click += OnTriggerButtonClick;
                m_refPARTTriggerButton.IsPressedChanged += OnButtonPressChanged;
			}
        }

        protected override void UnbindFromTemplateParts()
        {
            base.UnbindFromTemplateParts();

			if (m_refPARTTriggerButton != null)
			{
                m_refPARTTriggerButton.Click -= OnTriggerButtonClick;
                m_refPARTTriggerButton.IsPressedChanged -= OnButtonPressChanged;
			}
        }

        #endregion // UI Event Handlers management

        #region Template Parts management

        protected override void GetTemplateParts()
        {
            base.GetTemplateParts();

            // Get part trigger button
            m_refPARTTriggerButton = GetTemplateChild("PART_TriggerButton") as IFWButton;
        }

        protected override void ClearTemplateParts()
        {
            base.ClearTemplateParts();

			// Clear part trigger button
            m_refPARTTriggerButton = null;
        }

        #endregion // Template Parts management

        /// <summary>
        /// The checks run in order: an IFWStratoButton or IFWStratoImageButton takes the colour as
        /// its WidgetColor, and any other button gets a new solid Background brush. For example,
        /// A=255, R=0, G=128, B=0 gives an opaque green in each case.
        /// </summary>
        protected override void ManageBackgroundColor(IFWColor refBackgroundColor)
        {
            if (m_refPARTTriggerButton != null && refBackgroundColor != null)
            {
                if (m_refPARTTriggerButton is IFWStratoButton)
                {
                    (m_refPARTTriggerButton as IFWStratoButton).WidgetColor = System.Windows.Media.Color.FromArgb(refBackgroundColor.A, refBackgroundColor.R, refBackgroundColor.G, refBackgroundColor.B);
                }
                else if (m_refPARTTriggerButton is IFWStratoImageButton)
                {
                    (m_refPARTTriggerButton as IFWStratoImageButton).WidgetColor = System.Windows.Media.Color.FromArgb(refBackgroundColor.A, refBackgroundColor.R, refBackgroundColor.G, refBackgroundColor.B);
                }
                else
                {
                    m_refPARTTriggerButton.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(refBackgroundColor.A, refBackgroundColor.R, refBackgroundColor.G, refBackgroundColor.B));
                }
            }           
        }

        protected void ManageOutlineColor(IFWColor refBorderColor)
        {
            // A null colour leaves the border as it is rather than clearing it.
            if (m_refPARTTriggerButton != null && refBorderColor != null)
            {
                // Strato controls take a plain Color as BorderColor, while any other button needs
                // a SolidColorBrush assigned to BorderBrush.
                if (m_refPARTTriggerButton is IIFWStratoControl)
                {
                    (m_refPARTTriggerButton as IIFWStratoControl).BorderColor = System.Windows.Media.Color.FromArgb(refBorderColor.A, refBorderColor.R, refBorderColor.G, refBorderColor.B);
                }
                else
                {
                    m_refPARTTriggerButton.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(refBorderColor.A, refBorderColor.R, refBorderColor.G, refBorderColor.B));                    
                }
            }
        }

        protected void ManageRadius(double refCornerRadius)
        {
            // Only an IFWStratoButton has a corner radius to set, so on any other button type the
            // value is ignored.
            if (m_refPARTTriggerButton != null && m_refPARTTriggerButton is IFWStratoButton)
            {
                (m_refPARTTriggerButton as IFWStratoButton).CornerRadius = refCornerRadius;
            }
        }

        protected void ManageShadow(Boolean refShowShadow)
        {
            // Shadows exist only on IFWStratoButton, so for any other part type the flag has no
            // effect.
            if (m_refPARTTriggerButton != null && m_refPARTTriggerButton is IFWStratoButton)
            {
                (m_refPARTTriggerButton as IFWStratoButton).IsShadowVisible = refShowShadow;
            }
        }

        /// <summary>
        /// A true Flat hides both volume layers, so the flag is inverted before it reaches
        /// IsVolume1Visible and IsVolume2Visible.
        /// </summary>
        protected void ManageFlat(Boolean refIsFlat)
        {
            // For example, Flat = true sets both volume flags to false, while Flat = false shows
            // both layers.
            if (m_refPARTTriggerButton != null && m_refPARTTriggerButton is IFWStratoButton)
            {
                (m_refPARTTriggerButton as IFWStratoButton).IsVolume1Visible = !refIsFlat;
                (m_refPARTTriggerButton as IFWStratoButton).IsVolume2Visible = !refIsFlat;
            }
        }

        protected override void UpdateIsEnabledButtonState()
        {
            // Mirrors the domain component's Enabled flag onto the button, and when no domain
            // component is set the button keeps whatever enabled state it already had.
            if (m_refPARTTriggerButton != null && (this.DomainComponent != null))
            {
                m_refPARTTriggerButton.IsEnabled = this.DomainComponent.Enabled;
            }
        }
    }
}
