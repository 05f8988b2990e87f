/*
 * Makes a FrameworkElement a target for Surface drag-and-drop and forwards each stage of a drag to
 * bindable commands. OnAttached wires five SurfaceDragDrop handlers and OnDetaching removes the
 * same five; the enter, leave, over and drop handlers only raise their command when one is set.
 * OnQueryTarget decides whether the element takes a drag. It skips drags that start on the element
 * or a direct child, matches the type names of the dragged data and the event sources against
 * AllowedTypes, and claims the drop only when the cursor also hits the element. Cursor visuals of
 * accepted drags are tracked so that when each one unloads, DragEndCommand is raised once for it.
 */
using System;
using System.Windows;
using Microsoft.Surface.Presentation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using SellaNex.Behaviors;
using System.Windows.Media;

namespace SellaNex.Behaviors
{
    public class IFWSurfaceDropBehavior : IFWTargetBehavior<FrameworkElement>
    {
        #region Members

        #region DropCommand

        /// <summary>
        /// Raised by OnDrop with the Surface drop args as parameter, the associated element, and
        /// TargetObject as the command target; the default is null, which means drops raise
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty DropCommandProperty
            = DependencyProperty.Register("DropCommand", typeof(ICommand),
            typeof(IFWSurfaceDropBehavior), new FrameworkPropertyMetadata((ICommand)null));

        public ICommand DropCommand
        {
            get { return (ICommand)GetValue(DropCommandProperty); }
            set { SetValue(DropCommandProperty, value); }
        }

        #endregion

        #region DragEnterCommand

        public static readonly DependencyProperty DragEnterCommandProperty
            = DependencyProperty.Register("DragEnterCommand", typeof(ICommand),
            typeof(IFWSurfaceDropBehavior), new FrameworkPropertyMetadata((ICommand)null));

        public ICommand DragEnterCommand
        {
            get { return (ICommand)GetValue(DragEnterCommandProperty); }
            set { SetValue(DragEnterCommandProperty, value); }
        }

        #endregion

        #region DragLeaveCommand

        public static readonly DependencyProperty DragLeaveCommandProperty
            = DependencyProperty.Register("DragLeaveCommand", typeof(ICommand),
            typeof(IFWSurfaceDropBehavior), new FrameworkPropertyMetadata((ICommand)null));

        public ICommand DragLeaveCommand
        {
            get { return (ICommand)GetValue(DragLeaveCommandProperty); }
            set { SetValue(DragLeaveCommandProperty, value); }
        }

        #endregion

        #region DragOverCommand

        public static readonly DependencyProperty DragOverCommandProperty
            = DependencyProperty.Register("DragOverCommand", typeof(ICommand),
            typeof(IFWSurfaceDropBehavior), new FrameworkPropertyMetadata((ICommand)null));

        public ICommand DragOverCommand
        {
            get { return (ICommand)GetValue(DragOverCommandProperty); }
            set { SetValue(DragOverCommandProperty, value); }
        }

        #endregion

        #region AllowedTypes

        /// <summary>
        /// Type names, short or namespace-qualified, that OnQueryTarget compares with the data,
        /// source and original source types; a null or empty collection allows every drag but never
        /// proposes this element as the target.
        /// </summary>
        public static readonly DependencyProperty AllowedTypesProperty
        = DependencyProperty.Register("AllowedTypes", typeof(ObservableCollection<string>),
        typeof(IFWSurfaceDropBehavior), new FrameworkPropertyMetadata((ObservableCollection<string>)null));

        public ObservableCollection<string> AllowedTypes
        {
            get { return (ObservableCollection<string>)GetValue(AllowedTypesProperty); }
            set { SetValue(AllowedTypesProperty, value); }
        }

        #endregion

        #region GiveTargetFeedbackCommand

        /// <summary>
        /// Raised on every query-target pass in which the drag is allowed, whether or not the
        /// cursor is over the element, so it can fire many times during one drag.
        /// </summary>
        public static readonly DependencyProperty GiveTargetFeedbackCommandProperty
            = DependencyProperty.Register("GiveTargetFeedbackCommand", typeof(ICommand),
            typeof(IFWSurfaceDropBehavior), new FrameworkPropertyMetadata((ICommand)null));

