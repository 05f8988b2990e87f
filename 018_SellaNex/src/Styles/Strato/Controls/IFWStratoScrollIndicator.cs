/*
 * Shows edge markers on the sides that a view can still scroll toward. Four bool dependency
 * properties each drive the Visibility of one named edge element: Visible when true and Collapsed
 * when false. A change passes from the static callback into a protected virtual hook that updates
 * the matching edge. Because callbacks run only when a value actually changes, the Loaded handler
 * applies all four once, which covers flags never moved off their false default.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Styles.Strato.Controls
{
  public partial class IFWStratoScrollIndicator : UserControl
  {
    #region CanScrollUp
    public static readonly DependencyProperty CanScrollUpProperty = DependencyProperty.Register(
      "CanScrollUp", typeof(bool), typeof(IFWStratoScrollIndicator),
      new FrameworkPropertyMetadata(false, OnCanScrollUpChanged));

    [Description("Gets or sets the CanScrollUp property. This dependency property indicates whether we can scroll down to up."),
    Category("IFWStratoScrollIndicator Properties")]
    public bool CanScrollUp
    {
      get { return (bool)GetValue(CanScrollUpProperty); }
      set { SetValue(CanScrollUpProperty, value); }
    }

    /// <summary>
    /// Every static callback in this class has the same shape: cast the sender, read the current
    /// value through the wrapper, then call the instance hook for that edge.
    /// </summary>
    private static void OnCanScrollUpChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      IFWStratoScrollIndicator source = (IFWStratoScrollIndicator)d;
      bool oldCanScrollUp = (bool)e.OldValue;
      bool newCanScrollUp = source.CanScrollUp;
      source.OnCanScrollUpChanged(oldCanScrollUp, newCanScrollUp);
    }
    #endregion CanScrollUp

    #region CanScrollDown
    public static readonly DependencyProperty CanScrollDownProperty = DependencyProperty.Register(
      "CanScrollDown", typeof(bool), typeof(IFWStratoScrollIndicator),
      new FrameworkPropertyMetadata(false, OnCanScrollDownChanged));

    [Description("Gets or sets the CanScrollDown property. This dependency property indicates whether we can scroll down to Down."),
    Category("IFWStratoScrollIndicator Properties")]
    public bool CanScrollDown
    {
      get { return (bool)GetValue(CanScrollDownProperty); }
      set { SetValue(CanScrollDownProperty, value); }
    }

    private static void OnCanScrollDownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      IFWStratoScrollIndicator source = (IFWStratoScrollIndicator)d;
      bool oldCanScrollDown = (bool)e.OldValue;
      bool newCanScrollDown = source.CanScrollDown;
      source.OnCanScrollDownChanged(oldCanScrollDown, newCanScrollDown);
    }
    #endregion CanScrollDown

    #region CanScrollLeft
    public static readonly DependencyProperty CanScrollLeftProperty = DependencyProperty.Register(
      "CanScrollLeft", typeof(bool), typeof(IFWStratoScrollIndicator),
      new FrameworkPropertyMetadata(false, OnCanScrollLeftChanged));

    [Description("Gets or sets the CanScrollLeft property. This dependency property indicates whether we can scroll down to Left."),
    Category("IFWStratoScrollIndicator Properties")]
    public bool CanScrollLeft
    {
      get { return (bool)GetValue(CanScrollLeftProperty); }
      set { SetValue(CanScrollLeftProperty, value); }
    }

    private static void OnCanScrollLeftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      IFWStratoScrollIndicator source = (IFWStratoScrollIndicator)d;
      bool oldCanScrollLeft = (bool)e.OldValue;
      bool newCanScrollLeft = source.CanScrollLeft;
      source.OnCanScrollLeftChanged(oldCanScrollLeft, newCanScrollLeft);
    }
    #endregion CanScrollLeft

    #region CanScrollRight
    public static readonly DependencyProperty CanScrollRightProperty = DependencyProperty.Register(
      "CanScrollRight", typeof(bool), typeof(IFWStratoScrollIndicator),
      new FrameworkPropertyMetadata(false, OnCanScrollRightChanged));

    [Description("Gets or sets the CanScrollRight property. This dependency property indicates whether we can scroll down to Right."),
    Category("IFWStratoScrollIndicator Properties")]
    public bool CanScrollRight
    {
      get { return (bool)GetValue(CanScrollRightProperty); }
      set { SetValue(CanScrollRightProperty, value); }
    }

    private static void OnCanScrollRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      IFWStratoScrollIndicator source = (IFWStratoScrollIndicator)d;
      bool oldCanScrollRight = (bool)e.OldValue;
      bool newCanScrollRight = source.CanScrollRight;
      source.OnCanScrollRightChanged(oldCanScrollRight, newCanScrollRight);
    }
    #endregion CanScrollRight

    /// <summary>
    /// InitializeComponent must run before any hook can fire, because the hooks write to the edge
    /// elements it creates. A flag set later by a parent's XAML therefore finds those elements
    /// already in place.
    /// </summary>
    public IFWStratoScrollIndicator()
    {
      InitializeComponent();
      Loaded += OnLoaded;
    }

    /// <summary>
    /// Unsubscribing first means the sync runs only on the first load; after that, updates come
    /// from the hooks. With all four flags still at false no callback has run, so without this pass
    /// the edges would keep whatever visibility they were declared with.
    /// </summary>
    protected void OnLoaded(object sender, RoutedEventArgs e)
    {
      Loaded -= OnLoaded;

      grdTopEdge.Visibility = CanScrollUp ? Visibility.Visible : Visibility.Collapsed;
      grdBottomEdge.Visibility = CanScrollDown ? Visibility.Visible : Visibility.Collapsed;    
      grdLeftEdge.Visibility = CanScrollLeft ? Visibility.Visible : Visibility.Collapsed;
      grdRightEdge.Visibility = CanScrollRight ? Visibility.Visible : Visibility.Collapsed; 
    }

    /// <summary>
    /// Reads the property instead of newCanScrollUp. Both hold the same value, because the static
    /// callback took it from the same getter. The other three hooks work the same way for their own
    /// edge.
    /// </summary>
    protected virtual void OnCanScrollUpChanged(bool oldCanScrollUp, bool newCanScrollUp)
    {
      grdTopEdge.Visibility = CanScrollUp ? Visibility.Visible : Visibility.Collapsed;            
    }

    protected virtual void OnCanScrollDownChanged(bool oldCanScrollDown, bool newCanScrollDown)
    {
      grdBottomEdge.Visibility = CanScrollDown ? Visibility.Visible : Visibility.Collapsed;
    }

    protected virtual void OnCanScrollLeftChanged(bool oldCanScrollLeft, bool newCanScrollLeft)
    {
      grdLeftEdge.Visibility = CanScrollLeft ? Visibility.Visible : Visibility.Collapsed;
    }

    protected virtual void OnCanScrollRightChanged(bool oldCanScrollRight, bool newCanScrollRight)
    {
      grdRightEdge.Visibility = CanScrollRight ? Visibility.Visible : Visibility.Collapsed;
    }
  }
}
