namespace SellaNex.Composer.View.Controls
{
    #region Usings

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using Common.Workspace.Panels;
    using SellaNex.Helpers;
    using MVVM.ViewModel;
    using ServicesLocator.Interfaces.Logger;

    #endregion

    /// <summary>
    /// Column item that shows one panel in a row of its parent Grid and drives that row's star
    /// height through ItemHeight, animating it to and from zero when the panel's visibility
    /// changes.
    /// </summary>
    [TemplatePart(Name = "PART_WorkspaceColumnItemContent", Type = typeof (Grid))]
    public class WorkspaceColumnItem : ContentControl
    {
        #region Fields

        #region Dependency properties

        /// <summary>
        /// DependencyProperty <c>PanelProperty</c> metadata.
        /// </summary>
        public static readonly DependencyProperty PanelProperty =
            DependencyProperty.Register("Panel", typeof (IPanel), typeof (WorkspaceColumnItem),
                new FrameworkPropertyMetadata(null, OnPanelChanged));

        /// <summary>
        /// DependencyProperty <c>ItemHeightProperty</c> metadata.
        /// </summary>
        public static readonly DependencyProperty ItemHeightProperty =
            DependencyProperty.Register("ItemHeight", typeof (int), typeof (WorkspaceColumnItem),
                new FrameworkPropertyMetadata(0, OnItemHeightChanged, CoerceItemHeight));

        #endregion

        #region Panel

        /// <summary>
        /// Gets or sets the panel displayed by this item.
        /// </summary>
        public IPanel Panel
        {
            get { return (IPanel) GetValue(PanelProperty); }
            set { SetValue(PanelProperty, value); }
        }

        /// <summary>
        ///   Occurs just before the <c>Panel</c> property value changes.
        /// </summary>
        /// <seealso cref="OnPanelChanged" />
        /// <seealso cref="PanelProperty" />
        private static void OnPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Cast the incoming dependency property object
            var typedTarget = (WorkspaceColumnItem) d;

            // Extract old and new property values
            var oldValue = (IPanel) e.OldValue;
            // Read through the property, not e.NewValue, so subclasses see the value after any
            // coercion.
            var newValue = typedTarget.Panel;

            // Let subclasses do any additional processing
            typedTarget.OnPanelChanged(oldValue, newValue);
        }

