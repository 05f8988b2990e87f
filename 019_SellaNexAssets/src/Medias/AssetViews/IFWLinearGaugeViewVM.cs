namespace SellaNex.Assets.Medias.AssetViews
{
  using System.ComponentModel;

  using SellaNex.Assets.AssetViews;
  using SellaNex.Assets.Attributes;
  using SellaNex.Assets.Medias.Common;
  using SellaNex.Attributes;
  using SellaNex.MVVM.ViewModel;
  using SellaNex.MVVM.ViewModel.Attributes;
  using SellaNex.Assets.Medias.Contracts;

    /// <summary>
  /// View model class for the IFWLinearGaugeAsset.
  /// </summary>
  [IFWAssetViewDefinitionAttribute(Name = "Linear Gauge", ContractType = typeof(IIFWLinearGaugeContract))]
  [IFWComposer(DisplayedName = "Linear Gauge", IsBrowsable = true)]
  public class IFWLinearGaugeViewVM : IFWAssetViewVM<IIFWLinearGaugeContract>
  {
    #region Fields

    /// <summary>
    /// The gauge direction mode.
    /// </summary>
    protected IFWGaugeDirection m_refGaugeDirectionMode;
    #endregion

    #region Constructor
    

    /// <summary>
    /// Initializes a new instance of the IFWLinearGaugeViewVM class.
    /// </summary>
    public IFWLinearGaugeViewVM()
      : base()
    {
      // Empty implementation.
    } 
    #endregion

    #region Public Methods

    /// <summary>
    /// Called when the instance is disposed
    /// </summary>
    public override void Dispose()
    {
      // Nothing of its own is released here; disposal is left to the base view model.
      base.Dispose();
    }
    #endregion

    #region	Properties

    /// <summary>
    /// Gets or sets the gauge direction mode.
    /// </summary>        
    [IFWViewModelInterfaceProperty]
    [IFWComposer(DisplayedName = "Fill direction", Description = "sets the direction used to fill the gauge. You can choose : Left to right, Right to left, Top to bottom, Bottom to top", IsBrowsable = true, Category = "Linear Gauge")]
    [IFWShowHeader(true)]
    [IFWEditable(true)]
    [Browsable(true)]
    public virtual IFWGaugeDirection GaugeDirectionMode
    {
      get { return m_refGaugeDirectionMode; }
      set
      {
        IFWGaugeDirection refOldValue = m_refGaugeDirectionMode;

        // Validation gates the whole sequence: when it returns false, the field, hook,
        // notification and event are all skipped.
        if (this.ValidateGaugeDirectionModeChange(refOldValue, value))
        {
          m_refGaugeDirectionMode = value;

          // The order is hook, then binding notification, then the typed event; subclasses that
          // depend on seeing the change first rely on it.
          this.HandleGaugeDirectionModeChanged(refOldValue, m_refGaugeDirectionMode);

          this.NotifyPropertyChanged("GaugeDirectionMode");

          this.RaiseGaugeDirectionModeChanged(refOldValue, m_refGaugeDirectionMode);
        }
      }
    } 
    #endregion
    #region Events

    /// <summary>
    /// Event raise when property changed.
    /// </summary>
    public event IFWPropertyChangedEventHandler<IFWGaugeDirection> GaugeDirectionModeChanged;
    #endregion

    #region Methods

    #region Events raising

    /// <summary>
    /// Raises the GaugeDirectionModeChanged when a property changed.
    /// </summary>
    /// <param name="refOldValue">old value</param>
    /// <param name="refNewValue">new value</param>
    protected void RaiseGaugeDirectionModeChanged(IFWGaugeDirection refOldValue, IFWGaugeDirection refNewValue)
    {
      // Without a subscriber the raise is skipped.
      if (this.GaugeDirectionModeChanged != null)
      {
        this.GaugeDirectionModeChanged(this, new IFWPropertyChangedEventArgs<IFWGaugeDirection>(refOldValue, refNewValue));
      }
    } 
    #endregion

    #region Events handling

    /// <summary>
    /// Validate the gauge direction mode due to be changed.
    /// </summary>
    /// <param name="refOldValue">old value</param>
    /// <param name="refRequestedValue">new value</param>
    /// <returns>true if the requested value is valid</returns>
    protected virtual bool ValidateGaugeDirectionModeChange(IFWGaugeDirection refOldValue, IFWGaugeDirection refRequestedValue)
    {
      // Only an unchanged value is rejected; any enum value, including one outside the defined
      // members, is accepted. An override can tighten this.
      return !(refOldValue == refRequestedValue);
    }

    /// <summary>
    /// Handle the gauge direction mode changed.
    /// </summary>
    /// <param name="refOldValue">old value</param>
    /// <param name="refNewValue">new value</param>
    protected virtual void HandleGaugeDirectionModeChanged(IFWGaugeDirection refOldValue, IFWGaugeDirection refNewValue)
    {
    } 
    #endregion
    #endregion  
  }
}
