namespace SellaNex.Assets.Activities.AssetViewControls
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using SellaNex.Assets.Activities.Contracts;
    using SellaNex.Assets.Activities.AssetViews;
    using SellaNex.Common;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.Assets.AssetViews;
    using SellaNex.Assets.ViewControls;
    using SellaNex.Controls.Common.Primitives;
    using SellaNex.Helpers;
    using SellaNex.Converters;

    /// <summary>
    /// Represents the base IFWToggleButton view control using WPF technology.
    /// </summary>
    /// <typeparam name="T">A type implementing IIFWAbstractToggleButtonTriggerViewVM.</typeparam>
    [TemplatePart(Name = "PART_ToggleButton", Type = typeof(IFWToggleButton))]
    [TemplatePart(Name = "PART_ContentTextBlock", Type = typeof(TextBlock))]
    public class IFWAbstractToggleButtonTriggerViewControl<T> : 
        IFWAbstractAssetViewControl<T, IIFWToggleTriggerContract>
        where T : IFWAbstractToggleButtonTriggerViewVM
    {
        #region Fields

        /// <summary>
        /// This is set to true when button is clicked by a user.
        /// </summary>
        protected bool m_refUserClick = false;

        /// <summary>
        /// The text element.
        /// </summary>
        protected TextBlock m_refPARTText;

        /// <summary>
        /// The toggle button.
        /// </summary>
        protected IFWToggleButton m_refPARTToggleButton;

        /// <summary>
        /// Converts the background color.
        /// </summary>
        protected IFWColorToSolidColorBrush m_refColorToSolidColorBrushConverter = new IFWColorToSolidColorBrush();

        #endregion  // Fields

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this instance has interactivity.
        /// </summary>
        public bool IsInteractivityEnabled
        {
            get { return (bool)GetValue(IsInteractivityEnabledProperty); }
        }

        /// <summary>
        /// The button takes input unless its container keeps all input for itself.
        /// </summary>
        private void UpdateManipulation(T refAssetViewVM)
        {
            if (refAssetViewVM != null)
                SetIsInteractivityEnabled(refAssetViewVM.ContainerContentRelation != SellaNex.Assets.Containers.ContainerContentRelations.ContainerExclusive);
        }

        /// <summary>
        /// Sets the value of the <see cref="IsInteractivityEnabled"/> property.
        /// </summary>
        /// <param name="value">The new value.</param>
        protected void SetIsInteractivityEnabled(bool value)
        {
            // Writes go through the private key because IsInteractivityEnabled is a read-only
            // dependency property. Its default is true, so the Manipulable state applies until a
            // subclass changes it.
            SetValue(IsInteractivityEnabledPropertyKey, value);
        }

        #endregion Properties

        #region DependencyProperties registration

        /// <summary>
        /// Defines the <see cref="IFWAbstractToggleButtonTriggerViewControl{T}.IsInteractivityEnabled"/> DependencyProperty key.
        /// </summary>
        private static readonly DependencyPropertyKey IsInteractivityEnabledPropertyKey
            = DependencyProperty.RegisterReadOnly(
                "IsInteractivityEnabled",
                typeof(bool),
                typeof(IFWAbstractToggleButtonTriggerViewControl<T>),
                new FrameworkPropertyMetadata(true, OnIsInteractivityEnabledChanged));

        /// <summary>
        /// Defines the <see cref="IFWAbstractToggleButtonTriggerViewControl{T}.IsInteractivityEnabled"/> DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsInteractivityEnabledProperty = IsInteractivityEnabledPropertyKey.DependencyProperty;

        #endregion  // DependencyProperties registration

        #region EventHandleres

        /// <summary>
        /// Called when the <see cref="IFWAbstractToggleButtonTriggerViewControl{T}.IsInteractivityEnabled"/> property changes.
        /// </summary>
        /// <param name="d">The object on which the property was changed.</param>
        /// <param name="e">The instance containing the property changed data.</param>
        private static void OnIsInteractivityEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast is valid because the property is registered with this class as its owner
            // type.
            var targetObj = (IFWAbstractToggleButtonTriggerViewControl<T>)d;
            bool oldValue = (bool)e.OldValue;
            // The new value is read back from the property rather than taken from e.NewValue, so
            // it reflects the effective value at the moment the callback runs.
            bool newValue = targetObj.IsInteractivityEnabled;
            targetObj.OnIsInteractivityEnabledChanged(oldValue, newValue);
        }

        /// <summary>
        /// Called when the <see cref="IsInteractivityEnabled"/> property changes.
        /// </summary>
        /// <param name="oldIsInteractivityEnabled">The original value.</param>
        /// <param name="newIsInteractivityEnabled">The new value.</param>
        protected virtual void OnIsInteractivityEnabledChanged(bool oldIsInteractivityEnabled, bool newIsInteractivityEnabled)
        {
            // The visual state is switched without a transition, because UpdateVisualStates passes
            // false for useTransitions.
            UpdateVisualStates();
        }

        /// <summary>
        /// Called when the toggle trigger button is checked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The Routed Event Arguments.</param>
        protected void OnToggleTriggerButtonChecked(object sender, RoutedEventArgs e)
        {
            // Presses on a missing or disabled component are ignored, and the user-click flag is
            // not set. That way a later domain-side change is still mirrored onto the button.
            if (this.DomainComponent == null || !this.DomainComponent.Enabled)
                return;

            // Flags the check as coming from the user, so the domain component's Checked event
            // that follows does not push the state back onto the button it came from.
            m_refUserClick = true;
            this.DomainComponent.Check();
        }

        /// <summary>
        /// Called when the toggle trigger button is unchecked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The Routed Event Arguments.</param>
        protected void OnToggleTriggerButtonUnchecked(object sender, RoutedEventArgs e)
        {
            if (this.DomainComponent == null || !this.DomainComponent.Enabled)
                return;

            m_refUserClick = true;
            this.DomainComponent.Uncheck();
        }

        /// <summary>
        /// Called when the toggle trigger button press state is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The Routed Event Arguments.</param>
        protected void OnToggleTriggerButtonPressChanged(object sender, RoutedEventArgs e)
        {
            // Every reference used below is checked first. IsPressed is read from the button part,
            // so that part must still be loaded when the event arrives.
            if (this.TypedInterface == null || this.DomainComponent == null || !this.DomainComponent.Enabled || m_refPARTToggleButton == null)
                return;

            // Pressing and releasing also set the user-click flag. A press that is not followed by
            // a check event can therefore cause the next domain-side Checked or Unchecked to be
            // skipped once.
            m_refUserClick = true;
            if (m_refPARTToggleButton.IsPressed)
            {
                this.TypedInterface.RaisePressed();
            }
            else
            {
                this.TypedInterface.RaiseReleased();
            }
        }

        /// <summary>
        /// Called when the button checked event is triggered by the view domain component.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The Routed Event Arguments.</param>
        protected void OnButtonCheckedFromDC(object sender, IFWTreeEventArgs e)
        {
            if (this.DomainComponent == null || !this.DomainComponent.Enabled)
                return;

            if (this.TypedInterface != null)
            {
                // Only a state change that started in the domain component is mirrored onto the
                // button. A change the user made is already shown, and setting IsChecked again
                // would raise the button's Checked event and call Check a second time.
                if (!m_refUserClick)
                    ManageIsChecked(true);
            }

            // The flag is cleared on every pass that gets past the Enabled guard, so it covers
            // exactly one user action. If the component is null or disabled here, the flag stays
            // set and the next change from the domain component is not mirrored.
            m_refUserClick = false;
        }

        /// <summary>
        /// Called when the button unchecked event is triggered by the view domain component.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The Routed Event Arguments.</param>
        protected void OnButtonUncheckedFromDC(object sender, IFWTreeEventArgs e)
        {
            if (this.DomainComponent == null || !this.DomainComponent.Enabled)
                return;

            if (this.TypedInterface != null)
            {
                // Same rule as the checked path: the button is only forced to the new state when
                // the change did not start with a user click.
                if (!m_refUserClick)
                    ManageIsChecked(false);
            }
            
            m_refUserClick = false;
        }

        /// <summary>
        /// Called when the IsChecked property is changed on the domain component.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">the EventArgs.</param>
        protected void OnDomainIsCheckedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Unlike the Checked and Unchecked handlers, this runs on every IsChecked change. It
            // has no Enabled guard and does not look at the user-click flag. It also calls
            // ManageIsChecked directly without going through InvokeOnUIThread.
            ManageIsChecked(args.NewValue);
        }

        /// <summary>
        /// Called when the Text property is changed on the view model.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The EventArgs<string>.</param>
        protected void OnAssetViewVMTextChanged(object sender, IFWPropertyChangedEventArgs<string> e)
        {
            // View-model change events can arrive off the UI thread, and template parts may only
            // be touched on the UI thread, so every handler below marshals its work there.
            this.InvokeOnUIThread(() =>
            {
                ManageText(e.NewValue);
            });
        }

        /// <summary>
        /// Called when the BackGroundColor property is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The EventArgs<SellaNex.Common.IFWColor>.</param>
        protected void OnAssetViewVMBackgroundColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageBackgroundColor(args.NewValue);
            });
        }

        /// <summary>
        /// Called when the text font changed event is triggered in the domain component.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="IFWPropertyChangedEventArgs"/> instance argument.</param>
        protected void OnAssetViewVMFontChanged(object sender, IFWPropertyChangedEventArgs<IFWTypeface> e)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageFont(e.NewValue);
            });
        }

        /// <summary>
        /// Called when the font's weight changed event is triggered in the domain component.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="IFWPropertyChangedEventArgs"/> instance argument.</param>
        protected void OnAssetViewVMResultingFontWeightChanged(object sender, IFWPropertyChangedEventArgs<FontWeight> e)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageFontWeight(e.NewValue);
            });
        }

        /// <summary>
        /// Called when the font's style changed event is triggered in the domain component.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="IFWPropertyChangedEventArgs"/> instance argument.</param>
        protected void OnAssetViewVMResultingFontStyleChanged(object sender, IFWPropertyChangedEventArgs<FontStyle> e)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageFontStyle(e.NewValue);
            });
        }

        /// <summary>
        /// Called when the text font color changed event is triggered in the domain component.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="IFWPropertyChangedEventArgs"/> instance argument.</param>
        protected void OnAssetViewVMFontColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> e)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageFontColor(e.NewValue);
            });
        }

        /// <summary>
        /// Called when the text font size changed event is triggered in the domain component.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="IFWPropertyChangedEventArgs"/> instance argument.</param>
        protected void OnAssetViewVMFontSizeChanged(object sender, IFWPropertyChangedEventArgs<int> e)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageFontSize(e.NewValue);
            });
        }

        /// <summary>
        /// Called when the LineWrap property value is changed in the view model.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="IFWPropertyChangedEventArgs"/> instance argument.</param>
        protected void OnAssetViewVMLineWrapChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageLineWrap(e.NewValue);
            });
        }

        /// <summary>
        /// Called when the Underline preoperty value is changed in the view model.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="IFWPropertyChangedEventArgs"/> instance argument.</param>
        protected void OnAssetViewVMUnderlineChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            this.InvokeOnUIThread(() =>
            {
               ManageUnderline(e.NewValue);
            });
        }

        /// <summary>
        /// Called when TextHorizontalAlignment is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="IFWPropertyChangedEventArgs"/> instance argument.</param>
        private void OnAssetViewVMTextHorizontalAlignmentChanged(object sender, IFWPropertyChangedEventArgs<IFWHorizontalAlignment> args)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageTextHorizontalAlignment(args.NewValue);
            });
        }

        /// <summary>
        /// Called when TextVerticalAlignment is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="IFWPropertyChangedEventArgs"/> instance argument.</param>
        private void OnAssetViewVMTextVerticalAlignmentChanged(object sender, IFWPropertyChangedEventArgs<IFWVerticalAlignment> args)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageTextVerticalAlignment(args.NewValue);
            });
        }

        /// <summary>
        /// Called when the text margin changed event is triggered in the domain component.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="IFWPropertyChangedEventArgs"/> instance argument.</param>
        private void OnAssetViewVMTextMarginChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageTextMargin(args.NewValue);
            });
        }

        #endregion EventHandlers

        #region Overrides

        /// <summary>
        /// Called when the <see cref="IFWAbstractAssetViewControl{T, DC}.TypedInterface"/> property is changed.
        /// </summary>
        /// <param name="refOldValue">The old value of <see cref="IFWAbstractAssetViewControl{T, DC}.TypedInterface"/>.</param>
        /// <param name="refNewValue">The new value of <see cref="IFWAbstractAssetViewControl{T, DC}.TypedInterface"/>.</param>
        protected override void OnTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            // The base is notified before the subscriptions are swapped. Old handlers are removed
            // before new ones are added, so a view model that is assigned again is never
            // subscribed twice.
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);
            if (refOldValue != null)
            {
                refOldValue.TextChanged -= this.OnAssetViewVMTextChanged;
                refOldValue.BackgroundColorChanged -= this.OnAssetViewVMBackgroundColorChanged;
                refOldValue.FontChanged -= this.OnAssetViewVMFontChanged;
                refOldValue.ResultingFontWeightChanged -= this.OnAssetViewVMResultingFontWeightChanged;
                refOldValue.ResultingFontStyleChanged -= this.OnAssetViewVMResultingFontStyleChanged;
                refOldValue.FontColorChanged -= this.OnAssetViewVMFontColorChanged;
                refOldValue.FontSizeChanged -= this.OnAssetViewVMFontSizeChanged;
                refOldValue.LineWrapChanged -= this.OnAssetViewVMLineWrapChanged;
                refOldValue.UnderlineChanged -= this.OnAssetViewVMUnderlineChanged;
                refOldValue.TextHorizontalAlignmentChanged -= this.OnAssetViewVMTextHorizontalAlignmentChanged;
                refOldValue.TextVerticalAlignmentChanged -= this.OnAssetViewVMTextVerticalAlignmentChanged;
                refOldValue.TextMarginChanged -= this.OnAssetViewVMTextMarginChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.TextChanged += this.OnAssetViewVMTextChanged;
                refNewValue.BackgroundColorChanged += this.OnAssetViewVMBackgroundColorChanged;
                refNewValue.FontChanged += this.OnAssetViewVMFontChanged;
                refNewValue.ResultingFontWeightChanged += this.OnAssetViewVMResultingFontWeightChanged;
                refNewValue.ResultingFontStyleChanged += this.OnAssetViewVMResultingFontStyleChanged;
                refNewValue.FontColorChanged += this.OnAssetViewVMFontColorChanged;
                refNewValue.FontSizeChanged += this.OnAssetViewVMFontSizeChanged;
                refNewValue.LineWrapChanged += this.OnAssetViewVMLineWrapChanged;
                refNewValue.UnderlineChanged += this.OnAssetViewVMUnderlineChanged;
                refNewValue.TextHorizontalAlignmentChanged += this.OnAssetViewVMTextHorizontalAlignmentChanged;
                refNewValue.TextVerticalAlignmentChanged += this.OnAssetViewVMTextVerticalAlignmentChanged;
                refNewValue.TextMarginChanged += this.OnAssetViewVMTextMarginChanged;
                // Subscribing only reports later changes, so the current values are pushed onto
                // the template parts right away.
                InitializeTemplatePartsFromAssetViewVM(refNewValue);
            }
        }

        /// <summary>
        /// Called when the <see cref="IFWAbstractAssetViewControl{T, DC}.DomainComponent"/> property is changed.
        /// </summary>
        /// <param name="refOldValue">The old value of <see cref="IFWAbstractAssetViewControl{T, DC}.DomainComponent"/>.</param>
        /// <param name="refNewValue">The new value of <see cref="IFWAbstractAssetViewControl{T, DC}.DomainComponent"/>.</param>
        protected override void OnDomainComponentChanged(IIFWToggleTriggerContract refOldValue, IIFWToggleTriggerContract refNewValue)
        {
            // Handlers are moved from the old component to the new one before the base is
            // notified. The button is then set to the new component's IsChecked straight away
            // instead of waiting for a change event.
            if (refOldValue != null)
            {
                refOldValue.Checked -= this.OnButtonCheckedFromDC;
                refOldValue.Unchecked -= this.OnButtonUncheckedFromDC;
                refOldValue.IsCheckedChanged -= this.OnDomainIsCheckedChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.Checked += this.OnButtonCheckedFromDC;
                refNewValue.Unchecked += this.OnButtonUncheckedFromDC;
                refNewValue.IsCheckedChanged += this.OnDomainIsCheckedChanged;
                // This sets the button's IsChecked, which can raise its Checked or Unchecked
                // event. OnToggleTriggerButtonChecked would then call Check on the new component
                // if it is enabled.
                ManageIsChecked(refNewValue.IsChecked);
            }

            base.OnDomainComponentChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// Initializes the <see cref="IFWAbstractToggleButtonTriggerViewControl{T}"/> template parts from the specified <param name="refAssetViewVM"></param> asset view view model.
        /// </summary>
        /// <param name="refAssetViewVM">The asset view view model.</param>
        protected override void InitializeTemplatePartsFromAssetViewVM(T refAssetViewVM)
        {
            // With no view model there is nothing to copy, and the template parts keep whatever
            // values they had.
            if (refAssetViewVM == null)
                return;

            ManageText(refAssetViewVM.Text);
            ManageBackgroundColor(refAssetViewVM.BackgroundColor);
            ManageFontColor(refAssetViewVM.FontColor);
            ManageFontSize(refAssetViewVM.FontSize);
            ManageFont(refAssetViewVM.Font);
            ManageFontWeight(refAssetViewVM.ResultingFontWeight);
            ManageFontStyle(refAssetViewVM.ResultingFontStyle);
            ManageUnderline(refAssetViewVM.Underline);
            ManageLineWrap(refAssetViewVM.LineWrap);
            ManageTextHorizontalAlignment(refAssetViewVM.TextHorizontalAlignment);
            ManageTextVerticalAlignment(refAssetViewVM.TextVerticalAlignment);
            ManageTextMargin(refAssetViewVM.TextMargin);

            // The checked state depends on the domain component and not on the view model, so it
            // is only synced once a component is attached.
            if (this.DomainComponent != null)
            {
               ManageIsChecked(this.DomainComponent.IsChecked);
            }

            UpdateManipulation(refAssetViewVM);
        }

        /// <summary>
        /// Bind events on the loaded template parts.
        /// </summary>
        protected override void BindToTemplateParts()
        {
            // The template may lack PART_ToggleButton. In that case no press or check events are
            // bound, and the control only displays its label.
            if (m_refPARTToggleButton != null)
            {
                m_refPARTToggleButton.IsPressedChanged += OnToggleTriggerButtonPressChanged;
                m_refPARTToggleButton.Checked += OnToggleTriggerButtonChecked;
                m_refPARTToggleButton.Unchecked += OnToggleTriggerButtonUnchecked;
            }
        }

        /// <summary>
        /// Unbind events on the loaded template parts.
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            if (m_refPARTToggleButton != null)
            {
                m_refPARTToggleButton.IsPressedChanged -= OnToggleTriggerButtonPressChanged;
                m_refPARTToggleButton.Checked -= OnToggleTriggerButtonChecked;
                m_refPARTToggleButton.Unchecked -= OnToggleTriggerButtonUnchecked;
            }
        }

        /// <summary>
        /// Gets the loaded template parts.
        /// </summary>
        protected override void GetTemplateParts()
        {
            // The as-casts leave a field null when a part is missing or has the wrong type. Every
            // Manage method checks for null before using its part.
            m_refPARTText = GetTemplateChild("PART_ContentTextBlock") as TextBlock;
            m_refPARTToggleButton = GetTemplateChild("PART_ToggleButton") as IFWToggleButton;
        }

        /// <summary>
        /// Clears the loaded template parts' objects.
        /// </summary>
        protected override void ClearTemplateParts()
        {
            m_refPARTText = null;
            m_refPARTToggleButton = null;
        }

        /// <summary>
        /// Gets the synonyms.
        /// </summary>
        /// <returns>List of strings</returns>
        protected virtual string[] GetSynonym()
        {
            // The label text, lower-cased, is the only synonym. With no text part, null is
            // returned instead of an empty array.
            return m_refPARTText == null ? null : new[] { m_refPARTText.Text.ToLower() };
        }

        #endregion  // Overrides

        #region Handlers

        /// <summary>
        /// Manages the ischecked state of the button.
        /// </summary>
        /// <param name="isChecked">if set to <c>true</c> [is checked].</param>
        protected void ManageIsChecked(bool isChecked)
        {
            // Setting IsChecked raises the button's Checked or Unchecked event, which runs the
            // user-click handlers above.
            if (m_refPARTToggleButton != null)
                m_refPARTToggleButton.IsChecked = isChecked;
        }

        /// <summary>
        /// Manages the text displayed in the textBlock.
        /// </summary>
        /// <param name="strText">The string text.</param>
        protected void ManageText(string strText)
        {
            if (m_refPARTText != null)
            {
                m_refPARTText.Text = strText;
            }
        }

        /// <summary>
        /// Manages the background color.
        /// </summary>
        /// <param name="refBackgroundColor">Color of the background.</param>
        protected virtual void ManageBackgroundColor(IFWColor refBackgroundColor)
        {
            // A null colour leaves the current background unchanged, unlike ManageFontColor, which
            // always passes its value to the converter.
            if (m_refPARTToggleButton != null && refBackgroundColor != null)
            {

                // The Strato toggle button takes its colour through WidgetColor. Any other toggle
                // button gets a SolidColorBrush as its Background.
                if (m_refPARTToggleButton is SellaNex.Styles.Strato.Interfaces.IIFWStratoToggleControl)
                    ((SellaNex.Styles.Strato.Interfaces.IIFWStratoToggleControl)m_refPARTToggleButton).WidgetColor = Color.FromArgb(refBackgroundColor.A, refBackgroundColor.R, refBackgroundColor.G, refBackgroundColor.B);
                else
                    m_refPARTToggleButton.Background = new SolidColorBrush(Color.FromArgb(refBackgroundColor.A, refBackgroundColor.R, refBackgroundColor.G, refBackgroundColor.B)) ;
            }
        }

        /// <summary>
        /// Manages the color of the font.
        /// </summary>
        /// <param name="refFontColor">Color of the font.</param>
        protected void ManageFontColor(IFWColor refFontColor)
        {
            if (m_refPARTText != null)
            {
                // The converter's result is cast directly to SolidColorBrush, so it must return
                // that type for any IFWColor passed in, including null.
                m_refPARTText.Foreground = (SolidColorBrush)m_refColorToSolidColorBrushConverter.Convert(refFontColor, null, null, null);
            }
        }

        /// <summary>
        /// Manages the size of font.
        /// </summary>
        /// <param name="dFontSize">Size of the font.</param>
        protected void ManageFontSize(double dFontSize)
        {
            if (m_refPARTText != null)
            {
                m_refPARTText.FontSize = dFontSize;
            }
        }

        /// <summary>
        /// Manages the <see cref="IFWTypeface"/> .
        /// </summary>
        /// <param name="typeface">The <see cref="IFWTypeface"/> object which collects the family and the stretch parameters of the font used in the control.</param>
        protected void ManageFont(IFWTypeface typeface)
        {
            // A null typeface leaves the family and stretch unchanged. Weight and style are set
            // separately from the resulting values.
            if (m_refPARTText != null && typeface != null)
            {
                m_refPARTText.FontFamily = typeface.Font.FontFamily;
                m_refPARTText.FontStretch = typeface.Stretch;
            }
        }

        /// <summary>
        /// Manages the font Weight .
        /// </summary>
        /// <param name="weight">The weight of the font used in the control.</param>
        protected void ManageFontWeight(FontWeight weight)
        {
            if (m_refPARTText != null)
            {
                m_refPARTText.FontWeight = weight;
            }
        }

        /// <summary>
        /// Manages the font styles.
        /// </summary>
        /// <param name="style">The style of the font used in the control.</param>
        protected void ManageFontStyle(FontStyle style)
        {
            if (m_refPARTText != null)
            {
                m_refPARTText.FontStyle = style;
            }
        }

        /// <summary>
        /// Manages the current IsUnderline of the text.
        /// </summary>
        /// <param name="bIsUnderline">if True the text will be underlined.</param>
        protected void ManageUnderline(bool bIsUnderline)
        {
            // A null TextDecorations value removes the underline.
            if (m_refPARTText != null)
                m_refPARTText.TextDecorations = bIsUnderline ? TextDecorations.Underline : null;
        }

        /// <summary>
        /// Manages the current LineWrap of the text.
        /// </summary>
        /// <param name="bIsLineWrap">if True the text will be written linewrapped.</param>
        protected void ManageLineWrap(bool bIsLineWrap)
        {
            if (m_refPARTText != null)
                m_refPARTText.TextWrapping = bIsLineWrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
        }

        /// <summary>
        /// Manages the text horizontal alignment.
        /// </summary>
        /// <param name="enuTextHorizontalAlignment">IFWHorizontalAlignment for the text.</param>
        protected void ManageTextHorizontalAlignment(IFWHorizontalAlignment enuTextHorizontalAlignment)
        {
            HorizontalAlignment outValue;
            // The alignments are mapped by enum member name. A member with no WPF counterpart of
            // the same name fails TryParse and leaves the alignment unchanged. For example, Center
            // maps to HorizontalAlignment.Center.
            if (m_refPARTText != null && Enum.TryParse(enuTextHorizontalAlignment.ToString(), out outValue))
            {
                m_refPARTText.HorizontalAlignment = outValue;
            }
        }

        /// <summary>
        /// Manages the text vertical alignment.
        /// </summary>
        /// <param name="enuTextVerticalAlignment">IFWVerticalAlignment for the text.</param>
        protected void ManageTextVerticalAlignment(IFWVerticalAlignment enuTextVerticalAlignment)
        {
            VerticalAlignment outValue;
            if (m_refPARTText != null && Enum.TryParse(enuTextVerticalAlignment.ToString(), out outValue))
            {
                m_refPARTText.VerticalAlignment = outValue;
            }
        }

        /// <summary>
        /// Manages the text margin.
        /// </summary>
        /// <param name="nTextMargin">The new margin of the text..</param>
        private void ManageTextMargin(int nTextMargin)
        {
            if (m_refPARTText != null)
            {
                // One value is used for all four sides. For example, 4 gives Thickness(4,4,4,4).
                m_refPARTText.Margin = new Thickness(nTextMargin);
            }
        }

        /// <summary>
        /// Updates the visual state according to the IsInteractivityEnabled value.
        /// </summary>
        protected void UpdateVisualStates()
        {
            // The template has to define the states Manipulable and NotManipulable. GoToState
            // returns false and changes nothing if they are missing.
            VisualStateManager.GoToState(this, IsInteractivityEnabled ? "Manipulable" : "NotManipulable", false);
        }

        #endregion
    }
}
