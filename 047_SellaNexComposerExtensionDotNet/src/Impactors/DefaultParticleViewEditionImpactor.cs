/*
 * Switches the properties panel between particle-colour and source-image editors according to the
 * composite's "Visual"/"Particle Type" value. Initialize stores the composite and panel,
 * subscribes to the type property and applies its current value. Clear releases both references
 * and detaches the handler. Initialize and Clear are virtual, so subclasses can extend the setup
 * and teardown.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Medias.Common;

namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    public class DefaultParticleViewEditionImpactor : IPropertiesViewImpactor
    {
        #region Properties

        public DesignLocalCompositeVM Composite
        {
            get;
            set;
        }

        public PropertiesViewVM PropertiesView
        {
            get;
            set;
        }

        /// <summary>
        /// This is null when the composite has no particle-type property; in that case nothing is
        /// subscribed and the update method does nothing.
        /// </summary>
        public DesignPropertyVM ParticleTypeProperty
        {
            get;
            set;
        }

        #endregion

        #region IPropertiesViewImpactor Members

        public virtual void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
        {
            this.Composite = refComposite;
            this.PropertiesView = refPropertiesView;

            // -------------- COMMON LOGIC --------------
            #region Image Type
            this.ParticleTypeProperty = Composite.GetProperty("Visual", "Particle Type");
            if (null != ParticleTypeProperty)
            {
                this.ParticleTypeProperty.ValueChanged += OnParticleTypeValueChanged;
                // Applying the current type once here sets the editors' visibility before any
                // change arrives.
                UpdateParticuleTypeDependencies();
            }
            #endregion


        }
        public virtual void Clear()
        {
            this.Composite = null;
            this.PropertiesView = null;

            if (null != ParticleTypeProperty)
            {
                this.ParticleTypeProperty.ValueChanged -= OnParticleTypeValueChanged;
                this.ParticleTypeProperty = null;
            }
        }
        #endregion


        #region Private Methods

        protected void OnParticleTypeValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            // A null new value leaves the editors unchanged.
            if (null != args.NewValue)
            {
                UpdateParticuleTypeDependencies();
            }
        }

        protected void UpdateParticuleTypeDependencies()
        {
            if (this.ParticleTypeProperty != null)
            {
                // The cast requires CurrentValue to hold an IFWParticleType. The two editors are
                // mutually exclusive. Image shows SourceParticleImage and hides ParticleColors,
                // and any other type does the reverse.
                IFWParticleType currentImageType = (IFWParticleType)this.ParticleTypeProperty.CurrentValue;
                NamedValueViewVM View_ParticleColors = this.PropertiesView.GetPropertyEditor("ParticleColors");
                if (View_ParticleColors != null)
                {
                    View_ParticleColors.IsVisible = (currentImageType != IFWParticleType.Image);
                }
                NamedValueViewVM View_SourceParticleImage = this.PropertiesView.GetPropertyEditor("SourceParticleImage");
                if (View_SourceParticleImage != null)
                {
                    View_SourceParticleImage.IsVisible = (currentImageType == IFWParticleType.Image);
                }
            }
        }
        #endregion
    }
}
