/*
 * Base control for the adorner contents that edit an animation design action. It carries the
 * design action, edited control, collection control and scene viewport as dependency properties.
 * InitializeAdornerThumb hands these to each thumb found in the template, and CleanUpAdornerThumb
 * releases the thumbs. The edited control is asked for plain rendering while it is edited. The
 * PART_ContentBrushHost rectangle is painted with a live VisualBrush of that control's host.
 * Subclasses call the base OnApplyTemplate, HandleKeyPressed and Dispose around their own thumb
 * handling.
 */
using SellaNex.Assets.Controls;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Helpers;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    public abstract class AnimationAdornerContent : Control
    {
        public static readonly DependencyProperty DesignActionProperty = DependencyProperty.Register("DesignAction", typeof(DesignActionVM), typeof(AnimationAdornerContent), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnDesignActionChanged)));
        [DescriptionAttribute("Gets or sets the DesignAction property. This dependency property indicates the design action being edited."), CategoryAttribute("AnimationAdornerContent Properties")]
        public DesignActionVM DesignAction
        {
            get
            {
                return (DesignActionVM)GetValue(DesignActionProperty);
            }
            set
            {
                SetValue(DesignActionProperty, value);
            }
        }
        private static void OnDesignActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnimationAdornerContent refContent = (AnimationAdornerContent)d;
            // The first value passed on is e.OldValue, the previous action, and the second is the
            // property's current value, the new action, matching the (old, new) order of the
            // virtual handler.
            DesignActionVM newDesignAction = (DesignActionVM)e.OldValue;
            DesignActionVM oldDesignAction = refContent.DesignAction;
            refContent.OnDesignActionChanged(newDesignAction, oldDesignAction);
        }

        public static readonly DependencyProperty CollectionControlProperty = DependencyProperty.Register("CollectionControl", typeof(FrameworkElement), typeof(AnimationAdornerContent), new FrameworkPropertyMetadata(null));
        [DescriptionAttribute("Gets or sets the CollectionControl property. This dependency property indicates the control being associated with the nesting collection."), CategoryAttribute("AnimationAdornerContent Properties")]
        public FrameworkElement CollectionControl
        {
            get
            {
                return (FrameworkElement)GetValue(CollectionControlProperty);
            }
            set
            {
                SetValue(CollectionControlProperty, value);
            }
        }
    
        // EditedControl
        public static readonly DependencyProperty EditedControlProperty = DependencyProperty.Register("EditedControl", typeof(FrameworkElement), typeof(AnimationAdornerContent), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnEditedControlChanged)));
        public FrameworkElement EditedControl
        {
            get
            {
                return (FrameworkElement)GetValue(EditedControlProperty);
            }
            set
            {
                SetValue(EditedControlProperty, value);
            }
        }
        private static void OnEditedControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnimationAdornerContent refContent = (AnimationAdornerContent)d;
            // As with DesignAction, the previous control from e.OldValue goes first and the
            // current property value second.
            FrameworkElement newEditedControl = (FrameworkElement)e.OldValue;
            FrameworkElement oldEditedControl = refContent.EditedControl;
            refContent.OnEditedControlChanged(newEditedControl, oldEditedControl);
        }

        // SceneViewport
        public static readonly DependencyProperty SceneViewportProperty = DependencyProperty.Register("SceneViewport", typeof(SceneViewportVM), typeof(AnimationAdornerContent), new UIPropertyMetadata(null));
        public SceneViewportVM SceneViewport
        {
            get
            {
                return (SceneViewportVM)GetValue(SceneViewportProperty);
            }
            set
            {
                SetValue(SceneViewportProperty, value);
            }
        }

        // Content Brush Host
        protected Rectangle m_refPARTContentBrushHost;

        public AnimationAdornerContent() : base()
        {
        }

        /// <summary>
        /// Moves the plain-rendering request from the previous control to the new one; either side
        /// is skipped when it is null or not an IIFWVisualControl. Setting EditedControl to null in
        /// Dispose therefore turns the request off on the last control.
        /// </summary>
        protected virtual void OnEditedControlChanged(FrameworkElement oldEditedControl, FrameworkElement newEditedControl)
        {
            // Restore plain rendering for old control
            if (oldEditedControl != null
            && oldEditedControl is IIFWVisualControl)
            {
                (oldEditedControl as IIFWVisualControl).IsRequestingPlainRendering = false;
            }

            // Set plain rendering for acting control
            if (newEditedControl != null
            && newEditedControl is IIFWVisualControl)
            {
                (newEditedControl as IIFWVisualControl).IsRequestingPlainRendering = true;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Drops the brush from the rectangle of an earlier template before the field is
            // replaced, so that rectangle no longer holds a VisualBrush of the host.
            if (m_refPARTContentBrushHost != null)
            {
                m_refPARTContentBrushHost.Fill = null;
            }

            m_refPARTContentBrushHost = GetTemplateChild("PART_ContentBrushHost") as Rectangle;

            if (m_refPARTContentBrushHost != null)
            {
                // Search for associated host
                IFWVisualHostControl refHost = IFWVisualHelper.FindAncestor<IFWVisualHostControl>(EditedControl);

                // The host is the nearest IFWVisualHostControl above EditedControl; when none is
                // found the rectangle stays unfilled. Because the brush is only built here,
                // EditedControl must be set before the template is applied for the host to show.
                // Stretch.None draws the host at its own size rather than scaling it to the
                // rectangle.
                if (refHost != null)
                {
                    VisualBrush refBrush = new VisualBrush(refHost);
                    refBrush.Stretch = Stretch.None;

                    m_refPARTContentBrushHost.Fill = refBrush;
                }
            }
        }

        protected virtual void OnDesignActionChanged(DesignActionVM oldDesignAction, DesignActionVM newDesignAction)
        {
            if (oldDesignAction != null)
            {
                // Removes the reference registered under AAC_DA from the previous action and adds
                // one to the new action; setting DesignAction to null in Dispose removes it from
                // the current one.
                oldDesignAction.RemoveReference("AAC_DA");
            }

            if (newDesignAction != null)
            {
                newDesignAction.AddReference("AAC_DA");
            }
        }

        public T InitializeAdornerThumb<T>(string strPartName) where T : EditionOverlayThumb
        {
            // The cast yields null when the template has no part of that name or the part is not
            // of type T, and then nothing is wired.
            T refPartThumb = GetTemplateChild(strPartName) as T;

            if (refPartThumb != null)
            {
                // These four values are copied once at this call; this class does not copy later
                // changes to the thumb.
                refPartThumb.DesignAction = DesignAction;
                refPartThumb.CollectionControl = CollectionControl;
                refPartThumb.EditedControl = EditedControl;
                refPartThumb.SceneViewport = SceneViewport;                
            }

            return refPartThumb;
        }

        public void CleanUpAdornerThumb<T>(ref T refThumb) where T : EditionOverlayThumb
        {
            if (refThumb != null)
            {
                refThumb.Dispose();
                // Nulling through ref clears the caller's field, so a second call on the same
                // field does nothing and no disposed thumb stays referenced.
                refThumb = default(T);
            }
        }

        public virtual void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {

        }

        public virtual void Dispose()
        {
            // Clearing these properties runs their change callbacks, which remove the AAC_DA
            // reference from the design action and turn off plain rendering on the edited control.
            DesignAction = null;
            EditedControl = null;
            CollectionControl = null;
        }
    }
}
