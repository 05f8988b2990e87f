/*
 * Shows a trigger asset as a button whose text template part mirrors the asset view VM's text and
 * font settings, and relays user presses to the domain trigger contract. When the typed VM
 * changes, the old VM's change events are dropped, the new VM's are hooked, and every current
 * value is pushed through the Manage methods that write to the TextBlock. When the domain
 * component changes, its Triggered and EnabledChanged subscriptions are swapped and the enabled
 * state is refreshed. The press, click and Triggered handlers share two flags so that a user press
 * produces pressed, triggered and released on the VM, while a trigger from elsewhere produces only
 * a pressed/released pair. IsInteractivityEnabled is read-only, follows the VM's container
 * relation and selects the Manipulable or NotManipulable visual state.
 */
using SellaNex.Assets.Activities.Contracts;
using SellaNex.Assets.Activities.AssetViews;
using SellaNex.Assets.Containers;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SellaNex.Converters;
using SellaNex.Assets.ViewControls;
using SellaNex.Common;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace SellaNex.Assets.Activities.AssetViewControls
{
    /// <summary>
    /// Base class for triggersView in UI, buttons or text.
    /// </summary>
    /// <typeparam name="T"> Type of the asset view VM, must derived from <see cref="IFWAbstractButtonTriggerViewVM"/> </typeparam>
    [TemplatePart(Name = "PART_ContentTextBlock", Type = typeof(TextBlock))]
    public abstract class IFWAbstractButtonTriggerViewControl<T> : IFWAbstractAssetViewControl<T, IIFWTriggerContract>
        where T : IFWAbstractButtonTriggerViewVM
    {
        /// <summary>
        /// Set when a press edge arrives on a bound, enabled component; while true,
        /// OnTriggeredButton only clears it instead of raising its own pressed/released pair,
        /// because the press and click handlers already report them.
        /// </summary>
        protected bool                                      m_refUserClick                      = false;
        /// <summary>
        /// True from the press-down edge until Click runs or the queued release check consumes it;
        /// the queued check raises released only while this is still true, so a finished click is
        /// not released twice.
        /// </summary>
        private bool                                        m_bPressAwaitingClick               = false;
        /// <summary>
        /// Turns an IFWColor into the brush used by ManageFontColor; released in Dispose.
        /// </summary>
        protected IFWColorToSolidColorBrush                 m_refColorToSolidColorBrushConverter = new IFWColorToSolidColorBrush();

        //Template parts
        protected TextBlock                                 m_refPARTText                       = null;

        #region Dependency properties
        /// <summary>
        /// Read-only key, so outside code can only read the value; writes go through
        /// SetIsInteractivityEnabled. The default of true keeps the control manipulable until a VM
        /// reports an exclusive container relation.
        /// </summary>
        private static readonly DependencyPropertyKey IsInteractivityEnabledPropertyKey = DependencyProperty.RegisterReadOnly(
            "IsInteractivityEnabled",
            typeof(bool),
            typeof(IFWAbstractButtonTriggerViewControl<T>),
            new FrameworkPropertyMetadata(true, OnIsInteractivityEnabledChanged));

        /// <summary>
        /// Identifies the IsInteractivityEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInteractivityEnabledProperty = IsInteractivityEnabledPropertyKey.DependencyProperty;

        public bool IsInteractivityEnabled
        {
            get
            {
                return (bool)GetValue(IFWAbstractButtonTriggerViewControl<T>.IsInteractivityEnabledProperty);
            }
        }

        /// <summary>
        /// The button takes input unless its container keeps all input for itself.
        /// </summary>
        private void UpdateManipulation(T refAssetViewVM)
        {
            // A null VM leaves the current value in place. Example: ContainerExclusive gives false
            // and the NotManipulable state; any other relation gives true.
            if (refAssetViewVM != null)
                SetIsInteractivityEnabled(refAssetViewVM.ContainerContentRelation != SellaNex.Assets.Containers.ContainerContentRelations.ContainerExclusive);
        }

        /// <summary>
        /// Derived controls can set the value directly, but the next VM initialization or container
        /// relation change overwrites it with the VM-derived value.
        /// </summary>
        protected void SetIsInteractivityEnabled(bool value)
        {
            this.SetValue(IFWAbstractButtonTriggerViewControl<T>.IsInteractivityEnabledPropertyKey, value);
        }

        private static void OnIsInteractivityEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the property is registered with this type as owner.
            IFWAbstractButtonTriggerViewControl<T> source = (IFWAbstractButtonTriggerViewControl<T>)d;
            bool oldIsInteractivityEnabled = (bool)e.OldValue;
            // Reads the value back from the property, which equals e.NewValue inside this
            // callback.
            bool newIsInteractivityEnabled = source.IsInteractivityEnabled;
            source.OnIsInteractivityEnabledChanged(oldIsInteractivityEnabled, newIsInteractivityEnabled);
        }

        /// <summary>
        /// Overrides that skip the base call stop the visual state from following the property.
        /// </summary>
        protected virtual void OnIsInteractivityEnabledChanged(bool oldIsInteractivityEnabled, bool newIsInteractivityEnabled)
        {
            UpdateVisualStates();
        }
        #endregion
        #region Event handlers

        protected void OnTriggerButtonClick(object sender, RoutedEventArgs e)
        {
            // Cleared before any early return, so the release check queued by OnButtonPressChanged
            // on the up edge does nothing once Click has run.
            m_bPressAwaitingClick = false;
            if (DomainComponent == null || TypedInterface == null)
            {
                return;
            }

            if (!DomainComponent.Enabled)
            {
                return;
            }

            // The domain trigger fires first; the VM's triggered and released events follow only
            // when the click source is a FrameworkElement.
            DomainComponent.Trigger();

            //Get the button that sent event
            FrameworkElement elem = e.Source as FrameworkElement;
            if (elem != null)
            {
                //get the clicked element
                double width = elem.ActualWidth;
                double height = elem.ActualHeight;

                // Center of the clicked element in its own coordinates; a 120 by 40 button gives
                // (60, 20), which is then mapped into window coordinates.
                Point clientPosition = new Point(width / 2, height / 2);
                // Stays at (0, 0) when no window is found or the mapping fails, and RaiseTriggered
                // still runs with that origin.
                Point globalPosition = new Point();

                Window window = IFWVisualHelper.GetWindow(this);
                if (window != null)
                {
                    GeneralTransform transform = elem.TransformToAncestor(window);

                    // A null transform skips this reset and keeps the (0, 0) default as well.
                    if (transform != null && transform.TryTransform(clientPosition, out globalPosition) == false)
                    {
                        globalPosition = new Point();
                    }
                }

                
                if(TypedInterface != null)
                {
                    // Triggered carries the window-relative center; the release then closes the
                    // pair that RaisePressed opened on the press-down edge.
                    T maVM = TypedInterface;
                    maVM.RaiseTriggered(globalPosition.X, globalPosition.Y);
                    TypedInterface.RaiseReleased();
                }
               

            }
        }

        //Events Triggered
        protected void OnTriggeredButton(object sender, IFWTreeEventArgs e)
        {
            // Nothing is raised and m_refUserClick keeps its value while the component is missing
            // or disabled.
            if (DomainComponent == null || DomainComponent.Enabled == false)
            {
                return;
            }
            // After a user click the flag is cleared here, in whichever branch runs. A press that
            // ends without a click clears it in OnButtonPressChanged.
            if (TypedInterface != null && m_refUserClick == false)
            {
                // Triggers without a preceding user press get an immediate pressed/released pair,
                // with no triggered event and no position.
                T maVM = TypedInterface;
                maVM.RaisePressed();
                TypedInterface.RaiseReleased();
            }
            else
            {
                // Also reached when no VM is bound; resetting an already false flag changes
                // nothing.
                m_refUserClick = false;
            }
        }

        protected virtual void OnDomainComponentEnabledChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Unlike the VM handlers, this runs UpdateIsEnabledButtonState directly on whichever
            // thread raised EnabledChanged.
            UpdateIsEnabledButtonState();
        }

        /// <summary>
        /// Runs when the button's pressed state changes. It marks the interaction as a user click
        /// before Trigger() fires, and it raises pressed only on the way down. The release is
        /// raised by the click handler, or here when the press ends without a click.
        /// </summary>
        protected void OnButtonPressChanged(object sender, RoutedEventArgs e)
        {
            // Unbound or disabled: neither flag changes and no pressed event or release check is
            // produced.
            if (TypedInterface == null || DomainComponent == null)
            {
                return;
            }

            if (DomainComponent.Enabled == false)
            {
                return;
            }

            // Set on both edges, so it is already true when Click calls Trigger() and
            // OnTriggeredButton runs.
            m_refUserClick = true;
            var refButton = sender as Button;
            // A sender that is not a Button sets m_refUserClick but raises nothing and queues
            // nothing.
            if (refButton != null && refButton.IsPressed)
            {
                m_bPressAwaitingClick = true;
                TypedInterface.RaisePressed();
            }
            else if (refButton != null)
            {
                // Click runs synchronously right after the release, so a press still waiting here
                // ended without a click (pointer moved off) and the release is reported now.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // If Click ran in between, the flag is already false; if the button was
                    // pressed again before this ran, IsPressed is true. Either way nothing is
                    // released here.
                    if (m_bPressAwaitingClick && refButton.IsPressed == false)
                    {
                        m_bPressAwaitingClick = false;
                        // No Trigger() will follow to consume the user-click flag, so it is reset
                        // here.
                        m_refUserClick = false;
                        if (TypedInterface != null)
                        {
                            TypedInterface.RaiseReleased();
                        }
                    }
                }), DispatcherPriority.Normal);
            }
        }

        protected void OnAssetViewVMTextChanged(object sender, IFWPropertyChangedEventArgs<string> e)
        {
            // Each VM change handler hands its Manage call to InvokeOnUIThread at Normal priority,
            // because the Manage methods write properties of the template's TextBlock.
            this.InvokeOnUIThread(() =>
            {
                ManageText(e.NewValue);
            }, DispatcherPriority.Normal);
        }

        protected void OnAssetViewVMBackgroundColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> e)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageBackgroundColor(e.NewValue);
            }, DispatcherPriority.Normal);
        }


        protected void OnAssetViewVMFontChanged(object sender, IFWPropertyChangedEventArgs<IFWTypeface> e)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageFont(e.NewValue);
            }, DispatcherPriority.Normal);
        }

        protected void OnAssetViewVMResultingFontWeightChanged(object sender, IFWPropertyChangedEventArgs<FontWeight> e)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageFontWeight(e.NewValue);
            }, DispatcherPriority.Normal);
        }

        protected void OnAssetViewVMResultingFontStyleChanged(object sender, IFWPropertyChangedEventArgs<FontStyle> e)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageFontStyle(e.NewValue);
            }, DispatcherPriority.Normal);
        }
        protected void OnAssetViewVMFontColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> e)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageFontColor(e.NewValue);
            }, DispatcherPriority.Normal);
        }
        protected void OnAssetViewVMFontSizeChanged(object sender, IFWPropertyChangedEventArgs<int> e)
        {
            this.InvokeOnUIThread(() =>
            {
                // The int size widens to the double that ManageFontSize takes.
                ManageFontSize(e.NewValue);
            }, DispatcherPriority.Normal);
        }


        protected void OnAssetViewVMLineWrapChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageLineWrap(e.NewValue);
            }, DispatcherPriority.Normal);
        }


        protected void OnAssetViewVMUnderlineChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageUnderline(e.NewValue);
            }, DispatcherPriority.Normal);
        }


        private void OnAssetViewVMTextHorizontalAlignmentChanged(object sender, IFWPropertyChangedEventArgs<IFWTextAlignment> args)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageTextHorizontalAlignment(args.NewValue);
            },
          DispatcherPriority.Normal);
        }

        private void OnAssetViewVMTextVerticalAlignmentChanged(object sender, IFWPropertyChangedEventArgs<IFWVerticalAlignment> args)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageTextVerticalAlignment(args.NewValue);
            },
            DispatcherPriority.Normal);
        }

        private void OnAssetViewVMTextMarginChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            this.InvokeOnUIThread(() =>
            {
                ManageTextMargin(args.NewValue);
            },
            DispatcherPriority.Normal);
        }
        private void OnAssetViewVMContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
            this.InvokeOnUIThread(() =>
            {
                // Rereads the relation from the current TypedInterface when the queued call runs,
                // rather than using args.NewValue.
                UpdateManipulation(this.TypedInterface);
            },
            DispatcherPriority.Normal);
        }

        #endregion

        #region Methods
        protected override void OnTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            // The base runs first, then subscriptions are swapped: detaching the old VM before
            // attaching the new one leaves a single VM feeding the control. A null new VM only
            // detaches, and the TextBlock keeps its last values.
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.TextChanged -= OnAssetViewVMTextChanged;
                refOldValue.BackgroundColorChanged -= OnAssetViewVMBackgroundColorChanged;
                refOldValue.FontChanged -= OnAssetViewVMFontChanged;
                refOldValue.ResultingFontWeightChanged -= OnAssetViewVMResultingFontWeightChanged;
                refOldValue.ResultingFontStyleChanged -= OnAssetViewVMResultingFontStyleChanged;
                refOldValue.FontColorChanged -= OnAssetViewVMFontColorChanged;
                refOldValue.FontSizeChanged -= OnAssetViewVMFontSizeChanged;
                refOldValue.LineWrapChanged -= OnAssetViewVMLineWrapChanged;
                refOldValue.UnderlineChanged -= OnAssetViewVMUnderlineChanged;

                refOldValue.TextHorizontalAlignmentChanged -= OnAssetViewVMTextHorizontalAlignmentChanged;
                refOldValue.TextVerticalAlignmentChanged -= OnAssetViewVMTextVerticalAlignmentChanged;
                refOldValue.TextMarginChanged -= OnAssetViewVMTextMarginChanged;

                refOldValue.ContainerContentRelationChanged -= OnAssetViewVMContainerContentRelationChanged;

            }

            if (refNewValue != null)
            {
                refNewValue.TextChanged += OnAssetViewVMTextChanged;
                refNewValue.BackgroundColorChanged += OnAssetViewVMBackgroundColorChanged;
                refNewValue.FontChanged += OnAssetViewVMFontChanged;
                refNewValue.ResultingFontWeightChanged += OnAssetViewVMResultingFontWeightChanged;
                refNewValue.ResultingFontStyleChanged += OnAssetViewVMResultingFontStyleChanged;
                refNewValue.FontColorChanged += OnAssetViewVMFontColorChanged;
                refNewValue.FontSizeChanged += OnAssetViewVMFontSizeChanged;
                refNewValue.LineWrapChanged += OnAssetViewVMLineWrapChanged;
                refNewValue.UnderlineChanged += OnAssetViewVMUnderlineChanged;

                refNewValue.TextHorizontalAlignmentChanged += OnAssetViewVMTextHorizontalAlignmentChanged;
                refNewValue.TextVerticalAlignmentChanged += OnAssetViewVMTextVerticalAlignmentChanged;
                refNewValue.TextMarginChanged += OnAssetViewVMTextMarginChanged;

                refNewValue.ContainerContentRelationChanged += OnAssetViewVMContainerContentRelationChanged;
                // The change handlers only see later changes, so the current values are applied
                // once here.
                InitializeTemplatePartsFromAssetViewVM(refNewValue);
            }
        }

        /// <summary>
        /// A null new component leaves no subscriptions, yet UpdateIsEnabledButtonState still runs,
        /// so derived implementations must handle a null DomainComponent.
        /// </summary>
        protected override void OnDomainComponentChanged(IIFWTriggerContract refOldValue, IIFWTriggerContract refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.Triggered -= OnTriggeredButton;
                refOldValue.EnabledChanged -= OnDomainComponentEnabledChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.Triggered += OnTriggeredButton;
                refNewValue.EnabledChanged += OnDomainComponentEnabledChanged;
            }

            // Runs before the base call.
            UpdateIsEnabledButtonState();
            base.OnDomainComponentChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// Called on component change, on EnabledChanged and during VM initialization.
        /// </summary>
        protected abstract void UpdateIsEnabledButtonState();

        /// <summary>
        /// Each text Manage call does nothing while m_refPARTText is null, so this only takes
        /// visible effect once GetTemplateParts has found the TextBlock.
        /// </summary>
        protected override void InitializeTemplatePartsFromAssetViewVM(T refAssetViewVM)
        {
            if (refAssetViewVM == null)
            {
                return;
            }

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
            UpdateIsEnabledButtonState();
            UpdateManipulation(refAssetViewVM);
        }

        protected override void BindToTemplateParts()
        {
        }

        protected override void UnbindFromTemplateParts()
        {
            m_refPARTText = null;
        }

        protected override void GetTemplateParts()
        {
            // A missing part, or one that is not a TextBlock, leaves null, and every text setting
            // is then skipped.
            m_refPARTText = GetTemplateChild("PART_ContentTextBlock") as TextBlock;
        }

        protected override void ClearTemplateParts()
        {
            m_refPARTText = null;
        }

        protected void ManageText(string strText)
        {
            if (m_refPARTText != null)
            {
                m_refPARTText.Text = strText;
            }
        }
        /// <summary>
        /// Empty here, so the background color has no effect unless a derived class overrides this.
        /// </summary>
        protected virtual void ManageBackgroundColor(IFWColor refBackgroundColor)
        {
            
        }

        protected void ManageFontColor(IFWColor refFontColor)
        {
            if (m_refPARTText != null)
            {
                // The converter gets null target type, parameter and culture; its result is cast,
                // so it must return a SolidColorBrush or null.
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

        protected void ManageFont(IFWTypeface typeface)
        {
            // A null typeface keeps the previous family and stretch.
            if (m_refPARTText != null && typeface != null)
            {
                m_refPARTText.FontFamily = typeface.Font.FontFamily;
                m_refPARTText.FontStretch = typeface.Stretch;
            }
        }

        protected void ManageFontWeight(FontWeight weight)
        {
            if (m_refPARTText != null)
            {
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
                // Null clears any decoration, so turning underline off removes it.
                m_refPARTText.TextDecorations = bIsUnderline ? TextDecorations.Underline : null;
            }
        }

        protected void ManageLineWrap(bool bIsLineWrap)
        {
            if (m_refPARTText != null)
            {
                m_refPARTText.TextWrapping = bIsLineWrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
            }
        }

        protected void ManageTextHorizontalAlignment(IFWTextAlignment enuTextHorizontalAlignment)
        {
            TextAlignment convertResult;

            // Maps by member name; a name with no TextAlignment counterpart leaves the TextBlock
            // unchanged. Example: Center gives TextAlignment.Center and
            // HorizontalAlignment.Center.
            if (m_refPARTText != null && Enum.TryParse<TextAlignment>(enuTextHorizontalAlignment.ToString(), out convertResult))
            {
                if (convertResult == TextAlignment.Left)
                {
                    m_refPARTText.HorizontalAlignment = HorizontalAlignment.Left;
                }
                else if (convertResult == TextAlignment.Center)
                {
                    m_refPARTText.HorizontalAlignment = HorizontalAlignment.Center;
                }
                else if (convertResult == TextAlignment.Right)
                {
                    m_refPARTText.HorizontalAlignment = HorizontalAlignment.Right;
                }
                else if (convertResult == TextAlignment.Justify)
                {
                    // Justify stretches the block to its full width, so the text has room to
                    // spread.
                    m_refPARTText.HorizontalAlignment = HorizontalAlignment.Stretch;
                }

                // The text alignment is set in every parsed case, next to the block's own
                // alignment.
                m_refPARTText.TextAlignment = convertResult;
            }
        }

        protected void ManageTextVerticalAlignment(IFWVerticalAlignment enuTextVerticalAlignment)
        {
            VerticalAlignment convertResult;

            // Same by-name mapping onto WPF's VerticalAlignment; a name with no counterpart leaves
            // it unchanged.
            if (m_refPARTText != null && Enum.TryParse<VerticalAlignment>(enuTextVerticalAlignment.ToString(), out convertResult))
            {
                m_refPARTText.VerticalAlignment = convertResult;
            }
        }
        
        private void ManageTextMargin(int nTextMargin)
        {
            if (m_refPARTText != null)
            {
                // A uniform margin: 5 gives 5 on all four sides.
                m_refPARTText.Margin = new Thickness(nTextMargin);
            }
        }
        protected void UpdateVisualStates()
        {
            // The template must define both state names for the look to change. No transitions are
            // used, so the switch is immediate.
            VisualStateManager.GoToState(this, IsInteractivityEnabled ? "Manipulable" : "NotManipulable", false);
        }

        public override void Dispose()
        {
            // The converter is released before the base disposal runs.
            m_refColorToSolidColorBrushConverter = null;
            base.Dispose();
        }
        #endregion
    }
}