        public ICommand GiveTargetFeedbackCommand
        {
            get { return (ICommand)GetValue(GiveTargetFeedbackCommandProperty); }
            set { SetValue(GiveTargetFeedbackCommandProperty, value); }
        }
        #endregion

        #region DragEndCommand

        /// <summary>
        /// Raised with a null parameter when a tracked cursor visual unloads, which marks the end
        /// of a drag this element accepted.
        /// </summary>
        public static readonly DependencyProperty DragEndCommandProperty
            = DependencyProperty.Register("DragEndCommand", typeof(ICommand),
            typeof(IFWSurfaceDropBehavior), new FrameworkPropertyMetadata((ICommand)null));

        public ICommand DragEndCommand
        {
            get { return (ICommand)GetValue(DragEndCommandProperty); }
            set { SetValue(DragEndCommandProperty, value); }
        }
        #endregion
        #endregion

        /// <summary>
        /// Cursor visuals of drags allowed by OnQueryTarget; each is stored once, so its Unloaded
        /// handler is attached once and DragEndCommand fires once per visual.
        /// </summary>
        protected List<FrameworkElement> m_lstCurrentDraggedElement = new List<FrameworkElement>();

        #region Constructors

        public IFWSurfaceDropBehavior()
            : base()
        {
            // Created per instance instead of as a metadata default, because a reference default
            // in metadata would be one collection shared by every behavior.
            AllowedTypes = new ObservableCollection<string>();
        }

        #endregion

        #region Methods

        protected override void OnAttached()
        {
            base.OnAttached();
            // Allows drops on the element, which the drop handlers registered below rely on.
            this.AssociatedObject.AllowDrop = true;

            SurfaceDragDrop.AddDragEnterHandler(AssociatedObject, OnDragEnter);
            SurfaceDragDrop.AddDragLeaveHandler(AssociatedObject, OnDragLeave);
            SurfaceDragDrop.AddDragOverHandler(AssociatedObject, OnDragOver);
            SurfaceDragDrop.AddDropHandler(AssociatedObject, OnDrop);
            SurfaceDragDrop.AddQueryTargetHandler(AssociatedObject, OnQueryTarget);
        }

        protected override void OnDetaching()
        {
            // Removes the same five handlers registered in OnAttached, while AssociatedObject is
            // still set.
            SurfaceDragDrop.RemoveDragEnterHandler(AssociatedObject, OnDragEnter);
            SurfaceDragDrop.RemoveDragLeaveHandler(AssociatedObject, OnDragLeave);
            SurfaceDragDrop.RemoveDragOverHandler(AssociatedObject, OnDragOver);
            SurfaceDragDrop.RemoveDropHandler(AssociatedObject, OnDrop);
            SurfaceDragDrop.RemoveQueryTargetHandler(AssociatedObject, OnQueryTarget);

            base.OnDetaching();
        }

        /// <summary>
        /// Passes the raw Surface args as the command parameter and ignores the event when no
        /// command is bound; the leave, over and drop handlers follow the same pattern.
        /// </summary>
        protected virtual void OnDragEnter(object sender, SurfaceDragDropEventArgs args)
        {
            if (DragEnterCommand != null)
            {
                Commands.IFWCommandHelper.RaiseCommand(DragEnterCommand, args, this.AssociatedObject, this.TargetObject as IInputElement);
            }
        }

        protected virtual void OnDragLeave(object sender, SurfaceDragDropEventArgs args)
        {
            if (DragLeaveCommand != null)
            {
                Commands.IFWCommandHelper.RaiseCommand(DragLeaveCommand, args, this.AssociatedObject, this.TargetObject as IInputElement);
            }
        }

        protected virtual void OnDragOver(object sender, SurfaceDragDropEventArgs args)
        {
            if (DragOverCommand != null)
            {
                Commands.IFWCommandHelper.RaiseCommand(DragOverCommand, args, this.AssociatedObject, this.TargetObject as IInputElement);
            }
        }

        protected virtual void OnDrop(object sender, SurfaceDragDropEventArgs args)
        {
            if (DropCommand != null)
            {
                Commands.IFWCommandHelper.RaiseCommand(DropCommand, args, this.AssociatedObject, this.TargetObject as IInputElement);
            }
        }

