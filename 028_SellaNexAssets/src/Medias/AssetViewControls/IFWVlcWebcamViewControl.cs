#region SellaNex Usings

/***************************************************************************
 * Usings
 **************************************************************************/

using System;
using System.Windows;

using SellaNex.Controls.Common.Media;
using SellaNex.Controls.Common.Media.Events;

using SellaNex.Helpers;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.ViewControls;
using SellaNex.Assets.AssetViews.Medias;
using SellaNex.Assets.Contracts.Medias;

using SellaNex.MVVM.ViewModel;

using SellaNex.Common;
using SellaNex.ServicesLocator.Interfaces;

using SellaNex.Events;

#endregion

namespace SellaNex.Assets.Medias.AssetViewControls
{
    /// <summary>
    /// Hosts a webcam player taken from the control template and keeps its play/stop state in step
    /// with an IFWVlcWebcamViewVM in both directions. The template-part overrides find the
    /// renderer, hook or unhook its state events, dispose it, and copy the view model's state and
    /// autoplay setting into it. View model events drive Play or Stop on the renderer, and renderer
    /// events write back to the view model's CurrentState, with a flag that stops the two
    /// directions from feeding each other. Layout sizes the first visual child toward a 640 by 480
    /// frame.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWVlcWebcamViewVM))]
    [TemplatePart(Name = "PART_WebcamRenderer", Type = typeof(IFWVlcWebcamPlayer))]
    /// <summary>
    /// Implémente la vue (au sens MVVM) du Webcam.
    /// </summary>
    public class IFWVlcWebcamViewControl : IFWAbstractAssetViewControl<IFWVlcWebcamViewVM, IIFWWebcamContract>
    {
        #region _____________ Static CTR _____________

        static IFWVlcWebcamViewControl()
        {
            // Makes WPF look up the default style, and so the template that holds
            // PART_WebcamRenderer, by this type rather than by the base type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWVlcWebcamViewControl), new FrameworkPropertyMetadata(typeof(IFWVlcWebcamViewControl)));
        }

        #endregion

        #region _____________ CTR _____________

        public IFWVlcWebcamViewControl()
            : base()
        {
        }

        #endregion

        #region _____________ Template parts _____________

        /// <summary>
        /// Stays null when the template has no PART_WebcamRenderer or that part is not an
        /// IFWVlcWebcamPlayer, so every member that uses it checks for null first.
        /// </summary>
        protected IFWVlcWebcamPlayer m_refPARTWebcamRenderer;

        protected override void UnbindFromTemplateParts()
        {
            if(m_refPARTWebcamRenderer != null)
            {
                // Detaching both handlers means a replaced renderer no longer calls back into this
                // control.
                m_refPARTWebcamRenderer.CurrentStateChanged -= OnWebcamCurrentStateChanged;
                m_refPARTWebcamRenderer.MediaBuffering -= OnWebcamBuffering;
            }
        }

        protected override void ClearTemplateParts()
        {
            if(m_refPARTWebcamRenderer != null)
            {
                // The control disposes the renderer itself before dropping the reference, so it
                // treats the template part as its own.
                m_refPARTWebcamRenderer.Dispose();
                m_refPARTWebcamRenderer = null;
            }
        }

        protected override void GetTemplateParts()
        {
            // The "as" cast gives null rather than throwing when the part is missing or of another
            // type.
            m_refPARTWebcamRenderer = GetTemplateChild("PART_WebcamRenderer") as IFWVlcWebcamPlayer;
        }

        protected override void BindToTemplateParts()
        {
            if(m_refPARTWebcamRenderer != null)
            {
                m_refPARTWebcamRenderer.CurrentStateChanged += OnWebcamCurrentStateChanged;
                m_refPARTWebcamRenderer.MediaBuffering += OnWebcamBuffering;
            }
        }

        protected override void InitializeTemplatePartsFromAssetViewVM(IFWVlcWebcamViewVM refAssetViewVM)
        {
            // Called before the null check because UpdateAutoplay does its own null checks on both
            // the view model and the renderer.
            UpdateAutoplay(refAssetViewVM);

            if(refAssetViewVM != null && m_refPARTWebcamRenderer != null)
            {
                // Restore state
                if(refAssetViewVM.CurrentState == IFWMediaState.Playing)
                    m_refPARTWebcamRenderer.Play();

                // Handling of design mode
                if((ServicesLocator != null) && (ServicesLocator.HasService<IIFWRuntimeService>()))
                    m_refPARTWebcamRenderer.DisplayDesignTimeFeedback = ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode;
            }
        }

