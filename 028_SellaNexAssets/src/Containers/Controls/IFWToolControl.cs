/*
 * A WPF tool button that opens a menu beside itself. The menu goes to the left or right depending
 * on whether it fits inside the enclosing scatter view. When the template is applied, the control
 * fetches the named parts and subscribes to the button's Checked/Unchecked events and to the
 * "MenuStates" group. On Loaded it finds the ancestor container and scatter view, positions the
 * menu and decides its side. A click on the button sets IsToolActivated, which unchecks activated
 * sibling tools and calls UpdateVisualStates to place the menu and pick one of the four visual
 * states. Content changes drive CanOpenMenu and hand the old content back through RemoveReference
 * or Dispose.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Containers.ContainerControls;
using SellaNex.Helpers;
using SellaNex.Styles.Strato.Controls;
using SellaNex.Controls.ItemsCollections;
using SellaNex.Interfaces;

namespace SellaNex.Assets.Containers.Controls
{
    [TemplatePart(Name = "PART_ToolButton", Type = typeof(IFWStratoToggleImageButton))]
    [TemplatePart(Name = "PART_ToolMenu", Type = typeof(IFWStratoMenu))]
    [TemplateVisualState(Name = "OpenedToLeftState", GroupName = "MenuStates")]
    [TemplateVisualState(Name = "OpenedToRightState", GroupName = "MenuStates")]
    [TemplateVisualState(Name = "ClosedFromRightState", GroupName = "MenuStates")]
    [TemplateVisualState(Name = "ClosedFromLeftState", GroupName = "MenuStates")]
    public class IFWToolControl : ContentControl, IDisposable
    {
        // visual parts
        protected IFWStratoToggleImageButton m_refPARTToolButton;
        /// <summary>
        /// Either part may be absent from the template, so every use of these two fields is guarded
        /// by a null check.
        /// </summary>
        protected IFWStratoMenu m_refPARTToolMenu;

        /// <summary>
        /// The group the template names "MenuStates"; its CurrentStateChanged event is used to move
        /// the menu back to the left once a close state has been entered.
        /// </summary>
        protected VisualStateGroup m_refMenuStatesGroup;

        // private members
        protected IFWAbstractManipulableScatterViewContainerControl m_refAncestorManipulableSVIControl;
        /// <summary>
        /// Found on each Loaded; CheckBoundsForToolMenu needs it to decide the menu side and does
        /// nothing while it is null.
        /// </summary>
        protected IFWScatterView m_refAncestorScatterView;

        /// <summary>
        /// Set by UpdateVisualStates when the menu closes because the tool was deactivated, and
        /// consumed by the next close state in OnMenuStatesGroupCurrentStateChanged.
        /// </summary>
        protected bool m_bHasToResetPositionOnClose;

        // DependencyProperty CanOpenMenu
        private static readonly DependencyPropertyKey CanOpenMenuPropertyKey = DependencyProperty.RegisterReadOnly("CanOpenMenu", typeof(bool), typeof(IFWToolControl),
                                                                                                    new FrameworkPropertyMetadata(false,
                                                                                                        OnCanOpenMenuChanged));
        /// <summary>
        /// Read-only: only this class and subclasses can change it, through SetCanOpenMenu, which
        /// OnContentChanged and OnContentIsEnabledChanged call.
        /// </summary>
        public static readonly DependencyProperty CanOpenMenuProperty = CanOpenMenuPropertyKey.DependencyProperty;
        public bool CanOpenMenu
        {
            get { return (bool)GetValue(CanOpenMenuProperty); }
        }
        protected void SetCanOpenMenu(bool value)
        {
            this.SetValue(CanOpenMenuPropertyKey, value);
        }
        private static void OnCanOpenMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWToolControl control = (IFWToolControl)d;
            bool oldCanOpenMenu = (bool)e.OldValue;
            // The new value is read back from the property rather than from e.NewValue, which
            // gives the same value once the change is applied.
            bool newCanOpenMenu = control.CanOpenMenu;
            control.OnCanOpenMenuChanged(oldCanOpenMenu, newCanOpenMenu);
        }
        /// <summary>
        /// Hook for subclasses; the base class does nothing here.
        /// </summary>
        protected virtual void OnCanOpenMenuChanged(bool oldCanOpenMenu, bool newCanOpenMenu)
        {
        }

        // DependencyProperty HasToShowMenuOnLeftSide
        private static readonly DependencyPropertyKey HasToShowMenuOnLeftSidePropertyKey = DependencyProperty.RegisterReadOnly("HasToShowMenuOnLeftSide", typeof(bool), typeof(IFWToolControl),
                                                                                                                new FrameworkPropertyMetadata(true,
                                                                                                                    OnHasToShowMenuOnLeftSideChanged,
                                                                                                                    CoerceHasToShowMenuOnLeftSide));
        /// <summary>
        /// Defaults to true, so the menu opens to the left until CheckBoundsForToolMenu or
        /// ForceShowMenuOnRightSide says otherwise.
        /// </summary>
        public static readonly DependencyProperty HasToShowMenuOnLeftSideProperty = HasToShowMenuOnLeftSidePropertyKey.DependencyProperty;
        public bool HasToShowMenuOnLeftSide
        {
            get { return (bool)GetValue(HasToShowMenuOnLeftSideProperty); }
        }
        protected void SetHasToShowMenuOnLeftSide(bool value)
        {
            this.SetValue(HasToShowMenuOnLeftSidePropertyKey, value);
        }
        private static void OnHasToShowMenuOnLeftSideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWToolControl control = (IFWToolControl)d;
            bool oldHasToShowMenuOnLeftSide = (bool)e.OldValue;
            bool newHasToShowMenuOnLeftSide = control.HasToShowMenuOnLeftSide;
            control.OnHasToShowMenuOnLeftSideChanged(oldHasToShowMenuOnLeftSide, newHasToShowMenuOnLeftSide);
        }
        /// <summary>
        /// The button's arrow points toward the menu side and the menu's arrow points back at the
        /// button, so the two directions are always opposite.
        /// </summary>
        protected virtual void OnHasToShowMenuOnLeftSideChanged(bool oldHasToShowMenuOnLeftSide, bool newHasToShowMenuOnLeftSide)
        {
            if (m_refPARTToolButton != null)
            {
                m_refPARTToolButton.ArrowDirection = newHasToShowMenuOnLeftSide ? Dock.Left : Dock.Right;
            }
            if (m_refPARTToolMenu != null)
            {
                m_refPARTToolMenu.ArrowDirection = newHasToShowMenuOnLeftSide ? Dock.Right : Dock.Left;
            }
            UpdateVisualStates();
        }
        /// <summary>
        /// Runs whenever the property is set. While ForceShowMenuOnRightSide is true, every attempt
        /// to set true (for example from CheckBoundsForToolMenu) is turned into false.
        /// </summary>
        private static object CoerceHasToShowMenuOnLeftSide(DependencyObject d, object value)
        {
            IFWToolControl control = (IFWToolControl)d;
            bool newHasToShowMenuOnLeftSide = (bool)value;
            if (control.ForceShowMenuOnRightSide)
            {
                return false;
            }
            return newHasToShowMenuOnLeftSide;
        }

        // DependencyProperty IsToolActivated
        public static readonly DependencyProperty IsToolActivatedProperty = DependencyProperty.Register("IsToolActivated", typeof(bool), typeof(IFWToolControl),
                                                                                                new FrameworkPropertyMetadata(false, OnIsToolActivatedChanged));
        public bool IsToolActivated
        {
            get { return (bool)GetValue(IsToolActivatedProperty); }
            set { SetValue(IsToolActivatedProperty, value); }
        }
        private static void OnIsToolActivatedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWToolControl control = (IFWToolControl)d;
            bool oldIsToolActivated = (bool)e.OldValue;
            bool newIsToolActivated = control.IsToolActivated;
            control.OnIsToolActivatedChanged(oldIsToolActivated, newIsToolActivated);
        }
        /// <summary>
        /// Sibling tools are unchecked first, then the button is synced. The equality check skips a
        /// redundant set; a set would raise Checked/Unchecked and re-enter
        /// OnPARTToolButtonIsCheckedChanged with the same value.
        /// </summary>
        protected virtual void OnIsToolActivatedChanged(bool oldIsToolActivated, bool newIsToolActivated)
        {
            if (newIsToolActivated)
            {
                this.UpdateToolGroup();
            }

            if (m_refPARTToolButton != null)
            {
                if (m_refPARTToolButton.IsChecked != newIsToolActivated)
                {
                    m_refPARTToolButton.IsChecked = newIsToolActivated;
                }
            }
            UpdateVisualStates();
        }

        // DependencyProperty ToolAssetView
        public static readonly DependencyProperty ToolAssetViewProperty = DependencyProperty.Register("ToolAssetView", typeof(IIFWToolAssetView), typeof(IFWToolControl),
                                                                                                new FrameworkPropertyMetadata(null, OnToolAssetViewChanged));
        public IIFWToolAssetView ToolAssetView
        {
            get { return (IIFWToolAssetView)GetValue(ToolAssetViewProperty); }
            set { SetValue(ToolAssetViewProperty, value); }
        }
        private static void OnToolAssetViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWToolControl control = (IFWToolControl)d;
            IIFWToolAssetView oldToolAssetView = (IIFWToolAssetView)e.OldValue;
            IIFWToolAssetView newToolAssetView = control.ToolAssetView;
            control.OnToolAssetViewChanged(oldToolAssetView, newToolAssetView);
        }
        /// <summary>
        /// Hook for subclasses; Dispose sets the property to null, which passes through here.
        /// </summary>
        protected virtual void OnToolAssetViewChanged(IIFWToolAssetView oldToolAssetView, IIFWToolAssetView newToolAssetView)
        {
        }

        // DependencyProperty HorizontalMenuOffset
        public static readonly DependencyProperty HorizontalMenuOffsetProperty = DependencyProperty.Register("HorizontalMenuOffset", typeof(double), typeof(IFWToolControl),
                                                                        new FrameworkPropertyMetadata(10d, OnHorizontalMenuOffsetChanged));
        public double HorizontalMenuOffset
        {
            get { return (double)GetValue(HorizontalMenuOffsetProperty); }
            set { SetValue(HorizontalMenuOffsetProperty, value); }
        }
        private static void OnHorizontalMenuOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWToolControl control = (IFWToolControl)d;
            double oldHorizontalMenuOffset = (double)e.OldValue;
            double newHorizontalMenuOffset = control.HorizontalMenuOffset;
            control.OnHorizontalMenuOffsetChanged(oldHorizontalMenuOffset, newHorizontalMenuOffset);
        }
        /// <summary>
        /// Re-places the menu at once so a new offset shows without waiting for a state change.
        /// </summary>
        protected virtual void OnHorizontalMenuOffsetChanged(double oldHorizontalMenuOffset, double newHorizontalMenuOffset)
        {
            UpdateToolMenuPosition();
        }
        
        // DependencyProperty NormalUncheckedImage
        public static readonly DependencyProperty NormalUncheckedImageProperty = DependencyProperty.Register("NormalUncheckedImage", typeof(Uri), typeof(IFWToolControl),
                                                                                                        new FrameworkPropertyMetadata(null));
        public Uri NormalUncheckedImage
        {
            get { return (Uri)GetValue(NormalUncheckedImageProperty); }
            set { SetValue(NormalUncheckedImageProperty, value); }
        }

        // DependencyProperty PressedUncheckedImage
        public static readonly DependencyProperty PressedUncheckedImageProperty = DependencyProperty.Register("PressedUncheckedImage", typeof(Uri), typeof(IFWToolControl),
                                                                                                        new FrameworkPropertyMetadata(null));
        public Uri PressedUncheckedImage
        {
            get { return (Uri)GetValue(PressedUncheckedImageProperty); }
            set { SetValue(PressedUncheckedImageProperty, value); }
        }

        // DependencyProperty NormalCheckedImage
        public static readonly DependencyProperty NormalCheckedImageProperty = DependencyProperty.Register("NormalCheckedImage", typeof(Uri), typeof(IFWToolControl),
                                                                                                        new FrameworkPropertyMetadata(null));
        public Uri NormalCheckedImage
        {
            get { return (Uri)GetValue(NormalCheckedImageProperty); }
            set { SetValue(NormalCheckedImageProperty, value); }
        }

        // DependencyProperty PressedCheckedImage
        public static readonly DependencyProperty PressedCheckedImageProperty = DependencyProperty.Register("PressedCheckedImage", typeof(Uri), typeof(IFWToolControl),
                                                                                                        new FrameworkPropertyMetadata(null));
        public Uri PressedCheckedImage
        {
            get { return (Uri)GetValue(PressedCheckedImageProperty); }
            set { SetValue(PressedCheckedImageProperty, value); }
        }

        // DependencyProperty ImagePadding
        public static readonly DependencyProperty ImagePaddingProperty = DependencyProperty.Register("ImagePadding", typeof(Thickness), typeof(IFWToolControl),
                                                                                                        new FrameworkPropertyMetadata(new Thickness()));
        /// <summary>
        /// Plain styling properties with no change callbacks; the template is expected to bind to
        /// them.
        /// </summary>
        public Thickness ImagePadding
        {
            get { return (Thickness)GetValue(ImagePaddingProperty); }
            set { SetValue(ImagePaddingProperty, value); }
        }

        // DependencyProperty ForceShowMenuOnRightSide
        public static readonly DependencyProperty ForceShowMenuOnRightSideProperty = DependencyProperty.Register("ForceShowMenuOnRightSide", typeof(bool), typeof(IFWToolControl),
                                                                                                        new FrameworkPropertyMetadata(false, OnForceShowMenuOnRightSideChanged));
        public bool ForceShowMenuOnRightSide
        {
            get { return (bool)GetValue(ForceShowMenuOnRightSideProperty); }
            set { SetValue(ForceShowMenuOnRightSideProperty, value); }
        }
        private static void OnForceShowMenuOnRightSideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWToolControl control = (IFWToolControl)d;
            bool oldForceShowMenuOnRightSide = (bool)e.OldValue;
            bool newForceShowMenuOnRightSide = control.ForceShowMenuOnRightSide;
            control.OnForceShowMenuOnRightSideChanged(oldForceShowMenuOnRightSide, newForceShowMenuOnRightSide);
        }
        /// <summary>
        /// Setting the side explicitly is needed because coercion only runs when
        /// HasToShowMenuOnLeftSide is set. When the flag is turned off again nothing is set here;
        /// the side stays right until the next bounds check.
        /// </summary>
        protected virtual void OnForceShowMenuOnRightSideChanged(bool oldForceShowMenuOnRightSide, bool newForceShowMenuOnRightSide)
        {
            if (newForceShowMenuOnRightSide)
            {
                this.SetHasToShowMenuOnLeftSide(false);
            }
        }

        /// <summary>
        /// Makes the theme style keyed on this type supply the default template.
        /// </summary>
        static IFWToolControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWToolControl), new FrameworkPropertyMetadata(typeof(IFWToolControl)));
        }
        public IFWToolControl()
        {
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Handlers are removed and the old button disposed before the new template is read, so no
        /// event keeps firing into a discarded part. If the control is already loaded, OnLoaded
        /// will not run again for the new parts, so the positioning it does is repeated here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            this.UnbindFromTemplateParts();
            this.ClearTemplateParts();

            base.OnApplyTemplate();

            // get all visual parts in the concrete xaml file
            this.GetTemplateParts();

            // bind all needed events to these template parts
            this.BindToTemplateParts();

            if (this.IsLoaded)
            {
                CenterToolMenuVertically();
                if (m_refPARTToolMenu != null)
                {
                    if (m_refPARTToolMenu.IsLoaded)
                    {
                        SetToolMenuOnLeftSide();
                        CheckBoundsForToolMenu();
                    }
                    else
                    {
                        // The menu has no size yet; OnPARTToolMenuLoaded does the placement once
                        // it loads and then detaches itself.
                        m_refPARTToolMenu.Loaded += OnPARTToolMenuLoaded;
                    }
                }
                UpdateVisualStates();
            }
        }

        /// <summary>
        /// The old content's IsEnabledChanged handler is detached and the content is released: a
        /// referencable object loses one reference, otherwise a disposable one is disposed. The new
        /// content gains a reference. CanOpenMenu is true for any non-null content and follows
        /// IsEnabled when the content is a FrameworkElement. For example, string content gives
        /// true, null gives false, and a disabled element gives false.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            if (oldContent is FrameworkElement)
            {
                ((FrameworkElement)oldContent).IsEnabledChanged -= OnContentIsEnabledChanged;
            }

            if (oldContent is IIFWReferencable)
            {
                ((IIFWReferencable)oldContent).RemoveReference();
            }
            else if (oldContent is IDisposable)
            {
                (oldContent as IDisposable).Dispose();
            }

            // The base call sits between releasing the old content and taking up the new one; the
            // release steps only touch the old object.
            base.OnContentChanged(oldContent, newContent);

            bool bIsEnabled = newContent != null;

            if (newContent is IIFWReferencable)
            {
                ((IIFWReferencable)newContent).AddReference();
            }

            var newContentFE = newContent as FrameworkElement;
            if (newContentFE != null)
            {
                newContentFE.IsEnabledChanged += OnContentIsEnabledChanged;
                bIsEnabled = newContentFE.IsEnabled;
            }

            this.SetCanOpenMenu(bIsEnabled);

            UpdateVisualStates();
        }

        /// <summary>
        /// This method is given as an example. You can override the method to set the visual states if you want.
        /// </summary>
        protected virtual void UpdateVisualStates()
        {
            // Without a button or content there is nothing to open, so no visual state is applied.
            if (m_refPARTToolButton == null || this.Content == null)
            {
                return;
            }

            CenterToolMenuVertically();

            // A null (indeterminate) IsChecked counts as unchecked, the same as in
            // OnPARTToolButtonIsCheckedChanged.
            if (CanOpenMenu && m_refPARTToolButton.IsChecked.HasValue && m_refPARTToolButton.IsChecked.Value)
            {
                if (HasToShowMenuOnLeftSide)
                {
                    SetToolMenuOnLeftSide();
                    VisualStateManager.GoToState(this, "OpenedToLeftState", true);
                }
                else
                {
                    SetToolMenuOnRightSide();
                    VisualStateManager.GoToState(this, "OpenedToRightState", true);
                }
            }
            else
            {
                // Only a real deactivation asks for the position reset; a close caused by
                // CanOpenMenu turning false keeps the current placement.
                if (!this.IsToolActivated)
                {
                    m_bHasToResetPositionOnClose = true;
                }
                // The closed state mirrors the current side so the close animation runs from where
                // the menu was shown.
                VisualStateManager.GoToState(this, HasToShowMenuOnLeftSide ? "ClosedFromLeftState" : "ClosedFromRightState", true);
            }
        }

        /// <summary>
        /// This method is used in style creation to have a simple way to know the name of parts that are largely used. We should have the minimum number of hardcoded strings in the
        /// code to ease later refactoring, we can add here multiple elements of interest, that will stay up to date in code.
        /// Implementers can add their own GetTemplateParts() method but should always call the base method first.
        /// </summary>
        protected virtual void GetTemplateParts()
        {
            m_refPARTToolButton = this.GetTemplateChild("PART_ToolButton") as IFWStratoToggleImageButton;
            m_refPARTToolMenu = this.GetTemplateChild("PART_ToolMenu") as IFWStratoMenu;
            // GetTemplateChild looks up names in the template, so a visual state group is found
            // only if its x:Name is "MenuStates".
            m_refMenuStatesGroup = this.GetTemplateChild("MenuStates") as VisualStateGroup;

            // The arrow directions are set here as well as in the change callback, because the
            // callback may have run before these parts existed.
            if (m_refPARTToolButton != null)
            {
                m_refPARTToolButton.ArrowDirection = HasToShowMenuOnLeftSide ? Dock.Left : Dock.Right;
            }
            if (m_refPARTToolMenu != null)
            {
                m_refPARTToolMenu.ArrowDirection = HasToShowMenuOnLeftSide ? Dock.Right : Dock.Left; 
            }
        }

        /// <summary>
        /// Implementers can add their own BindToTemplateParts() method but should always call the base method first.
        /// </summary>
        protected virtual void BindToTemplateParts()
        {
            if (m_refPARTToolButton != null)
            {
                m_refPARTToolButton.Checked += OnPARTToolButtonIsCheckedChanged;
                m_refPARTToolButton.Unchecked += OnPARTToolButtonIsCheckedChanged;
            }
            if (m_refMenuStatesGroup != null)
            {
                m_refMenuStatesGroup.CurrentStateChanged += OnMenuStatesGroupCurrentStateChanged;
            }
        }
        protected virtual void UnbindFromTemplateParts()
        {
            if (m_refPARTToolButton != null)
            {
                m_refPARTToolButton.Checked -= OnPARTToolButtonIsCheckedChanged;
                m_refPARTToolButton.Unchecked -= OnPARTToolButtonIsCheckedChanged;
            }
            if (m_refMenuStatesGroup != null)
            {
                m_refMenuStatesGroup.CurrentStateChanged -= OnMenuStatesGroupCurrentStateChanged;
            }
        }
        /// <summary>
        /// The button is disposed, not just released. The menu reference is only cleared, and
        /// m_refMenuStatesGroup is left as is.
        /// </summary>
        protected virtual void ClearTemplateParts()
        {
            if (m_refPARTToolButton != null)
            {
                m_refPARTToolButton.Dispose();
                m_refPARTToolButton = null;
            }

            m_refPARTToolMenu = null;
        }

        protected virtual void UpdateToolMenuPosition()
        {
            CenterToolMenuVertically();
            if (HasToShowMenuOnLeftSide)
            {
                SetToolMenuOnLeftSide();
            }
            else
            {
                SetToolMenuOnRightSide(); 
            }
        }
        /// <summary>
        /// Centres the menu on the button's vertical midpoint. For example, a button 40 high and a
        /// menu 100 high give Top = 20 - 50 = -30.
        /// </summary>
        protected virtual void CenterToolMenuVertically()
        {
            if (m_refPARTToolMenu != null && m_refPARTToolButton != null)
            {
                Canvas.SetTop(m_refPARTToolMenu, m_refPARTToolButton.ActualHeight / 2 - m_refPARTToolMenu.ActualHeight / 2);
            }
        }
        /// <summary>
        /// Puts the menu's right edge HorizontalMenuOffset to the left of the canvas origin. A menu
        /// 200 wide with offset 10 gives Left = -210. It requires a loaded menu because ActualWidth
        /// is zero before layout.
        /// </summary>
        protected virtual void SetToolMenuOnLeftSide()
        {
            if (m_refPARTToolMenu != null && m_refPARTToolMenu.IsLoaded)
            {
                Canvas.SetLeft(m_refPARTToolMenu, -m_refPARTToolMenu.ActualWidth - HorizontalMenuOffset);
            }
        }
        /// <summary>
        /// Puts the menu HorizontalMenuOffset past the button's right edge. A button 48 wide with
        /// offset 10 gives Left = 58. Here it is the button that must be loaded, since only its
        /// width is used.
        /// </summary>
        protected virtual void SetToolMenuOnRightSide()
        {
            if (m_refPARTToolMenu != null && m_refPARTToolButton != null && m_refPARTToolButton.IsLoaded)
            {
                Canvas.SetLeft(m_refPARTToolMenu, m_refPARTToolButton.ActualWidth + HorizontalMenuOffset);
            }
        }

        /// <summary>
        /// Finds the parent through the visual tree but lists its children through the logical
        /// tree. Each other activated IFWToolControl there has its button unchecked, and that
        /// clears its IsToolActivated through its own Checked/Unchecked handler.
        /// </summary>
        protected virtual void UpdateToolGroup()
        {
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            if (parent != null)
            {
                IEnumerator enumerator = LogicalTreeHelper.GetChildren(parent).GetEnumerator();
                while (enumerator.MoveNext())
                {
                    IFWToolControl currentToolControl = enumerator.Current as IFWToolControl;
                    if (currentToolControl != null && currentToolControl != this && currentToolControl.IsToolActivated)
                    {
                        currentToolControl.UncheckToolButton();
                    }
                }
            }
        }
        /// <summary>
        /// Unchecks the button rather than setting IsToolActivated directly, so the button stays
        /// the source of the activated state; without a button this does nothing.
        /// </summary>
        protected virtual void UncheckToolButton()
        {
            if (m_refPARTToolButton != null)
            {
                m_refPARTToolButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Both Checked and Unchecked arrive here; a null IsChecked maps to false.
        /// </summary>
        protected virtual void OnPARTToolButtonIsCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (m_refPARTToolButton == null)
            {
                return;
            }

            this.IsToolActivated = (m_refPARTToolButton.IsChecked.HasValue && m_refPARTToolButton.IsChecked.Value);
        }
        /// <summary>
        /// While this control is disabled, the content's enabled changes are ignored and
        /// CanOpenMenu keeps its last value.
        /// </summary>
        protected virtual void OnContentIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (this.IsEnabled)
            {
                this.SetCanOpenMenu((bool)args.NewValue);
                UpdateVisualStates();
            }
        }
        /// <summary>
        /// Loaded can fire more than once, for example after the control is moved in the tree. So
        /// the handlers on the previous container are removed before it is looked up again, which
        /// prevents duplicate subscriptions.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (m_refAncestorManipulableSVIControl != null)
            {
                m_refAncestorManipulableSVIControl.IsActiveChanged -= OnManipulableSVIControlIsActiveChanged;
                m_refAncestorManipulableSVIControl.Maximized -= OnManipulableSVIControlMaximized;
                m_refAncestorManipulableSVIControl.Unmaximized -= OnManipulableSVIControlUnmaximized;
            }
            // The container's maximize, unmaximize and deactivation events each trigger a new
            // bounds check, since they change the space available to the menu.
            m_refAncestorManipulableSVIControl = this.FindAncestor<IFWAbstractManipulableScatterViewContainerControl>();
            if (m_refAncestorManipulableSVIControl != null)
            {
                m_refAncestorManipulableSVIControl.IsActiveChanged += OnManipulableSVIControlIsActiveChanged;
                m_refAncestorManipulableSVIControl.Maximized += OnManipulableSVIControlMaximized;
                m_refAncestorManipulableSVIControl.Unmaximized += OnManipulableSVIControlUnmaximized;
            }
            m_refAncestorScatterView = this.FindAncestor<IFWScatterView>();

            CenterToolMenuVertically();

            // PART_ToolMenu may not be loaded, because only containing the PART_ToolButton
            if (m_refPARTToolMenu != null)
            {
                if (m_refPARTToolMenu.IsLoaded)
                {
                    SetToolMenuOnLeftSide();
                }
                else
                {
                    m_refPARTToolMenu.Loaded += OnPARTToolMenuLoaded;
                }
            }
            // Runs even when the menu is not loaded yet; OnPARTToolMenuLoaded checks again later.
            CheckBoundsForToolMenu();


            if (m_refPARTToolButton != null)
            {
                // Pushes an IsToolActivated value set before the button existed onto the button.
                // Setting it may raise Checked/Unchecked, which writes back the same value.
                m_refPARTToolButton.IsChecked = this.IsToolActivated;
            }
            this.UpdateVisualStates();
        }
        protected void OnMenuStatesGroupCurrentStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            // The "Close" prefix matches both ClosedFromLeftState and ClosedFromRightState. The
            // flag is cleared first so the reset happens once per deactivation.
            if (e.NewState != null && e.NewState.Name.StartsWith("Close") && m_bHasToResetPositionOnClose)
            {
                m_bHasToResetPositionOnClose = false;
                this.SetToolMenuOnLeftSide();
            }
        }
        /// <summary>
        /// One-shot handler attached when the menu was not yet loaded. It removes itself so a later
        /// reload of the menu does not run it again.
        /// </summary>
        protected void OnPARTToolMenuLoaded(object sender, RoutedEventArgs e)
        {
            if (m_refPARTToolMenu != null)
            {
                m_refPARTToolMenu.Loaded -= OnPARTToolMenuLoaded;
                SetToolMenuOnLeftSide();
                CheckBoundsForToolMenu();
            }
        }
        protected void OnManipulableSVIControlMaximized(object sender, RoutedEventArgs e)
        {
            CheckBoundsForToolMenu();
        }
        protected void OnManipulableSVIControlUnmaximized(object sender, RoutedEventArgs e)
        {
            CheckBoundsForToolMenu();
        }
        /// <summary>
        /// Only a change to inactive triggers a bounds check; activation is ignored.
        /// </summary>
        protected void OnManipulableSVIControlIsActiveChanged(object sender, RoutedEventArgs e)
        {
            if (m_refAncestorManipulableSVIControl != null && !m_refAncestorManipulableSVIControl.IsActive)
            {
                CheckBoundsForToolMenu();
            }
        }
        /// <summary>
        /// Keeps the menu on the left only when the intersection check against the scatter view
        /// returns FullyContains; any other result moves it right. An invisible control, a missing
        /// menu or a missing scatter view ancestor leaves the side unchanged.
        /// </summary>
        protected void CheckBoundsForToolMenu()
        {
            if (!this.IsVisible || m_refPARTToolMenu == null || m_refAncestorScatterView == null)
            {
                return;
            }

            this.SetHasToShowMenuOnLeftSide(m_refPARTToolMenu.GetIntersectionInformation(m_refAncestorScatterView) == IntersectionDetail.FullyContains);
        }

        /// <summary>
        /// Undoes every subscription made in the constructor, in BindToTemplateParts and in
        /// OnLoaded, and disposes the button. Clearing ToolAssetView sends a final change to null
        /// through OnToolAssetViewChanged.
        /// </summary>
        public virtual void Dispose()
        {
            Loaded -= OnLoaded;
            if (m_refAncestorManipulableSVIControl != null)
            {
                m_refAncestorManipulableSVIControl.IsActiveChanged -= OnManipulableSVIControlIsActiveChanged;
                m_refAncestorManipulableSVIControl.Maximized -= OnManipulableSVIControlMaximized;
                m_refAncestorManipulableSVIControl.Unmaximized -= OnManipulableSVIControlUnmaximized;
            }
            UnbindFromTemplateParts();
            ClearTemplateParts();

            ToolAssetView = null;

        }
    }
}
