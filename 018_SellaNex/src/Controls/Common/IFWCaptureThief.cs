/*
 * Watches touches on an owner element and moves a touch's capture from a descendant to the owner.
 * This happens when the descendant opts in and the contact's path passes that descendant's
 * movement test. The constructor flags the owner with HasCaptureThief and subscribes, handled
 * events included, to touch down, preview move, preview up and lost capture; Dispose undoes both.
 * Touch down records the start point, each preview move checks the capturing element, its contact
 * count and the path, and an up or a total loss of capture forgets the contact. The attached
 * settings are read from the capturing child on every move, not from the owner.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SellaNex.Common;
using SellaNex.SystemCore;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// Lets an element (a scroll viewer, a timeline, a map, a scatter container) take touch capture
    /// away from a child that holds it, once the contact moves enough in a direction that the
    /// child hands over. A child takes part only when its AllowsParentToStealCapture is true; its
    /// ParentStealCaptureOrientation, ParentStealCaptureRadiusThreshold and
    /// ParentStealCaptureWrongDirectionThreshold describe the move that hands the capture over, and
    /// InputToStealThreshold the number of its contacts needed before any is taken.
    /// </summary>
    public class IFWCaptureThief : IDisposable
    {
        #region Attached properties

        /// <summary>
        /// Off by default. A contact whose capturing child has this false is dropped at its first
        /// move and is never taken.
        /// </summary>
        public static readonly DependencyProperty AllowsParentToStealCaptureProperty = DependencyProperty.RegisterAttached(
            "AllowsParentToStealCapture", typeof(bool), typeof(IFWCaptureThief), new FrameworkPropertyMetadata(false));

        public static bool GetAllowsParentToStealCapture(DependencyObject element)
        {
            return (bool)element.GetValue(AllowsParentToStealCaptureProperty);
        }

        public static void SetAllowsParentToStealCapture(DependencyObject element, bool value)
        {
            element.SetValue(AllowsParentToStealCaptureProperty, value);
        }

        /// <summary>
        /// The default allows both axes, Horizontal | Vertical.
        /// </summary>
        public static readonly DependencyProperty ParentStealCaptureOrientationProperty = DependencyProperty.RegisterAttached(
            "ParentStealCaptureOrientation", typeof(IFWOrientation), typeof(IFWCaptureThief), new FrameworkPropertyMetadata(IFWOrientation.Horizontal | IFWOrientation.Vertical));

        public static IFWOrientation GetParentStealCaptureOrientation(DependencyObject element)
        {
            return (IFWOrientation)element.GetValue(ParentStealCaptureOrientationProperty);
        }

        public static void SetParentStealCaptureOrientation(DependencyObject element, IFWOrientation value)
        {
            element.SetValue(ParentStealCaptureOrientationProperty, value);
        }

        /// <summary>
        /// The default is 10. It is passed as the distance to reach, measured between points taken
        /// relative to the owner.
        /// </summary>
        public static readonly DependencyProperty ParentStealCaptureRadiusThresholdProperty = DependencyProperty.RegisterAttached(
            "ParentStealCaptureRadiusThreshold", typeof(double), typeof(IFWCaptureThief), new FrameworkPropertyMetadata(10.0d));

        public static double GetParentStealCaptureRadiusThreshold(DependencyObject element)
        {
            return (double)element.GetValue(ParentStealCaptureRadiusThresholdProperty);
        }

        public static void SetParentStealCaptureRadiusThreshold(DependencyObject element, double value)
        {
            element.SetValue(ParentStealCaptureRadiusThresholdProperty, value);
        }

        /// <summary>
        /// The default is 10. It is passed as the tolerated move against the allowed direction.
        /// </summary>
        public static readonly DependencyProperty ParentStealCaptureWrongDirectionThresholdProperty = DependencyProperty.RegisterAttached(
            "ParentStealCaptureWrongDirectionThreshold", typeof(double), typeof(IFWCaptureThief), new FrameworkPropertyMetadata(10.0d));

        public static double GetParentStealCaptureWrongDirectionThreshold(DependencyObject element)
        {
            return (double)element.GetValue(ParentStealCaptureWrongDirectionThresholdProperty);
        }

        public static void SetParentStealCaptureWrongDirectionThreshold(DependencyObject element, double value)
        {
            element.SetValue(ParentStealCaptureWrongDirectionThresholdProperty, value);
        }

        /// <summary>
        /// The default of 1 lets a single captured contact be taken. With 2, a lone finger stays
        /// with the child until the child also holds a second contact.
        /// </summary>
        public static readonly DependencyProperty InputToStealThresholdProperty = DependencyProperty.RegisterAttached(
            "InputToStealThreshold", typeof(int), typeof(IFWCaptureThief), new FrameworkPropertyMetadata(1));

        public static int GetInputToStealThreshold(DependencyObject element)
        {
            return (int)element.GetValue(InputToStealThresholdProperty);
        }

        public static void SetInputToStealThreshold(DependencyObject element, int value)
        {
            element.SetValue(InputToStealThresholdProperty, value);
        }

        /// <summary>
        /// Read-only to everyone else: only this class holds the key, setting the flag in the
        /// constructor and clearing it in Dispose.
        /// </summary>
        private static readonly DependencyPropertyKey HasCaptureThiefPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "HasCaptureThief", typeof(bool), typeof(IFWCaptureThief), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty HasCaptureThiefProperty = HasCaptureThiefPropertyKey.DependencyProperty;

        public static bool GetHasCaptureThief(DependencyObject element)
        {
            return (bool)element.GetValue(HasCaptureThiefProperty);
        }

        #endregion

        #region Members

        /// <summary>
        /// Set to null by Dispose, which makes any later Dispose call return at once.
        /// </summary>
        protected UIElement m_refOwner;

        /// <summary>
        /// Where each followed contact went down, relative to the owner.
        /// </summary>
        protected Dictionary<TouchDevice, Point> m_dicOriginPoints = new Dictionary<TouchDevice, Point>();

        #endregion

        #region Constructor

        public IFWCaptureThief(UIElement refOwner)
        {
            if (refOwner == null)
                throw new ArgumentNullException("refOwner");

            m_refOwner = refOwner;
            // The flag is set through its key, so styles and bindings can see that the owner has a
            // thief.
            m_refOwner.SetValue(HasCaptureThiefPropertyKey, true);

            // Handled events are seen too: the child that captures the contact usually marks them.
            m_refOwner.AddHandler(UIElement.TouchDownEvent, new EventHandler<TouchEventArgs>(OnOwnerTouchDown), true);
            // Move and up use preview events, which tunnel through the owner before they reach the
            // capturing child.
            m_refOwner.AddHandler(UIElement.PreviewTouchMoveEvent, new EventHandler<TouchEventArgs>(OnOwnerPreviewTouchMove), true);
            m_refOwner.AddHandler(UIElement.PreviewTouchUpEvent, new EventHandler<TouchEventArgs>(OnOwnerPreviewTouchUp), true);
            // Lost capture bubbles up from the element that lost it, so losses inside the owner
            // are seen here too.
            m_refOwner.AddHandler(UIElement.LostTouchCaptureEvent, new EventHandler<TouchEventArgs>(OnOwnerLostTouchCapture), true);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// A new down from the same device overwrites its start point. The point is recorded
        /// whether or not a child captures the contact afterwards.
        /// </summary>
        protected virtual void OnOwnerTouchDown(object sender, TouchEventArgs e)
        {
            m_dicOriginPoints[e.TouchDevice] = e.TouchDevice.GetTouchPoint(m_refOwner).Position;
        }

        /// <summary>
        /// Untracked contacts are ignored. When nothing is captured, the owner holds the capture,
        /// or the capturer is outside the owner, the move is skipped but tracking goes on. Only the
        /// later checks can end tracking.
        /// </summary>
        protected virtual void OnOwnerPreviewTouchMove(object sender, TouchEventArgs e)
        {
            Point ptOrigin;
            if (!m_dicOriginPoints.TryGetValue(e.TouchDevice, out ptOrigin))
                return;

            // A capturer that is not a DependencyObject becomes null here, and the move is
            // skipped.
            DependencyObject refCaptured = e.TouchDevice.Captured as DependencyObject;
            // Nothing to take when the owner already holds the contact or nobody does; a child
            // outside the owner is not the owner's to rob.
            if (refCaptured == null || refCaptured == m_refOwner || !IsDescendantOfOwner(refCaptured))
                return;

            if (!GetAllowsParentToStealCapture(refCaptured))
            {
                m_dicOriginPoints.Remove(e.TouchDevice);
                return;
            }

            // The contact stays tracked while too few contacts are captured, so a later move can
            // still take it once more fingers join.
            if (CountContactsCapturedBy(refCaptured) < GetInputToStealThreshold(refCaptured))
                return;

            Point ptCurrent = e.TouchDevice.GetTouchPoint(m_refOwner).Position;
            bool? bValidMove = CheckStealMovement(refCaptured, ptOrigin, ptCurrent);
            // Comparing the bool? result: true takes the capture, null ends tracking, and false
            // keeps the start point for the next move.
            if (bValidMove == true)
            {
                // Tracking ends before the capture is taken, so later moves of this contact return
                // at the first check.
                m_dicOriginPoints.Remove(e.TouchDevice);
                StealCapture(e.TouchDevice);
            }
            else if (bValidMove == null)
            {
                // A move in a direction the child does not hand over leaves the contact to it.
                m_dicOriginPoints.Remove(e.TouchDevice);
            }
        }

        protected virtual void OnOwnerPreviewTouchUp(object sender, TouchEventArgs e)
        {
            m_dicOriginPoints.Remove(e.TouchDevice);
        }

        /// <summary>
        /// When capture passes from one element to another, the entry is kept. Only a contact left
        /// with no capture at all is forgotten.
        /// </summary>
        protected virtual void OnOwnerLostTouchCapture(object sender, TouchEventArgs e)
        {
            if (e.TouchDevice.Captured == null)
                m_dicOriginPoints.Remove(e.TouchDevice);
        }

        #endregion

        #region Methods

        /// <summary>
        /// True when the move from ptOrigin to ptCurrent hands the capture over, false while it is
        /// still too short, null when it goes in a direction the captured child keeps.
        /// </summary>
        protected virtual bool? CheckStealMovement(DependencyObject refCaptured, Point ptOrigin, Point ptCurrent)
        {
            // All three settings come from the capturing child, so each child sets its own
            // hand-over rules.
            return GetParentStealCaptureOrientation(refCaptured).CheckValidMovementForOrientation(ptOrigin, ptCurrent,
                GetParentStealCaptureRadiusThreshold(refCaptured), GetParentStealCaptureWrongDirectionThreshold(refCaptured));
        }

        /// <summary>
        /// Moves the capture of the contact to the owner, so that its manipulation takes over.
        /// </summary>
        protected virtual void StealCapture(TouchDevice refTouchDevice)
        {
            // Capturing the touch on the owner takes it from the child, which then receives
            // LostTouchCapture.
            m_refOwner.CaptureTouch(refTouchDevice);
        }

        /// <summary>
        /// Climbs through the visual parent for Visual and Visual3D nodes and through the logical
        /// parent for other nodes, such as content elements. It stops when it reaches the owner, or
        /// the top of the tree, which returns false. Example: a Run inside a TextBlock inside the
        /// owner climbs logically to the TextBlock, then visually up to the owner.
        /// </summary>
        protected bool IsDescendantOfOwner(DependencyObject refElement)
        {
            DependencyObject refCurrent = refElement;
            while (refCurrent != null)
            {
                if (refCurrent == m_refOwner)
                    return true;
                refCurrent = (refCurrent is Visual || refCurrent is System.Windows.Media.Media3D.Visual3D) ? VisualTreeHelper.GetParent(refCurrent) : LogicalTreeHelper.GetParent(refCurrent);
            }
            return false;
        }

        /// <summary>
        /// A capturer that is not a UIElement counts as one contact, the one being moved. Otherwise
        /// every touch the element captures is counted, so under the default threshold of 1 any
        /// capturing UIElement qualifies.
        /// </summary>
        private int CountContactsCapturedBy(DependencyObject refCaptured)
        {
            UIElement refElement = refCaptured as UIElement;
            if (refElement == null)
                return 1;
            int nCount = 0;
            foreach (TouchDevice refDevice in refElement.TouchesCaptured)
                nCount++;
            return nCount;
        }

        /// <summary>
        /// Handlers are removed with new delegates over the same methods; delegate equality matches
        /// them to the ones added in the constructor.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_refOwner == null)
                return;

            m_refOwner.RemoveHandler(UIElement.TouchDownEvent, new EventHandler<TouchEventArgs>(OnOwnerTouchDown));
            m_refOwner.RemoveHandler(UIElement.PreviewTouchMoveEvent, new EventHandler<TouchEventArgs>(OnOwnerPreviewTouchMove));
            m_refOwner.RemoveHandler(UIElement.PreviewTouchUpEvent, new EventHandler<TouchEventArgs>(OnOwnerPreviewTouchUp));
            m_refOwner.RemoveHandler(UIElement.LostTouchCaptureEvent, new EventHandler<TouchEventArgs>(OnOwnerLostTouchCapture));
            // Clearing the value makes HasCaptureThief read false again on the owner.
            m_refOwner.ClearValue(HasCaptureThiefPropertyKey);
            m_dicOriginPoints.Clear();
            m_refOwner = null;
        }

        #endregion
    }
}
