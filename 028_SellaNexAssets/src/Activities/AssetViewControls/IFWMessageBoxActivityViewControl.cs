/*
 * A templated WPF control that shows a message box view model as a message text, a close button
 * and a loading indicator. When the view model is set, the control subscribes to its three change
 * events and copies the current values into whichever template parts exist. Each change event then
 * reapplies one value. The Manage methods null-check their part, so a value that arrives while a
 * part is missing is dropped until InitializeTemplatePartsFromAssetViewVM reads the view model
 * again. A click on the close button closes the view model's domain component.
 */
using SellaNex.Assets.Activities.AssetViews;
using SellaNex.Assets.Activities.Contracts;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.ViewControls;
using SellaNex.Controls.Common;
using SellaNex.MVVM.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Assets.Activities.AssetViewControls
{
  [IFWViewControlDefinition(InterfaceType = typeof(IFWMessageBoxActivityViewVM))]
  [TemplatePart(Name = "PART_LoadingIndicator", Type = typeof(FrameworkElement))]
  [TemplatePart(Name = "PART_MessageLabel", Type = typeof(TextBlock))]
  [TemplatePart(Name = "PART_CloseButton", Type = typeof(IFWButton))]
  public class IFWMessageBoxActivityViewControl
    : IFWAbstractAssetViewControl<IFWMessageBoxActivityViewVM, IIFWMessageBoxActivity>
  {
    #region Template Parts

    /// <summary>
    /// Template part fields stay null until GetTemplateParts fills them, and ClearTemplateParts
    /// resets them. Every user of these fields checks for null first.
    /// </summary>
    private TextBlock m_PARTMessageLabel = null;
    private IFWButton m_PARTCloseButton = null;
    private FrameworkElement m_PARTLoadingIndicator = null;
    #endregion

    #region Methods

    /// <summary>
    /// Called when the CloseButton is clicked.
    /// </summary>
    /// <param name="sender">Sender of the event (<see cref="IFWButton"/>).</param>
    /// <param name="e">Routed event args.</param>
    void OnCloseButtonClick (object sender, RoutedEventArgs e)
    {
      // The close request goes through the view model's domain component, not through this
      // control.
      TypedInterface.DomainComponent.Close ();
    }

    /// <summary>
    /// The three change handlers only forward the new value to the matching Manage method.
    /// </summary>
    void OnAssetViewVMMessageLabelChanged (object sender, IFWPropertyChangedEventArgs<string> args)
    {
      ManageMessageLabel (args.NewValue);
    }

    void OnAssetViewVMCloseButtonLabelChanged (object sender, IFWPropertyChangedEventArgs<string> args)
    {
      ManageCloseButtonLabel (args.NewValue);
    }

    void OnAssetViewVMTypeChanged (object sender, IFWPropertyChangedEventArgs<MessageBoxType> args)
    {
      ManageMessageBoxType (args.NewValue);
    }
    #endregion

    protected override void OnTypedInterfaceChanged (IFWMessageBoxActivityViewVM refOldValue, IFWMessageBoxActivityViewVM refNewValue)
    {
      base.OnTypedInterfaceChanged (refOldValue, refNewValue);

      // Detaching from the old view model stops a replaced view model from still updating this
      // control.
      if (refOldValue != null)
      {
        refOldValue.MessageLabelChanged -= OnAssetViewVMMessageLabelChanged;
        refOldValue.CloseButtonLabelChanged -= OnAssetViewVMCloseButtonLabelChanged;
        refOldValue.TypeChanged -= OnAssetViewVMTypeChanged;
      }

      if (refNewValue != null)
      {
        refNewValue.MessageLabelChanged += OnAssetViewVMMessageLabelChanged;
        refNewValue.CloseButtonLabelChanged += OnAssetViewVMCloseButtonLabelChanged;
        refNewValue.TypeChanged += OnAssetViewVMTypeChanged;

        // The change events only report later changes, so the current values are pulled here once.
        InitializeTemplatePartsFromAssetViewVM (refNewValue);
      }
    }

    protected override void BindToTemplateParts ()
    {
      if (m_PARTCloseButton != null)
      {
        // Each call adds one more subscription, so this must pair with UnbindFromTemplateParts.
        // Otherwise a single click would call Close more than once.
        m_PARTCloseButton.Click += OnCloseButtonClick;
      }
    }

    protected override void ClearTemplateParts ()
    {
      m_PARTMessageLabel = null;
      m_PARTCloseButton = null;
      m_PARTLoadingIndicator = null;
    }

    protected override void GetTemplateParts ()
    {
      // A name that is absent from the template yields null. A direct cast throws if the template
      // puts an element of another type under that name.
      m_PARTMessageLabel = (TextBlock)GetTemplateChild ("PART_MessageLabel");
      m_PARTCloseButton = (IFWButton)GetTemplateChild ("PART_CloseButton");
      m_PARTLoadingIndicator = (FrameworkElement)GetTemplateChild ("PART_LoadingIndicator");
    }

    protected override void InitializeTemplatePartsFromAssetViewVM (IFWMessageBoxActivityViewVM refAssetViewVM)
    {
      ManageMessageLabel (refAssetViewVM.MessageLabel);
      ManageCloseButtonLabel (refAssetViewVM.CloseButtonLabel);
      ManageMessageBoxType (refAssetViewVM.Type);
    }

    protected override void UnbindFromTemplateParts ()
    {
      if (m_PARTCloseButton != null)
      {
        m_PARTCloseButton.Click -= OnCloseButtonClick;
      }
    }

    void ManageMessageLabel(string label)
    {
      if (m_PARTMessageLabel != null)
      {
        // A null label clears the shown text.
        m_PARTMessageLabel.Text = label;
      }
    }

    void ManageCloseButtonLabel(string label)
    {
      if (m_PARTCloseButton != null)
      {
        // The label is set as plain string content of the button.
        m_PARTCloseButton.Content = label;
      }
    }

    void ManageMessageBoxType (MessageBoxType type)
    {
      if (m_PARTCloseButton != null)
      {
        // Only MessageBoxType.Confirm shows the close button and hides the loading indicator; every
        // other type does the reverse, so exactly one of the two is visible once both parts are
        // present.
        m_PARTCloseButton.Visibility = type == MessageBoxType.Confirm ? Visibility.Visible : Visibility.Collapsed;
      }

      // The indicator is checked on its own, so a template without a close button still toggles
      // it.
      if (m_PARTLoadingIndicator != null)
      {
        m_PARTLoadingIndicator.Visibility = type == MessageBoxType.Confirm ? Visibility.Collapsed : Visibility.Visible;
      }
    }
  }
}
