/*
 * Extends IFWListBox with dependency properties that a Strato style can use to lay out its scroll
 * bars and scroll indicator. There are two attached Thickness margins, two scroll bar alignments,
 * two scroll bar visibility flags, an animation flag, an indicator display flag and an opacity
 * clamped to the 0–1 range. Each instance property has a static changed callback that casts the
 * sender, reads the new value back through the CLR wrapper and passes old and new values to a
 * protected virtual hook, which subclasses can override. The static constructor redirects the
 * default style key to this type, so the control picks up the style keyed to IFWStratoListBox
 * rather than the base class's.
 */
using System.Windows;
using System.Windows.Controls;

using SellaNex.Controls.ItemsCollections;

namespace SellaNex.Styles.Strato.Controls
{
  public class IFWStratoListBox : SellaNex.Controls.ItemsCollections.IFWListBox
  {   
    #region HorizontalScrollBarMargin
    /// <summary>
    /// Registered as attached, so the static Get/Set pair below can store it on any
    /// DependencyObject, not only on this list box. The default Thickness(16, 8, 16, 8) gives left
    /// 16, top 8, right 16 and bottom 8.
    /// </summary>
    public static readonly DependencyProperty HorizontalScrollBarMarginProperty =
      DependencyProperty.RegisterAttached(
      "HorizontalScrollBarMargin", typeof(Thickness), typeof(IFWStratoListBox),
      new FrameworkPropertyMetadata(new Thickness(16, 8, 16, 8), OnHorizontalScrollBarMarginChanged));

    /// <summary>
    /// Accessor pair that XAML needs for the attached syntax
    /// IFWStratoListBox.HorizontalScrollBarMargin. GetValue and SetValue are called on d directly,
    /// so a null d throws a NullReferenceException.
    /// </summary>
    public static Thickness GetHorizontalScrollBarMargin(DependencyObject d)
    {
      return (Thickness)d.GetValue(HorizontalScrollBarMarginProperty);
    }

    public static void SetHorizontalScrollBarMargin(DependencyObject d, Thickness value)
    {
      d.SetValue(HorizontalScrollBarMarginProperty, value);
    }

    private static void OnHorizontalScrollBarMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      Thickness oldHorizontalScrollBarMargin = (Thickness)e.OldValue;
      Thickness newHorizontalScrollBarMargin = (Thickness)d.GetValue(IFWStratoListBox.HorizontalScrollBarMarginProperty);
    }
    #endregion HorizontalScrollBarMargin
    
    #region VerticalScrollBarMargin
    /// <summary>
    /// Same attached pattern as the horizontal margin with the axes swapped: the default
    /// Thickness(8, 16, 8, 16) gives 8 left and right and 16 top and bottom.
    /// </summary>
    public static readonly DependencyProperty VerticalScrollBarMarginProperty =
      DependencyProperty.RegisterAttached(
      "VerticalScrollBarMargin", typeof(Thickness), typeof(IFWStratoListBox),
      new FrameworkPropertyMetadata(new Thickness(8, 16, 8, 16), OnVerticalScrollBarMarginChanged));

    public static Thickness GetVerticalScrollBarMargin(DependencyObject d)
    {
      return (Thickness)d.GetValue(VerticalScrollBarMarginProperty);
    }

    public static void SetVerticalScrollBarMargin(DependencyObject d, Thickness value)
    {
      d.SetValue(VerticalScrollBarMarginProperty, value);
    }

