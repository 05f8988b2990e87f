/*
 * A list box that shows its items as a slideshow, with fades and a slow zoom and pan on each
 * slide. Two presenter and container pairs, A and B, take turns. Each call to SelectNextStep
 * copies the selected item's container into the idle presenter through a VisualBrush, rebuilds
 * that pair's storyboard from the shared timing and motion fields, and starts it. It then moves
 * SelectedIndex on by one. PART_A_ItemModel_IsCurrent records which pair was used last, and
 * OnApplyTemplate must run before any step because it fetches the parts and creates both
 * storyboards.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interactivity;
using SellaNex.Controls.ItemsCollections;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    /// <summary>
    /// The item containers PART_A_ItemContainer and PART_B_ItemContainer are fetched from the
    /// template as well, although only the presenters and the content part are declared here.
    /// </summary>
    [TemplatePart(Name = "PART_A_ItemModel", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "PART_B_ItemModel", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(UIElement))]
    public class IFWTransitionKenBurnsPresenter : IFWListBox
    {
        /// <summary>
        /// Fetched from the template, but not read anywhere in this class.
        /// </summary>
        protected UIElement m_eltPARTContentPresenter;

        /// <summary>
        /// Each presenter receives a VisualBrush of an item container and is the target of the
        /// scale and translate animations. Its RenderTransform must therefore be a TransformGroup
        /// whose children can be reached at the indices used by the animation paths.
        /// </summary>
        protected ContentPresenter m_refPART_A_ItemModel;
        protected ContentPresenter m_refPART_B_ItemModel;

        /// <summary>
        /// The Grids that wrap the presenters. Their opacity is faded and their ZIndex picks which
        /// slide is drawn on top.
        /// </summary>
        protected Grid m_refPART_A_ItemContainer;
        protected Grid m_refPART_B_ItemContainer;

        /// <summary>
        /// Created once per template and refilled on every step, so a fresh set of animations
        /// replaces the previous set each time.
        /// </summary>
        protected Storyboard m_stbTransitionPART_A;
        protected Storyboard m_stbTransitionPART_B;

        /// <summary>
        /// True when pair A was the last one shown. It starts true, so the first step plays on pair
        /// B, and every step flips it.
        /// </summary>
        protected bool PART_A_ItemModel_IsCurrent = true;

        /// <summary>
        /// This and the three events below are bubbling routed events with a CLR wrapper, static
        /// attach helpers and raise helpers.
        /// </summary>
        public static readonly RoutedEvent PreviousTransitionStartedEvent = EventManager.RegisterRoutedEvent("PreviousTransitionStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWTransitionKenBurnsPresenter));
        public event RoutedEventHandler PreviousTransitionStarted
        {
            add { AddHandler(PreviousTransitionStartedEvent, value); }
            remove { RemoveHandler(PreviousTransitionStartedEvent, value); }
        }
        /// <summary>
        /// Forwards to the shared routed-event helper, so handlers can be attached to any
        /// DependencyObject and not only to this control.
        /// </summary>
        public static void AddPreviousTransitionStartedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            SellaNex.Events.IFWRoutedEventHelper.AddHandler(element, PreviousTransitionStartedEvent, handler);
        }
        public static void RemovePreviousTransitionStartedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            SellaNex.Events.IFWRoutedEventHelper.RemoveHandler(element, PreviousTransitionStartedEvent, handler);
        }
        /// <summary>
        /// Raises the event on this control itself.
        /// </summary>
        protected RoutedEventArgs RaisePreviousTransitionStartedEvent()
        {
            return RaisePreviousTransitionStartedEvent(this);
        }
        /// <summary>
        /// Returns null when there is no target. Otherwise it returns the raised args, so the
        /// caller can inspect Handled afterwards.
        /// </summary>
        internal static RoutedEventArgs RaisePreviousTransitionStartedEvent(DependencyObject target)
        {
            if (target == null) return null;
            RoutedEventArgs args = new RoutedEventArgs() { RoutedEvent = PreviousTransitionStartedEvent };
            SellaNex.Events.IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        /// <summary>
        /// Has the same shape as PreviousTransitionStarted and is registered under its own name.
        /// </summary>
        public static readonly RoutedEvent PreviousTransitionEndedEvent = EventManager.RegisterRoutedEvent("PreviousTransitionEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWTransitionKenBurnsPresenter));
        public event RoutedEventHandler PreviousTransitionEnded
        {
            add { AddHandler(PreviousTransitionEndedEvent, value); }
            remove { RemoveHandler(PreviousTransitionEndedEvent, value); }
        }
        public static void AddPreviousTransitionEndedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            SellaNex.Events.IFWRoutedEventHelper.AddHandler(element, PreviousTransitionEndedEvent, handler);
        }
        public static void RemovePreviousTransitionEndedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            SellaNex.Events.IFWRoutedEventHelper.RemoveHandler(element, PreviousTransitionEndedEvent, handler);
        }
        protected RoutedEventArgs RaisePreviousTransitionEndedEvent()
        {
            return RaisePreviousTransitionEndedEvent(this);
        }
        internal static RoutedEventArgs RaisePreviousTransitionEndedEvent(DependencyObject target)
        {
            if (target == null) return null;
            RoutedEventArgs args = new RoutedEventArgs() { RoutedEvent = PreviousTransitionEndedEvent };
            SellaNex.Events.IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        /// <summary>
        /// Has the same pattern as the Previous events, for forward transitions.
        /// </summary>
        public static readonly RoutedEvent NextTransitionStartedEvent = EventManager.RegisterRoutedEvent("NextTransitionStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWTransitionKenBurnsPresenter));
        public event RoutedEventHandler NextTransitionStarted
        {
            add { AddHandler(NextTransitionStartedEvent, value); }
            remove { RemoveHandler(NextTransitionStartedEvent, value); }
        }
        public static void AddNextTransitionStartedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            SellaNex.Events.IFWRoutedEventHelper.AddHandler(element, NextTransitionStartedEvent, handler);
        }
        public static void RemoveNextTransitionStartedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            SellaNex.Events.IFWRoutedEventHelper.RemoveHandler(element, NextTransitionStartedEvent, handler);
        }
        protected RoutedEventArgs RaiseNextTransitionStartedEvent()
        {
            return RaiseNextTransitionStartedEvent(this);
        }
        internal static RoutedEventArgs RaiseNextTransitionStartedEvent(DependencyObject target)
        {
            if (target == null) return null;
            RoutedEventArgs args = new RoutedEventArgs() { RoutedEvent = NextTransitionStartedEvent };
            SellaNex.Events.IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        /// <summary>
        /// Has the same pattern. It is the end-of-transition counterpart to NextTransitionStarted.
        /// </summary>
        public static readonly RoutedEvent NextTransitionEndedEvent = EventManager.RegisterRoutedEvent("NextTransitionEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWTransitionKenBurnsPresenter));
        public event RoutedEventHandler NextTransitionEnded
        {
            add { AddHandler(NextTransitionEndedEvent, value); }
            remove { RemoveHandler(NextTransitionEndedEvent, value); }
        }
        public static void AddNextTransitionEndedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            SellaNex.Events.IFWRoutedEventHelper.AddHandler(element, NextTransitionEndedEvent, handler);
        }
        public static void RemoveNextTransitionEndedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            SellaNex.Events.IFWRoutedEventHelper.RemoveHandler(element, NextTransitionEndedEvent, handler);
        }
        protected RoutedEventArgs RaiseNextTransitionEndedEvent()
        {
            return RaiseNextTransitionEndedEvent(this);
        }
        internal static RoutedEventArgs RaiseNextTransitionEndedEvent(DependencyObject target)
        {
            if (target == null) return null;
            RoutedEventArgs args = new RoutedEventArgs() { RoutedEvent = NextTransitionEndedEvent };
            SellaNex.Events.IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        /// <summary>
        /// Defaults to true. When it is false, OnItemsChanged leaves the selection to the base list
        /// box.
        /// </summary>
        public static readonly DependencyProperty UpdateSelectedIndexWhenItemsChangeProperty = DependencyProperty.Register("UpdateSelectedIndexWhenItemsChange", typeof(bool), typeof(IFWTransitionKenBurnsPresenter), new FrameworkPropertyMetadata(true));
        public bool UpdateSelectedIndexWhenItemsChange
        {
            get { return (bool)GetValue(UpdateSelectedIndexWhenItemsChangeProperty); }
            set { SetValue(UpdateSelectedIndexWhenItemsChangeProperty, value); }
        }
        /// <summary>
        /// Slide timing in seconds: fade in from t_A to t_B (0 to 2), hold, fade out from t_C to
        /// t_D (6 to 8). Zoom and pan run over the whole span, t_A to t_D. New values take effect
        /// on the next step, because the storyboards are rebuilt then.
        /// </summary>
        public double t_A = 0d;
        public double t_B = new TimeSpan(0, 0, 2).TotalSeconds;
        public double t_C = new TimeSpan(0, 0, 6).TotalSeconds;
        public double t_D = new TimeSpan(0, 0, 8).TotalSeconds;
        /// <summary>
        /// Zoom grows from 1 to 1.125 on both axes, so the slide ends 12.5% larger. The offset
        /// moves from 0 to 10 units on X and on Y over the same span.
        /// </summary>
        public double v_Start_Zoom = 1d;
        public double v_End_Zoom = 1.125d;
        public double v_Start_X = 0d;
        public double v_End_X = 10d;
        public double v_Start_Y = 0d;
        public double v_End_Y = 10d;

        /// <summary>
        /// A read-only flag that can be set only through SetIsSelectTransitionRunning. Its change
        /// callback forwards to the virtual instance handler.
        /// </summary>
        private static readonly DependencyPropertyKey IsSelectTransitionRunningPropertyKey = DependencyProperty.RegisterReadOnly("IsSelectTransitionRunning", typeof(bool), typeof(IFWTransitionKenBurnsPresenter), new FrameworkPropertyMetadata(false, OnIsSelectTransitionRunningChanged));
        public static readonly DependencyProperty IsSelectTransitionRunningProperty = IsSelectTransitionRunningPropertyKey.DependencyProperty;
        public bool IsSelectTransitionRunning
        {
            get { return (bool)GetValue(IsSelectTransitionRunningProperty); }
        }
        /// <summary>
        /// A protected setter, because outside code can only read the flag through the public
        /// property.
        /// </summary>
        protected void SetIsSelectTransitionRunning(bool value)
        {
            SetValue(IsSelectTransitionRunningPropertyKey, value);
        }
        private static void OnIsSelectTransitionRunningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWTransitionKenBurnsPresenter)d).OnIsSelectTransitionRunningChanged(e);
        }
        /// <summary>
        /// Makes WPF re-query CanExecute on commands, so commands that depend on the running state
        /// can update their enabled state.
        /// </summary>
        protected virtual void OnIsSelectTransitionRunningChanged(DependencyPropertyChangedEventArgs e)
        {
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Points the default style key at this type, so the theme style keyed by this class
        /// supplies the template with the named parts.
        /// </summary>
        static IFWTransitionKenBurnsPresenter()
        {
            Type type = typeof(IFWTransitionKenBurnsPresenter);
            DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
        }
        /// <summary>
        /// The parts are cast directly. A missing part gives null, while a part of the wrong type
        /// throws an invalid cast exception.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_eltPARTContentPresenter = (UIElement)GetTemplateChild("PART_ContentPresenter");

            m_refPART_A_ItemModel = (ContentPresenter)GetTemplateChild("PART_A_ItemModel");
            m_refPART_B_ItemModel = (ContentPresenter)GetTemplateChild("PART_B_ItemModel");

            // Both containers must exist, because the storyboard updates below call
            // Panel.SetZIndex on them and that call does not accept a null element.
            m_refPART_A_ItemContainer = (Grid)GetTemplateChild("PART_A_ItemContainer");
            m_refPART_B_ItemContainer = (Grid)GetTemplateChild("PART_B_ItemContainer");

            // New storyboards are made for each applied template. The update calls then fill them,
            // and because B is filled last, container B ends up above container A.
            m_stbTransitionPART_A = new Storyboard();
            m_stbTransitionPART_B = new Storyboard();

            // This order sets the initial ZIndex: A's update puts A on top, then B's update puts B
            // on top.
            UpdateStbTransitionPART_A();
            UpdateStbTransitionPART_B();
        }

        /// <summary>
        /// Builds a two-keyframe opacity animation from StartValue at StartTime to EndValue at
        /// EndTime. An EasingDoubleKeyFrame with no easing function interpolates linearly.
        /// </summary>
        protected DoubleAnimationUsingKeyFrames FadeAnimation(DependencyObject TargetPART, double StartTime = 0, double EndTime = 1, double StartValue = 0, double EndValue = 1)
        {
            var anim = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(anim, TargetPART);
            Storyboard.SetTargetProperty(anim, new PropertyPath("(UIElement.Opacity)"));

            var KF0 = new EasingDoubleKeyFrame(StartValue, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(StartTime)));
            anim.KeyFrames.Add(KF0);
            var KF1 = new EasingDoubleKeyFrame(EndValue, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(EndTime)));
            anim.KeyFrames.Add(KF1);
            return anim;
        }

        /// <summary>
        /// A fixed four-keyframe opacity curve: 0 to 1 over the first second, hold at 1 until
        /// second 2, then back to 0 at second 3.
        /// </summary>
        protected DoubleAnimationUsingKeyFrames FadeAnimation2(DependencyObject TargetPART)
        {
            var anim = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(anim, TargetPART);
            Storyboard.SetTargetProperty(anim, new PropertyPath("(UIElement.Opacity)"));

            var KF0 = new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)));
            anim.KeyFrames.Add(KF0);
            var KF1 = new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1)));
            anim.KeyFrames.Add(KF1);
            var KF2 = new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2)));
            anim.KeyFrames.Add(KF2);
            var KF3 = new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3)));
            anim.KeyFrames.Add(KF3);
            return anim;
        }

        /// <summary>
        /// Animates ScaleX of child 0 of the target's TransformGroup, so that child must be a
        /// ScaleTransform. ScaleYAnimation below differs only in animating ScaleY.
        /// </summary>
        protected DoubleAnimationUsingKeyFrames ScaleXAnimation(DependencyObject TargetPART, double StartTime = 0, double EndTime = 5, double StartValue = 1d, double EndValue = 1.125d)
        {
            var anim = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(anim, TargetPART);
            Storyboard.SetTargetProperty(anim, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)"));
            var KF0 = new EasingDoubleKeyFrame(StartValue, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(StartTime)));
            anim.KeyFrames.Add(KF0);
            var KF1 = new EasingDoubleKeyFrame(EndValue, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(EndTime)));
            anim.KeyFrames.Add(KF1);
            return anim;
        }

        protected DoubleAnimationUsingKeyFrames ScaleYAnimation(DependencyObject TargetPART, double StartTime = 0, double EndTime = 5, double StartValue = 1d, double EndValue = 1.125d)
        {
            var anim = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(anim, TargetPART);
            Storyboard.SetTargetProperty(anim, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleY)"));
            var KF0 = new EasingDoubleKeyFrame(StartValue, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(StartTime)));
            anim.KeyFrames.Add(KF0);
            var KF1 = new EasingDoubleKeyFrame(EndValue, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(EndTime)));
            anim.KeyFrames.Add(KF1);
            return anim;
        }

        /// <summary>
        /// Animates the angle of child 2 of the TransformGroup, by default from 0 to 180 degrees
        /// over 5 seconds. That child must be a RotateTransform.
        /// </summary>
        protected DoubleAnimationUsingKeyFrames RotationAnimation(DependencyObject TargetPART, double StartTime = 0, double EndTime = 5, double StartValue = 0, double EndValue = 180)
        {
            var anim = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(anim, TargetPART);
            Storyboard.SetTargetProperty(anim, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[2].(RotateTransform.Angle)"));
            var KF0 = new EasingDoubleKeyFrame(StartValue, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(StartTime)));
            anim.KeyFrames.Add(KF0);
            var KF1 = new EasingDoubleKeyFrame(EndValue, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(EndTime)));
            anim.KeyFrames.Add(KF1);
            return anim;
        }

        /// <summary>
        /// Animates X of child 3 of the TransformGroup, which must be a TranslateTransform.
        /// TranslateYAnimation below animates Y the same way.
        /// </summary>
        protected DoubleAnimationUsingKeyFrames TranslateXAnimation(DependencyObject TargetPART, double StartTime = 0, double EndTime = 5, double StartValue = 0d, double EndValue = 10d)
        {
            var anim = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(anim, TargetPART);
            Storyboard.SetTargetProperty(anim, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[3].(TranslateTransform.X)"));
            var KF0 = new EasingDoubleKeyFrame(StartValue, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(StartTime)));
            anim.KeyFrames.Add(KF0);
            var KF1 = new EasingDoubleKeyFrame(EndValue, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(EndTime)));
            anim.KeyFrames.Add(KF1);
            return anim;
        }

        protected DoubleAnimationUsingKeyFrames TranslateYAnimation(DependencyObject TargetPART, double StartTime = 0, double EndTime = 5, double StartValue = 0d, double EndValue = 10d)
        {
            var anim = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(anim, TargetPART);
            Storyboard.SetTargetProperty(anim, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[3].(TranslateTransform.Y)"));
            var KF0 = new EasingDoubleKeyFrame(StartValue, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(StartTime)));
            anim.KeyFrames.Add(KF0);
            var KF1 = new EasingDoubleKeyFrame(EndValue, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(EndTime)));
            anim.KeyFrames.Add(KF1);
            return anim;
        }

        /// <summary>
        /// Rebuilds pair A's slide from the current timing and motion fields. For example, with the
        /// defaults the container fades in over seconds 0 to 2 and out over seconds 6 to 8, while
        /// the presenter scales 1 to 1.125 and shifts 10 units on each axis over seconds 0 to 8.
        /// </summary>
        protected virtual void UpdateStbTransitionPART_A()
        {
            // The pair that is about to play is raised above the other, so the new slide draws
            // over the outgoing one.
            Panel.SetZIndex(m_refPART_A_ItemContainer, 1);
            Panel.SetZIndex(m_refPART_B_ItemContainer, 0);

            // Clearing first stops animations from piling up across steps, since this runs before
            // every A transition.
            m_stbTransitionPART_A.Children.Clear();
            m_stbTransitionPART_A.Children.Add(FadeAnimation(m_refPART_A_ItemContainer, t_A, t_B, 0, 1));
            m_stbTransitionPART_A.Children.Add(FadeAnimation(m_refPART_A_ItemContainer, t_C, t_D, 1, 0));
            m_stbTransitionPART_A.Children.Add(ScaleXAnimation(m_refPART_A_ItemModel, t_A, t_D, v_Start_Zoom, v_End_Zoom));
            m_stbTransitionPART_A.Children.Add(ScaleYAnimation(m_refPART_A_ItemModel, t_A, t_D, v_Start_Zoom, v_End_Zoom));
            m_stbTransitionPART_A.Children.Add(TranslateXAnimation(m_refPART_A_ItemModel, t_A, t_D, v_Start_X, v_End_X));
            m_stbTransitionPART_A.Children.Add(TranslateYAnimation(m_refPART_A_ItemModel, t_A, t_D, v_Start_Y, v_End_Y));
        }
        /// <summary>
        /// This mirrors UpdateStbTransitionPART_A for pair B, putting B's container on top and
        /// building B's animations.
        /// </summary>
        protected virtual void UpdateStbTransitionPART_B()
        {
            Panel.SetZIndex(m_refPART_A_ItemContainer, 0);
            Panel.SetZIndex(m_refPART_B_ItemContainer, 1);

            m_stbTransitionPART_B.Children.Clear();
            m_stbTransitionPART_B.Children.Add(FadeAnimation(m_refPART_B_ItemContainer, t_A, t_B, 0, 1));
            m_stbTransitionPART_B.Children.Add(FadeAnimation(m_refPART_B_ItemContainer, t_C, t_D, 1, 0));
            m_stbTransitionPART_B.Children.Add(ScaleXAnimation(m_refPART_B_ItemModel, t_A, t_D, v_Start_Zoom, v_End_Zoom));
            m_stbTransitionPART_B.Children.Add(ScaleYAnimation(m_refPART_B_ItemModel, t_A, t_D, v_Start_Zoom, v_End_Zoom));
            m_stbTransitionPART_B.Children.Add(TranslateXAnimation(m_refPART_B_ItemModel, t_A, t_D, v_Start_X, v_End_X));
            m_stbTransitionPART_B.Children.Add(TranslateYAnimation(m_refPART_B_ItemModel, t_A, t_D, v_Start_Y, v_End_Y));
        }
        /// <summary>
        /// Returns no automation peer, so UI Automation gets no peer object for this control.
        /// </summary>
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return null;
        }
        /// <summary>
        /// The base list box processes the change first. The selection is adjusted only afterwards,
        /// and only when UpdateSelectedIndexWhenItemsChange is true.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (UpdateSelectedIndexWhenItemsChange)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                    case NotifyCollectionChangedAction.Move:
                        // OldItems is set for Remove, Replace and Move, and not for Add.
                        if (e.OldItems != null)
                        {
                            // The range is inclusive at both ends, so it also catches the index
                            // just after the removed block. For example, with 5 items, removing 1
                            // item at index 2 while index 3 is selected: 3 lies in [2, 3], so the
                            // selection moves to Math.Min(2, 3) = 2.
                            if ((SelectedIndex == -1) || ((SelectedIndex >= e.OldStartingIndex) && (SelectedIndex <= e.OldStartingIndex + e.OldItems.Count)))
                            {
                                // The value is clamped to the new last index. If the list is now
                                // empty, Items.Count - 1 is -1, so the selection is cleared.
                                SelectedIndex = Math.Min(e.OldStartingIndex, Items.Count - 1);
                            }
                        }
                        // When nothing is selected after an Add, Replace or Move, the first new
                        // item is selected.
                        if ((e.NewItems != null) && (SelectedIndex == -1))
                        {
                            SelectedIndex = e.NewStartingIndex;
                            break;
                        }
                        break;

                    // After a Reset the first index is selected, whatever was selected before.
                    case NotifyCollectionChangedAction.Reset:
                        SelectedIndex = 0;
                        break;
                }
            }
        }
        /// <summary>
        /// Makes each newly selected item's container Visible, and skips items that have no
        /// generated container yet. The args are marked handled only after the base has processed
        /// them.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            foreach (object addedItem in e.AddedItems)
            {
                ContentControl eltItem = (ContentControl)ItemContainerGenerator.ContainerFromItem(addedItem);
                if (eltItem != null)
                {
                    eltItem.Visibility = System.Windows.Visibility.Visible;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds A's storyboard before swapping in the new content, so the ZIndex and animations
        /// are ready when Begin is called.
        /// </summary>
        private void PrepareContentPART_A(FrameworkElement eltNewItem)
        {
            UpdateStbTransitionPART_A();
            // The brush paints the item container's live visual, scaled uniformly so its aspect
            // ratio is kept.
            m_refPART_A_ItemModel.Content = new VisualBrush(eltNewItem) { Stretch = Stretch.Uniform };
        }
        private void PrepareContentPART_B(FrameworkElement eltNewItem)
        {
            UpdateStbTransitionPART_B();
            m_refPART_B_ItemModel.Content = new VisualBrush(eltNewItem) { Stretch = Stretch.Uniform };
        }

        /// <summary>
        /// Plays one slideshow step. It shows the currently selected item on the idle pair, then
        /// selects the next item. With bWrapValue false, it does nothing once the last item is
        /// selected.
        /// </summary>
        public void SelectNextStep(bool bWrapValue)
        {
            // A negative selection is first moved to 0, so the first step starts from the first
            // item.
            if (SelectedIndex < 0)
                SelectedIndex = 0;
            

            int iOldIndex = SelectedIndex;
            int iNextIndex = SelectedIndex + 1;
            int iSourceLength = Items.Count;
            // Trace: with 3 items and index 2 selected, the next index is 3. It becomes 0 when
            // wrapping is on; otherwise the method returns before any animation starts.
            if (iNextIndex >= iSourceLength)
            {
                if (bWrapValue)
                {
                    iNextIndex = 0;
                }
                else
                {
                    return;
                }
            }

            // This guard also covers an empty list: with 0 items, neither index is below
            // iSourceLength, so nothing happens.
            if ((iNextIndex >= 0) && (iNextIndex < iSourceLength) && (iOldIndex >= 0) && (iOldIndex < iSourceLength))
            {
                ContentControl eltOldItem = (ContentControl)ItemContainerGenerator.ContainerFromIndex(iOldIndex);
                if (eltOldItem != null)
                {
                    eltOldItem.Visibility = System.Windows.Visibility.Visible;
                }

                if (eltOldItem != null)
                {

                    // The pair that was not shown last gets the outgoing item, and the flag is
                    // flipped so the next step uses the other pair.
                    if (PART_A_ItemModel_IsCurrent)
                    {
                        PrepareContentPART_B(eltOldItem);
                        if ((m_stbTransitionPART_B != null) && (Template != null))
                        {
                            // Begins within this control's template, where the Grids and
                            // presenters targeted by the animations live.
                            m_stbTransitionPART_B.Begin(this, Template);
                        }
                        PART_A_ItemModel_IsCurrent = false;
                    }
                    else
                    {
                        PrepareContentPART_A(eltOldItem);
                        if ((m_stbTransitionPART_A != null) && (Template != null))
                        {
                            m_stbTransitionPART_A.Begin(this, Template);
                        }
                        PART_A_ItemModel_IsCurrent = true;
                    }
                    
                    // Advances the selection, wrapping to 0 after the last item. This matches
                    // iNextIndex, because the non-wrapping case has already returned.
                    if (SelectedIndex < Items.Count - 1)
                    {
                        SelectedIndex += 1;
                    }
                    else
                    {
                        SelectedIndex = 0;
                    }
                }
            }
        }
    }
}