        /// <summary>
        /// Update the autoplay property in the view
        /// </summary>
        protected void UpdateAutoplay(IFWVlcWebcamViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                IIFWRuntimeService refRuntimeService = null;

                // Like InitializeTemplatePartsFromAssetViewVM, ServicesLocator is checked
                // for null here.
                if ((ServicesLocator != null) && ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
                    refRuntimeService = ServicesLocator.Resolve<IIFWRuntimeService>();

                // In design mode PlayAtLoad is forced to false whatever the view model says; when
                // no runtime service is available, the view model's Autoplay value is used.
                if ((refRuntimeService != null) && (refRuntimeService.IsInDesignMode))
                {
                    if (m_refPARTWebcamRenderer != null)
                        m_refPARTWebcamRenderer.PlayAtLoad = false;
                }
                else if (m_refPARTWebcamRenderer != null)
                    m_refPARTWebcamRenderer.PlayAtLoad = refAssetViewVM.Autoplay;
            }
        }

        #endregion

        #region _____________ Variables _____________

        /// <summary>
        /// Is true only while OnWebcamCurrentStateChanged copies the renderer's state into the view
        /// model, so the view model's echoing CurrentStateChanged does not send Play or Stop back
        /// to the renderer.
        /// </summary>
        protected bool m_bIgnoreStateChanged;
        #endregion

        #region _____________ Props/Evts. wrapper _____________

        protected override void OnTypedInterfaceChanged(IFWVlcWebcamViewVM refOldValue, IFWVlcWebcamViewVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Unsubscribes from the old view model before the base call and subscribes to the
                // new one after it, so no more than one view model drives this control.
                refOldValue.CurrentStateChanged -= OnInterfaceCurrentStateChanged;
                refOldValue.AutoplayChanged -= OnInterfaceAutoplayChanged;
            }

            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.CurrentStateChanged += OnInterfaceCurrentStateChanged;
                refNewValue.AutoplayChanged += OnInterfaceAutoplayChanged;
            }
        }

        #endregion

        #region _____________ Handlers _____________

        private void OnInterfaceAutoplayChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateAutoplay(TypedInterface);
        }

        private void OnInterfaceCurrentStateChanged(object sender, IFWPropertyChangedEventArgs<IFWMediaState> args)
        {
            if (m_bIgnoreStateChanged)
                return;

            if (m_refPARTWebcamRenderer == null)
                return;

            // Only Playing and Stopped are acted on; any other new state is ignored. The check of
            // the renderer's current state avoids calling Play or Stop again when the renderer is
            // already in that state.
            switch (args.NewValue)
            {
                case IFWMediaState.Playing:
                    if (m_refPARTWebcamRenderer.CurrentState != IFWMediaState.Playing)
                        m_refPARTWebcamRenderer.Play();
                    break;
                case IFWMediaState.Stopped:
                    if (m_refPARTWebcamRenderer.CurrentState != IFWMediaState.Stopped)
                        m_refPARTWebcamRenderer.Stop();
                    break;
            }
        }

        private void OnWebcamBuffering(object sender, IFWGenericRoutedEventArgs<int> args)
        {
        }

        private void OnWebcamCurrentStateChanged(object sender, IFWMediaStateChangedRoutedEventArgs args)
        {
            if (TypedInterface == null)
                return;

            // Raises the guard for the duration of the write, because setting CurrentState raises
            // the view model event handled in OnInterfaceCurrentStateChanged.
            m_bIgnoreStateChanged = true;

            TypedInterface.CurrentState = args.NewState;

            m_bIgnoreStateChanged = false;
        }

        #endregion

        #region _____________ Overrides _____________

        protected override Size MeasureOverride(Size constraint)
        {
            // Scales the 640 by 480 base frame by the ratio from ComputeUniformRatio; for example,
            // a ratio of 0.5 on both axes gives a 320 by 240 size to offer the child.
            Size refConstraintRatio = IFWVisualHelper.ComputeUniformRatio(new Size(640.0, 480.0), constraint);
            Size sizeTmp = new Size(640.0 * refConstraintRatio.Width, 480.0 * refConstraintRatio.Height);

            if (VisualChildrenCount > 0)
            {
                UIElement refUIElement = GetVisualChild(0) as UIElement;
                if (refUIElement != null)
                {
                    refUIElement.Measure(sizeTmp);

                    // Reports the child's own desired size, which may differ from the scaled frame
                    // it was measured against.
                    return refUIElement.DesiredSize;
                }
            }

            // With no UIElement child, the control asks for the scaled frame itself.
            return sizeTmp;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (VisualChildrenCount > 0)
            {
                UIElement refUIElement = GetVisualChild(0) as UIElement;
                if (refUIElement != null)
                {
                    // Places the child at the top-left corner at its desired size and ignores
                    // arrangeBounds, so any extra space is left empty.
                    refUIElement.Arrange(new Rect(0.0, 0.0, refUIElement.DesiredSize.Width, refUIElement.DesiredSize.Height));

                    return refUIElement.DesiredSize;
                }
            }

            // With no UIElement child, all of the space offered is taken.
            return arrangeBounds;
        }

        #endregion
    }
}
