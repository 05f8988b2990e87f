namespace SellaNex.Assets.Containers
{
  #region Usings

  using System;
  using SellaNex.ServicesLocator.Interfaces;
  using SellaNex.Animations;
  using SellaNex.Animations.Tweening;
  using SellaNex.Animations.Tasks;
  using SellaNex.Attributes;
  using SellaNex.Maths;
  using SellaNex.MVVM.ViewModel;
  using SellaNex.MVVM.ViewModel.Attributes;

  #endregion Usings

  /// <summary>
  /// Semantic root of sized IF-Framework containers.
  /// </summary>
  public class IFWSizedContainerVM : IFWContainerVM
  {
    #region Properties

    /// <summary>
    /// Width of the container.
    /// </summary>
    [IFWComposer(DisplayedName = "Width", Category = "Position, size & orientation", IsBrowsable = true)]
    [IFWViewModelInterfaceProperty]
    public virtual double Width
    {
      // Width stays NaN until the first assignment, because the backing field starts as NaN.
      get { return m_dWidth; }
      // Order in the setter: coerce, compare, store, record the original, then Handle, Notify and
      // Raise. Overrides of HandleWidthChanged therefore see the stored value before any listener
      // is told.
      set 
      {
        var dOldWidth = m_dWidth;
        // The comparison uses the coerced value, not the raw one. Assigning 500 when MaxWidth is
        // 300 and Width is already 300 changes nothing and raises nothing.
        var dCandidateValue = CoerceWidthValue(value);
        if (!IFWMathHelper.Equal(dOldWidth, dCandidateValue))
        {
          m_dWidth = dCandidateValue;
          // Design mode is read from the runtime service only once, on the first width or height
          // change after the service is available. After that the cached flag is reused. If no
          // locator or service exists yet, the flag stays unset and the lookup is tried again on
          // the next change.
          if (!m_bIsInDesignMode.HasValue && ServicesLocator != null && ServicesLocator.HasService<IIFWRuntimeService>())
          {
            m_bIsInDesignMode = ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode;
          }
          // OriginalWidth is taken from the first non-NaN width. In design mode it follows every
          // later width change too. At runtime it stays at that first value, so ScaleTo can scale
          // from it. For example, if the width is set to 200 and then to 350 at runtime,
          // OriginalWidth stays 200.
          if ((double.IsNaN(m_dOriginalWidth) && !double.IsNaN(dCandidateValue))
            || (m_bIsInDesignMode.HasValue && m_bIsInDesignMode.Value))
          {
            m_dOriginalWidth = dCandidateValue;
          }
          // The handler runs before the notifications. Any further change it makes is announced
          // before this one.
          HandleWidthChanged(dOldWidth, m_dWidth);
          NotifyPropertyChanged("Width");
          RaiseWidthChanged(dOldWidth, m_dWidth);
        }
      }
    }

    /// <summary>
    /// Original width of the container.
    /// </summary>
    public double OriginalWidth
    {
      get { return m_dOriginalWidth; }
    }

    /// <summary>
    /// Occurs when <see cref="Width"/> property value changed.
    /// </summary>
    public event IFWPropertyChangedEventHandler<double> WidthChanged;

    /// <summary>
    /// Raises <see cref="WidthChanged"/> event.
    /// </summary>
    /// <param name="refOldValue">The old value.</param>
    /// <param name="refNewValue">The new value.</param>
    protected void RaiseWidthChanged(double refOldValue, double refNewValue)
    {
      if (WidthChanged != null)
      {
        WidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Coerce width property value.
    /// </summary>
    /// <param name="refCandidateValue">Width property candidate value.</param>
    /// <returns>The coerced value.</returns>
    protected virtual double CoerceWidthValue(double refCandidateValue)
    {
      // Coercion order: clamp negatives to 0, apply MaxWidth unless it is 0, then apply MinWidth
      // last. Because the minimum comes last, it wins when the bounds cross. With MinWidth 120 and
      // MaxWidth 100, a value of 150 becomes 120. A MaxWidth of 0 means no upper limit. The
      // default of PositiveInfinity also leaves the value unchanged through Math.Min.
      var dCoercedValue = refCandidateValue;
      // Math.Max returns NaN when either argument is NaN. A NaN candidate therefore passes through
      // every clamp unchanged.
      dCoercedValue = Math.Max(dCoercedValue, 0);
      if (MaxWidth != 0)
      {
        dCoercedValue = Math.Min(dCoercedValue, MaxWidth);
      }
      refCandidateValue = Math.Max(dCoercedValue, MinWidth);

      return refCandidateValue;
    }


    /// <summary>
    /// Height of the container.
    /// </summary>
    [IFWComposer(DisplayedName = "Height", Category = "Position, size & orientation", IsBrowsable = true)]
    [IFWViewModelInterfaceProperty]
    public virtual double Height
    {
      // Height stays NaN until the first assignment, because the backing field starts as NaN.
      get { return m_dHeight; }
      // This setter mirrors Width: coerce, compare, store, record the original, then Handle,
      // Notify and Raise.
      set
      {
        var dOldHeight = m_dHeight;
        // The comparison uses the coerced value. Assigning an out-of-range height that coerces to
        // the current height raises nothing.
        var dCandidateValue = CoerceHeightValue(value);
        if (!IFWMathHelper.Equal(dOldHeight, dCandidateValue))
        {
          m_dHeight = dCandidateValue;
          // The design-mode flag is shared with Width, so whichever property changes first
          // resolves it for both.
          if (!m_bIsInDesignMode.HasValue && ServicesLocator != null && ServicesLocator.HasService<IIFWRuntimeService>())
          {
            m_bIsInDesignMode = ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode;
          }
          // OriginalHeight is taken from the first non-NaN height and, in design mode only,
          // refreshed on every change. ScaleTo scales from this value.
          if ((double.IsNaN(m_dOriginalHeight) && !double.IsNaN(dCandidateValue))
            || (m_bIsInDesignMode.HasValue && m_bIsInDesignMode.Value))
          {
            m_dOriginalHeight = dCandidateValue;
          }
          HandleHeightChanged(dOldHeight, m_dHeight);
          NotifyPropertyChanged("Height");
          RaiseHeightChanged(dOldHeight, m_dHeight);
        }
      }
    }

    /// <summary>
    /// Original Height of the container.
    /// </summary>
    public double OriginalHeight
    {
      get { return m_dOriginalHeight; }
    }

    /// <summary>
    /// Occurs when <see cref="Height"/> property value changed.
    /// </summary>
    public event IFWPropertyChangedEventHandler<double> HeightChanged;

    /// <summary>
    /// Raises <see cref="HeightChanged"/> event.
    /// </summary>
    /// <param name="refOldValue">The old value.</param>
    /// <param name="refNewValue">The new value.</param>
    protected void RaiseHeightChanged(double refOldValue, double refNewValue)
    {
      if (HeightChanged != null)
      {
        HeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// Coerce height property value.
    /// </summary>
    /// <param name="refCandidateValue">Height property candidate value.</param>
    /// <returns>The coerced value.</returns>
    protected virtual double CoerceHeightValue(double refCandidateValue)
    {
      // Same order as width: negatives become 0, MaxHeight applies unless it is 0, and MinHeight
      // is applied last so it wins over MaxHeight. For example, 80 with MinHeight 100 and
      // MaxHeight 50 gives 100.
      var dCoercedValue = refCandidateValue;
      dCoercedValue = Math.Max(dCoercedValue, 0);
      if (MaxHeight != 0)
      {
        dCoercedValue = Math.Min(dCoercedValue, MaxHeight);
      }
      refCandidateValue = Math.Max(dCoercedValue, MinHeight);

      return refCandidateValue;
    }


    /// <summary>
    /// Minimum width of the container.
    /// </summary>
    [IFWViewModelInterfaceProperty]
    public virtual double MinWidth
    {
      get { return m_dMinWidth; }
      set
      {
        var dOldMinWidth = m_dMinWidth;
        // MinWidth itself is not validated. Negative values or values above MaxWidth are stored as
        // given.
        if (!IFWMathHelper.Equal(dOldMinWidth, value))
        {
          m_dMinWidth = value;
          // HandleMinWidthChanged may reassign Width. Those Width events are raised before the
          // MinWidth notification below.
          HandleMinWidthChanged(dOldMinWidth, m_dMinWidth);
          NotifyPropertyChanged("MinWidth");
          RaiseMinWidthChanged(dOldMinWidth, m_dMinWidth);
        }
      }
    }

    /// <summary>
    /// Occurs when <see cref="MinWidth"/> property value changed.
    /// </summary>
    public event IFWPropertyChangedEventHandler<double> MinWidthChanged;

    /// <summary>
    /// Raises <see cref="MinWidthChanged"/> event.
    /// </summary>
    /// <param name="refOldValue">The old value.</param>
    /// <param name="refNewValue">The new value.</param>
    protected void RaiseMinWidthChanged(double refOldValue, double refNewValue)
    {
      if (MinWidthChanged != null)
      {
        MinWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
      }
    }


    /// <summary>
    /// Minimum Height of the container.
    /// </summary>
    [IFWViewModelInterfaceProperty]
    public virtual double MinHeight
    {
      get { return m_dMinHeight; }
      set
      {
        var dOldMinHeight = m_dMinHeight;
        // MinHeight is stored as given, without validation against MaxHeight.
        if (!IFWMathHelper.Equal(dOldMinHeight, value))
        {
          m_dMinHeight = value;
          // HandleMinHeightChanged may reassign Height, so Height events can precede the MinHeight
          // notification.
          HandleMinHeightChanged(dOldMinHeight, m_dMinHeight);
          NotifyPropertyChanged("MinHeight");
          RaiseMinHeightChanged(dOldMinHeight, m_dMinHeight);
        }
      }
    }

    /// <summary>
    /// Occurs when <see cref="MinHeight"/> property value changed.
    /// </summary>
    public event IFWPropertyChangedEventHandler<double> MinHeightChanged;

    /// <summary>
    /// Raises <see cref="MinHeightChanged"/> event.
    /// </summary>
    /// <param name="refOldValue">The old value.</param>
    /// <param name="refNewValue">The new value.</param>
    protected void RaiseMinHeightChanged(double refOldValue, double refNewValue)
    {
      if (MinHeightChanged != null)
      {
        MinHeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
      }
    }


    /// <summary>
    /// Maximum width of the container.
    /// </summary>
    [IFWViewModelInterfaceProperty]
    public virtual double MaxWidth
    {
      get { return m_dMaxWidth; }
      set
      {
        var dOldMaxWidth = m_dMaxWidth;
        // 0 is a valid MaxWidth and means no upper limit for coercion.
        if (!IFWMathHelper.Equal(dOldMaxWidth, value))
        {
          m_dMaxWidth = value;
          // HandleMaxWidthChanged may shrink Width first, so Width events can precede the MaxWidth
          // notification.
          HandleMaxWidthChanged(dOldMaxWidth, m_dMaxWidth);
          NotifyPropertyChanged("MaxWidth");
          RaiseMaxWidthChanged(dOldMaxWidth, m_dMaxWidth);
        }
      }
    }

    /// <summary>
    /// Occurs when <see cref="MaxWidth"/> property value changed.
    /// </summary>
    public event IFWPropertyChangedEventHandler<double> MaxWidthChanged;

    /// <summary>
    /// Raises <see cref="MaxWidthChanged"/> event.
    /// </summary>
    /// <param name="refOldValue">The old value.</param>
    /// <param name="refNewValue">The new value.</param>
    protected void RaiseMaxWidthChanged(double refOldValue, double refNewValue)
    {
      if (MaxWidthChanged != null)
      {
        MaxWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
      }
    }


    /// <summary>
    /// Maximum Height of the container.
    /// </summary>
    [IFWViewModelInterfaceProperty]
    public virtual double MaxHeight
    {
      get { return m_dMaxHeight; }
      set
      {
        var dOldMaxHeight = m_dMaxHeight;
        // 0 is a valid MaxHeight and means no upper limit for coercion.
        if (!IFWMathHelper.Equal(dOldMaxHeight, value))
        {
          m_dMaxHeight = value;
          // HandleMaxHeightChanged may shrink Height first, so Height events can precede the
          // MaxHeight notification.
          HandleMaxHeightChanged(dOldMaxHeight, m_dMaxHeight);
          NotifyPropertyChanged("MaxHeight");
          RaiseMaxHeightChanged(dOldMaxHeight, m_dMaxHeight);
        }
      }
    }

    /// <summary>
    /// Occurs when <see cref="MaxHeight"/> property value changed.
    /// </summary>
    public event IFWPropertyChangedEventHandler<double> MaxHeightChanged;

    /// <summary>
    /// Raises <see cref="MaxHeightChanged"/> event.
    /// </summary>
    /// <param name="refOldValue">The old value.</param>
    /// <param name="refNewValue">The new value.</param>
    protected void RaiseMaxHeightChanged(double refOldValue, double refNewValue)
    {
      if (MaxHeightChanged != null)
      {
        MaxHeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
      }
    }

    #endregion

    #region Events handling

    /// <summary>
    /// Handles changes of <see cref="Width"/> property.
    /// </summary>
    /// <param name="refOldValue">The old value.</param>
    /// <param name="refNewValue">The new value.</param>
    protected virtual void HandleWidthChanged(double refOldValue, double refNewValue)
    {
    }

    /// <summary>
    /// Handles changes of <see cref="Height"/> property.
    /// </summary>
    /// <param name="refOldValue">The old value.</param>
    /// <param name="refNewValue">The new value.</param>
    protected virtual void HandleHeightChanged(double refOldValue, double refNewValue)
    {
    }

    /// <summary>
    /// Handles changes of <see cref="MinWidth"/> property.
    /// </summary>
    /// <param name="refOldValue">The old value.</param>
    /// <param name="refNewValue">The new value.</param>
    protected virtual void HandleMinWidthChanged(double refOldValue, double refNewValue)
    {
      // Assigning through the Width property re-runs coercion against the new minimum and raises
      // the usual Width events. A NaN width compares false here, so an unset width stays unset.
      if (Width < refNewValue)
      {
        Width = refNewValue;
      }
    }

    /// <summary>
    /// Handles changes of <see cref="MinHeight"/> property.
    /// </summary>
    /// <param name="refOldValue">The old value.</param>
    /// <param name="refNewValue">The new value.</param>
    protected virtual void HandleMinHeightChanged(double refOldValue, double refNewValue)
    {
      // Assigning through the Height property re-runs coercion and raises the Height events. A NaN
      // height is left unset, because the comparison is false.
      if (Height < refNewValue)
      {
        Height = refNewValue;
      }
    }

    /// <summary>
    /// Handles changes of <see cref="MaxWidth"/> property.
    /// </summary>
    /// <param name="refOldValue">The old value.</param>
    /// <param name="refNewValue">The new value.</param>
    protected virtual void HandleMaxWidthChanged(double refOldValue, double refNewValue)
    {
      // A new maximum of 0 means no limit, so the width is left alone. Otherwise a wider container
      // is pulled down through the Width setter, which coerces again and raises the Width events.
      if (refNewValue != 0 && Width > refNewValue)
      {
        Width = refNewValue;
      }
    }

    /// <summary>
    /// Handles changes of <see cref="MaxHeight"/> property.
    /// </summary>
    /// <param name="refOldValue">The old value.</param>
    /// <param name="refNewValue">The new value.</param>
    protected virtual void HandleMaxHeightChanged(double refOldValue, double refNewValue)
    {
      // A new maximum of 0 means no limit. Otherwise a taller container is brought down through
      // the Height setter.
      if (refNewValue != 0 && Height > refNewValue)
      {
        Height = refNewValue;
      }
    }

    #endregion

    #region Actions

    /// <summary>
    /// Scale this asset by a specified factor.
    /// </summary>
    /// <param name="dScaleFactor">The specified factor.</param>
    /// <param name="dDuration">The animation duration in seconds.</param>
    /// <param name="eTweeningTypes">The tweening type.</param>
    /// <param name="nRunningCount">The animation running count.</param>
    /// <param name="eRepeatBehavior">The animation repeat behavior.</param>
    /// <param name="dDelayBeforeRepeat">The delay (in seconds) before repeating animation when <paramref name="dDuration"/> is ignored.</param>
    /// <param name="bResetAtEnd">Indicates whether the animation should be reset to its original value when ending.</param>
    [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Width", "Height" })]
    [IFWComposer(Category = "Container", SubCategory = " ", Family = " ", DisplayedName = "Resize by factor", Description = "Resize this asset by a specified factor.", IsBrowsable = false)]
    [IFWViewModelInterfaceMethod(Description = "Scale this asset by a specified factor.")]
    public virtual void ScaleBy(
      [IFWComposer(DisplayedName = "Scale factor")] 
      [IFWComposerRangeConstraint(Min = 0.5, Max = 10, Precision = 0.1)]
      [IFWViewModelInterfaceMethodArgument(Description = "Scale factor", DefaultValue = 1d)] double dScaleFactor,
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
      [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)] 
      [IFWComposer(DisplayedName = "Duration (in seconds)")] double dDuration, 
      [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)] 
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
      [IFWComposer(DisplayedName = "Tweening type")] IFWTweeningTypes eTweeningTypes,
      [IFWComposer(DisplayedName = "Running count")]
      [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)] 
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
      long nRunningCount,
      [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eSetStartValue)] 
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
      [IFWComposer(DisplayedName = "Repeat behavior")] IFWAnimationRepeatBehaviors eRepeatBehavior,
      [IFWComposer(DisplayedName = "Delay before repeat")]
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
      [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)] double dDelayBeforeRepeat,
      [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
      [IFWComposer(DisplayedName = "Reset at end")] bool bResetAtEnd)
    {
      ServicesLocator.Resolve<IIFWTasksSchedulerService>().StartBatchTasksRegistrations();
      // The combiner multiplies the value at animation start by the factor, so repeated calls
      // compound. A width of 200 scaled by 1.5 goes to 300, and a second call goes to 450. Seconds
      // become ticks of 100 ns, so 0.5 s is 5,000,000 ticks.
      var oWidthDoubleAnimationTask = new IFWDoubleAnimationTask(default(long), this, "Width", dScaleFactor, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, (dStartValue, dValue) => dStartValue*dValue, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
      // Height uses the same factor and timing as width, so the aspect ratio is kept.
      var oHeightDoubleAnimationTask = new IFWDoubleAnimationTask(default(long), this, "Height", dScaleFactor, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, (dStartValue, dValue) => dStartValue * dValue, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
      // Both tasks are added to the scheduler before the batch registration is stopped.
      ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(oWidthDoubleAnimationTask);
      ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(oHeightDoubleAnimationTask);
      ServicesLocator.Resolve<IIFWTasksSchedulerService>().StopBatchTasksRegistrations();
    }


    /// <summary>
    /// Scale this asset to a specified factor.
    /// </summary>
    /// <param name="dScaleFactor">The specified scale factor.</param>
    /// <param name="dDuration">The animation duration in seconds.</param>
    /// <param name="eTweeningTypes">The tweening type.</param>
    /// <param name="nRunningCount">The animation running count.</param>
    /// <param name="eRepeatBehavior">The animation repeat behavior.</param>
    /// <param name="dDelayBeforeRepeat">The delay (in seconds) before repeating animation when <paramref name="dDuration"/> is ignored.</param>
    /// <param name="bResetAtEnd">Indicates whether the animation should be reset to its original value when ending.</param>
    [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Width", "Height" })]
    [IFWComposer(Category = "Container", SubCategory = " ", Family = " ", DisplayedName = "Resize to factor", Description = "Resize this asset to a specified factor.", IsBrowsable = false)]
    [IFWViewModelInterfaceMethod(Description = "Scale this asset to a specified factor.")]
    public virtual void ScaleTo(
      [IFWComposer(DisplayedName = "Scale factor")] 
      [IFWComposerRangeConstraint(Min = 0.5, Max = 10, Precision = 0.1)]
      [IFWViewModelInterfaceMethodArgument(Description = "Scale factor", DefaultValue = 1d)] double dScaleFactor,
      [IFWComposer(DisplayedName = "Duration (in seconds)")]
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
      [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)] double dDuration,
      [IFWComposer(DisplayedName = "Tweening type")] 
      [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
      IFWTweeningTypes eTweeningTypes,
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
      [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
      [IFWComposer(DisplayedName = "Running count")] long nRunningCount,
      [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eSetStartValue)]
      [IFWComposer(DisplayedName = "Repeat behavior")]
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
      IFWAnimationRepeatBehaviors eRepeatBehavior,
      [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
      [IFWComposer(DisplayedName = "Delay before repeat")] double dDelayBeforeRepeat,
      [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
      [IFWComposer(DisplayedName = "Reset at end")]
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
      bool bResetAtEnd)
    {
      // Width and height tasks are registered as one batch between Start and Stop.
      ServicesLocator.Resolve<IIFWTasksSchedulerService>().StartBatchTasksRegistrations();
      // The target is computed from OriginalWidth, not the current width, so repeated calls do not
      // compound. With OriginalWidth 200, a factor of 2 always aims at 400, whatever the current
      // width is. If OriginalWidth is still NaN, the product is NaN.
      var oWidthDoubleAnimationTask = new IFWDoubleAnimationTask(default(long), this, "Width", dScaleFactor, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, (dStartValue, dValue) => OriginalWidth * dValue, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
      // Height follows the same rule, using OriginalHeight times the factor.
      var oHeightDoubleAnimationTask = new IFWDoubleAnimationTask(default(long), this, "Height", dScaleFactor, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, (dStartValue, dValue) => OriginalHeight * dValue, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
      ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(oWidthDoubleAnimationTask);
      ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(oHeightDoubleAnimationTask);
      // Stopping the batch comes after both AddTask calls, so the two tasks are registered
      // together.
      ServicesLocator.Resolve<IIFWTasksSchedulerService>().StopBatchTasksRegistrations();
    }

    /// <summary>
    /// Resize this asset.
    /// </summary>
    /// <param name="dWidth">The specified width.</param>
    /// <param name="dHeight">The specified height.</param>
    /// <param name="dDuration">The animation duration in seconds.</param>
    /// <param name="eTweeningTypes">The tweening type.</param>
    /// <param name="nRunningCount">The animation running count.</param>
    /// <param name="eRepeatBehavior">The animation repeat behavior.</param>
    /// <param name="dDelayBeforeRepeat">The delay (in seconds) before repeating animation when <paramref name="dDuration"/> is ignored.</param>
    /// <param name="bResetAtEnd">Indicates whether the animation should be reset to its original value when ending.</param>
    [IFWComposerAnimatedAction(ImpactedProperties = new[] { "Width", "Height" })]
    [IFWComposer(Category = "Container", SubCategory = " ", Family = " ", DisplayedName = "Set size", Description = "Set the size of this asset.", IsBrowsable = false)]
    [IFWViewModelInterfaceMethod(Description = "Resize this asset.")]
    public virtual void Resize(
      [IFWComposer(DisplayedName = "Width")] 
      [IFWComposerRangeConstraint(Min = 0, Max = 10000, Precision = 0.1)]
      [IFWViewModelInterfaceMethodArgument(Description = "Width", DefaultValue = 1d)] double dWidth,
      [IFWViewModelInterfaceMethodArgument(Description = "Height", DefaultValue = 1d)]
      [IFWComposerRangeConstraint(Min = 0, Max = 10000, Precision = 0.1)]
      [IFWComposer(DisplayedName = "Height")] double dHeight,
      [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
      [IFWComposer(DisplayedName = "Duration (in seconds)")]
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
      double dDuration, 
      [IFWComposer(DisplayedName = "Tweening type")]
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
      [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)] IFWTweeningTypes eTweeningTypes,
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
      [IFWComposer(DisplayedName = "Running count")]
      [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)] long nRunningCount,
      [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eSetStartValue)]
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
      [IFWComposer(DisplayedName = "Repeat behavior")] IFWAnimationRepeatBehaviors eRepeatBehavior,
      [IFWComposer(DisplayedName = "Delay before repeat")]
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
      [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)] double dDelayBeforeRepeat,
      [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
      [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
      [IFWComposer(DisplayedName = "Reset at end")] bool bResetAtEnd)
    {
      // The two size tasks are grouped in one batch registration.
      ServicesLocator.Resolve<IIFWTasksSchedulerService>().StartBatchTasksRegistrations();
      // No combiner is given here, unlike the scale actions, so dWidth is passed as the target
      // value itself. The width setter still coerces each animated value against MinWidth and
      // MaxWidth.
      var oWidthDoubleAnimationTask = new IFWDoubleAnimationTask(default(long), this, "Width", dWidth, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
      // dHeight is passed as the target height, and the height setter coerces each animated value.
      var oHeightDoubleAnimationTask = new IFWDoubleAnimationTask(default(long), this, "Height", dHeight, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
      ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(oWidthDoubleAnimationTask);
      ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(oHeightDoubleAnimationTask);
      ServicesLocator.Resolve<IIFWTasksSchedulerService>().StopBatchTasksRegistrations();
    }

    #endregion

    #region Variables declaration

    /// <summary>
    /// Width of the container.
    /// </summary>
    protected double m_dWidth = double.NaN;
    /// <summary>
    /// Original width of the container.
    /// </summary>
    protected double m_dOriginalWidth = double.NaN;
    /// <summary>
    /// Height of the container.
    /// </summary>
    protected double m_dHeight = double.NaN;
    /// <summary>
    /// Original Height of the container.
    /// </summary>
    protected double m_dOriginalHeight = double.NaN;
    /// <summary>
    /// Minimum width of the container.
    /// </summary>
    protected double m_dMinWidth;
    /// <summary>
    /// Minimum Height of the container.
    /// </summary>
    protected double m_dMinHeight;
    /// <summary>
    /// Maximum width of the container.
    /// </summary>
    protected double m_dMaxWidth = double.PositiveInfinity;
    /// <summary>
    /// Maximum Height of the container.
    /// </summary>
    protected double m_dMaxHeight = double.PositiveInfinity;
    /// <summary>
    /// Is this asset currently in design mode.
    /// </summary>
    protected bool? m_bIsInDesignMode = null;

    #endregion
  }
}