    private static void OnVerticalScrollBarMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      Thickness oldVerticalScrollBarMargin = (Thickness)e.OldValue;
      Thickness newVerticalScrollBarMargin = (Thickness)d.GetValue(IFWStratoListBox.VerticalScrollBarMarginProperty);
    }
    #endregion VerticalScrollBarMargin
    
    #region IsAnimating
    /// <summary>
    /// Unlike the two margins, this and the properties after it are ordinary instance properties
    /// read and written through CLR wrappers on this class.
    /// </summary>
    public static readonly DependencyProperty IsAnimatingProperty = DependencyProperty.Register(
      "IsAnimating", typeof(bool), typeof(IFWStratoListBox),
      new FrameworkPropertyMetadata(false, OnIsAnimatingChanged));

    public bool IsAnimating 
    { 
      get { return (bool)GetValue(IsAnimatingProperty); }
      set { SetValue(IsAnimatingProperty, value); } 
    }

    /// <summary>
    /// The cast expects d to be this list box, which holds whenever the value is set through the
    /// wrapper or on this control in XAML. Every instance callback below follows this same shape.
    /// </summary>
    private static void OnIsAnimatingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      IFWStratoListBox source = (IFWStratoListBox)d; 
      bool oldIsAnimating = (bool)e.OldValue;
      bool newIsAnimating = source.IsAnimating;
      source.OnIsAnimatingChanged(oldIsAnimating, newIsAnimating);
    }

    /// <summary>
    /// Override point for reacting to the flag. The base body is empty, so an override need not
    /// call it.
    /// </summary>
    protected virtual void OnIsAnimatingChanged(bool oldIsAnimating, bool newIsAnimating)
    {
    }
    #endregion IsAnimating

    #region HorizontalScrollBarAlignment
    /// <summary>
    /// The types are crossed on purpose. The horizontal bar's alignment is a VerticalAlignment
    /// because it is placed at the top, center or bottom (default Bottom). The vertical bar's
    /// alignment is a HorizontalAlignment (default Right).
    /// </summary>
    public static readonly DependencyProperty HorizontalScrollBarAlignmentProperty = DependencyProperty.Register(
      "HorizontalScrollBarAlignment", typeof(VerticalAlignment), typeof(IFWStratoListBox),
      new FrameworkPropertyMetadata(VerticalAlignment.Bottom, OnHorizontalScrollBarAlignmentChanged));

    public VerticalAlignment HorizontalScrollBarAlignment 
    { 
      get { return (VerticalAlignment)GetValue(HorizontalScrollBarAlignmentProperty); }
      set { SetValue(HorizontalScrollBarAlignmentProperty, value); } 
    }

    private static void OnHorizontalScrollBarAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      IFWStratoListBox source = (IFWStratoListBox)d; 
      VerticalAlignment oldHorizontalScrollBarAlignment = (VerticalAlignment)e.OldValue;
      VerticalAlignment newHorizontalScrollBarAlignment = source.HorizontalScrollBarAlignment;
      source.OnHorizontalScrollBarAlignmentChanged(oldHorizontalScrollBarAlignment, newHorizontalScrollBarAlignment);
    }

    protected virtual void OnHorizontalScrollBarAlignmentChanged(VerticalAlignment oldHorizontalScrollBarAlignment, VerticalAlignment newHorizontalScrollBarAlignment)
    {
    }
    #endregion HorizontalScrollBarAlignment

    #region VerticalScrollBarAlignment
    public static readonly DependencyProperty VerticalScrollBarAlignmentProperty = DependencyProperty.Register(
      "VerticalScrollBarAlignment", typeof(HorizontalAlignment), typeof(IFWStratoListBox),
      new FrameworkPropertyMetadata(HorizontalAlignment.Right, OnVerticalScrollBarAlignmentChanged));

    public HorizontalAlignment VerticalScrollBarAlignment 
    { 
      get { return (HorizontalAlignment)GetValue(VerticalScrollBarAlignmentProperty); }
      set { SetValue(VerticalScrollBarAlignmentProperty, value); } 
    }

    private static void OnVerticalScrollBarAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      IFWStratoListBox source = (IFWStratoListBox)d; 
      HorizontalAlignment oldVerticalScrollBarAlignment = (HorizontalAlignment)e.OldValue;
      HorizontalAlignment newVerticalScrollBarAlignment = source.VerticalScrollBarAlignment;
      source.OnVerticalScrollBarAlignmentChanged(oldVerticalScrollBarAlignment, newVerticalScrollBarAlignment);
    }

    protected virtual void OnVerticalScrollBarAlignmentChanged(HorizontalAlignment oldVerticalScrollBarAlignment, HorizontalAlignment newVerticalScrollBarAlignment)
    {
    }
    #endregion VerticalScrollBarAlignment

    #region IsHorizontalScrollBarVisible
    /// <summary>
    /// Both visibility flags start false. WPF raises changed callbacks only on an actual change, so
    /// an override of the hook sees nothing until something sets the flag to true.
    /// </summary>
    public static readonly DependencyProperty IsHorizontalScrollBarVisibleProperty = DependencyProperty.Register(
      "IsHorizontalScrollBarVisible", typeof(bool), typeof(IFWStratoListBox),
      new FrameworkPropertyMetadata(false, OnIsHorizontalScrollBarVisibleChanged));

    public bool IsHorizontalScrollBarVisible 
    { 
      get { return (bool)GetValue(IsHorizontalScrollBarVisibleProperty); }
      set { SetValue(IsHorizontalScrollBarVisibleProperty, value); } 
    }

    private static void OnIsHorizontalScrollBarVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      IFWStratoListBox source = (IFWStratoListBox)d; 
      bool oldIsHorizontalScrollBarVisible = (bool)e.OldValue;
      bool newIsHorizontalScrollBarVisible = source.IsHorizontalScrollBarVisible;
      source.OnIsHorizontalScrollBarVisibleChanged(oldIsHorizontalScrollBarVisible, newIsHorizontalScrollBarVisible);
    }

    protected virtual void OnIsHorizontalScrollBarVisibleChanged(bool oldIsHorizontalScrollBarVisible, bool newIsHorizontalScrollBarVisible)
    {
    }
    #endregion IsHorizontalScrollBarVisible

    #region IsVerticalScrollBarVisible
    public static readonly DependencyProperty IsVerticalScrollBarVisibleProperty = DependencyProperty.Register(
      "IsVerticalScrollBarVisible", typeof(bool), typeof(IFWStratoListBox),
      new FrameworkPropertyMetadata(false, OnIsVerticalScrollBarVisibleChanged));

    public bool IsVerticalScrollBarVisible 
    { 
      get { return (bool)GetValue(IsVerticalScrollBarVisibleProperty); }
      set { SetValue(IsVerticalScrollBarVisibleProperty, value); } 
    }

    private static void OnIsVerticalScrollBarVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      IFWStratoListBox source = (IFWStratoListBox)d; 
      bool oldIsVerticalScrollBarVisible = (bool)e.OldValue;
      bool newIsVerticalScrollBarVisible = source.IsVerticalScrollBarVisible;
      source.OnIsVerticalScrollBarVisibleChanged(oldIsVerticalScrollBarVisible, newIsVerticalScrollBarVisible);
    }

    protected virtual void OnIsVerticalScrollBarVisibleChanged(bool oldIsVerticalScrollBarVisible, bool newIsVerticalScrollBarVisible)
    {
    }
    #endregion IsVerticalScrollBarVisible

    #region IsScrollIndicatorDisplayed
    /// <summary>
    /// This is the only flag here that defaults to true.
    /// </summary>
    public static readonly DependencyProperty IsScrollIndicatorDisplayedProperty = DependencyProperty.Register(
      "IsScrollIndicatorDisplayed", typeof(bool), typeof(IFWStratoListBox),
      new FrameworkPropertyMetadata(true, OnIsScrollIndicatorDisplayedChanged));

    public bool IsScrollIndicatorDisplayed 
    { 
      get { return (bool)GetValue(IsScrollIndicatorDisplayedProperty); }
      set { SetValue(IsScrollIndicatorDisplayedProperty, value); } 
    }

    private static void OnIsScrollIndicatorDisplayedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      IFWStratoListBox source = (IFWStratoListBox)d; 
      bool oldIsScrollIndicatorDisplayed = (bool)e.OldValue;
      bool newIsScrollIndicatorDisplayed = source.IsScrollIndicatorDisplayed;
      source.OnIsScrollIndicatorDisplayedChanged(oldIsScrollIndicatorDisplayed, newIsScrollIndicatorDisplayed);
    }

    protected virtual void OnIsScrollIndicatorDisplayedChanged(bool oldIsScrollIndicatorDisplayed, bool newIsScrollIndicatorDisplayed)
    {
    }
    #endregion IsScrollIndicatorDisplayed

    #region ScrollIndicatorOpacity
    /// <summary>
    /// The coerce callback runs on every set before the value is stored, so the changed callback
    /// and the hook only ever see clamped values. Example: going from 0.5 to a set value of 1.7
    /// reports (0.5, 1.0). Setting 1.7 while the value is already 1.0 coerces to 1.0, which is no
    /// change, so no callback runs.
    /// </summary>
    public static readonly DependencyProperty ScrollIndicatorOpacityProperty = DependencyProperty.Register(
      "ScrollIndicatorOpacity", typeof(double), typeof(IFWStratoListBox),
      new FrameworkPropertyMetadata(1.0, OnScrollIndicatorOpacityChanged, CoerceScrollIndicatorOpacity));

    public double ScrollIndicatorOpacity 
    { 
      get { return (double)GetValue(ScrollIndicatorOpacityProperty); }
      set { SetValue(ScrollIndicatorOpacityProperty, value); } 
    }

    private static void OnScrollIndicatorOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      IFWStratoListBox source = (IFWStratoListBox)d; 
      double oldScrollIndicatorOpacity = (double)e.OldValue;
      double newScrollIndicatorOpacity = source.ScrollIndicatorOpacity;
      source.OnScrollIndicatorOpacityChanged(oldScrollIndicatorOpacity, newScrollIndicatorOpacity);
    }

    protected virtual void OnScrollIndicatorOpacityChanged(double oldScrollIndicatorOpacity, double newScrollIndicatorOpacity)
    {
    }
    #endregion ScrollIndicatorOpacity

    /// <summary>
    /// Clamps to [0, 1]: 1.3 becomes 1.0, -0.4 becomes 0.0 and 0.25 is returned unchanged. NaN
    /// fails both comparisons and passes through as is.
    /// </summary>
    private static object CoerceScrollIndicatorOpacity(DependencyObject d, object value)
    {
      double opacity = (double)value;
      if (opacity > 1.0) return 1.0;
      if (opacity < 0.0) return 0.0;
      return opacity;
    }

    /// <summary>
    /// Overrides DefaultStyleKey so WPF looks up the theme style keyed by IFWStratoListBox. Without
    /// this override the control would keep the base class's default style key.
    /// </summary>
    static IFWStratoListBox()
    {
      var targetType = typeof(IFWStratoListBox);
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(targetType, new FrameworkPropertyMetadata(targetType));
    }

    #region Constructors
    public IFWStratoListBox()
    {
    } // IFWStratoListBox
    #endregion Constructors
  } // class IFWStratoListBox
} // end namespace SellaNex.Styles.Strato.Controls
