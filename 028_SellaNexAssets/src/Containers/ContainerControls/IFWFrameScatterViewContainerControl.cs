/*
 * Hosts content inside a resizable frame whose border thickness and handle visibility follow an
 * IFWFrameScatterViewContainerVM view model. When that view model is assigned, the control
 * subscribes to its thickness and show-handles events. Each of these events, a template binding or
 * a change in activity re-reads the view model and applies margins, handle states and visibility
 * to the template parts. Handles inside the template raise the four resize routed commands with a
 * pixel delta, and the handlers registered in the constructor clamp Width or Height to the min and
 * max limits. For the north and west edges the handlers also translate the render transform so the
 * opposite edge stays put. GetTemplateParts fills the part fields before BindToTemplateParts
 * refreshes the view from them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SellaNex.Assets.Attributes;
using SellaNex.Commands;
using SellaNex.Controls.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Containers.ContainerVariations;

namespace SellaNex.Assets.Containers.ContainerControls
{
    /// <summary>
    /// Defines the Scatter View container, with a frame around and optional handles for resize
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWFrameScatterViewContainerVM))]
    [TemplatePart(Name = "PART_ContentHolder", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_InteractionBlocker", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_FrameContainer", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_EastHandle", Type = typeof(IFWFrameScatterViewHandle))]
    [TemplatePart(Name = "PART_NorthHandle", Type = typeof(IFWFrameScatterViewHandle))]
    [TemplatePart(Name = "PART_SouthHandle", Type = typeof(IFWFrameScatterViewHandle))]
    [TemplatePart(Name = "PART_WestHandle", Type = typeof(IFWFrameScatterViewHandle))]
#pragma warning disable 659
    public class IFWFrameScatterViewContainerControl : IFWAbstractManipulableScatterViewContainerControl
#pragma warning restore 659
    {
        /// <summary>
        /// Template parts looked up by name in GetTemplateParts; each is null when the template
        /// lacks it, and the update methods check for null before touching them.
        /// </summary>
        protected FrameworkElement m_refPARTInteractionBlocker;
        protected FrameworkElement m_refPARTContentHolder;
        protected FrameworkElement m_refPARTFrameContainer;
        protected IFWFrameScatterViewHandle m_refNorthHandle;
        protected IFWFrameScatterViewHandle m_refEastHandle;
        protected IFWFrameScatterViewHandle m_refSouthHandle;
        protected IFWFrameScatterViewHandle m_refWestHandle;
        /// <summary>
        /// Holds the "PART_Handles" element, which UpdateShowHandles shows or collapses as a whole
        /// to reveal or hide all four handles at once.
        /// </summary>
        protected FrameworkElement m_refPARTFrameHandle;
        /// <summary>
        /// The handles raise these commands with a double parameter giving the drag distance in
        /// pixels; the bindings added in the constructor route each one to its handler on this
        /// control.
        /// </summary>
        public static RoutedUICommand CommandResizeNorth = new RoutedUICommand("Command Resize North", "CommandResizeNorth", typeof(IFWFrameScatterViewContainerControl));
        public static RoutedUICommand CommandResizeEast = new RoutedUICommand("Command Resize East", "CommandResizeEast", typeof(IFWFrameScatterViewContainerControl));
        public static RoutedUICommand CommandResizeSouth = new RoutedUICommand("Command Resize South", "CommandResizeSouth", typeof(IFWFrameScatterViewContainerControl));
        public static RoutedUICommand CommandResizeWest = new RoutedUICommand("Command Resize West", "CommandResizeWest", typeof(IFWFrameScatterViewContainerControl));
        /// <summary>
        /// Created in the constructor for this control and released in Dispose.
        /// </summary>
        protected IFWCaptureThief m_refCaptureThief;

        static IFWFrameScatterViewContainerControl()
        {
            var type = typeof(IFWFrameScatterViewContainerControl);
            // Makes the control use the default style keyed on this exact type rather than its
            // base type's style.
            DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
        }

        public IFWFrameScatterViewContainerControl()
        {
            // Bindings live in this instance's CommandBindings, so a resize command is handled
            // only when it is routed to or through this control; all four share the base class's
            // CommandCanExecuteHandler.
            var refCBResizeN = new CommandBinding(CommandResizeNorth, CommandResizeNorthHandler, CommandCanExecuteHandler);
            CommandBindings.Add(refCBResizeN);

            var refCBResizeE = new CommandBinding(CommandResizeEast, CommandResizeEastHandler, CommandCanExecuteHandler);
            CommandBindings.Add(refCBResizeE);

            var refCBResizeS = new CommandBinding(CommandResizeSouth, CommandResizeSouthHandler, CommandCanExecuteHandler);
            CommandBindings.Add(refCBResizeS);

            var refCBResizeW = new CommandBinding(CommandResizeWest, CommandResizeWestHandler, CommandCanExecuteHandler);
            CommandBindings.Add(refCBResizeW);

            m_refCaptureThief = new IFWCaptureThief(this);
            // Lets the control itself receive manipulation events.
            IsManipulationEnabled = true;
        }

        /// <summary>
        /// Callback from interface, to update Container Border thickness
        /// </summary>
        /// <param name="sender">Interface</param>
        /// <param name="args">Changing Args</param>
        protected void OnContainerThicknessChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // All four edge thickness events share this handler, so a change to any single edge
            // re-applies all four margins.
            UpdateBorderThickness();
        }

        /// <summary>
        /// Callback from interface, to Update Container's Show Handles
        /// </summary>
        /// <param name="sender">Interface</param>
        /// <param name="args">Changing Args</param>
        protected void OnContainerShowHandlesChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // A change to ShowHandles re-evaluates handle visibility, handle modes and elasticity
            // together.
            UpdateShowHandles();
        }

        protected override void UnbindFromTemplateParts()
        {
            base.UnbindFromTemplateParts();
        }

        protected override void BindToTemplateParts()
        {
            // The base binding runs first; the view is then synced with the view model, because
            // change events that fire before the template parts exist have nothing to update.
            base.BindToTemplateParts();
            UpdateBorderThickness();
            UpdateShowHandles();
            UpdateInteractionBlocker();
        }

        protected override void GetTemplateParts()
        {
            base.GetTemplateParts();
            // The "as" casts leave a field null when a part is absent or of another type, instead
            // of throwing.
            m_refPARTInteractionBlocker = GetTemplateChild("PART_InteractionBlocker") as FrameworkElement;
            m_refPARTContentHolder = GetTemplateChild("PART_ContentHolder") as FrameworkElement;
            m_refPARTFrameContainer = GetTemplateChild("PART_FrameContainer") as FrameworkElement;
            m_refPARTFrameHandle = GetTemplateChild("PART_Handles") as FrameworkElement;
            m_refNorthHandle = GetTemplateChild("PART_NorthHandle") as IFWFrameScatterViewHandle;
            m_refEastHandle = GetTemplateChild("PART_EastHandle") as IFWFrameScatterViewHandle;
            m_refSouthHandle = GetTemplateChild("PART_SouthHandle") as IFWFrameScatterViewHandle;
            m_refWestHandle = GetTemplateChild("PART_WestHandle") as IFWFrameScatterViewHandle;
        }

        protected override void ClearTemplateParts()
        {
            base.ClearTemplateParts();
            // Only these three part fields are reset here; the handle fields and PART_Handles keep
            // their references until GetTemplateParts assigns them again.
            m_refPARTInteractionBlocker = null;
            m_refPARTContentHolder = null;
            m_refPARTFrameContainer = null;
        }

        protected override void OnContainerInterfaceChanged(IFWContainerVM oldContainerInterface, IFWContainerVM newContainerInterface)
        {
            // Handlers are detached from the old view model before the base call, so a discarded
            // view model no longer drives this control's margins or handles.
            if (oldContainerInterface != null && oldContainerInterface is IFWFrameScatterViewContainerVM)
            {
                IFWFrameScatterViewContainerVM refOldFrameContainer = oldContainerInterface as IFWFrameScatterViewContainerVM;
                refOldFrameContainer.TopThicknessChanged -= OnContainerThicknessChanged;
                refOldFrameContainer.LeftThicknessChanged -= OnContainerThicknessChanged;
                refOldFrameContainer.BottomThicknessChanged -= OnContainerThicknessChanged;
                refOldFrameContainer.RightThicknessChanged -= OnContainerThicknessChanged;
                refOldFrameContainer.ShowHandlesChanged -= OnContainerShowHandlesChanged;
            }

            base.OnContainerInterfaceChanged(oldContainerInterface, newContainerInterface);

            // The same five events are wired here as are unwired above, so the two lists must stay
            // in step.
            if (newContainerInterface != null && newContainerInterface is IFWFrameScatterViewContainerVM)
            {
                IFWFrameScatterViewContainerVM refNewFrameContainer = newContainerInterface as IFWFrameScatterViewContainerVM;
                refNewFrameContainer.TopThicknessChanged += OnContainerThicknessChanged;
                refNewFrameContainer.LeftThicknessChanged += OnContainerThicknessChanged;
                refNewFrameContainer.BottomThicknessChanged += OnContainerThicknessChanged;
                refNewFrameContainer.RightThicknessChanged += OnContainerThicknessChanged;
                refNewFrameContainer.ShowHandlesChanged += OnContainerShowHandlesChanged;
            }

            // Refreshes at once because no change event fires for values the new view model
            // already holds; with a null or non-frame view model these calls do nothing.
            UpdateBorderThickness();
            UpdateShowHandles();
        }

        protected override void UpdateContainerContentRelation()
        {
            // The checks run in priority order: a container that is both minimized and maximized
            // reports Minimized, and Focused is used only when neither applies and IsActive is
            // true.
            if (ContainerInterface != null && ContainerInterface is IFWFrameScatterViewContainerVM)
            {
                IFWFrameScatterViewContainerVM refScatterVM = ContainerInterface as IFWFrameScatterViewContainerVM;
                if (IsMinimized)
                {
                    refScatterVM.ContainerContentRelation = ContainerContentRelations.Minimized;
                }
                else if (IsMaximized)
                {
                    refScatterVM.ContainerContentRelation = ContainerContentRelations.Maximized;
                }
                else if (IsActive)
                {
                    refScatterVM.ContainerContentRelation = ContainerContentRelations.Focused;
                }
                else
                {
                    refScatterVM.ContainerContentRelation = ContainerContentRelations.Normal;
                }
            }

            // Runs whatever the view model type, because handle modes depend on the relation just
            // written.
            UpdateShowHandles();
        }

        protected override void HandleAnnotationMenuOpenedChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleAnnotationMenuOpenedChanged(refOldValue, refNewValue);

            // Opening the annotation menu unpins a pinnable container; closing the menu leaves
            // IsPinned unchanged.
            if (ContainerInterface != null && ContainerInterface is IFWPinnableScatterViewContainerVM)
            {
                IFWPinnableScatterViewContainerVM refPinnableVM = ContainerInterface as IFWPinnableScatterViewContainerVM;
                if (AnnotationMenuOpened)
                {
                    refPinnableVM.IsPinned = false;
                }
            }
        }

        /// <summary>
        /// Update the thickness of the frame and its content
        /// </summary>
        protected virtual void UpdateBorderThickness()
        {
            // Runs only when the view model and both parts exist; otherwise the margins keep their
            // previous values.
            if (ContainerInterface != null && m_refPARTContentHolder != null && m_refPARTFrameContainer != null && ContainerInterface is IFWFrameScatterViewContainerVM)
            {
                var refFSVVM = ContainerInterface as IFWFrameScatterViewContainerVM;

                // Content is inset by the frame thickness, while the frame container is pushed
                // outward by the same amounts. For example, left 10, top 20, right 10 and bottom
                // 20 give a content margin of (10,20,10,20) and a frame margin of
                // (-10,-20,-10,-20).
                m_refPARTContentHolder.Margin = new Thickness(refFSVVM.LeftThickness,
                                                           refFSVVM.TopThickness,
                                                           refFSVVM.RightThickness,
                                                           refFSVVM.BottomThickness);

                m_refPARTFrameContainer.Margin = new Thickness(-refFSVVM.LeftThickness,
                                                            -refFSVVM.TopThickness,
                                                            -refFSVVM.RightThickness,
                                                            -refFSVVM.BottomThickness);
            }
        }

        /// <summary>
        /// Update the frame's handles
        /// </summary>
        protected virtual void UpdateShowHandles()
        {
            if (ContainerInterface != null && m_refPARTFrameHandle != null && ContainerInterface is IFWFrameScatterViewContainerVM)
            {
                IFWFrameScatterViewContainerVM refFSVVM = ContainerInterface as IFWFrameScatterViewContainerVM;
                if (refFSVVM.ShowHandles)
                {
                    // Handles accept resizing only while the relation is Focused or Active; in
                    // Normal, Minimized or Maximized they are shown in the Idle state.
                    IFWFrameScatterViewHandleManipulationMode refHandleState = (refFSVVM.ContainerContentRelation == ContainerContentRelations.Focused || refFSVVM.ContainerContentRelation == ContainerContentRelations.Active)
                                                                             ? IFWFrameScatterViewHandleManipulationMode.Resize
                                                                             : IFWFrameScatterViewHandleManipulationMode.Idle;

                    // Each handle is optional in the template, so a missing one is skipped.
                    if (m_refNorthHandle != null)
                    {
                        m_refNorthHandle.ManipulationState = refHandleState;
                    }
                    if (m_refEastHandle != null)
                    {
                        m_refEastHandle.ManipulationState = refHandleState;
                    }
                    if (m_refSouthHandle != null)
                    {
                        m_refSouthHandle.ManipulationState = refHandleState;
                    }
                    if (m_refWestHandle != null)
                    {
                        m_refWestHandle.ManipulationState = refHandleState;
                    }

                    m_refPARTFrameHandle.Visibility = Visibility.Visible;
                    // Elasticity from the base class is off while handles are visible and back on
                    // when they are hidden.
                    m_refElasticityBehavior.IsEnabled = false;
                }
                else
                {
                    m_refPARTFrameHandle.Visibility = Visibility.Collapsed;
                    m_refElasticityBehavior.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Update visibility of the interaction blocker
        /// </summary>
        protected void UpdateInteractionBlocker()
        {
            if (m_refPARTInteractionBlocker != null)
            {
                // The blocker is shown only while the container is inactive.
                m_refPARTInteractionBlocker.Visibility = IsActive
                                                        ? Visibility.Collapsed
                                                        : Visibility.Visible;

            }
        }

        /// <summary>
        /// An activity change updates the blocker first, then the content relation, which in turn
        /// refreshes the handle modes.
        /// </summary>
        protected override void OnIsActiveChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsActiveChanged(e);
            UpdateInteractionBlocker();
            UpdateContainerContentRelation();
        }

        private void CommandResizeNorthHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // A parameter that is not a double becomes null, and the command is then ignored.
            var parameter = e.Parameter as double?;

            // if the parameter is a value...
            if (parameter != null)
            {
                // and if the height has not been initialized, initialize it
                if (double.IsNaN(Height) || Height < 0)
                {
                    FinalizeSize();
                }

                // Dragging the north edge down by a positive parameter shrinks the height. With
                // Height 300, MinHeight 100 and MaxHeight 500, a parameter of 50 gives 250, while
                // a parameter of 250 is clamped to 100.
                var oldValue = Height;

                // apply the size change
                Height = Math.Min(Math.Max(Height - parameter.Value, MinHeight), MaxHeight);

                // if the size didn't change, nothing to do...
                if (Maths.IFWMathHelper.Equal(oldValue, Height))
                {
                    return;
                }

                // Move the center for non interactive resizing
                // Calculate the displacement vector in Global space
                var globalVector = new Vector(RenderTransform.Value.M21, RenderTransform.Value.M22);
                // Normalizing keeps only the direction of the element's transformed Y axis, so
                // rotation steers the shift but scale does not change its length; with no rotation
                // the vector is (0,1), and a 50-pixel shrink translates the frame 50 pixels down.
                globalVector.Normalize();
                // The centre moves by the actual height change, so the south edge is meant to
                // stay in place.
                globalVector *= oldValue - Height;

                // The old transform and the translation are composed in a group and flattened into
                // one MatrixTransform, so RenderTransform stays a single matrix instead of a
                // growing chain.
                var transforms = new TransformGroup();
                transforms.Children.Add(RenderTransform);
                transforms.Children.Add(new TranslateTransform(globalVector.X, globalVector.Y));
                RenderTransform = new MatrixTransform(transforms.Value);

                // Called last, after both the size and RenderTransform have been set.
                RecomputeRenderTransform();
            }
        }

        private void CommandResizeEastHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // East resizing adds the delta with the west edge fixed, so no translation is needed.
            // For example, Width 300 and a parameter of 40 give 340, which is capped at MaxWidth
            // and then raised to at least MinWidth.
            var parameter = e.Parameter as double?;

            // if the parameter is a value...
            if (parameter != null)
            {
                // and if the width has not been initialized, initialize it
                if (double.IsNaN(Width) || Width < 0)
                {
                    FinalizeSize();
                }

                // apply the size change
                Width = Math.Max(Math.Min(Width + parameter.Value, MaxWidth), MinWidth);

                // The current transform is rewrapped unchanged, so RenderTransform is a
                // MatrixTransform after this handler, just as after the north and west ones.
                var transforms = new TransformGroup();
                transforms.Children.Add(RenderTransform);
                RenderTransform = new MatrixTransform(transforms.Value);

                RecomputeRenderTransform();
            }
        }

        private void CommandResizeSouthHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // South resizing adds the delta with the north edge fixed; for example, Height 200 and
            // a parameter of -30 give 170 before the limits apply.
            var parameter = e.Parameter as double?;

            // if the parameter is a value...
            if (parameter != null)
            {
                // and if the height has not been initialized, initialize it
                if (double.IsNaN(Height) || Height < 0)
                {
                    FinalizeSize();
                }

                // apply the size change
                Height = Math.Max(Math.Min(Height + parameter.Value, MaxHeight), MinHeight);

                // As in the east handler, the transform is only flattened into a MatrixTransform
                // and is not translated.
                var transforms = new TransformGroup();
                transforms.Children.Add(RenderTransform);
                RenderTransform = new MatrixTransform(transforms.Value);

                RecomputeRenderTransform();
            }
        }

        private void CommandResizeWestHandler(object sender, ExecutedRoutedEventArgs e)
        {
            var parameter = e.Parameter as double?;

            // if the parameter is a value...
            if (parameter != null)
            {
                // and if the width has not been initialized, initialize it
                if (double.IsNaN(Width) || Width < 0)
                {
                    FinalizeSize();
                }

                // The old width is kept to measure the clamped change, so a drag past MinWidth or
                // MaxWidth moves the frame only by the part of the delta actually applied.
                var oldValue = Width;

                // apply the size change
                Width = Math.Min(Math.Max(Width - parameter.Value, MinWidth), MaxWidth);

                // if the size didn't change, nothing to do...
                if (Maths.IFWMathHelper.Equal(oldValue, Width))
                {
                    return;
                }

                // Move the center for non interactive resizing
                // Calculate the displacement vector in Global space
                var globalVector = new Vector(RenderTransform.Value.M11, RenderTransform.Value.M12);
                // Uses the element's transformed X axis; with no rotation this is (1,0), so
                // shrinking from 300 to 260 shifts the frame 40 pixels right and keeps the east
                // edge in place.
                globalVector.Normalize();
                globalVector *= oldValue - Width;

                var refTransforms = new TransformGroup();
                refTransforms.Children.Add(RenderTransform);
                refTransforms.Children.Add(new TranslateTransform(globalVector.X, globalVector.Y));
                RenderTransform = new MatrixTransform(refTransforms.Value);

                RecomputeRenderTransform();
            }
        }

        /// <summary>
        /// Disposes the capture thief once and nulls it, so a repeated Dispose call skips it, and
        /// then lets the base class dispose.
        /// </summary>
        public override void Dispose()
        {
            if (m_refCaptureThief != null)
            {
                m_refCaptureThief.Dispose();
                m_refCaptureThief = null;
            }
            base.Dispose();
        }
    }
}
