namespace SellaNex.Assets.Collections.CollectionViews
{
  using SellaNex.Assets.Attributes;
  using SellaNex.Assets.Containers.ContainerFamilies;
  using SellaNex.Assets.Collections.CollectionViews.Common;
  using SellaNex.Attributes;
  using SellaNex.Common;
  using SellaNex.Maths;
  using SellaNex.MVVM.Contracts;
  using SellaNex.MVVM.ViewModel;
  using SellaNex.MVVM.ViewModel.Attributes;
  using SellaNex.MVVM.ViewModel.TreeViewModel;

  /// <summary>
  /// ViewModel of an IFWAssetGridCollectionViewAO.
  /// </summary>
  [IFWComposer(DisplayedName = "Asset Grid", IsBrowsable = true)]
  [IFWCollectionViewDefinition(Name = "AssetGrid", ContainerFamilyType = typeof(IIFWAssetGridContainerFamily))]
  public class IFWAssetGridCollectionViewVM : IFWAbstractWithoutFocusCollectionViewVM,
                                              IIFWCollectionWithOrientation,
                                              IIFWViewModel
  {
    /// <summary>
    /// Get the icon.
    /// </summary>
    public override IFWIcon Icon
    {
      get { return IFWCollectionIcons.AssetGrid; }
    }

    #region Scroll properties
    /// <summary>
    /// Axis property.
    /// </summary>
    protected IFWAxis m_refAxis;

    /// <summary>
    /// Get or set the orientation of this Collection.
    /// </summary>
    [IFWViewModelInterfaceProperty]
    [IFWComposer(DisplayedName = "Orientation", IsBrowsable = true, Category = "Appearance")]
    public IFWAxis Axis
    {
      get
      {
        return m_refAxis;
      }
      set
      {
        IFWAxis refOldValue = m_refAxis;

        // Equal values are ignored, so re-assigning the current axis fires no notification and
        // does not re-run the fix-ups in HandleAxisChanged.
        if (m_refAxis != value)
        {
          m_refAxis = value;

          // Unlike the other setters here, the property-changed notification goes out before the
          // handler. Listeners see the new Axis first, then a second wave of Rows, Columns,
          // direction and alignment notifications from the fix-ups.
          NotifyPropertyChanged("Axis");
          HandleAxisChanged(refOldValue, m_refAxis);
          RaiseAxisChanged(refOldValue, m_refAxis);
        }
      }
    }

    /// <summary>
    /// AxisChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<IFWAxis> AxisChanged;

    /// <summary>
    /// Raise the AxisChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseAxisChanged(IFWAxis refOldValue, IFWAxis refNewValue)
    {
      if (null != AxisChanged)
      {
        AxisChanged(this, new IFWPropertyChangedEventArgs<IFWAxis>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// HandleAxisChanged method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected virtual void HandleAxisChanged(IFWAxis refOldValue, IFWAxis refNewValue)
    {
      // Fix the current Rows and Columns property values
      if (refNewValue == IFWAxis.Horizontal)
      {
        // Runs after m_refAxis already holds the new value, so both getters would answer for the
        // new axis; the stored fields are compared instead.
        if (m_refColumns != m_refRows)
        {
          Rows = m_refColumns;
        }

        // The validator would already reject an Up or Down scroll under a horizontal axis, so here
        // the setter gets Left. For example, switching from Vertical with ScrollDirection Down
        // gives ScrollDirection Left.
        if (ScrollDirection != IFWScrollDirection.LeftToRight && ScrollDirection != IFWScrollDirection.RightToLeft)
        {
          ScrollDirection = IFWScrollDirection.LeftToRight;
        }

        // The fill direction runs across the scroll axis, so a horizontal grid fills Up or Down. A
        // leftover Left or Right becomes Up.
        if (FillDirection != IFWScrollDirection.TopToBottom && FillDirection != IFWScrollDirection.BottomToTop)
        {
          FillDirection = IFWScrollDirection.TopToBottom;
        }

        // In a horizontal grid only the horizontal alignment follows ScrollDirection and
        // CenterJustify (see UpdateContentAlignmentProperties). The vertical alignment is pinned
        // to Center here and nothing else resets it.
        VerticalContentAlignment = IFWVerticalAlignment.Center;
      }

      // This is a separate if, not an else, so any axis value other than Horizontal or Vertical
      // leaves every dependent property untouched.
      if (refNewValue == IFWAxis.Vertical)
      {
        if (m_refColumns != m_refRows)
        {
          Columns = m_refRows;
        }

        // This mirrors the horizontal case. A leftover Left or Right scroll becomes Up, so the
        // validator accepts it under the vertical axis.
        if (ScrollDirection != IFWScrollDirection.TopToBottom && ScrollDirection != IFWScrollDirection.BottomToTop)
        {
          ScrollDirection = IFWScrollDirection.TopToBottom;
        }

        // A leftover Up or Down fill becomes Left.
        if (FillDirection != IFWScrollDirection.LeftToRight && FillDirection != IFWScrollDirection.RightToLeft)
        {
          FillDirection = IFWScrollDirection.LeftToRight;
        }

        // In a vertical grid only the vertical alignment is driven by the scroll direction, so the
        // horizontal one is pinned to Center.
        HorizontalContentAlignment = IFWHorizontalAlignment.Center;
      }
    }
    #endregion

    #region Dimension properties

    // These 2 properties won't display a scale on the property grid
    #region Rows

    /// <summary>
    /// Rows property.
    /// </summary>
    protected int m_refRows = 1;

    /// <summary>
    /// Get or set the number of rows displayed in horizontal orientation.
    /// </summary>
    [IFWViewModelInterfaceProperty]
    [IFWComposer(DisplayedName = "Rows", IsBrowsable = true, Category = "Appearance", Description = "Rows in horizontal orientation")]
    public int Rows
    {
      get
      {
        // Rows only means something in horizontal orientation. In any other orientation it reads
        // as 0 even though m_refRows keeps its stored value.
        if (Axis != IFWAxis.Horizontal)
        {
          return 0;
        }

        // Zero or negative stored values read back as 1, so a horizontal grid always reports at
        // least one row. For example, m_refRows = -3 reads as 1.
        return m_refRows >= 1 ? m_refRows : 1;
      }

      set
      {
        int refOldValue = m_refRows;

        // This compares against the raw field, not the clamped getter. Assigning 0 over a stored 1
        // is therefore a real change and raises events, even though Rows still reads 1.
        if (m_refRows != value)
        {
          m_refRows = value;

          HandleRowsChanged(refOldValue, m_refRows);
          NotifyPropertyChanged("Rows");
          RaiseRowsChanged(refOldValue, m_refRows);
        }
      }
    }

    /// <summary>
    /// RowsChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<int> RowsChanged;

    /// <summary>
    /// Raise the RowsChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseRowsChanged(int refOldValue, int refNewValue)
    {
      if (null != RowsChanged)
      {
        RowsChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// HandleRowsChanged method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected virtual void HandleRowsChanged(int refOldValue, int refNewValue)
    {
    } 
    #endregion

    #region Columns

    /// <summary>
    /// Columns property.
    /// </summary>
    protected int m_refColumns = 1;

    /// <summary>
    /// Get or set the number of columns displayed in vertical orientation.
    /// </summary>
    [IFWViewModelInterfaceProperty]
    [IFWComposer(DisplayedName = "Columns", IsBrowsable = true, Category = "Appearance", Description = "Columns in vertical orientation")]
    public int Columns
    {
      get
      {
        // Columns only means something in vertical orientation and reads as 0 otherwise. The
        // stored value is kept.
        if (Axis != IFWAxis.Vertical)
        {
          return 0;
        }

        // Values below 1 read back as 1, so a vertical grid always reports at least one column.
        return m_refColumns >= 1 ? m_refColumns : 1;
      }

      set
      {
        int refOldValue = m_refColumns;

        // This compares the raw field, so a value the getter would clamp still counts as a change.
        if (m_refColumns != value)
        {
          m_refColumns = value;

          HandleColumnsChanged(refOldValue, m_refColumns);
          NotifyPropertyChanged("Columns");
          RaiseColumnsChanged(refOldValue, m_refColumns);
        }
      }
    }

    /// <summary>
    /// ColumnsChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<int> ColumnsChanged;

    /// <summary>
    /// Raise the ColumnsChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseColumnsChanged(int refOldValue, int refNewValue)
    {
      if (null != ColumnsChanged)
      {
        ColumnsChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// HandleColumnsChanged method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected virtual void HandleColumnsChanged(int refOldValue, int refNewValue)
    {
    } 
    #endregion

    #region ScrollDirection

    /// <summary>
    /// ScrollDirection property.
    /// </summary>
    protected IFWScrollDirection m_refScrollDirection;

    /// <summary>
    /// Get or set the indicates the scroll direction.
    /// </summary>
    [IFWViewModelInterfaceProperty]
    [IFWComposer(Description = "Indicates the scroll direction", DisplayedName = "Scroll direction", Category = "Appearance", IsBrowsable = true)]
    public IFWScrollDirection ScrollDirection
    {
      get
      {
        return m_refScrollDirection;
      }

      set
      {
        IFWScrollDirection refOldValue = m_refScrollDirection;

        // A request that fails validation is dropped silently: no exception, no notification, and
        // the old value stays. This covers both a direction that does not fit the current axis and
        // a repeat of the current value.
        if (ValidateScrollDirectionChange(refOldValue, value))
        {
          m_refScrollDirection = value;

          // The handler runs before the notification. The invert flags and content alignment are
          // therefore already updated when listeners hear about ScrollDirection.
          HandleScrollDirectionChanged(refOldValue, m_refScrollDirection);
          NotifyPropertyChanged("ScrollDirection");
          RaiseScrollDirectionChanged(refOldValue, m_refScrollDirection);
        }
      }
    }

    /// <summary>
    /// ScrollDirectionChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<IFWScrollDirection> ScrollDirectionChanged;

    /// <summary>
    /// Raise the ScrollDirectionChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseScrollDirectionChanged(IFWScrollDirection refOldValue, IFWScrollDirection refNewValue)
    {
      if (null != ScrollDirectionChanged)
      {
        ScrollDirectionChanged(this, new IFWPropertyChangedEventArgs<IFWScrollDirection>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// ValidateScrollDirectionChange method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refRequestedValue">Requested value.</param>
    /// <returns>True if the change is valid, false otherwise.</returns>
    protected virtual bool ValidateScrollDirectionChange(IFWScrollDirection refOldValue, IFWScrollDirection refRequestedValue)
    {
      // Check for the compatibility between Axis and ScrollDirection value
      if (Axis == IFWAxis.Horizontal)
      {
        if (refRequestedValue == IFWScrollDirection.TopToBottom || refRequestedValue == IFWScrollDirection.BottomToTop)
        {
          return false;
        }
      }
      else if (Axis == IFWAxis.Vertical)
      {
        if (refRequestedValue == IFWScrollDirection.LeftToRight || refRequestedValue == IFWScrollDirection.RightToLeft)
        {
          return false;
        }
      }

      // Reaching here means the value fits the axis, so the remaining rule is that it must
      // actually differ.
      return refOldValue != refRequestedValue;
    }

    /// <summary>
    /// HandleScrollDirectionChanged method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected virtual void HandleScrollDirectionChanged(IFWScrollDirection refOldValue, IFWScrollDirection refNewValue)
    {
      // Both derived sets depend on ScrollDirection, so they are recomputed on every accepted
      // change.
      UpdateInvertRowColumnOrderProperties();
      UpdateContentAlignmentProperties();
    }
    #endregion

    #region FillDirection

    /// <summary>
    /// FillDirection property.
    /// </summary>
    protected IFWScrollDirection m_refFillDirection = IFWScrollDirection.TopToBottom;

    /// <summary>
    /// Get or set the indicates the fill direction.
    /// </summary>
    [IFWComposer(Description = "Indicates the fill direction", DisplayedName = "Fill direction", Category = "Appearance", IsBrowsable = true)]
    [IFWViewModelInterfaceProperty]
    public IFWScrollDirection FillDirection
    {
      get
      {
        return m_refFillDirection;
      }

      set
      {
        IFWScrollDirection refOldValue = m_refFillDirection;

        // Rejected requests are ignored without notice, as for ScrollDirection.
        if (ValidateFillDirectionChange(refOldValue, value))
        {
          m_refFillDirection = value;

          HandleFillDirectionChanged(refOldValue, m_refFillDirection);
          NotifyPropertyChanged("FillDirection");
          RaiseFillDirectionChanged(refOldValue, m_refFillDirection);
        }
      }
    }

    /// <summary>
    /// FillDirectionChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<IFWScrollDirection> FillDirectionChanged;

    /// <summary>
    /// Raise the FillDirectionChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseFillDirectionChanged(IFWScrollDirection refOldValue, IFWScrollDirection refNewValue)
    {
      if (null != FillDirectionChanged)
      {
        FillDirectionChanged(this, new IFWPropertyChangedEventArgs<IFWScrollDirection>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// ValidateFillDirectionChange method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refRequestedValue">Requested vlaue.</param>
    /// <returns>True if the change is valid, false otherwise.</returns>
    protected virtual bool ValidateFillDirectionChange(IFWScrollDirection refOldValue, IFWScrollDirection refRequestedValue)
    {
      // Check for the compatibility between Axis and ScrollDirection / FillDirection value
      if (Axis == IFWAxis.Horizontal)
      {
        if (refRequestedValue == IFWScrollDirection.LeftToRight || refRequestedValue == IFWScrollDirection.RightToLeft)
        {
          return false;
        }
      }
      else if (Axis == IFWAxis.Vertical)
      {
        if (refRequestedValue == IFWScrollDirection.TopToBottom || refRequestedValue == IFWScrollDirection.BottomToTop)
        {
          return false;
        }
      }

      // Past the axis check, the only remaining rule is that the value must differ from the old
      // one.
      return refOldValue != refRequestedValue;
    }

    /// <summary>
    /// HandleFillDirectionChanged method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected virtual void HandleFillDirectionChanged(IFWScrollDirection refOldValue, IFWScrollDirection refNewValue)
    {
      // FillDirection decides one of the two invert flags, so it is recomputed here. The alignment
      // refresh only reads ScrollDirection and CenterJustify.
      UpdateInvertRowColumnOrderProperties();
      UpdateContentAlignmentProperties();
    } 
    #endregion

    #region CenterJustify

    /// <summary>
    /// CenterJustify property
    /// </summary>
    protected bool m_refCenterJustify = true;

    /// <summary>
    /// Get or set the indicates if when there are few elements, the elements are aligned in the center of this collection.
    /// </summary>
    [IFWComposer(Description = "Indicates if when there are few elements, the elements are aligned in the center of this collection", DisplayedName = "Center justify", Category = "Appearance", IsBrowsable = true)]
    [IFWViewModelInterfaceProperty]
    public bool CenterJustify
    {
      get
      {
        return m_refCenterJustify;
      }

      set
      {
        bool refOldValue = m_refCenterJustify;

        if (ValidateCenterJustifyChange(refOldValue, value))
        {
          m_refCenterJustify = value;

          HandleCenterJustifyChanged(refOldValue, m_refCenterJustify);
          NotifyPropertyChanged("CenterJustify");
          RaiseCenterJustifyChanged(refOldValue, m_refCenterJustify);
        }
      }
    }

    /// <summary>
    /// CenterJustifyChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<bool> CenterJustifyChanged;

    /// <summary>
    /// Raise the CenterJustifyChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseCenterJustifyChanged(bool refOldValue, bool refNewValue)
    {
      if (null != CenterJustifyChanged)
      {
        CenterJustifyChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// ValidateCenterJustifyChange method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refRequestedValue">Requested value.</param>
    /// <returns>True if the change is valid, false otherwise.</returns>
    protected virtual bool ValidateCenterJustifyChange(bool refOldValue, bool refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }

    /// <summary>
    /// HandleCenterJustifyChanged method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected virtual void HandleCenterJustifyChanged(bool refOldValue, bool refNewValue)
    {
      // CenterJustify picks between Center and the edge the grid scrolls from, so the driven
      // alignment must be recomputed.
      UpdateContentAlignmentProperties();
    } 
    #endregion

    #region ItemSpacing

    /// <summary>
    /// ItemSpacing property.
    /// </summary>
    protected double m_refItemSpacing = 15;

    /// <summary>
    /// Get or set the collection item spaces spacing.
    /// </summary>
    [IFWViewModelInterfaceProperty]
    [IFWComposer(DisplayedName = "Item spacing", IsBrowsable = true, Category = "Appearance")]
    [IFWComposerRangeConstraint(Min = 0, Max = 200, Precision = 1)]
    public double ItemSpacing
    {
      get
      {
        return m_refItemSpacing;
      }

      set
      {
        double refOldValue = m_refItemSpacing;

        // Spacing is compared through IFWMathHelper.Equal rather than ==, so a value that differs
        // only within that helper's tolerance is treated as no change.
        if (!IFWMathHelper.Equal(m_refItemSpacing, value))
        {
          m_refItemSpacing = value;

          HandleItemSpacingChanged(refOldValue, m_refItemSpacing);
          NotifyPropertyChanged("ItemSpacing");
          RaiseItemSpacingChanged(refOldValue, m_refItemSpacing);
        }
      }
    }

    /// <summary>
    /// ItemSpacingChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<double> ItemSpacingChanged;

    /// <summary>
    /// Raise the ItemSpacingChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseItemSpacingChanged(double refOldValue, double refNewValue)
    {
      if (null != ItemSpacingChanged)
      {
        ItemSpacingChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// HandleItemSpacingChanged method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected virtual void HandleItemSpacingChanged(double refOldValue, double refNewValue)
    {
    } 
    #endregion

    #region ShowCurtainShadows

    /// <summary>
    /// ShowCurtainShadows property.
    /// </summary>
    protected bool m_refShowCurtainShadows = false;

    /// <summary>
    /// Get or set the indicates if we must display the curtain shadows.
    /// </summary>
    [IFWViewModelInterfaceProperty]
    [IFWComposer(DisplayedName = "Show curtain shadows", IsBrowsable = true, Category = "Appearance")]
    public bool ShowCurtainShadows
    {
      get
      {
        return m_refShowCurtainShadows;
      }

      set
      {
        bool refOldValue = m_refShowCurtainShadows;

        if (m_refShowCurtainShadows != value)
        {
          m_refShowCurtainShadows = value;

          HandleShowCurtainShadowsChanged(refOldValue, m_refShowCurtainShadows);
          NotifyPropertyChanged("ShowCurtainShadows");
          RaiseShowCurtainShadowsChanged(refOldValue, m_refShowCurtainShadows);
        }
      }
    }

    /// <summary>
    /// ShowCurtainShadowsChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<bool> ShowCurtainShadowsChanged;

    /// <summary>
    /// Raise the ShowCurtainShadowsChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseShowCurtainShadowsChanged(bool refOldValue, bool refNewValue)
    {
      if (null != ShowCurtainShadowsChanged)
      {
        ShowCurtainShadowsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// HandleShowCurtainShadowsChanged method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected virtual void HandleShowCurtainShadowsChanged(bool refOldValue, bool refNewValue)
    {
    } 
    #endregion
    #endregion

    #region Behavior properties

    #region ShowFeedback
    /// <summary>
    /// Get or set the indicates if the usage animation should be displayed or not.
    /// </summary>
    [IFWViewModelInterfaceProperty]
    [IFWComposer(Description = "Show usage animation.", DisplayedName = "Show usage animation", Category = "Appearance", IsBrowsable = true)]
    public override bool ShowFeedback
    {
      get
      {
        // This override exists so this class can carry its own designer and interface attributes;
        // storage and behavior stay in the base.
        return base.ShowFeedback;
      }

      set
      {
        base.ShowFeedback = value;
      }
    } 
    #endregion
    #endregion

    #region Read-only properties

    #region HorizontalContentAlignment

    /// <summary>
    /// HorizontalContentAlignment property.
    /// </summary>
    protected IFWHorizontalAlignment m_refHorizontalContentAlignment = IFWHorizontalAlignment.Center;

    /// <summary>
    /// Get or set the horizontal alignment of the content.
    /// </summary>
    public IFWHorizontalAlignment HorizontalContentAlignment
    {
      get
      {
        return m_refHorizontalContentAlignment;
      }

      // The setter is protected because this alignment is derived. It is written only by the
      // update methods and the axis fix-ups, never set from outside.
      protected set
      {
        IFWHorizontalAlignment refOldValue = m_refHorizontalContentAlignment;

        // Repeat writes from UpdateContentAlignmentProperties are filtered here, so recomputing
        // with an unchanged result raises nothing.
        if (ValidateHorizontalContentAlignmentChange(refOldValue, value))
        {
          m_refHorizontalContentAlignment = value;

          HandleHorizontalContentAlignmentChanged(refOldValue, m_refHorizontalContentAlignment);
          NotifyPropertyChanged("HorizontalContentAlignment");
          RaiseHorizontalContentAlignmentChanged(refOldValue, m_refHorizontalContentAlignment);
        }
      }
    }

    /// <summary>
    /// HorizontalContentAlignmentChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<IFWHorizontalAlignment> HorizontalContentAlignmentChanged;

    /// <summary>
    /// Raise the HorizontalContentAlignmentChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseHorizontalContentAlignmentChanged(IFWHorizontalAlignment refOldValue, IFWHorizontalAlignment refNewValue)
    {
      if (null != HorizontalContentAlignmentChanged)
      {
        HorizontalContentAlignmentChanged(this, new IFWPropertyChangedEventArgs<IFWHorizontalAlignment>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// ValidateHorizontalContentAlignmentChange method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refRequestedValue">Requested value.</param>
    /// <returns>True if the change is valid, false otherwise.</returns>
    protected virtual bool ValidateHorizontalContentAlignmentChange(IFWHorizontalAlignment refOldValue, IFWHorizontalAlignment refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }

    /// <summary>
    /// HandleHorizontalContentAlignmentChanged method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected virtual void HandleHorizontalContentAlignmentChanged(IFWHorizontalAlignment refOldValue, IFWHorizontalAlignment refNewValue)
    {
    } 
    #endregion

    #region VerticalContentAlignment

    /// <summary>
    /// VerticalContentAlignment property.
    /// </summary>
    protected IFWVerticalAlignment m_refVerticalContentAlignment = IFWVerticalAlignment.Center;

    /// <summary>
    /// Get or set the vertical alignment of the content.
    /// </summary>
    public IFWVerticalAlignment VerticalContentAlignment
    {
      get
      {
        return m_refVerticalContentAlignment;
      }

      // The setter is protected because the value is derived from Axis, ScrollDirection and
      // CenterJustify.
      protected set
      {
        IFWVerticalAlignment refOldValue = m_refVerticalContentAlignment;

        if (ValidateVerticalContentAlignmentChange(refOldValue, value))
        {
          m_refVerticalContentAlignment = value;

          HandleVerticalContentAlignmentChanged(refOldValue, m_refVerticalContentAlignment);
          NotifyPropertyChanged("VerticalContentAlignment");
          RaiseVerticalContentAlignmentChanged(refOldValue, m_refVerticalContentAlignment);
        }
      }
    }

    /// <summary>
    /// VerticalContentAlignmentChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<IFWVerticalAlignment> VerticalContentAlignmentChanged;

    /// <summary>
    /// Raise the VerticalContentAlignmentChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseVerticalContentAlignmentChanged(IFWVerticalAlignment refOldValue, IFWVerticalAlignment refNewValue)
    {
      if (null != VerticalContentAlignmentChanged)
      {
        VerticalContentAlignmentChanged(this, new IFWPropertyChangedEventArgs<IFWVerticalAlignment>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// ValidateVerticalContentAlignmentChange method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refRequestedValue">Requested value.</param>
    /// <returns>True if the change is valid, false otherwise.</returns>
    protected virtual bool ValidateVerticalContentAlignmentChange(IFWVerticalAlignment refOldValue, IFWVerticalAlignment refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }

    /// <summary>
    /// HandleVerticalContentAlignmentChanged method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected virtual void HandleVerticalContentAlignmentChanged(IFWVerticalAlignment refOldValue, IFWVerticalAlignment refNewValue)
    {
    } 
    #endregion

    #region InvertRowsOrder

    /// <summary>
    /// InvertRowsOrder property.
    /// </summary>
    /// <remarks>Indicates if the rows order must be reversed.</remarks>
    public bool InvertRowsOrder
    {
      get
      {
        return m_refInvertRowsOrder;
      }

      set
      {
        bool refOldValue = m_refInvertRowsOrder;

        // The value is written by UpdateInvertRowColumnOrderProperties. An unchanged result raises
        // no events.
        if (ValidateInvertRowsOrderChange(refOldValue, value))
        {
          m_refInvertRowsOrder = value;

          HandleInvertRowsOrderChanged(refOldValue, m_refInvertRowsOrder);
          NotifyPropertyChanged("InvertRowsOrder");
          RaiseInvertRowsOrderChanged(refOldValue, m_refInvertRowsOrder);
        }
      }
    }

    /// <summary>
    /// InvertRowsOrderChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<bool> InvertRowsOrderChanged;

    /// <summary>
    /// Raise the InvertRowsOrderChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseInvertRowsOrderChanged(bool refOldValue, bool refNewValue)
    {
      if (null != InvertRowsOrderChanged)
      {
        InvertRowsOrderChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// InvertRowsOrder property.
    /// </summary>
    protected bool m_refInvertRowsOrder;

    /// <summary>
    /// ValidateInvertRowsOrderChange method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refRequestedValue">Requested value.</param>
    /// <returns>True if the change is valid, false otherwise.</returns>
    protected virtual bool ValidateInvertRowsOrderChange(bool refOldValue, bool refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }

    /// <summary>
    /// HandleInvertRowsOrderChanged method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected virtual void HandleInvertRowsOrderChanged(bool refOldValue, bool refNewValue)
    {
    } 
    #endregion

    #region InvertColumnsOrder

    /// <summary>
    /// InvertColumnsOrder property.
    /// </summary>
    /// <remarks>Indicates if the columns order must be reversed.</remarks>
    public bool InvertColumnsOrder
    {
      get
      {
        return m_refInvertColumnsOrder;
      }

      set
      {
        bool refOldValue = m_refInvertColumnsOrder;

        // The value is derived the same way as InvertRowsOrder and filtered the same way.
        if (ValidateInvertColumnsOrderChange(refOldValue, value))
        {
          m_refInvertColumnsOrder = value;

          HandleInvertColumnsOrderChanged(refOldValue, m_refInvertColumnsOrder);
          NotifyPropertyChanged("InvertColumnsOrder");
          RaiseInvertColumnsOrderChanged(refOldValue, m_refInvertColumnsOrder);
        }
      }
    }

    /// <summary>
    /// InvertColumnsOrderChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<bool> InvertColumnsOrderChanged;

    /// <summary>
    /// Raise the InvertColumnsOrderChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseInvertColumnsOrderChanged(bool refOldValue, bool refNewValue)
    {
      if (null != InvertColumnsOrderChanged)
      {
        InvertColumnsOrderChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// InvertColumnsOrder property.
    /// </summary>
    protected bool m_refInvertColumnsOrder;

    /// <summary>
    /// ValidateInvertColumnsOrderChange method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refRequestedValue">Requested value.</param>
    /// <returns>True if the change is valid, false otherwise.</returns>
    protected virtual bool ValidateInvertColumnsOrderChange(bool refOldValue, bool refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }

    /// <summary>
    /// HandleInvertColumnsOrderChanged method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected virtual void HandleInvertColumnsOrderChanged(bool refOldValue, bool refNewValue)
    {
    } 
    #endregion

    #region Background

    #region Flat

    /// <summary>
    /// BackgroundFlat property.
    /// </summary>
    protected bool m_refBackgroundFlat = true;

    /// <summary>
    /// Get or set the flat indicator of this instance.
    /// </summary>
    [IFWViewModelInterfaceProperty]
    [IFWComposer(DisplayedName = "Flat", IsBrowsable = true, Category = "Appearance", SubCategory = "Background style")]
    public bool BackgroundFlat
    {
      get
      {
        return m_refBackgroundFlat;
      }

      set
      {
        bool refOldValue = m_refBackgroundFlat;

        // Background properties have no handler hook, just notify then raise. Nothing else in this
        // class depends on them.
        if (m_refBackgroundFlat != value)
        {
          m_refBackgroundFlat = value;

          NotifyPropertyChanged("BackgroundFlat");
          RaiseBackgroundFlatChanged(refOldValue, m_refBackgroundFlat);
        }
      }
    }

    /// <summary>
    /// BackgroundFlatChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<bool> BackgroundFlatChanged;

    /// <summary>
    /// Raise the BackgroundFlatChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseBackgroundFlatChanged(bool refOldValue, bool refNewValue)
    {
      if (null != BackgroundFlatChanged)
      {
        BackgroundFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
      }
    }
    #endregion

    #region Radius

    /// <summary>
    /// BackgroundRadius property.
    /// </summary>
    protected double m_refBackgroundRadius = 10;

    /// <summary>
    /// Get or set the corner radius of this instance.
    /// </summary>
    [IFWViewModelInterfaceProperty]
    [IFWComposer(DisplayedName = "Radius", IsBrowsable = true, Category = "Appearance", SubCategory = "Background style")]
    [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1)]
    public double BackgroundRadius
    {
      get
      {
        return m_refBackgroundRadius;
      }

      set
      {
        double refOldValue = m_refBackgroundRadius;

        // Compared with IFWMathHelper.Equal so near-identical radii do not re-notify.
        if (!IFWMathHelper.Equal(m_refBackgroundRadius, value))
        {
          m_refBackgroundRadius = value;

          NotifyPropertyChanged("BackgroundRadius");
          RaiseBackgroundRadiusChanged(refOldValue, m_refBackgroundRadius);
        }
      }
    }

    /// <summary>
    /// BackgroundRadiusChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<double> BackgroundRadiusChanged;

    /// <summary>
    /// Raise the BackgroundRadiusChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseBackgroundRadiusChanged(double refOldValue, double refNewValue)
    {
      if (null != BackgroundRadiusChanged)
      {
        BackgroundRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
      }
    }
    #endregion

    #region BackgroundColor

    /// <summary>
    /// BackgroundColor property.
    /// </summary>
    protected IFWColor m_refBackgroundColor = new IFWColor("#00000000");

    /// <summary>
    /// Get or set the background color of this instance.
    /// </summary>
    [IFWViewModelInterfaceProperty]
    [IFWComposer(DisplayedName = "Fill color", IsBrowsable = true, Category = "Appearance", SubCategory = "Background style")]
    public IFWColor BackgroundColor
    {
      get
      {
        return m_refBackgroundColor;
      }

      set
      {
        IFWColor refOldValue = m_refBackgroundColor;

        // This uses the IFWColor inequality operator. Whether two separately built colors with the
        // same value compare equal depends on that type.
        if (m_refBackgroundColor != value)
        {
          m_refBackgroundColor = value;

          NotifyPropertyChanged("BackgroundColor");
          RaiseBackgroundColorChanged(refOldValue, m_refBackgroundColor);
        }
      }
    }

    /// <summary>
    /// BackgroundColorChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<IFWColor> BackgroundColorChanged;

    /// <summary>
    /// Raise the BackgroundColorChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
    {
      if (null != BackgroundColorChanged)
      {
        BackgroundColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
      }
    }
    #endregion

    #region BackgroundOutlineColor

    /// <summary>
    /// BackgroundOutlineColor property.
    /// </summary>
    protected IFWColor m_refBackgroundOutlineColor = new IFWColor("#00000000");

    /// <summary>
    /// Get or set the outline color of the background of this instance.
    /// </summary>
    [IFWViewModelInterfaceProperty]
    [IFWComposer(DisplayedName = "Outline color", IsBrowsable = true, Category = "Appearance", SubCategory = "Background style")]
    public IFWColor BackgroundOutlineColor
    {
      get
      {
        return m_refBackgroundOutlineColor;
      }

      set
      {
        IFWColor refOldValue = m_refBackgroundOutlineColor;

        if (m_refBackgroundOutlineColor != value)
        {
          m_refBackgroundOutlineColor = value;

          NotifyPropertyChanged("BackgroundOutlineColor");
          RaiseBackgroundOutlineColorChanged(refOldValue, m_refBackgroundOutlineColor);
        }
      }
    }

    /// <summary>
    /// BackgroundOutlineColorChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<IFWColor> BackgroundOutlineColorChanged;

    /// <summary>
    /// Raise the BackgroundOutlineColorChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseBackgroundOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
    {
      if (null != BackgroundOutlineColorChanged)
      {
        BackgroundOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
      }
    } 
    #endregion
    #endregion
    #endregion

    #region AdditionalLoadedItems

    /// <summary>
    /// AdditionalLoadedItems property.
    /// </summary>
    protected int m_refAdditionalLoadedItems = 0;

    /// <summary>
    /// Get or set the additional loaded items.
    /// </summary>
    /// <remarks>Items loading order is first right and up (based how it's built).
    /// Normal Loaded Items max can be : (Rows or Columns) * 4</remarks>
    [IFWViewModelInterfaceProperty]
    [IFWComposer(DisplayedName = "AdditionalLoadedItems", IsBrowsable = false, Category = "Behavior")]
    [IFWComposerRangeConstraint(Min = 0, Precision = 1)]
    public int AdditionalLoadedItems
    {
      get
      {
        return m_refAdditionalLoadedItems;
      }

      set
      {
        int refOldValue = m_refAdditionalLoadedItems;

        if (!IFWMathHelper.Equal(m_refAdditionalLoadedItems, value))
        {
          m_refAdditionalLoadedItems = value;

          HandleAdditionalLoadedItemsChanged(refOldValue, m_refAdditionalLoadedItems);
          NotifyPropertyChanged("AdditionalLoadedItems");
          RaiseAdditionalLoadedItemsChanged(refOldValue, m_refAdditionalLoadedItems);
        }
      }
    }

    /// <summary>
    /// AdditionalLoadedItemsChanged event.
    /// </summary>
    public event IFWPropertyChangedEventHandler<int> AdditionalLoadedItemsChanged;

    /// <summary>
    /// Raise the AdditionalLoadedItemsChanged event.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected void RaiseAdditionalLoadedItemsChanged(int refOldValue, int refNewValue)
    {
      if (null != AdditionalLoadedItemsChanged)
      {
        AdditionalLoadedItemsChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// HandleAdditionalLoadedItemsChanged method.
    /// </summary>
    /// <param name="refOldValue">Old value.</param>
    /// <param name="refNewValue">New value.</param>
    protected virtual void HandleAdditionalLoadedItemsChanged(int refOldValue, int refNewValue)
    {
    }
    #endregion

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the IFWAssetGridCollectionViewVM.
    /// </summary>
    public IFWAssetGridCollectionViewVM()
    {
      // This derives the invert flags and content alignment from the field defaults, since those
      // fields are initialized without going through the setters. Both calls do nothing unless the
      // default Axis is Horizontal or Vertical.
      UpdateInvertRowColumnOrderProperties();
      UpdateContentAlignmentProperties();
    }
    #endregion

    #region Events

    #region Scrolled
    /// <summary>
    /// Indicates if this Collection has been scrolled.
    /// </summary>
    [IFWViewModelInterfaceEvent(Description = "Raised when this Collection has been scrolled.")]
    [IFWViewModelInterfaceTreeEvent]
    [IFWComposer(Category = "Asset Grid", SubCategory = " ", Family = " ", DisplayedName = "Is scrolled", Description = "Raised when this Collection has been scrolled.", IsBrowsable = true)]
    public override event IFWTreeEventHandler Scrolled
    {
      add
      {
        // Handlers are stored as tree events under ScrolledTreeEvent, not in a plain delegate
        // field. Add and remove must use the same key.
        AddTreeEventHandler(ScrolledTreeEvent, value);
      }

      remove
      {
        RemoveTreeEventHandler(ScrolledTreeEvent, value);
      }
    }
    #endregion

    #region MovedBackward
    /// <summary>
    /// Indicates if this collection is moved backward.
    /// </summary>
    [IFWViewModelInterfaceEvent(Description = "Raised when this Collection is moved backward.")]
    [IFWViewModelInterfaceTreeEvent]
    [IFWComposer(Category = "Asset Grid", SubCategory = " ", Family = " ", DisplayedName = "Is moved backward", Description = "Raised when this Collection is moved backward.", IsBrowsable = true)]
    public override event IFWTreeEventHandler MovedBackward
    {
      add
      {
        // This uses the tree-event store keyed by MovedBackwardTreeEvent. The same key is needed
        // on remove.
        AddTreeEventHandler(MovedBackwardTreeEvent, value);
      }

      remove
      {
        RemoveTreeEventHandler(MovedBackwardTreeEvent, value);
      }
    }
    #endregion

    #region MovedForward
    /// <summary>
    /// Indicates if this collection is moved forward.
    /// </summary>
    [IFWViewModelInterfaceEvent(Description = "Raised when this Collection is moved forward.")]
    [IFWViewModelInterfaceTreeEvent]
    [IFWComposer(Category = "Asset Grid", SubCategory = " ", Family = " ", DisplayedName = "Is moved forward", Description = "Raised when this Collection is moved forward.", IsBrowsable = true)]
    public override event IFWTreeEventHandler MovedForward
    {
      add
      {
        // This uses the tree-event store keyed by MovedForwardTreeEvent.
        AddTreeEventHandler(MovedForwardTreeEvent, value);
      }

      remove
      {
        RemoveTreeEventHandler(MovedForwardTreeEvent, value);
      }
    }
    #endregion

    #region LastItemReached
    /// <summary>
    /// Indicates if last item has been reached.
    /// </summary>
    [IFWViewModelInterfaceEvent(Description = "Raised when the last item has been reached.")]
    [IFWViewModelInterfaceTreeEvent]
    [IFWComposer(Category = "Asset Grid", SubCategory = " ", Family = " ", DisplayedName = "Last item is reached", Description = "Raised when the last item has been reached.", IsBrowsable = true)]
    public override event IFWTreeEventHandler LastItemReached
    {
      add
      {
        // This uses the tree-event store keyed by LastItemReachedTreeEvent.
        AddTreeEventHandler(LastItemReachedTreeEvent, value);
      }

      remove
      {
        RemoveTreeEventHandler(LastItemReachedTreeEvent, value);
      }
    }
    #endregion
    #endregion

    #region Methods

    /// <summary>
    /// UpdateInvertRowColumnOrderProperties method.
    /// </summary>
    protected void UpdateInvertRowColumnOrderProperties()
    {
      if (Axis == IFWAxis.Horizontal)
      {
        InvertRowsOrder = FillDirection == IFWScrollDirection.BottomToTop;
        InvertColumnsOrder = ScrollDirection == IFWScrollDirection.RightToLeft;
      }
      else if (Axis == IFWAxis.Vertical)
      {
        // In a vertical grid, scrolling moves through rows, so a Down scroll reverses row order,
        // and a Right fill reverses column order.
        InvertRowsOrder = ScrollDirection == IFWScrollDirection.BottomToTop;
        InvertColumnsOrder = FillDirection == IFWScrollDirection.RightToLeft;
      }
    }

    /// <summary>
    /// UpdateContentAlignmentProperties method.
    /// </summary>
    protected void UpdateContentAlignmentProperties()
    {
      if (Axis == IFWAxis.Horizontal)
      {
        if (ScrollDirection == IFWScrollDirection.LeftToRight)
        {
          HorizontalContentAlignment = CenterJustify ? IFWHorizontalAlignment.Center : IFWHorizontalAlignment.Left;
        }
        else if (ScrollDirection == IFWScrollDirection.RightToLeft)
        {
          HorizontalContentAlignment = CenterJustify ? IFWHorizontalAlignment.Center : IFWHorizontalAlignment.Right;
        }
      }
      else if (Axis == IFWAxis.Vertical)
      {
        if (ScrollDirection == IFWScrollDirection.TopToBottom)
        {
          VerticalContentAlignment = CenterJustify ? IFWVerticalAlignment.Center : IFWVerticalAlignment.Top;
        }
        else if (ScrollDirection == IFWScrollDirection.BottomToTop)
        {
          VerticalContentAlignment = CenterJustify ? IFWVerticalAlignment.Center : IFWVerticalAlignment.Bottom;
        }
      }
    }

    /// <summary>
    /// Scroll to an asset using its name property.
    /// </summary>
    /// <param name="strAssetName">Asset name.</param>
    [IFWViewModelInterfaceMethod(Description = "Scroll to an asset using its Name property.")]
    [IFWComposer(Category = "Asset Grid", SubCategory = " ", Family = " ", DisplayedName = "Scroll to an asset", Description = "Scroll to an asset using its Name property.", IsBrowsable = true)]
    public override void ScrollToAsset([IFWViewModelInterfaceMethodArgument(Description = "Asset name")]
                                       [IFWComposer(DisplayedName = "Asset name")]
                                       string strAssetName)
    {
      // This override only forwards to the base. It exists so the method carries this grid's
      // designer and interface attributes.
      base.ScrollToAsset(strAssetName);
    }

    /// <summary>
    /// Open a copy of the item outside its collection. 
    /// NOTE: To work, the item must first be visible onscreen inside its collection.
    /// </summary>
    /// <param name="assetName">Asset name.</param>
    /// <param name="x">X</param>
    /// <param name="y">Y</param>
    /// <param name="orientation">Desired orientation of the item opened after its creation.</param>
    [IFWComposer(Category = "Asset Grid", SubCategory = " ", Family = " ", DisplayedName = "Open asset", Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.", IsBrowsable = false)]
    [IFWViewModelInterfaceMethod(Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.")]
    public override void OpenAsset([IFWViewModelInterfaceMethodArgument(Description = "Asset name")]
                                   [IFWComposer(DisplayedName = "Asset name")]
                                   string assetName,
                                   [IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0)]
                                   [IFWComposer(DisplayedName = "X")]
                                   double x,
                                   [IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0)]
                                   [IFWComposer(DisplayedName = "Y")]
                                   double y,
                                   [IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0)]
                                   [IFWComposer(DisplayedName = "Orientation")]
                                   [IFWComposerRangeConstraint(Min = 0, Max = 360, Precision = 1)]
                                   double orientation)
    {
      // This only forwards to the base. The requirement that the item be visible onscreen is the
      // base's behavior and is not checked here. The orientation range of 0 to 360 is a designer
      // constraint only.
      base.OpenAsset(assetName, x, y, orientation);
    }

    /// <summary>
    /// Close all opened collection items.
    /// </summary>
    [IFWComposer(Category = "Asset Grid", SubCategory = " ", Family = " ", DisplayedName = "Close all opened collection items", Description = "Close all opened collection items.", IsBrowsable = true)]
    [IFWViewModelInterfaceMethod(Description = "Close all opened collection items.")]
    public override void CloseAllOpenedCollectionItems()
    {
      // This forwards to the base so the command appears under the "Asset Grid" category.
      base.CloseAllOpenedCollectionItems();
    }

    /// <summary>
    /// Scroll to an item using its index.
    /// </summary>
    /// <param name="nIndex">Item index.</param>
    [IFWViewModelInterfaceMethod(Description = "Scroll to an item using its index.")]
    [IFWComposer(Category = "Asset Grid", SubCategory = " ", Family = " ", DisplayedName = "Scroll to", Description = "Scroll to an item using its index.", IsBrowsable = true)]
    public override void ScrollTo([IFWComposer(DisplayedName = "Index")]
                                  [IFWViewModelInterfaceMethodArgument(Description = "Item index", DefaultValue = 1)]
                                  int nIndex)
    {
      // This forwards to the base. The designer default index is 1; how the base treats 0 or an
      // out-of-range index is not decided here.
      base.ScrollTo(nIndex);
    }

    /// <summary>
    /// Open a copy of the item outside its collection. 
    /// NOTE: To work, the item must first be visible onscreen inside its collection.
    /// </summary>
    /// <param name="nIndex">Item index.</param>
    /// <param name="dX">X.</param>
    /// <param name="dY">Y.</param>
    /// <param name="dOrientation">Desired orientation of the item opened after its creation.</param>
    [IFWViewModelInterfaceMethod(Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.")]
    [IFWComposer(Category = "Asset Grid", SubCategory = " ", Family = " ", DisplayedName = "Open item", Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.", IsBrowsable = true)]
    public override void OpenItem([IFWComposer(DisplayedName = "Index")]
                                  [IFWViewModelInterfaceMethodArgument(Description = "Item index", DefaultValue = 1)]
                                  int nIndex,
                                  [IFWComposer(DisplayedName = "X")]
                                  [IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0)]
                                  double dX,
                                  [IFWComposer(DisplayedName = "Y")]
                                  [IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0)]
                                  double dY,
                                  [IFWComposer(DisplayedName = "Orientation")]
                                  [IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0)]
                                  [IFWComposerRangeConstraint(Min = 0, Max = 360, Precision = 1)]
                                  double dOrientation)
    {
      // This forwards to the base. As with OpenAsset, visibility is required by the base, not
      // checked here.
      base.OpenItem(nIndex, dX, dY, dOrientation);
    }
    #endregion

    #region Scroll commands

    /// <summary>
    /// Move backward.
    /// </summary>
    [IFWComposer(Category = "Asset Grid", SubCategory = " ", Family = " ", DisplayedName = "Backward", Description = "Move backward.", IsBrowsable = true)]
    [IFWViewModelInterfaceMethod(Description = "Move backward.")]
    public override void Backward()
    {
      // This forwards to the base. Moving backward may raise MovedBackward through the base.
      base.Backward();
    }

    /// <summary>
    /// Move forward.
    /// </summary>
    [IFWViewModelInterfaceMethod(Description = "Move forward.")]
    [IFWComposer(Category = "Asset Grid", SubCategory = " ", Family = " ", DisplayedName = "Forward", Description = "Move forward.", IsBrowsable = true)]
    public override void Forward()
    {
      // This forwards to the base. Moving forward may raise MovedForward or LastItemReached
      // through the base.
      base.Forward();
    } 
    #endregion
  }
}
