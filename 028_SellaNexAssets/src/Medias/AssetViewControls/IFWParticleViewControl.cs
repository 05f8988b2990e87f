namespace SellaNex.Assets.Medias.AssetViewControls
{
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Controls.Particle;
    using SellaNex.Assets.Medias.AssetViews;
    using SellaNex.Assets.Medias.Contracts;
    using SellaNex.Assets.Medias.DomainComponents.Events;
    using SellaNex.Assets.ViewControls;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.ServicesLocator.Interfaces;
    using System.Windows;
    using System.Windows.Media.Effects;

    /// <summary>
    /// The control is picked for view models of type IFWParticleViewVM, and its template must
    /// provide a part named PART_Particle of type IFWParticleControl, or particles are never drawn.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWParticleViewVM))]
    [TemplatePart(Name = "PART_Particle", Type = typeof(IFWParticleControl))]
    public class IFWParticleViewControl : IFWAbstractAssetViewControl<IFWParticleViewVM, IIFWParticleContract>
    {
        #region attributes

        /// <summary>
        /// The PART_Particle part, which is the particle control included in this asset view.
        /// </summary>
        protected IFWParticleControl m_refPART_Particle;

        #endregion

        #region constructor and destructors

        /// <summary>
        /// Initializes the <see cref="IFWParticleViewControl"/> class.
        /// </summary>
        static IFWParticleViewControl()
        {
            // Points the default style key at this type so the control takes the template defined
            // for it rather than the base class template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWParticleViewControl), new FrameworkPropertyMetadata(typeof(IFWParticleViewControl)));
        }

        /// <summary>
        /// Builds a <see cref="IFWParticleViewControl" />.
        /// </summary>
        public IFWParticleViewControl()
        {
        }

        #endregion

        #region event observers

        /// <summary>
        /// Called when [emit particle asked_ domain component].
        /// </summary>
        /// <param name="refSource">The source.</param>
        /// <param name="refArgs">The <see cref="IFWEmitParticleTreeEventArgs" /> instance containing the event data.</param>
        private void OnEmitParticleAsked_DomainComponent(IFWTreeViewModel refSource, IFWEmitParticleTreeEventArgs refArgs)
        {
            // Emit requests can arrive before the template is applied or after its parts are
            // cleared, and are then dropped.
            if (m_refPART_Particle != null)
            {
                // The event coordinates are passed through unchanged, so they must already be in
                // the particle control's own space.
                Point refPoint = new Point(refArgs.dX, refArgs.dY);
                m_refPART_Particle.TouchDrawByPoint(refPoint);
            }
        }

        #endregion

        #region IFWAssetViewControl virtual methods

        /// <summary>
        /// Called when the domain component changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected override void OnDomainComponentChanged(IIFWParticleContract refOldValue, IIFWParticleContract refNewValue)
        {
            base.OnDomainComponentChanged(refOldValue, refNewValue);

            // Unsubscribing from the old component first keeps a replaced component from still
            // driving this control.
            if (refOldValue != null)
            {
                refOldValue.EmitParticleAsked -= OnEmitParticleAsked_DomainComponent;
            }
            if (refNewValue != null)
            {
                refNewValue.EmitParticleAsked += OnEmitParticleAsked_DomainComponent;
            }
        }

        /// <summary>
        /// Called when the typed interface changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected override void OnTypedInterfaceChanged(IFWParticleViewVM refOldValue, IFWParticleViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            // Template parts are only initialized when a view model is attached, never on detach.
            if (refNewValue != null)
            {
                InitializeTemplatePartsFromAssetViewVM(refNewValue);
            }
        }

        /// <summary>
        /// Initializes the template parts from asset view vm.
        /// </summary>
        /// <param name="refAssetViewVM">The ref asset view VM.</param>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWParticleViewVM refAssetViewVM)
        {
        }
        /// <summary>
        /// Binds to template parts.
        /// </summary>
        protected override void BindToTemplateParts()
        {
            if (m_refPART_Particle != null)
            {
                // Input-driven emission stays as the particle control has it when no runtime
                // service is registered. With one, input emits particles only outside design mode.
                if (ServicesLocator != null && ServicesLocator.HasService<IIFWRuntimeService>())
                {
                    m_refPART_Particle.EnableParticuleOnInput = !ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode;
                }
            }
        }

        /// <summary>
        /// Unbind from template parts.
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
        }

        /// <summary>
        /// Gets the parts.
        /// </summary>
        protected override void GetTemplateParts()
        {
            m_refPART_Particle = (GetTemplateChild("PART_Particle") as IFWParticleControl);
        }

        /// <summary>
        /// Clears the parts.
        /// </summary>
        protected override void ClearTemplateParts()
        {
            if (m_refPART_Particle != null)
            {
                // The part is disposed here as well as released, so a control from a reapplied
                // template must not reuse it.
                m_refPART_Particle.Dispose();
                m_refPART_Particle = null;
            }
        }

        /// <summary>
        /// Desalocates this instance.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
