namespace SellaNex.Assets.Medias.AssetViews
{
  using SellaNex.Assets.AssetViews;
  using SellaNex.Assets.Attributes;
  using SellaNex.Assets.Medias.Contracts;
  using SellaNex.Attributes;
  using SellaNex.Helpers;
  using SellaNex.MVVM.ViewModel;
  using SellaNex.MVVM.ViewModel.Attributes;
  using SellaNex.ServicesLocator.Interfaces.Logger;
  using System.ComponentModel;

  /// <summary>
  /// View model class for the IFWScratchCardAsset.
  /// </summary>
  [IFWAssetViewDefinitionAttribute(Name = "ScratchCard", ContractType = typeof(IIFWScratchCardContract))]
  [IFWComposer(DisplayedName = "Scratch Card", IsBrowsable = true)]
  public class IFWScratchCardViewVM : IFWAssetViewVM<IIFWScratchCardContract>
  {
    #region Constants

    /// <summary>
    /// The minimum brush size.
    /// </summary>
    private const int c_nBRUSH_SIZE_MINIMUM = 1;

    /// <summary>
    /// The maximum brush size.
    /// </summary>
    private const int c_nBRUSH_SIZE_MAXIMUM = 100; 
    #endregion

    #region Fields
    /// <summary>
    /// The brush size.
    /// </summary>
    protected int m_refBrushSize = 20;

        /// <summary>
        /// The brush harshness.
        /// </summary>
    protected double m_refBrushHarshness = 0.2;
    #endregion
    #region Constructor
    

    /// <summary>
    /// Initializes a new instance of the IFWScratchCardViewVM class.
    /// </summary>
    public IFWScratchCardViewVM()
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
    /// Gets or sets the brush size.
    /// </summary>
    [IFWComposerRangeConstraint(Min = c_nBRUSH_SIZE_MINIMUM, Max = c_nBRUSH_SIZE_MAXIMUM, Precision = 1)]
    [IFWComposer(Description = "Size of the scratched part for each touch",  DisplayedName = "Brush size", Category = "Scratch card", IsBrowsable = true)]
    [IFWViewModelInterfaceProperty]
    public int BrushSize
    {
      get { return m_refBrushSize; }
      set
      {
        int refOldValue = m_refBrushSize;

        // A rejected value leaves the previous size in place silently to the caller; only a debug
        // log entry records it.
        if (this.ValidateBrushSizeChange(refOldValue, value))
        {
          m_refBrushSize = value;
          
          this.HandleBrushSizeChanged(refOldValue, m_refBrushSize);

          this.NotifyPropertyChanged("BrushSize");

          this.RaiseBrushSizeChanged(refOldValue, m_refBrushSize);
        }
      }
    }
    
    /// <summary>
    /// Gets or sets the brush harshness.
    /// </summary>
    [IFWComposer(Description = "Indicates the scratched quantity for each touch.", DisplayedName = "Brush harshness", Category = "Scratch card", IsBrowsable = true)]
    [IFWViewModelInterfaceProperty]
    [IFWComposerRangeConstraint(Min = 0.01, Max = 1, Precision = 0.01)]
    public double BrushHarshness
    {
        get { return m_refBrushHarshness; }
        set
        {
            double refOldValue = m_refBrushHarshness;

            // Only equality is checked here; the 0.01 to 1 range exists only as a designer
            // constraint, so code can still assign values outside it.
            if (this.ValidateBrushHarshnessChange(refOldValue, value))
            {
                m_refBrushHarshness = value;

                // The hook runs before the property notification and the typed event, the same
                // order as for the brush size.
                this.HandleBrushHarshnessChanged(refOldValue, m_refBrushHarshness);

                this.NotifyPropertyChanged("BrushHarshness");

                this.RaiseBrushHarshnessChanged(refOldValue, m_refBrushHarshness);
            }
        }
    }
    #endregion
    #region Events

    /// <summary>
    /// Event raise when property changed.
    /// </summary>
    public event IFWPropertyChangedEventHandler<int> BrushSizeChanged;
    /// <summary>
    /// Raised after the generic property notification, with the old and new harshness.
    /// </summary>
    public event IFWPropertyChangedEventHandler<double> BrushHarshnessChanged;
    #endregion

    #region Methods

    #region Events raising

    /// <summary>
    /// Raises the BrushSizeChanged when a property changed.
    /// </summary>
    /// <param name="refOldValue">old value</param>
    /// <param name="refNewValue">new value</param>
    protected void RaiseBrushSizeChanged(int refOldValue, int refNewValue)
    {
      if (this.BrushSizeChanged != null)
      {
        this.BrushSizeChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Raises the BrushHarshnessChanged when a property changed.
    /// </summary>
    /// <param name="refOldValue">old value</param>
    /// <param name="refNewValue">new value</param>
    protected void RaiseBrushHarshnessChanged(double refOldValue, double refNewValue)
    {
        // Without a subscriber the raise is skipped.
        if (this.BrushHarshnessChanged != null)
        {
            this.BrushHarshnessChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }
    } 
    #endregion

    #region Events handling

    /// <summary>
    /// Validate the brush size due to be changed.
    /// </summary>
    /// <param name="refOldValue">old value</param>
    /// <param name="refRequestedValue">new value</param>
    /// <returns>true if the requested value is valid</returns>
    protected virtual bool ValidateBrushSizeChange(int refOldValue, int refRequestedValue)
    {
      // A repeated value is rejected before the range check, so re-setting the same size neither
      // logs nor notifies.
      if (refOldValue == refRequestedValue)
      {
        return false;
      }

      // condition is not met
      if (refRequestedValue < c_nBRUSH_SIZE_MINIMUM || refRequestedValue > c_nBRUSH_SIZE_MAXIMUM)
      {
        // Out of range is logged at medium priority but not thrown; the setter simply ignores the
        // value. For example, 0 or 101 are logged and dropped, while 1 and 100 are both accepted.
        IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Brush size is not within the interval [" + c_nBRUSH_SIZE_MINIMUM + "," + c_nBRUSH_SIZE_MAXIMUM + "]", IFWLogPriority.Medium);
      }

      // The bounds are inclusive and match the designer range constraint on the property, so the
      // editor and this check agree on 1 to 100.
      return refRequestedValue >= c_nBRUSH_SIZE_MINIMUM && refRequestedValue <= c_nBRUSH_SIZE_MAXIMUM;
    }

    /// <summary>
    /// Handle the brush size changed.
    /// </summary>
    /// <param name="refOldValue">old value</param>
    /// <param name="refNewValue">new value</param>
    protected virtual void HandleBrushSizeChanged(int refOldValue, int refNewValue)
    {
    }

    /// <summary>
    /// Validate the brush harshness due to be changed.
    /// </summary>
    /// <param name="refOldValue">old value</param>
    /// <param name="refRequestedValue">new value</param>
    /// <returns>true if the requested value is valid</returns>
    protected virtual bool ValidateBrushHarshnessChange(double refOldValue, double refRequestedValue)
    {
        // Exact floating-point equality: a value differing only by rounding still counts as a
        // change and raises notifications.
        return !(refOldValue == refRequestedValue);
    }

    /// <summary>
    /// Handle the brush harshness changed.
    /// </summary>
    /// <param name="refOldValue">old value</param>
    /// <param name="refNewValue">new value</param>
    protected virtual void HandleBrushHarshnessChanged(double refOldValue, double refNewValue)
    {
    } 
    #endregion
    #endregion  
  }
}