        /// <summary>
        /// Occurs when the value of the <c>Panel</c> property changes.
        /// </summary>
        /// <param name="oldPanel">Old <c>Panel</c> value.</param>
        /// <param name="newPanel">New <c>Panel</c> value.</param>
        /// <seealso cref="OnPanelChanged" />
        /// <seealso cref="PanelProperty" />
        protected virtual void OnPanelChanged(IPanel oldPanel, IPanel newPanel)
        {
            if (oldPanel != null)
            {
                // Handlers are detached from the old panel before attaching to the new one, so a
                // replaced panel can no longer resize or re-index this item.
                oldPanel.Settings.MinWidthChanged -= OnPanelMinWidthChanged;
                oldPanel.Settings.PanelIndexChanged -= OnPanelIndexChanged;
                oldPanel.IsVisibleChanged -= OnPanelIsVisibleChanged;
            }

            if (newPanel != null)
            {
                newPanel.Settings.PanelIndexChanged += OnPanelIndexChanged;
                newPanel.Settings.MinWidthChanged += OnPanelMinWidthChanged;
                newPanel.IsVisibleChanged += OnPanelIsVisibleChanged;

                // Copied once per panel assignment; later changes to the panel's flag are not
                // tracked here.
                FloatingWorkspaceColumn.SetHideTemporaryPanelOnClick(this, newPanel.HideTemporaryPanelsWhenClicked);

                MinWidth = newPanel.Settings.MinWidth;
            }

            // Runs before Content is set so the row already has the new panel's height or zero
            // when the content first lays out.
            UpdateAssociatedRow();

            Content = newPanel;

            // A null panel collapses the item, but a non-null panel does not make it visible here;
            // visibility is driven by the animations.
            if (newPanel == null)
            {
                Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region AssociatedRowDefinition

        /// <summary>
        /// Field storing <c>AssociatedRowDefinition</c> value.
        /// </summary>
        protected RowDefinition m_refAssociatedRowDefinition;

        /// <summary>
        /// Gets or sets <c>AssociatedRowDefinition</c> value.
        /// </summary>
        public RowDefinition AssociatedRowDefinition
        {
            get { return m_refAssociatedRowDefinition; }

            set
            {
                var refOldValue = m_refAssociatedRowDefinition;
                // The base rule rejects assigning the same row again, so the change handler and
                // event fire only on a real change.
                if (ValidateAssociatedRowDefinitionChange(refOldValue, value))
                {
                    m_refAssociatedRowDefinition = value;
                    HandleAssociatedRowDefinitionChanged(refOldValue, m_refAssociatedRowDefinition);
                    RaiseAssociatedRowDefinitionChanged(refOldValue, m_refAssociatedRowDefinition);
                }
            }
        }

        /// <summary>
        /// Notifies listeners that associated row definition has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<RowDefinition> AssociatedRowDefinitionChanged;

        /// <summary>
        /// Raises the <c>AssociatedRowDefinitionChanged</c> event.
        /// </summary>
        protected void RaiseAssociatedRowDefinitionChanged(RowDefinition refOldValue, RowDefinition refNewValue)
        {
            // Only notify registered listeners if the value actually changed
            if (AssociatedRowDefinitionChanged != null)
            {
                AssociatedRowDefinitionChanged(this,
                    new IFWPropertyChangedEventArgs<RowDefinition>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates requested modification to associated row definition.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refRequestedValue">Requested new value.</param>
        /// <returns><c>True</c> if requested new value is valid, <c>false</c> otherwise.</returns>
        protected virtual bool ValidateAssociatedRowDefinitionChange(RowDefinition refOldValue,
            RowDefinition refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Does any work that needs to be done after the associated row definition has changed.
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected virtual void HandleAssociatedRowDefinitionChanged(RowDefinition refOldValue, RowDefinition refNewValue)
        {
        }

        #endregion

        #region ItemHeight

        /// <summary>
        /// Star weight of the associated row, not pixels: a value of 300 sets the row to 300*,
        /// shared in proportion with the other star rows.
        /// </summary>
        public int ItemHeight
        {
            get { return (int) GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        /// <summary>
        ///   Occurs just before the <c>ItemHeight</c> property value changes.
        /// </summary>
        /// <seealso cref="OnItemHeightChanged" />
        /// <seealso cref="ItemHeightProperty" />
        private static void OnItemHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Cast the incoming dependency property object
            var typedTarget = (WorkspaceColumnItem) d;

            // Extract old and new property values
            var oldItemHeight = (int) e.OldValue;
            var newItemHeight = typedTarget.ItemHeight;

            // Let subclasses do any additional processing
            typedTarget.OnItemHeightChanged(oldItemHeight, newItemHeight);
        }

        /// <summary>
        /// Occurs when the value of the <c>ItemHeight</c> property changes.
        /// </summary>
        /// <param name="oldItemHeight">Old <c>ItemHeight</c> value.</param>
        /// <param name="newItemHeight">New <c>ItemHeight</c> value.</param>
        /// <seealso cref="OnItemHeightChanged" />
        /// <seealso cref="ItemHeightProperty" />
        protected virtual void OnItemHeightChanged(int oldItemHeight, int newItemHeight)
        {
            // With no associated row the value is kept but has no effect on layout.
            if (AssociatedRowDefinition != null)
                AssociatedRowDefinition.Height = new GridLength(newItemHeight, GridUnitType.Star);
        }

        /// <summary>
        /// Coerces the value of the <c>ItemHeight</c> property.
        /// </summary>
        /// <seealso cref="ItemHeightProperty" />
        private static Object CoerceItemHeight(DependencyObject d, object value)
        {
            // Cast the incoming dependency property object
            #pragma warning disable 168
            var typedTarget = (WorkspaceColumnItem) d;
            #pragma warning restore 168

            // Cast the incoming value and create a shortcut to a valid value
            var coercedValue = (int) value;

            // Perform any additional validations/coercions 
            return coercedValue;
        }

        #endregion

        /// <summary>
        /// Field storing <c>m_nSavedMinHeight</c> value.
        /// </summary>
        private int m_nSavedMinHeight;

        #region VisibilityAnimationCompleted

        /// <summary>
        /// Notifies listeners that animation has completed.
        /// </summary>
        public event EventHandler VisibilityAnimationCompleted;

        /// <summary>
        /// Raises the <c>VisibilityAnimationCompleted</c> event.
        /// </summary>
        protected void RaiseVisibilityAnimationCompleted()
        {
            // Only notify registered listeners if the value actually changed
            if (VisibilityAnimationCompleted != null)
            {
                VisibilityAnimationCompleted(this, EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// Contains references to elements from template (<c>ControlTemplate</c>).
        /// </summary>
        protected Grid m_partMainGrid;

        /// <summary>
        /// Used to indicate that the show animation should be started when this instance is initialized.
        /// </summary>
        protected bool m_bShowAnimationPending;

        /// <summary>
        /// Used to indicate that the hide animation should be started when this instance is initialized.
        /// </summary>
        protected bool m_bHideAnimationPending;

        /// <summary>
        /// Represents show animation.
        /// </summary>
        protected Storyboard m_refShowStoryboard;

        /// <summary>
        /// Represents hide animation.
        /// </summary>
        protected Storyboard m_refHideStoryboard;

        #endregion

        #region Methods

        public WorkspaceColumnItem()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        ///   Re-layouts all elements contained within this (WorkspaceColumnItem) instance and sets item height
        ///   accordingly.
        /// </summary>
        /// <param name="sizeInfo">
        ///   <see cref="T:System.Windows.SizeChangedInfo" /> object that contains information about the control's old and new
        ///   sizes.
        /// </param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Notify base class.
            base.OnRenderSizeChanged(sizeInfo);

            // Only a settled, visible item records its height; during a pending or running
            // animation the row height is a transient value and must not be saved as the panel's
            // height.
            if (Panel != null && Panel.IsVisible && AssociatedRowDefinition != null
                && AssociatedRowDefinition.ActualHeight > 0 && m_refShowStoryboard == null && m_bShowAnimationPending ==
                false && m_refHideStoryboard == null && m_bHideAnimationPending == false)
            {
                // The row's star value is stored back into the panel settings so that a user
                // resize survives hiding and showing.
                Panel.Settings.Height = AssociatedRowDefinition.Height.Value;
                ItemHeight = (int) AssociatedRowDefinition.Height.Value;
            }
        }

        private void OnPanelIndexChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            UpdateAssociatedRow();
        }

        private void OnPanelMinWidthChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            MinWidth = args.NewValue;
        }

        private void OnPanelIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (args.NewValue)
            {
                if (Panel.AnimateVisibility)
                {
                    m_bHideAnimationPending = false;
                    m_bShowAnimationPending = true;
                    // The task name is per instance, so a later visibility change for the same
                    // item, presumably, replaces the earlier queued show or hide; both flags are
                    // set first so OnRenderSizeChanged stops saving heights right away.
                    IFWNamedTask.AddNamedTask(string.Concat("WorkspaceColumnItemAnimation_", GetHashCode()), 100,
                        StartShowAnimation);
                }
                else if (AssociatedRowDefinition != null)
                {
                    // Restores the minimum height cleared on hide; zero means nothing was saved.
                    if (m_nSavedMinHeight > 0)
                    {
                        AssociatedRowDefinition.MinHeight = m_nSavedMinHeight;
                        m_nSavedMinHeight = 0;
                    }

                    ItemHeight = (int) Panel.Settings.Height;
                }
            }
            else
            {
                if (Panel.AnimateVisibility)
                {
                    m_bHideAnimationPending = true;
                    m_bShowAnimationPending = false;
                    IFWNamedTask.AddNamedTask(string.Concat("WorkspaceColumnItemAnimation_", GetHashCode()), 100,
                        StartHideAnimation);
                }
                else
                {
                    if (AssociatedRowDefinition != null)
                    {
                        // The current height is saved before collapsing so the show path can
                        // restore it; MinHeight is cleared because a non-zero minimum would keep
                        // the row from reaching zero.
                        Panel.Settings.Height = (int) AssociatedRowDefinition.Height.Value;
                        m_nSavedMinHeight = (int) AssociatedRowDefinition.MinHeight;
                        AssociatedRowDefinition.MinHeight = 0;
                    }

                    ItemHeight = 0;
                }
            }
        }

        /// <summary>
        /// This member overrides <see cref="E:System.Windows.UIElement.IsKeyboardFocusWithinChanged" />.
        /// </summary>
        /// <param name="e"><see cref="T:System.Windows.DependencyPropertyChangedEventArgs" /> that contains the event data.</param>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((bool) e.NewValue && Panel != null)
            {
                Panel.IsFocused = (bool) e.NewValue;
            }

            // Notify base class.
            base.OnIsKeyboardFocusWithinChanged(e);
        }

        /// <summary>
        /// This member overrides <see cref="E:System.Windows.UIElement.PreviewMouseDown" />.
        /// </summary>
        /// <param name="e">
        /// The event data. This event data reports details about the mouse button that was
        /// pressed and the handled state. 
        /// </param>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (Panel != null && e.OriginalSource is FrameworkElement)
            {
                // Focus is taken when focus is outside the item, or when a TextBox holds focus but
                // the click lands on an element with another DataContext.
                if (!IsKeyboardFocusWithin || (Keyboard.FocusedElement is TextBox
                                               &&
                                               (e.OriginalSource as FrameworkElement).DataContext !=
                                               (Keyboard.FocusedElement as TextBox).DataContext))
                {
                    // Do not set focus if original source is not within a window.
                    // This allows to drag and drop panel and keep focus on the item which contains it.
                    var window = IFWVisualHelper.GetWindow(e.OriginalSource as FrameworkElement);

                    if (window != null)
                    {
                        Focus();
                    }
                }
            }

            // Notify base class.
            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Notify base class.
            base.OnApplyTemplate();

            // Get a reference to elements from template (ControlTemplate).
            m_partMainGrid = GetTemplateChild("PART_WorkspaceColumnItemContent") as Grid;
        }

        /// <summary>
        /// Method invoked when the <see cref="E:System.Windows.FrameworkElement.Loaded" /> event occurs.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            UpdateAssociatedRow();
        }

        /// <summary>
        /// Method invoked when the <see cref="E:System.Windows.FrameworkElement.Unloaded" /> event occurs.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="routedEventArgs">A <see cref="T:System.Windows.RoutedEventArgs" /> that contains event data.</param>
        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            AssociatedRowDefinition = null;
        }

        /// <summary>
        /// Binds this item to the row of its parent Grid given by Grid.Row and sets the row's
        /// initial height; an index past the row count drops the association.
        /// </summary>
        internal void UpdateAssociatedRow()
        {
            var parentGrid = VisualParent as Grid;

            if (parentGrid != null)
            {
                var row = Grid.GetRow(this);

                if (row < parentGrid.RowDefinitions.Count)
                {
                    AssociatedRowDefinition = parentGrid.RowDefinitions[row];

                    if (Panel != null)
                    {
                        if (Panel.IsVisible)
                        {
                            if (Panel.AnimateVisibility)
                            {
                                // With an animated show, the row starts at zero with no minimum so
                                // the show animation can grow it from zero; the saved minimum is
                                // put back when the animation completes.
                                m_nSavedMinHeight = (int) AssociatedRowDefinition.MinHeight;
                                AssociatedRowDefinition.MinHeight = 0;
                                AssociatedRowDefinition.Height = new GridLength(0);
                            }
                            else
                            {
                                AssociatedRowDefinition.Height = new GridLength(Panel.Settings.Height,
                                    GridUnitType.Star);
                            }
                        }
                        else
                        {
                            AssociatedRowDefinition.Height = new GridLength(0);
                            m_nSavedMinHeight = (int) AssociatedRowDefinition.MinHeight;
                            AssociatedRowDefinition.MinHeight = 0;
                        }
                    }
                }
                else
                {
                    AssociatedRowDefinition = null;
                }
            }
        }

        /// <summary>
        /// The storyboard is built at Normal priority and started at Loaded priority, so layout has
        /// run first; the second step checks the field in case a later hide cleared it between the
        /// two.
        /// </summary>
        protected void StartShowAnimation()
        {
            // Stop potential previous storyboard.
            this.InvokeOnUIThread(() =>
            {
                if (m_refHideStoryboard != null)
                {
                    m_refHideStoryboard.Stop(this);
                    m_refHideStoryboard = null;
                }

                // Set visibility to make it appear
                Visibility = Visibility.Visible;

                // Clip this item in order to allow progressive inflate (no wonder as it is the opposite of the deflate animation)
                ClipToBounds = true;

                // Begin a new animation
                var animation = new Int32Animation(ItemHeight, (int) Panel.Settings.Height,
                    TimeSpan.FromMilliseconds(200))
                {
                    EasingFunction = new CubicEase
                    {
                        EasingMode = EasingMode.EaseInOut
                    }
                };

                // Specify the target.
                Storyboard.SetTarget(animation, this);

                // Specify the property to animate.    
                Storyboard.SetTargetProperty(animation, new PropertyPath(ItemHeightProperty));

                // Create the container storyboard
                m_refShowStoryboard = new Storyboard {FillBehavior = FillBehavior.Stop};

                // Add the animation to it
                m_refShowStoryboard.Children.Add(animation);

                m_refShowStoryboard.Completed += OnShowStoryboardCompleted;
            }, DispatcherPriority.Normal);

            this.InvokeOnUIThread(() =>
            {
                // If we are still on show mode (may happen if several updates in a short time)
                if (m_refShowStoryboard != null)
                {
                    // The second argument makes the storyboard controllable, which the Stop(this)
                    // calls elsewhere need.
                    m_refShowStoryboard.Begin(this, true);
                }
            }, DispatcherPriority.Loaded);
        }

        private void OnShowStoryboardCompleted(object sender, EventArgs eventArgs)
        {
            // Stop the storyboard that is currently running.
            m_refShowStoryboard.Stop(this);
            // FillBehavior.Stop drops the animated value at the end, so the final height is set
            // explicitly below; clearing the field re-enables height saving in
            // OnRenderSizeChanged.
            m_refShowStoryboard = null;
            m_bShowAnimationPending = false;

            ItemHeight = (int) Panel.Settings.Height;

            // Restore default clipping mode.
            ClipToBounds = false;

            if (AssociatedRowDefinition != null && m_nSavedMinHeight > 0)
            {
                AssociatedRowDefinition.MinHeight = m_nSavedMinHeight;
                m_nSavedMinHeight = 0;
            }

            // Notify visibility animation has ended.
            RaiseVisibilityAnimationCompleted();
        }

        /// <summary>
        /// Mirror of StartShowAnimation, but built and started in one dispatcher call; an exception
        /// is logged rather than thrown back to the queued task.
        /// </summary>
        protected void StartHideAnimation()
        {
            this.InvokeOnUIThread(() =>
            {
                try
                {
                    // Stop the storyboard that is currently running.
                    if (m_refShowStoryboard != null)
                    {
                        m_refShowStoryboard.Stop(this);
                    }

                    // Clip the grid to its current size.
                    ClipToBounds = true;

                    // Begin a new animation.
                    var animation = new Int32Animation(ItemHeight, 0, TimeSpan.FromMilliseconds(200))
                    {
                        EasingFunction = new CubicEase
                        {
                            EasingMode = EasingMode.EaseInOut
                        }
                    };

                    // Specify the target.
                    Storyboard.SetTarget(animation, this);

                    // Specify the property to animate.   
                    Storyboard.SetTargetProperty(animation, new PropertyPath(ItemHeightProperty));

                    // Create a container storyboard for the animation.
                    m_refHideStoryboard = new Storyboard {FillBehavior = FillBehavior.Stop};

                    // Add the animation to the storyboard.
                    m_refHideStoryboard.Children.Add(animation);

                    // Specify the behavior when the animation completes.
                    m_refHideStoryboard.Completed += OnHideStoryboardCompleted;

                    // Start the storyboard's animations.
                    m_refHideStoryboard.Begin(this, true);
                }
                catch (Exception exception)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Error while hiding workspace column.", exception,
                        IFWLogPriority.High);
                }
            }, DispatcherPriority.Normal);
        }

        private void OnHideStoryboardCompleted(object sender, EventArgs eventArgs)
        {
            // Stop the storyboard that is currently running.
            m_refHideStoryboard.Stop(this);
            m_refHideStoryboard = null;
            m_bHideAnimationPending = false;

            // Set to zero explicitly because FillBehavior.Stop reverts ItemHeight to its
            // pre-animation value.
            ItemHeight = 0;

            // Restore default clipping mode.
            ClipToBounds = false;

            // Hide.
            Visibility = Visibility.Collapsed;

            // Notify visibility animation has ended.
            RaiseVisibilityAnimationCompleted();
        }

        #endregion
    }
}
