/*
 * A templated WPF control that shows a USB export activity. It looks up named parts in its control
 * template and binds them to its domain component: the cart, free space, selection size, progress,
 * speed, file counts, and the copying, done and error flags. Button clicks are sent to the
 * component's Export, CancelExport, Reset and Clear methods. Changes to IsOverloaded,
 * ContainsAtLeastOneItem and IsUsbPlugged pick one of five visual states. When the domain
 * component is replaced, the PropertyChanged subscription and the export selection list
 * registration move from the old component to the new one.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using SellaNex.Assets.Activities.AssetViews;
using SellaNex.Assets.Activities.Contracts;
using SellaNex.Assets.Activities.DomainComponents;
using SellaNex.Assets.Activities.TemplateSelector;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Assets.ViewControls;
using SellaNex.Converters;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Assets.Activities.AssetViewControls
{
    // The part names and types here match the names GetTemplateParts asks for. The four
    // CommonStates below are the ones ManageVisualStates chooses between when the component is not
    // overloaded.
    [IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultExportToUSBActivityViewVM))]
    [TemplatePart(Name = "PART_Cart", Type = typeof(ItemsControl))]
    [TemplatePart(Name = "PART_CancelBtn", Type = typeof(Button))]
    [TemplatePart(Name = "PART_CopyBtn", Type = typeof(Button))]
    [TemplatePart(Name = "PART_CopySuccessOKBtn", Type = typeof(Button))]
    [TemplatePart(Name = "PART_EmptySelectionBtn", Type = typeof(Button))]

    #region Visual states
    [TemplateVisualState(GroupName = "CommonStates", Name = "KeyAndItems")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "NoKeyAndNoItems")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "NoKeyAndItems")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "KeyAndNoItems")]
    #endregion


    [TemplatePart(Name = "PART_FillProgressBar", Type = typeof(ProgressBar))]
    [TemplatePart(Name = "PART_CopyingLayer", Type = typeof(Border))]
    [TemplatePart(Name = "PART_DoneLayer", Type = typeof(Border))]
    [TemplatePart(Name = "PART_ErrorLayer", Type = typeof(Border))]
    [TemplatePart(Name = "PART_ErrorMessage", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_DoneMessage", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_FreespaceSize", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_SelectionSize", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_AlertMessage", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_TransferredFileCount", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_TotalFileCount", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_Speed", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_CopyProgressBar", Type = typeof(ProgressBar))]

    #region Visual states
    [TemplateVisualState(GroupName = "CommonStates", Name = "Overloaded")]
    #endregion
    public class IFWDefaultExportToUSBActivityViewControl : IFWAbstractAssetViewControl<IFWDefaultExportToUSBActivityViewVM, IIFWExportToUSBActivityContract>
    {
        // These references are filled by GetTemplateParts and reset by ClearTemplateParts. A
        // template may leave any part out, so every use below checks for null first.
        protected ItemsControl m_refPARTCart;
        protected Button m_refPARTCopyBtn;
        protected Button m_refPARTCancelBtn;
        protected Button m_refPARTCopySuccessOKBtn;
        protected Button m_refPARTEmptySelectionBtn;
        protected ProgressBar m_refPARTFillProgressBar;
        protected ProgressBar m_refPARTCopyProgressBar;
        protected Border m_refPARTCopyingLayer;
        protected Border m_refPARTDoneLayer;
        protected Border m_refPARTErrorLayer;
        // The error message part is not bound. OnDomainComponentPropertyChanged writes its text
        // directly whenever ErrorType changes.
        protected TextBlock m_refPARTErrorMessage;
        protected TextBlock m_refPARTDoneMessage;
        protected TextBlock m_refPARTFreespaceSize;
        protected TextBlock m_refPARTSelectionSize;
        protected TextBlock m_refPARTAlertMessage;
        protected TextBlock m_refPARTTransferredFileCount;
        protected TextBlock m_refPARTTotalFileCount;
        protected TextBlock m_refPARTSpeed;

        #region Constructors
        // The visual state is first chosen when Loaded fires, because the template's states are
        // not available before then.
        public IFWDefaultExportToUSBActivityViewControl()
        {
            Loaded += OnLoaded;
        }
        #endregion

        #region Overriden Functions
        // Both handlers are detached before base disposal so the domain component's
        // PropertyChanged event no longer refers to this control.
        public override void Dispose()
        {
            if (DomainComponent != null) { DomainComponent.PropertyChanged -= OnDomainComponentPropertyChanged; }
            Loaded -= OnLoaded;
            base.Dispose();
        }

        // Each part that exists gets a binding whose Source is the DomainComponent, or
        // TypedInterface, as it is at the time of this call. A missing part only logs a
        // medium-priority warning and is skipped, so a template that has only some of the parts
        // still works.
        protected override void BindToTemplateParts()
        {
            if (m_refPARTCart != null)
            {
                if (DomainComponent != null)
                {
                    // If there is no domain component yet, the cart stays empty until
                    // OnDomainComponentChanged sets ItemsSource.
                    m_refPARTCart.ItemsSource = DomainComponent.Cart;
                }
                // The template selector is set whether or not a domain component exists.
                m_refPARTCart.ItemTemplateSelector = new IFWThumbnailableTemplateSelector();
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_Cart not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }

            if (m_refPARTCancelBtn != null) { m_refPARTCancelBtn.Click += OnCancelClick; }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_CancelBtn not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }

            if (m_refPARTCopyBtn != null)
            {
                // The copy button's visibility combines three flags through the converter, which
                // is set to the Or operator with TrueMeansVisible false. The layers below use the
                // standard BooleanToVisibilityConverter on single flags instead.
                MultiBinding MBinding = new MultiBinding();
                MBinding.Bindings.Add(new Binding("IsDone") { Source = DomainComponent });
                MBinding.Bindings.Add(new Binding("IsCopyInProgress") { Source = DomainComponent });
                MBinding.Bindings.Add(new Binding("CancelledOrHasError") { Source = DomainComponent });
                MBinding.Converter = new IFWMultipleBooleansToVisibilityConverter { TrueMeansVisible = false, Operator = IFWMultipleBooleansToVisibilityConverter.LogicOperator.Or };
                m_refPARTCopyBtn.SetBinding(VisibilityProperty, MBinding);
                m_refPARTCopyBtn.Click += OnCopyClick;
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_CopyBtn not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }

            if (m_refPARTCopySuccessOKBtn != null) { m_refPARTCopySuccessOKBtn.Click += OnCopySuccessOKClick; }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_CopySuccessOKBtn not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }

            if (m_refPARTEmptySelectionBtn != null) { m_refPARTEmptySelectionBtn.Click += OnEmptySelectionClick; }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_EmptySelectionBtn not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }


            // PROGRESSBARS BINDING
            if (m_refPARTFillProgressBar != null)
            {
                // The fill bar shows how much of the free space the selection uses. For example,
                // with FreeSpace.ShortMB at 2000 and SelectionSize.ShortMB at 500, the bar is a
                // quarter full. WPF limits Value to Maximum, so a selection larger than the free
                // space shows as a full bar.
                m_refPARTFillProgressBar.Minimum = 0;
                Binding MaxBind = new Binding("FreeSpace.ShortMB")
                {
                    Source = DomainComponent
                };
                m_refPARTFillProgressBar.SetBinding(RangeBase.MaximumProperty, MaxBind);
                // RangeBase.Value binds two-way by default. OneWay stops the bar from writing a
                // limited value back into SelectionSize.
                Binding ValueBind = new Binding("SelectionSize.ShortMB")
                {
                    Source = DomainComponent,
                    Mode = BindingMode.OneWay
                };
                m_refPARTFillProgressBar.SetBinding(RangeBase.ValueProperty, ValueBind);
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_FillProgressBar not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }


            // VIEWS BINDINGS
            if (m_refPARTCopyingLayer != null)
            {
                // With BooleanToVisibilityConverter, true becomes Visible and false becomes
                // Collapsed. This layer follows IsCopyInProgress, the done layer follows IsDone,
                // and the error layer follows CancelledOrHasError.
                Binding VisibilityBind = new Binding("IsCopyInProgress") { Source = DomainComponent, Converter = new BooleanToVisibilityConverter() };
                m_refPARTCopyingLayer.SetBinding(VisibilityProperty, VisibilityBind);
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_CopyingLayer not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }

            if (m_refPARTDoneLayer != null)
            {
                Binding VisibilityBind = new Binding("IsDone") { Source = DomainComponent, Converter = new BooleanToVisibilityConverter() };
                m_refPARTDoneLayer.SetBinding(VisibilityProperty, VisibilityBind);
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_DoneLayer not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }

            if (m_refPARTDoneMessage != null)
            {
                // The done message comes from TypedInterface, the view VM, and not from the domain
                // component.
                Binding MsgBind = new Binding("DoneMessage") { Source = TypedInterface };
                m_refPARTDoneMessage.SetBinding(TextBlock.TextProperty, MsgBind);
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_DoneMessage not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }

            if (m_refPARTErrorLayer != null)
            {
                Binding VisibilityBind = new Binding("CancelledOrHasError") { Source = DomainComponent, Converter = new BooleanToVisibilityConverter() };
                m_refPARTErrorLayer.SetBinding(VisibilityProperty, VisibilityBind);
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_ErrorLayer not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }

            if (m_refPARTFreespaceSize != null)
            {
                // StringFormat adds the unit. For example, a ShortMB of 1536 is shown as "1536
                // MB".
                Binding MsgBind = new Binding("FreeSpace.ShortMB") { Source = DomainComponent, StringFormat = "{0} MB" };
                m_refPARTFreespaceSize.SetBinding(TextBlock.TextProperty, MsgBind);
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_FreespaceSize not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }

            if (m_refPARTSelectionSize != null)
            {
                Binding MsgBind = new Binding("SelectionSize.ShortMB") { Source = DomainComponent, StringFormat = "{0} MB" };
                m_refPARTSelectionSize.SetBinding(TextBlock.TextProperty, MsgBind);
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_SelectionSize not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }

            if (m_refPARTAlertMessage != null)
            {
                // The excess amount is shown on a second line. For example, an ExceedSize.ShortMB
                // of 120 is shown as "Please remove documents" followed by "(120 MB)".
                Binding MsgBind = new Binding("ExceedSize.ShortMB") { Source = DomainComponent, StringFormat = "Please remove documents\n({0} MB)" };
                m_refPARTAlertMessage.SetBinding(TextBlock.TextProperty, MsgBind);
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_AlertMessage not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }

            if (m_refPARTTransferredFileCount != null)
            {
                // Both file counts are bound without a format, so the TextBlock shows the value's
                // default string form.
                Binding MsgBind = new Binding("TransferredFileCount") { Source = DomainComponent };
                m_refPARTTransferredFileCount.SetBinding(TextBlock.TextProperty, MsgBind);
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_TransferredFileCount not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }

            if (m_refPARTTotalFileCount != null)
            {
                Binding MsgBind = new Binding("TotalFileCount") { Source = DomainComponent };
                m_refPARTTotalFileCount.SetBinding(TextBlock.TextProperty, MsgBind);
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_TotalFileCount not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }

            if (m_refPARTSpeed != null)
            {
                // For example, a Speed.ShortMB of 12 is shown as "12 MB/s".
                Binding MsgBind = new Binding("Speed.ShortMB") { Source = DomainComponent, StringFormat = "{0} MB/s" };
                m_refPARTSpeed.SetBinding(TextBlock.TextProperty, MsgBind);
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_Speed not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }

            if (m_refPARTCopyProgressBar != null)
            {
                // This uses OneWay for the same two-way default reason as the fill bar. Minimum
                // and Maximum are not set here, so the bar's range comes from the template or the
                // ProgressBar defaults.
                Binding ValueBind = new Binding("Progress")
                {
                    Source = DomainComponent,
                    Mode = BindingMode.OneWay
                };
                m_refPARTCopyProgressBar.SetBinding(RangeBase.ValueProperty, ValueBind);
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_CopyProgressBar not found in " + GetType().Name + " Template", IFWLogPriority.Medium);
            }
        }

        // Undoes BindToTemplateParts. It detaches the click handlers and calls ClearValue, which
        // removes the local bindings so each property falls back to its template or style value.
        // Setting the cart's ItemsSource to null stops the control from observing the cart
        // collection.
        protected override void UnbindFromTemplateParts()
        {
            if (m_refPARTCart != null) { m_refPARTCart.ItemsSource = null; }
            if (m_refPARTCancelBtn != null) { m_refPARTCancelBtn.Click -= OnCancelClick; }
            if (m_refPARTCopyBtn != null)
            {
                m_refPARTCopyBtn.Click -= OnCopyClick;
                m_refPARTCopyBtn.ClearValue(VisibilityProperty);
            }
            if (m_refPARTCopySuccessOKBtn != null) { m_refPARTCopySuccessOKBtn.Click -= OnCopySuccessOKClick; }
            if (m_refPARTEmptySelectionBtn != null)
            {
                m_refPARTEmptySelectionBtn.Click -= OnEmptySelectionClick;
                m_refPARTEmptySelectionBtn.ClearValue(VisibilityProperty);
            }
            if (m_refPARTFillProgressBar != null)
            {
                m_refPARTFillProgressBar.ClearValue(RangeBase.ValueProperty);
                m_refPARTFillProgressBar.ClearValue(RangeBase.MaximumProperty);
            }
            if (m_refPARTCopyingLayer != null) { m_refPARTCopyingLayer.ClearValue(VisibilityProperty); }
            if (m_refPARTDoneLayer != null) { m_refPARTDoneLayer.ClearValue(VisibilityProperty); }
            if (m_refPARTErrorLayer != null) { m_refPARTErrorLayer.ClearValue(VisibilityProperty); }
            if (m_refPARTFreespaceSize != null) { m_refPARTFreespaceSize.ClearValue(TextBlock.TextProperty); }
            if (m_refPARTSelectionSize != null) { m_refPARTSelectionSize.ClearValue(TextBlock.TextProperty); }
            if (m_refPARTAlertMessage != null) { m_refPARTAlertMessage.ClearValue(TextBlock.TextProperty); }
            if (m_refPARTTransferredFileCount != null) { m_refPARTTransferredFileCount.ClearValue(TextBlock.TextProperty); }
            if (m_refPARTTotalFileCount != null) { m_refPARTTotalFileCount.ClearValue(TextBlock.TextProperty); }
            if (m_refPARTSpeed != null) { m_refPARTSpeed.ClearValue(TextBlock.TextProperty); }
            if (m_refPARTCopyProgressBar != null) { m_refPARTCopyProgressBar.ClearValue(RangeBase.ValueProperty); }
            if (m_refPARTDoneLayer != null) { m_refPARTDoneLayer.ClearValue(VisibilityProperty); }
        }

        // GetTemplateChild returns null for a name the template does not contain, and casting null
        // gives null. An element with the right name but the wrong type makes the cast throw
        // InvalidCastException.
        protected override void GetTemplateParts()
        {
            m_refPARTCart = (ItemsControl)GetTemplateChild("PART_Cart");
            m_refPARTCancelBtn = (Button)GetTemplateChild("PART_CancelBtn");
            m_refPARTCopyBtn = (Button)GetTemplateChild("PART_CopyBtn");
            m_refPARTCopySuccessOKBtn = (Button)GetTemplateChild("PART_CopySuccessOKBtn");
            m_refPARTEmptySelectionBtn = (Button)GetTemplateChild("PART_EmptySelectionBtn");
            m_refPARTFillProgressBar = (ProgressBar)GetTemplateChild("PART_FillProgressBar");
            m_refPARTCopyingLayer = (Border)GetTemplateChild("PART_CopyingLayer");
            m_refPARTDoneLayer = (Border)GetTemplateChild("PART_DoneLayer");
            m_refPARTErrorLayer = (Border)GetTemplateChild("PART_ErrorLayer");
            m_refPARTErrorMessage = (TextBlock)GetTemplateChild("PART_ErrorMessage");
            m_refPARTDoneMessage = (TextBlock)GetTemplateChild("PART_DoneMessage");
            m_refPARTFreespaceSize = (TextBlock)GetTemplateChild("PART_FreespaceSize");
            m_refPARTSelectionSize = (TextBlock)GetTemplateChild("PART_SelectionSize");
            m_refPARTAlertMessage = (TextBlock)GetTemplateChild("PART_AlertMessage");
            m_refPARTTransferredFileCount = (TextBlock)GetTemplateChild("PART_TransferredFileCount");
            m_refPARTTotalFileCount = (TextBlock)GetTemplateChild("PART_TotalFileCount");
            m_refPARTSpeed = (TextBlock)GetTemplateChild("PART_Speed");
            m_refPARTCopyProgressBar = (ProgressBar)GetTemplateChild("PART_CopyProgressBar");
        }

        // With every reference set to null, later binding, unbinding and handler code skips all
        // the parts until GetTemplateParts fills them again.
        protected override void ClearTemplateParts()
        {
            m_refPARTCart = null;
            m_refPARTCancelBtn = null;
            m_refPARTCopyBtn = null;
            m_refPARTCopySuccessOKBtn = null;
            m_refPARTEmptySelectionBtn = null;
            m_refPARTFillProgressBar = null;
            m_refPARTCopyingLayer = null;
            m_refPARTDoneLayer = null;
            m_refPARTErrorLayer = null;
            m_refPARTErrorMessage = null;
            m_refPARTDoneMessage = null;
            m_refPARTFreespaceSize = null;
            m_refPARTSelectionSize = null;
            m_refPARTAlertMessage = null;
            m_refPARTTransferredFileCount = null;
            m_refPARTTotalFileCount = null;
            m_refPARTSpeed = null;
            m_refPARTCopyProgressBar = null;
        }

        // Nothing is copied from the asset view VM into the parts.
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWDefaultExportToUSBActivityViewVM refAssetViewVM)
        {
        }
        #endregion

        // The order matters. The old component's selection list is unregistered and its handler
        // removed before the base call, and the new component is subscribed and registered after
        // it. Registration happens only when ExportSelectionList, which is read through the
        // concrete IFWExportToUSBActivityDCVM type, is non-null and the service locator provides
        // IIFWExportInterfaceService.
        protected override void OnDomainComponentChanged(IIFWExportToUSBActivityContract refOldValue, IIFWExportToUSBActivityContract refNewValue)
        {
            if (refOldValue != null)
            {
                if (((IFWExportToUSBActivityDCVM)refOldValue).ExportSelectionList != null && ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWExportInterfaceService>())
                {
                    ServicesLocator.Resolve<IIFWExportInterfaceService>().UnregisterSelectionList(((IFWExportToUSBActivityDCVM)refOldValue).ExportSelectionList);
                }
                refOldValue.PropertyChanged -= OnDomainComponentPropertyChanged;
            }

            base.OnDomainComponentChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.PropertyChanged += OnDomainComponentPropertyChanged;

                // Only the cart's ItemsSource is updated here. The other bindings keep the Source
                // object captured when BindToTemplateParts ran.
                if (m_refPARTCart != null) { m_refPARTCart.ItemsSource = refNewValue.Cart; }

                if (((IFWExportToUSBActivityDCVM)refNewValue).ExportSelectionList != null && ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWExportInterfaceService>())
                {
                    ServicesLocator.Resolve<IIFWExportInterfaceService>().RegisterSelectionList(((IFWExportToUSBActivityDCVM)refNewValue).ExportSelectionList);
                }
            }
        }

        // Overloaded takes priority over everything else. Otherwise, whether there are items and
        // whether a USB key is plugged choose one of four states. For example, a component that is
        // not overloaded, has items and has no key goes to NoKeyAndItems. Nothing happens when
        // there is no domain component, and transitions are animated.
        private void ManageVisualStates()
        {
            if (DomainComponent != null)
            {
                if (DomainComponent.IsOverloaded) { VisualStateManager.GoToState(this, "Overloaded", true); }
                else
                {
                    if (DomainComponent.ContainsAtLeastOneItem)
                    {
                        VisualStateManager.GoToState(this, DomainComponent.IsUsbPlugged ? "KeyAndItems" : "NoKeyAndItems", true);
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, DomainComponent.IsUsbPlugged ? "KeyAndNoItems" : "NoKeyAndNoItems", true);
                    }
                }
            }
        }

        #region Event Handlers
        // Sets the visual state for the component's current values once the template is loaded.
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ManageVisualStates();
        }

        // Forwards the cancel click to the domain component.
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            DomainComponent.CancelExport();
        }

        // Forwards the copy click to the domain component, which starts the export.
        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
            DomainComponent.Export();
        }

        // Confirming the success message resets the domain component.
        private void OnCopySuccessOKClick(object sender, RoutedEventArgs e)
        {
            DomainComponent.Reset();
        }

        // The state is recomputed right after Clear instead of relying only on a
        // ContainsAtLeastOneItem change notice.
        private void OnEmptySelectionClick(object sender, RoutedEventArgs e)
        {
            DomainComponent.Clear();
            ManageVisualStates();
        }

        // Only the three flags that ManageVisualStates reads trigger a state update. When
        // ErrorType changes, the matching message text from TypedInterface is written into the
        // error part. Any other error value, including a no-error value, sets the text to an empty
        // string.
        private void OnDomainComponentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsOverloaded") { ManageVisualStates(); }
            if (e.PropertyName == "ContainsAtLeastOneItem") { ManageVisualStates(); }
            if (e.PropertyName == "IsUsbPlugged") { ManageVisualStates(); }
            if (e.PropertyName == "ErrorType" && m_refPARTErrorMessage != null)
            {
                switch (DomainComponent.ErrorType)
                {
                    case IFWUsbErrorType.AccessDenied:
                        m_refPARTErrorMessage.Text = TypedInterface.AccessDeniedMessage;
                        break;
                    case IFWUsbErrorType.KeyRemovedDuringTransfer:
                        m_refPARTErrorMessage.Text = TypedInterface.KeyRemovedMessage;
                        break;
                    case IFWUsbErrorType.RequestAborted:
                        m_refPARTErrorMessage.Text = TypedInterface.RequestAbortedMessage;
                        break;
                    default:
                        m_refPARTErrorMessage.Text = string.Empty;
                        break;
                }
            }

        }
        #endregion
    }
}