        protected virtual void OnQueryTarget(object sender, QueryTargetEventArgs args)
        {
            // Direct visual parent of the drag source; together with the source itself it
            // identifies drags that start on this element or on one of its immediate children.
            FrameworkElement parent = VisualTreeHelper.GetParent(args.Cursor.DragSource) as FrameworkElement;
            if (args.Cursor.DragSource == this.AssociatedObject || parent == this.AssociatedObject)
            {
                // Turns off default target selection without proposing this element, so the
                // element is not made the target of its own drag here.
                args.UseDefault = false;
            }
            else
            {
                bool isAllowed = false;

                // With a non-empty AllowedTypes list the drag must match a type; otherwise it is
                // allowed but the target is left to default selection.
                if (this.AllowedTypes != null && this.AllowedTypes.Count > 0)
                {
                    if (args != null)
                    {

                        // The cursor counts as inside only if the element is visible and
                        // hit-testable, and a hit test at the cursor position, taken relative to
                        // the element, finds a visual in it.
                        bool isPointInside = AssociatedObject.IsVisible && AssociatedObject.IsHitTestVisible && IsPointInsideElement(args.Cursor.GetPosition(this.AssociatedObject), this.AssociatedObject);
                        bool isTypeMatching = false;
                        Type data = null;
                        if (args.Cursor.Data != null )
                        {
                            data = args.Cursor.Data.GetType();
                        }
                        Type source = null;
                        if (args.Source != null)
                        {
                            source = args.Source.GetType();
                        }
                        Type originalSource = null;
                        if (args.OriginalSource != null)
                        {
                            originalSource = args.OriginalSource.GetType();
                        }


                        // An entry matches when it equals the short or full name of any of the
                        // three types. For example, data of type A.B.Card is accepted by either
                        // "Card" or "A.B.Card". The first match ends the loop.
                        foreach (var item in this.AllowedTypes)
                        {
                            if ((data != null && (data.FullName == item || data.Name == item)) ||
                                (originalSource != null && (originalSource.FullName == item || originalSource.Name == item)) ||
                                (source != null && (source.FullName == item || source.Name == item)))
                            {
                                isTypeMatching = true;
                                break;
                            }
                        }

                        if (isTypeMatching)
                        {
                            isAllowed = true;
                            // A matching drag outside the element is still allowed, so feedback
                            // and tracking run, but only a cursor inside the element sets it as
                            // the proposed target.
                            if (isPointInside)
                            {
                                args.ProposedTarget = this.AssociatedObject;
                                args.UseDefault = false;
                            }
                        }
                    }
                }
                else
                {
                    isAllowed = true;
                }

                if (isAllowed)
                {
                    if (this.GiveTargetFeedbackCommand != null)
                    {
                        Commands.IFWCommandHelper.RaiseCommand(GiveTargetFeedbackCommand, args, this.AssociatedObject, this.TargetObject as IInputElement);
                    }
                    // The Contains check keeps a visual from being added or subscribed twice
                    // across repeated queries for the same drag.
                    if (!this.m_lstCurrentDraggedElement.Contains(args.Cursor.Visual))
                    {
                        this.m_lstCurrentDraggedElement.Add(args.Cursor.Visual);
                        args.Cursor.Visual.Unloaded += this.OnDragCursorUnloaded;
                    }
                }
            }
        }

        /// <summary>
        /// Stops tracking the cursor visual and unhooks this handler, then raises DragEndCommand
        /// with a null parameter; the command is raised even if the sender is not a
        /// FrameworkElement.
        /// </summary>
        protected virtual void OnDragCursorUnloaded(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;

            if (element != null)
            {
                element.Unloaded -= this.OnDragCursorUnloaded;
                this.m_lstCurrentDraggedElement.Remove(element);
            }

            if (this.DragEndCommand != null)
            {
                Commands.IFWCommandHelper.RaiseCommand(DragEndCommand, null, this.AssociatedObject, this.TargetObject as IInputElement);
            }
        }

        /// <summary>
        /// Uses VisualTreeHelper.HitTest with a point in the element's own coordinates; any
        /// non-null result counts as inside, including hits on child visuals.
        /// </summary>
        private bool IsPointInsideElement(Point point, FrameworkElement target)
        {
            HitTestResult result = VisualTreeHelper.HitTest(target, point);
            return result != null;
        }

        #endregion
    }
}
