namespace SellaNex.Assets.Medias.AssetViews
{
  using System.ComponentModel;
  using SellaNex.Assets.Attributes;
  using SellaNex.Assets.Medias.Contracts;
  using SellaNex.Attributes;
  using SellaNex.MVVM.ViewModel;
  using SellaNex.MVVM.ViewModel.Attributes;

  /// <summary>
  /// View model class for the AssetViews scenario.
  /// </summary>
  [IFWAssetViewDefinitionAttribute(Name = "Vertical Document", 
                                   ContractType = typeof(IIFWDocumentContract),
                                   Priority = 5)]
  [IFWComposerAttribute(DisplayedName = "Vertical scroll", IsBrowsable = true)]
  public class IFWVerticalDocumentViewVM : IFWAbstractDocumentViewVM
  {       
    #region Fields
    /// <summary>
    /// Whether the curtain shadows are shown.
    /// </summary>
    protected bool m_refShowCurtainShadows;
    #endregion

    #region Public Properties
    /// <summary>
    /// Same property and change sequence as the horizontal document view, kept separately on this
    /// class.
    /// </summary>
    [IFWComposerAttribute(DisplayedName = "Show curtain shadows", IsBrowsable = true, Category = "Appearance")]
    [IFWViewModelInterfaceProperty]
    public bool ShowCurtainShadows
    {
      get
      {
        return m_refShowCurtainShadows;
      }

      set
      {
        // The old value is captured before the write so that the hook and the event both receive
        // the prior state.
        bool refOldValue = m_refShowCurtainShadows;

        if (m_refShowCurtainShadows != value)
        {
          m_refShowCurtainShadows = value;

            // The override hook runs first, then the binding notification, then the typed event;
            // listeners therefore always see the new field value.
            HandleShowCurtainShadowsChanged(refOldValue, m_refShowCurtainShadows);

            this.NotifyPropertyChanged("ShowCurtainShadows");

            this.RaiseShowCurtainShadowsChanged(refOldValue, m_refShowCurtainShadows);
        }
      }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Carries both the old and the new value; it is raised only when the value actually changes.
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
        // Without a subscriber the raise is skipped.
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
