/*
 * Holds the view model for a particle asset view and exposes three enum settings (gravity mode,
 * particle type, particle effect) and a color collection. Every property uses the same setter
 * sequence. A Validate method decides whether the write counts, then the field is stored and a
 * Handle hook runs. NotifyPropertyChanged follows, and a typed event carrying the old and new
 * value comes last. The constructor seeds the color collection through its property setter, so
 * that sequence already runs once during construction. Subclasses customise behaviour by
 * overriding the virtual properties or the virtual Validate and Handle methods.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;


using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Common;

using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Attributes;

using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Medias.Common;

namespace SellaNex.Assets.Medias.AssetViews
{
    [IFWComposerAttribute(DisplayedName = "Particle", IsBrowsable = true)]
    [IFWAssetViewDefinition(Name = "Particle", ContractType = typeof(IIFWParticleContract))]
    public class IFWParticleViewVM : IFWAssetViewVM<IIFWParticleContract>
    {
        #region IIFWParticleVMContract implementation
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Gravity Mode", Description = "sets the gravity direction. You can choose : None, Down, Up, Left, Right", IsBrowsable = true, Category = "Particle")]
        [System.ComponentModel.Browsable(true)]
        public virtual IFWGravityMode GravityMode
        {
            get { return m_refGravityMode; }

            set
            {
                IFWGravityMode refOldValue = m_refGravityMode;
                // Enum values compare by value, so assigning the current gravity mode is a no-op
                // with no hook call, notification or event.
                if (ValidateGravityModeChange(refOldValue, value))
                {
                    m_refGravityMode = value;
                    // The field is updated before this hook, so the hook and every later listener
                    // read the new mode. Moving the write after the notifications would expose the
                    // stale value.
                    HandleGravityModeChanged(refOldValue, m_refGravityMode);
                    NotifyPropertyChanged("GravityMode");
                    RaiseGravityModeChanged(refOldValue, m_refGravityMode);
                }
            }
        }
        /// <inheritdoc/>
        protected IFWGravityMode m_refGravityMode;

        /// <inheritdoc/>
        public event IFWPropertyChangedEventHandler<IFWGravityMode> GravityModeChanged;

        /// <inheritdoc />
        protected void RaiseGravityModeChanged(IFWGravityMode refOldValue, IFWGravityMode refNewValue)
        {
            // The event is raised only when a handler is attached. The args carry both values so a
            // listener can tell, for example, Down changed to Up without keeping its own copy.
            if (GravityModeChanged != null)
            {
                GravityModeChanged(this, new IFWPropertyChangedEventArgs<IFWGravityMode>(refOldValue, refNewValue));
            }
        }

        /// <inheritdoc />
        protected virtual bool ValidateGravityModeChange(IFWGravityMode refOldValue, IFWGravityMode refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <inheritdoc />
        protected virtual void HandleGravityModeChanged(IFWGravityMode refOldValue, IFWGravityMode refNewValue)
        {
            // Nothing to do in base implementation
        }
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Particle Type", Description = "sets the Particle Type. You can choose : Simple, Sphere, Vortex, Donut, Image", IsBrowsable = true, Category = "Particle")]
        [System.ComponentModel.Browsable(true)]
        public virtual IFWParticleType ParticleType
        {
            get { return m_refParticleType; }

            set
            {
                IFWParticleType refOldValue = m_refParticleType;
                // The setter follows the same validate, store, hook, notify, raise order as
                // GravityMode.
                if (ValidateParticleTypeChange(refOldValue, value))
                {
                    m_refParticleType = value;
                    HandleParticleTypeChanged(refOldValue, m_refParticleType);
                    NotifyPropertyChanged("ParticleType");
                    RaiseParticleTypeChanged(refOldValue, m_refParticleType);
                }
            }
        }
        /// <inheritdoc/>
        protected IFWParticleType m_refParticleType;

        /// <inheritdoc/>
        public event IFWPropertyChangedEventHandler<IFWParticleType> ParticleTypeChanged;

        /// <inheritdoc />
        protected void RaiseParticleTypeChanged(IFWParticleType refOldValue, IFWParticleType refNewValue)
        {
            if (ParticleTypeChanged != null)
            {
                ParticleTypeChanged(this, new IFWPropertyChangedEventArgs<IFWParticleType>(refOldValue, refNewValue));
            }
        }

        /// <inheritdoc />
        protected virtual bool ValidateParticleTypeChange(IFWParticleType refOldValue, IFWParticleType refRequestedValue)
        {
            // Equal enum values are rejected, so choosing the same particle type twice raises
            // nothing the second time.
            return refOldValue != refRequestedValue;
        }

        /// <inheritdoc />
        protected virtual void HandleParticleTypeChanged(IFWParticleType refOldValue, IFWParticleType refNewValue)
        {
            // Nothing to do in base implementation
        }
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Particle Effect", Description = "sets the Particle Effect. You can choose : Diffuse, Emissive", IsBrowsable = true, Category = "Particle")]
        [System.ComponentModel.Browsable(true)]
        public virtual IFWParticleEffect ParticleEffect
        {
            get { return m_refParticleEffect; }

            set
            {
                IFWParticleEffect refOldValue = m_refParticleEffect;
                // The setter follows the same order as the other enum setters. A subclass can veto
                // a change by overriding ValidateParticleEffectChange to return false.
                if (ValidateParticleEffectChange(refOldValue, value))
                {
                    m_refParticleEffect = value;
                    HandleParticleEffectChanged(refOldValue, m_refParticleEffect);
                    NotifyPropertyChanged("ParticleEffect");
                    RaiseParticleEffectChanged(refOldValue, m_refParticleEffect);
                }
            }
        }
        /// <inheritdoc/>
        protected IFWParticleEffect m_refParticleEffect;

        /// <inheritdoc/>
        public event IFWPropertyChangedEventHandler<IFWParticleEffect> ParticleEffectChanged;

        /// <inheritdoc />
        protected void RaiseParticleEffectChanged(IFWParticleEffect refOldValue, IFWParticleEffect refNewValue)
        {
            if (ParticleEffectChanged != null)
            {
                ParticleEffectChanged(this, new IFWPropertyChangedEventArgs<IFWParticleEffect>(refOldValue, refNewValue));
            }
        }

        /// <inheritdoc />
        protected virtual bool ValidateParticleEffectChange(IFWParticleEffect refOldValue, IFWParticleEffect refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <inheritdoc />
        protected virtual void HandleParticleEffectChanged(IFWParticleEffect refOldValue, IFWParticleEffect refNewValue)
        {
            // Nothing to do in base implementation
        }
        /// <summary>
        /// Unlike the three enum properties, this one is not virtual and carries no IFWShowHeader
        /// or IFWEditable attributes. It is grouped under the Particle category with a Test colors
        /// subcategory.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Category = "Particle", SubCategory = "Test colors", Family = " ", DisplayedName = "Particle colors", Description = "Particle colors.", IsBrowsable = true)]
        public IFWColorCollection ParticleColors
        {
            get { return m_refParticleColors; }

            set
            {
                IFWColorCollection refOldValue = m_refParticleColors;
                // The check here is by reference, not by content.
                if (ValidateParticleColorsChange(refOldValue, value))
                {
                    m_refParticleColors = value;
                    HandleParticleColorsChanged(refOldValue, m_refParticleColors);
                    NotifyPropertyChanged("ParticleColors");
                    RaiseParticleColorsChanged(refOldValue, m_refParticleColors);
                }
            }
        }
        /// <inheritdoc/>
        protected IFWColorCollection m_refParticleColors;

        /// <inheritdoc/>
        public event IFWPropertyChangedEventHandler<IFWColorCollection> ParticleColorsChanged;

        /// <inheritdoc />
        protected void RaiseParticleColorsChanged(IFWColorCollection refOldValue, IFWColorCollection refNewValue)
        {
            if (ParticleColorsChanged != null)
            {
                ParticleColorsChanged(this, new IFWPropertyChangedEventArgs<IFWColorCollection>(refOldValue, refNewValue));
            }
        }

        /// <inheritdoc />
        protected virtual bool ValidateParticleColorsChange(IFWColorCollection refOldValue, IFWColorCollection refRequestedValue)
        {
            // Reference equality means that adding a color to the current collection leaves the
            // reference unchanged, so nothing is notified. Assigning a new collection holding the
            // same three colors counts as a change and raises both notifications.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        /// <inheritdoc />
        protected virtual void HandleParticleColorsChanged(IFWColorCollection refOldValue, IFWColorCollection refNewValue)
        {
            // Nothing to do in base implementation
        }
        #endregion

        /// <inheritdoc/>
        public IFWParticleViewVM() : base()
        {
            // Only the colors get a starting value. GravityMode, ParticleType and ParticleEffect
            // keep the default value of their enum types.
            IFWColorCollection refColors = new IFWColorCollection();

            // Three colors are added in this fixed order from hex strings.
            refColors.Add(new IFWColor("#FF1D71B8"));
            refColors.Add(new IFWColor("#FF3C3C3B"));
            refColors.Add(new IFWColor("#FF95C11F"));

            // The collection is assigned through the property rather than the field. The old value
            // is null, so validation passes and the hook, NotifyPropertyChanged and
            // ParticleColorsChanged all run inside the constructor. Only code hooked in by then
            // can observe it, such as a derived override of HandleParticleColorsChanged, which
            // runs before the derived constructor body.
            ParticleColors = refColors;
        }

        #region Disposable

        /// <inheritdoc />
        public override void Dispose()
        {
            // Dispose adds no cleanup of its own and leaves the color collection and event
            // handlers as they are. All disposal work is delegated to the base class.
            base.Dispose();
        }
        #endregion
    }


}
