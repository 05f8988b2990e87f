using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

using SellaNex.ServicesLocator.Interfaces;


using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Extensibility.Services;

using IFW
    = SellaNex.MVVM.ViewModel;

using SellaNex.Assets.Visuals;
using SellaNex.Assets.Composites;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Services;


using System.Windows.Media.Effects;

using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.SystemCore;
using System.ComponentModel.Composition;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    /// <summary>
    /// Represents the thumb of the EditionOverlay. 
    /// </summary>
    public class EditionOverlayThumb : System.Windows.Controls.Control
    {
        #region Properties

        #region Target

        /// <summary>
        /// Identifies the <see cref="EditionOverlayThumb.Target"/> dependency property. 
        /// This dependency property indicates the target of the action.
        /// </summary>
        /// <seealso cref="EditionOverlayThumb.Target"/>
        /// <seealso cref="EditionOverlayThumb.TargetProperty"/>
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(SellaNex.Composer.Common.DesignLocalCompositeVM), typeof(EditionOverlayThumb),
            new FrameworkPropertyMetadata
            (
                null,
                new PropertyChangedCallback(OnTargetChanged)
            ));

        /// <summary>
        /// Gets or sets the Target property. This dependency property 
        /// indicates the target of the action.
        /// </summary>
        /// <seealso cref="EditionOverlayThumb.TargetProperty"/>
        [Description("Gets or sets the Target property. This dependency property indicates the target of the action.")]
        [Category("EditionOverlayThumb Properties")]
        public SellaNex.Composer.Common.DesignLocalCompositeVM Target
        {
            get { return (SellaNex.Composer.Common.DesignLocalCompositeVM)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        /// <summary>
        /// Handles changes to the Target property.
        /// </summary>
        /// <param name="o">
        /// The <see cref="DependencyObject"/> on which
        /// the property has changed value.
        /// </param>
        /// <param name="e">
        /// Event data that is issued by any event that
        /// tracks changes to the effective value of this property.
        /// </param>
        private static void OnTargetChanged(
            DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            EditionOverlayThumb oEditionOverlayThumb =
                (EditionOverlayThumb)o;
            SellaNex.Composer.Common.DesignLocalCompositeVM oldTarget =
                (SellaNex.Composer.Common.DesignLocalCompositeVM)e.OldValue;
            SellaNex.Composer.Common.DesignLocalCompositeVM newTarget = oEditionOverlayThumb.Target;
            oEditionOverlayThumb.OnTargetChanged(oldTarget, newTarget);
        }

        #endregion

        #region DesignAction

        /// <summary>
        /// Identifies the <see cref="EditionOverlayThumb.DesignAction"/> dependency property.
        /// This dependency property indicates the design action being edited.
        /// </summary>
        /// <seealso cref="EditionOverlayThumb.DesignAction"/>
        /// <seealso cref="EditionOverlayThumb.DesignActionProperty"/>
        public static readonly DependencyProperty DesignActionProperty =
            DependencyProperty.Register("DesignAction", typeof(SellaNex.Composer.Common.DesignActionVM), typeof(EditionOverlayThumb),
            new FrameworkPropertyMetadata
            (
                null,
                new PropertyChangedCallback(OnDesignActionChanged)
            ));

        /// <summary>
        /// Gets or sets the DesignAction property. This dependency property 
        /// indicates the design action being edited.
        /// </summary>
        /// <seealso cref="EditionOverlayThumb.DesignActionProperty"/>
        [Description("Gets or sets the DesignAction property. This dependency property indicates the design action being edited.")]
        [Category("EditionOverlayThumb Properties")]
        public SellaNex.Composer.Common.DesignActionVM DesignAction
        {
            get { return (SellaNex.Composer.Common.DesignActionVM)GetValue(DesignActionProperty); }
            set { SetValue(DesignActionProperty, value); }
        }

        /// <summary>
        /// Handles changes to the DesignAction property.
        /// </summary>
        /// <param name="o">
        /// The <see cref="DependencyObject"/> on which
        /// the property has changed value.
        /// </param>
        /// <param name="e">
        /// Event data that is issued by any event that
        /// tracks changes to the effective value of this property.
        /// </param>
        private static void OnDesignActionChanged(
            DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            EditionOverlayThumb oEditionOverlayThumb =
                (EditionOverlayThumb)o;
            SellaNex.Composer.Common.DesignActionVM oldDesignAction =
                (SellaNex.Composer.Common.DesignActionVM)e.OldValue;
            SellaNex.Composer.Common.DesignActionVM newDesignAction = oEditionOverlayThumb.DesignAction;
            oEditionOverlayThumb.OnDesignActionChanged(oldDesignAction, newDesignAction);
        }

        #endregion

        #region CollectionControl

        /// <summary>
        /// Identifies the <see cref="EditionOverlayThumb.CollectionControl"/> dependency property.
        /// This dependency property indicates the control being associated with the nesting collection.
        /// </summary>
        /// <seealso cref="EditionOverlayThumb.CollectionControl"/>
        /// <seealso cref="EditionOverlayThumb.CollectionControlProperty"/>
        public static readonly DependencyProperty CollectionControlProperty =
            DependencyProperty.Register("CollectionControl", typeof(System.Windows.FrameworkElement), typeof(EditionOverlayThumb),
            new FrameworkPropertyMetadata
            (
                null
            ));

        /// <summary>
        /// Gets or sets the CollectionControl property. This dependency property 
        /// indicates the control being associated with the nesting collection.
        /// </summary>
        /// <seealso cref="EditionOverlayThumb.CollectionControlProperty"/>
        [Description("Gets or sets the CollectionControl property. This dependency property indicates the control being associated with the nesting collection.")]
        [Category("EditionOverlayThumb Properties")]
        public System.Windows.FrameworkElement CollectionControl
        {
            get { return (System.Windows.FrameworkElement)GetValue(CollectionControlProperty); }
            set { SetValue(CollectionControlProperty, value); }
        }

        #endregion

        #region EditedControl

        /// <summary>
        /// Identifies the <see cref="EditionOverlayThumb.EditedControl"/> dependency property.
        /// This dependency property indicates the control being associated with the nesting Edited.
        /// </summary>
        /// <seealso cref="EditionOverlayThumb.EditedControl"/>
        /// <seealso cref="EditionOverlayThumb.EditedControlProperty"/>
        public static readonly DependencyProperty EditedControlProperty =
            DependencyProperty.Register("EditedControl", typeof(System.Windows.FrameworkElement), typeof(EditionOverlayThumb),
            new FrameworkPropertyMetadata
            (
                null
            ));

        /// <summary>
        /// Gets or sets the EditedControl property. This dependency property 
        /// indicates the control being associated with the nesting Edited.
        /// </summary>
        /// <seealso cref="EditionOverlayThumb.EditedControlProperty"/>
        [Description("Gets or sets the EditedControl property. This dependency property indicates the control being associated with the nesting Edited.")]
        [Category("EditionOverlayThumb Properties")]
        public System.Windows.FrameworkElement EditedControl
        {
            get { return (System.Windows.FrameworkElement)GetValue(EditedControlProperty); }
            set { SetValue(EditedControlProperty, value); }
        }

        #endregion

        #region IsPressed

        /// <summary>
        /// Identifies the <see cref="EditionOverlayThumb.IsPressed"/> dependency property.
        /// </summary>
        /// <seealso cref="EditionOverlayThumb.IsPressed"/>
        public static readonly DependencyProperty IsPressedProperty =
            DependencyProperty.Register("IsPressed", typeof(bool), typeof(EditionOverlayThumb),
            new FrameworkPropertyMetadata
            (
                false,
                new PropertyChangedCallback(OnIsPressedChanged)
            ));

        /// <summary>
        /// Gets or sets the IsPressed property.
        /// </summary>
        /// <seealso cref="EditionOverlayThumb.IsPressedProperty"/>
        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        /// <summary>
        /// Handles changes to the IsPressed property.
        /// </summary>
        /// <param name="o">
        /// The <see cref="DependencyObject"/> on which
        /// the property has changed value.
        /// </param>
        /// <param name="e">
        /// Event data that is issued by any event that
        /// tracks changes to the effective value of this property.
        /// </param>
        private static void OnIsPressedChanged(
            DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            EditionOverlayThumb oEditionOverlayThumb =
                (EditionOverlayThumb)o;
            oEditionOverlayThumb.OnIsPressedChanged(e);
        }

        #endregion

        #region SceneViewport

        /// <summary>
        /// Identifies the <see cref="EditionOverlayThumb.SceneViewport"/> dependency property
        /// This dependency property is attached by the EditionOverlay to its thumbs.
        /// </summary>
        /// <seealso cref="EditionOverlayThumb.SceneViewport"/>
        /// <seealso cref="EditionOverlayThumb.SceneViewportProperty"/>
        public static readonly DependencyProperty SceneViewportProperty =
            DependencyProperty.Register("SceneViewport", typeof(SellaNex.Composer.Extensibility.Services.SceneViewportVM), typeof(EditionOverlayThumb),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the SceneViewport property.
        /// </summary>
        /// <seealso cref="EditionOverlayThumb.SceneViewportProperty"/>
        public SellaNex.Composer.Extensibility.Services.SceneViewportVM SceneViewport
        {
            get { return (SellaNex.Composer.Extensibility.Services.SceneViewportVM)GetValue(SceneViewportProperty); }
            set { SetValue(SceneViewportProperty, value); }
        }

        #endregion

        #endregion

        #region Variables globales

        /// <summary>
        /// Previous contact position.
        /// </summary>
        protected System.Windows.Point m_ptPreviousContactPosition;
        /// <summary>
        /// First position of contact.
        /// </summary>
        protected System.Windows.Point m_ptFirstContactPosition;
        /// <summary>
        /// Cumulated delta in local coordinates.
        /// </summary>
        protected System.Windows.Point m_ptCumulatedLocalDelta;

        protected bool m_bIsMoving = false;

        #endregion

        /// <summary>
        /// Protected, so only subclasses are created; they supply the drag behaviour through
        /// ManageDrag and DragEnded.
        /// </summary>
        protected EditionOverlayThumb()
            : base()
        {
            // Left-button handlers start and end a drag; MouseMove does nothing unless IsPressed
            // is set.
            this.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseDownEvent);
            this.MouseMove += new MouseEventHandler(OnMouseMoveEvent);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseUpEvent);

            this.Unloaded += new RoutedEventHandler(OnUnloaded);
        }

        /// <summary>
        /// Clean up event subscriptions.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.MouseDown -= OnMouseDownEvent;
            this.MouseMove -= OnMouseMoveEvent;
            this.MouseUp -= OnMouseUpEvent;

            this.Unloaded -= OnUnloaded;
        }

        #region MouseEvents

        /// <summary>
        /// Gère la réception d'un événement MouseDown
        /// </summary>
        /// <param name="sender">Origine de l'événement</param>
        /// <param name="e">Informations associées à l'événement</param>
        protected virtual void OnMouseDownEvent(object sender, MouseButtonEventArgs e)
        {
            // Marked handled even when the controls are missing, so the click never reaches
            // elements underneath.
            e.Handled = true;

            // Both reference controls are needed to turn pointer positions into deltas; without
            // them no drag starts.
            if ((this.EditedControl != null) && (this.CollectionControl != null))
            {
                // Resets the totals so each drag starts from zero and the first move measures from
                // the press point.
                m_ptCumulatedLocalDelta = new Point(0, 0);
                m_ptFirstContactPosition = e.GetPosition(this.CollectionControl);
                m_ptPreviousContactPosition = m_ptFirstContactPosition;

                // Capture keeps MouseMove and MouseLeftButtonUp coming to the thumb when the
                // pointer leaves it, so the drag cannot be left half open.
                Mouse.Capture(this);
                IsPressed = true;
            }
        }

        /// <summary>
        /// Gère la réception d'un événement <see cref="MouseMove"/>
        /// </summary>
        /// <param name="sender">Origine de l'événement</param>
        /// <param name="e">Informations associées à l'événement</param>
        protected virtual void OnMouseMoveEvent(object sender, MouseEventArgs e)
        {
            // Moves with no button pressed on this thumb are left unhandled for other elements.
            if (!IsPressed)
            {
                return;
            }

            e.Handled = true;

            if ((EditedControl != null) && (CollectionControl != null))
            {
                // Undo recording starts on the first real move, once per drag; a click without
                // movement records nothing.
                if (!m_bIsMoving)
                {
                    m_bIsMoving = true;
                    // DesignAction must be set here; its services locator is read without a null
                    // check.
                    UndoHelper.TryStartActionRecording(this.DesignAction.ServicesLocator, "Moving element", null, false);
                }

                System.Windows.Point ptContactPosition = e.GetPosition(this.CollectionControl);
                System.Windows.Point ptItemsPosition = e.GetPosition(this.EditedControl);

                // Change since the previous event in collection coordinates, e.g. previous (100,
                // 50) and now (104, 47) gives (4, -3).
                Point ptRawDelta = new Point(ptContactPosition.X - m_ptPreviousContactPosition.X,
                                             ptContactPosition.Y - m_ptPreviousContactPosition.Y);

                // The first contact point is mapped into edited-control coordinates, so this delta
                // is measured from the start of the drag in the control's own space, including its
                // scale or rotation.
                System.Windows.Point ptContactPositionInLocalCoord = this.CollectionControl.TranslatePoint(m_ptFirstContactPosition, this.EditedControl);
                Point ptLocalDelta = new Point(ptItemsPosition.X - ptContactPositionInLocalCoord.X,
                                       ptItemsPosition.Y - ptContactPositionInLocalCoord.Y);

                // Adds up the raw deltas, so the total equals the current position minus the first
                // contact in collection coordinates; e.g. (4, -3) then (2, 1) gives (6, -2).
                m_ptCumulatedLocalDelta.X += ptRawDelta.X;
                m_ptCumulatedLocalDelta.Y += ptRawDelta.Y;

                // Subclasses get both the incremental delta and the delta since the start; the
                // previous position is updated only afterwards, so it still holds the last event's
                // point while ManageDrag runs.
                ManageDrag(ptRawDelta, ptLocalDelta);

                m_ptPreviousContactPosition = ptContactPosition;
            }
        }

        /// <summary>
        /// Gère la réception d'un événement <see cref="MouseUp"/>
        /// </summary>
        /// <param name="sender">Origine de l'événement</param>
        /// <param name="e">Informations associées à l'événement</param>
        protected virtual void OnMouseUpEvent(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            // A release that did not start with a press on this thumb changes nothing.
            if (IsPressed)
            {
                IsPressed = false;
                // Releases the capture taken on press before any undo step is closed or drag
                // callback runs.
                Mouse.Capture(null);

                // Closes the undo step only if one was opened, which pairs every start with
                // exactly one stop.
                if (m_bIsMoving)
                {
                    UndoHelper.TryStopActionRecording(this.DesignAction.ServicesLocator);
                    m_bIsMoving = false;
                }

                // Called on every release after a press, with (0, 0) when the pointer never moved.
                DragEnded(m_ptCumulatedLocalDelta);
            }
        }

        #endregion

        #region DependencyProperties

        /// <summary>
        /// Handles changes to the Target property.
        /// </summary>
        /// <param name="oldTarget">The old value of the member before the callback was invoked.</param>
        /// <param name="newTarget">The new value of the member after the callback was invoked.</param>
        /// <seealso cref="EditionOverlayThumb.Target"/>
        protected virtual void OnTargetChanged(SellaNex.Composer.Common.DesignLocalCompositeVM oldTarget, SellaNex.Composer.Common.DesignLocalCompositeVM newTarget)
        {
            // Target is reference counted under the tag "EOTh_T": the old value is released and
            // the new one kept while the thumb points to it.
            if (oldTarget != null)
            {
                oldTarget.RemoveReference("EOTh_T");
            }
            if (newTarget != null)
            {
                newTarget.AddReference("EOTh_T");
            }
        }

        /// <summary>
        /// Handles changes to the <see cref="EditionOverlayThumb.DesignAction"/> property.
        /// </summary>
        /// <param name="oldDesignAction">The old value of the member before the callback was invoked.</param>
        /// <param name="newDesignAction">The new value of the member after the callback was invoked.</param>
        /// <seealso cref="EditionOverlayThumb.DesignAction"/>
        protected virtual void OnDesignActionChanged(SellaNex.Composer.Common.DesignActionVM oldDesignAction, SellaNex.Composer.Common.DesignActionVM newDesignAction)
        {
            if (oldDesignAction != null)
            {
                // Setting Target to null runs OnTargetChanged, which releases the thumb's
                // reference to the old action's target.
                this.Target = null;
            }

            if (newDesignAction != null)
            {
                // GetTarget with a tag hands back a referenced target; that reference is dropped
                // once Target holds its own, so the target is never left without a reference in
                // between.
                SellaNex.Composer.Common.AbstractDesignCompositeVM refTarget = newDesignAction.GetTarget("EOT_ODAC");
                if (refTarget != null)
                {
                    // If the target is not a DesignLocalCompositeVM, Target becomes null, but the
                    // temporary reference is still released.
                    this.Target = refTarget as SellaNex.Composer.Common.DesignLocalCompositeVM;
                    refTarget.RemoveReference("EOT_ODAC");
                }
            }
        }

        /// <summary>
        /// Handles changes to the IsPressed property.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        /// <seealso cref="EditionOverlayThumb.IsPressed"/>
        protected virtual void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region Common actions

        /// <summary>
        /// Update the value of the given argument
        /// </summary>
        /// <param name="strArgumentName">Name of the action argument to update</param>
        /// <param name="strViewmodelPropertyName">Name of the runtime model property to update</param>
        /// <param name="objValue">New value</param>
        protected void UpdateArgument(string strArgumentName, string strViewmodelPropertyName, object objValue)
        {
            // Nothing is written unless both the action and its target are set.
            if (DesignAction != null && Target != null)
            {
                if (!string.IsNullOrEmpty(strArgumentName))
                {
                    // Only the first argument with that name is updated; an unknown name is
                    // ignored.
                    SellaNex.Composer.Common.DesignActionArgumentVM refArgument = DesignAction.Arguments.Where(item => item.Definition.Name == strArgumentName).FirstOrDefault();

                    if (refArgument != null)
                    {
                        // The argument's value is always replaced by an explicit value, even if it
                        // previously held some other kind of value.
                        refArgument.SetValue(new SellaNex.Composer.Common.DesignExplicityValueVM(objValue));
                    }
                }

                // The runtime model is updated as well so the change shows before the action runs;
                // this is skipped when no property name is given or the target definition is of
                // another type.
                if (!string.IsNullOrEmpty(strViewmodelPropertyName) && (Target.Definition != null) && (Target.Definition is SellaNex.Composer.Common.DesignLocalCompositeDefinitionVM))
                {
                    (((SellaNex.Composer.Common.DesignLocalCompositeDefinitionVM)Target.Definition).RuntimeInstanceId as SellaNex.Assets.Composites.IFWCompositeVM).SetPartPropertyValue(SellaNex.Assets.Composites.IFWCompositePartTypes.Model, strViewmodelPropertyName, objValue);
                }
            }
        }

        /// <summary>
        /// Get the value of the given argument
        /// </summary>
        /// <param name="strArgumentName">Name of the action argument</param>
        protected object GetArgumentValue(string strArgumentName)
        {
            // Returns null for an empty name, an unknown argument, or an argument whose value is
            // not explicit; DesignAction must be set.
            if (!string.IsNullOrEmpty(strArgumentName))
            {
                SellaNex.Composer.Common.DesignActionArgumentVM refArgument = DesignAction.Arguments.Where(item => item.Definition.Name == strArgumentName).FirstOrDefault();

                if (refArgument != null && refArgument.Value is SellaNex.Composer.Common.DesignExplicityValueVM)
                {
                    return (refArgument.Value as SellaNex.Composer.Common.DesignExplicityValueVM).ExplicitValue;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Perform the thumb drag management
        /// </summary>
        /// <param name="deltaPoint">Delta since the previous position, in collection coordinates</param>
        /// <param name="localDeltaPoint">Delta since the first position, in edited control coordinates</param>
        protected virtual void ManageDrag(Point deltaPoint, Point localDeltaPoint)
        {
        }

        /// <summary>
        /// Perform the thumb. This method is called when the thumb is released.
        /// </summary>
        /// <param name="ptTotalDelta">Cumulated delta of the drag</param>
        protected virtual void DragEnded(Point ptTotalDelta)
        {
        }
        
        #endregion

        #region Common public component actions

        /// <summary>
        /// Empty by default; subclasses override it to react to keys while the thumb is active.
        /// </summary>
        public virtual void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
        }
        
        #endregion

        /// <summary>
        /// Clears DesignAction before Target; both go through their change callbacks, so every
        /// reference the thumb holds is released.
        /// </summary>
        public virtual void Dispose()
        {
            this.MouseDown -= OnMouseDownEvent;
            this.MouseMove -= OnMouseMoveEvent;
            this.MouseUp -= OnMouseUpEvent;

            this.Unloaded -= OnUnloaded;

            this.DesignAction = null;
            this.Target = null;
            this.EditedControl = null;
            this.CollectionControl = null;
        }
    }
}
