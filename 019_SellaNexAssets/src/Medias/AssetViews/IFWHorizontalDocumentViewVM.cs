namespace SellaNex.Assets.Medias.AssetViews
{
  using System.ComponentModel;
  using SellaNex.Assets.Attributes;
  using SellaNex.Assets.Medias.Contracts;
  using SellaNex.Attributes;
  using SellaNex.Helpers;
  using SellaNex.MVVM.ViewModel;
  using SellaNex.MVVM.ViewModel.Attributes;
  using SellaNex.ServicesLocator.Interfaces.Logger;

  /// <summary>
  /// View model class for the AssetViews scenario.
  /// </summary>
  [IFWAssetViewDefinitionAttribute(
    Name = "Horizontal Document",
    ContractType = typeof(IIFWDocumentContract),
    Priority = 10)]
  [IFWComposerAttribute(DisplayedName = "Horizontal scroll", IsBrowsable = true)]
  public class IFWHorizontalDocumentViewVM : IFWAbstractDocumentViewVM
  {                
    #region Fields
    /// <summary>
    /// Whether the curtain shadows are shown.
    /// </summary>
    protected bool m_refShowCurtainShadows;
    #endregion

    #region Public Properties
    /// <summary>
    /// Shown in the designer under "Appearance"; a write with the current value changes nothing and
    /// raises no notification.
    /// </summary>
    [IFWViewModelInterfacePropertyAttribute]
    [IFWComposerAttribute(DisplayedName = "Show curtain shadows", IsBrowsable = true, Category = "Appearance")]
    public bool ShowCurtainShadows
    {
      get
      {
        return m_refShowCurtainShadows;
      }

      set
      {
        // The old value is captured before the field is overwritten so that the hook and the event
        // both receive the prior state.
        bool refOldValue = m_refShowCurtainShadows;

        if (m_refShowCurtainShadows != value)
        {
          m_refShowCurtainShadows = value;

            // The override hook runs before the generic property notification, so a subclass
            // reacting here sees the new field value before any binding refresh.
            HandleShowCurtainShadowsChanged(refOldValue, m_refShowCurtainShadows);

            // The typed event is raised last, after bindings have been told, so its listeners
            // observe the fully updated view model.
            this.NotifyPropertyChanged("ShowCurtainShadows");

            RaiseShowCurtainShadowsChanged(refOldValue, m_refShowCurtainShadows);
        }
      }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Carries both the old and the new value, unlike the plain property-changed notification.
    /// </summary>
    public event IFWPropertyChangedEventHandler<bool> ShowCurtainShadowsChanged;
    #endregion.

    #region Private methods
    /// <summary>
    /// Fires when <see cref="ShowCurtainShadows"/> value is changed.
    /// </summary>
    /// <param name="refOldValue">The old value.</param>
    /// <param name="refNewValue">The new value.</param>
    protected void RaiseShowCurtainShadowsChanged(bool refOldValue, bool refNewValue)
    {
        // The null check skips the raise when nobody has subscribed.
        if (ShowCurtainShadowsChanged != null)
        {
            this.ShowCurtainShadowsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
    }
    
    /// <summary>
    /// The function called when <see cref="ShowCurtainShadows"/> is changed.
    /// </summary>
    /// <param name="refOldValue">The old value.</param>
    /// <param name="refNewValue">The new value.</param>
    protected virtual void HandleShowCurtainShadowsChanged(bool refOldValue, bool refNewValue)
    {
      // Override to implement behavior.
    } 
    #endregion
  }
}
