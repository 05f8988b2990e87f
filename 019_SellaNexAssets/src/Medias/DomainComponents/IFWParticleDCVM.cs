using SellaNex.Attributes;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Medias.DomainComponents.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System;
using SellaNex.Assets.Medias.Common;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.Attributes;
using SellaNex.Common;

namespace SellaNex.Assets.Medias.DomainComponents
{
    /// <summary>
    /// Represents a domain component which associate
    /// a source particle image with move, size and lifetime properties and emit events instances.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "DefaultParticle", DefaultContractType = typeof(IIFWParticleContract))]
    [IFWComposer(DisplayedName = "DefaultParticle", IsBrowsable = true)]
    public class IFWParticleDCVM : IFWDomainComponentVM, IIFWParticleContract
    {
        #region Properties

        #region Speed
        /// <summary>
        /// Property Speed of type double.
        /// The property Speed represents the Speed.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "Speed", Category = "Particle", IsBrowsable = false)]
        [IFWComposerRangeConstraint(Min = 0, Max = 100, Precision = 1)]
        public double Speed
        {
            get
            {
                return m_refSpeed;
            }
            set
            {
                double refOldValue = m_refSpeed;
                // A false result from the overridable Validate method leaves the field, the
                // handler and both notifications untouched. The rejected value is simply dropped.
                if (ValidateSpeedChange(refOldValue, value))
                {
                    // The field is written before the handler runs. Handlers such as the min/max
                    // clamps read the property, not the argument, so they must see the new value.
                    // The handler runs before NotifyPropertyChanged and the typed event. Any
                    // dependent property the handler changes is therefore announced first. This
                    // same order is used by every setter in this class.
                    m_refSpeed = value;
                    HandleSpeedChanged(refOldValue, m_refSpeed);
                    // NotifyPropertyChanged serves bindings, while RaiseSpeedChanged serves typed
                    // subscribers that need both the old and the new value. Both fire only for an
                    // accepted change.
                    NotifyPropertyChanged("Speed");
                    RaiseSpeedChanged(refOldValue, m_refSpeed);
                }
            }
        }
        /// <summary>
        /// Event raised when Speed changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<double> SpeedChanged;
        /// <summary>
        /// Raise <see cref="SpeedChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of Speed</param>
        /// <param name="refNewValue">the new value of Speed</param>
        protected void RaiseSpeedChanged(double refOldValue, double refNewValue)
        {
            // Subscribers are checked for null because raising an event with no handlers would
            // otherwise throw.
            if (SpeedChanged != null)
            {
                SpeedChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when Speed is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of Speed</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if Speed has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateSpeedChange(double refOldValue, double refRequestedValue)
        {
            // Returning false for an equal value is what suppresses redundant notifications. It is
            // also what ends the mutual clamping between paired Min and Max properties. Under the
            // language's double comparison, NaN is never equal to itself. A NaN request therefore
            // always passes and is announced every time it is set.
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when Speed has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of Speed</param>
        /// <param name="refNewValue">the new value of Speed</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleSpeedChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion

        #region SpeedMin
        /// <summary>
        /// Property SpeedMin of type double.
        /// The property SpeedMin represents the SpeedMin pf the particle emitted.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "SpeedMin", Category = "Particle", IsBrowsable = true)]
        [IFWComposerRangeConstraint(Min = 0, Max = 100, Precision = 1)]
        public double SpeedMin
        {
            get
            {
                return m_refSpeedMin;
            }
            set
            {
                double refOldValue = m_refSpeedMin;
                // This is the entry point of the SpeedMin–SpeedMax pairing. A value that passes
                // here may also move SpeedMax through HandleSpeedMinChanged.
                if (ValidateSpeedMinChange(refOldValue, value))
                {
                    m_refSpeedMin = value;
                    HandleSpeedMinChanged(refOldValue, m_refSpeedMin);
                    NotifyPropertyChanged("SpeedMin");
                    RaiseSpeedMinChanged(refOldValue, m_refSpeedMin);
                }
            }
        }
        /// <summary>
        /// Event raised when SpeedMin changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<double> SpeedMinChanged;
        /// <summary>
        /// Raise <see cref="SpeedMinChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of SpeedMin</param>
        /// <param name="refNewValue">the new value of SpeedMin</param>
        protected void RaiseSpeedMinChanged(double refOldValue, double refNewValue)
        {
            if (SpeedMinChanged != null)
            {
                SpeedMinChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when SpeedMin is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of SpeedMin</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if SpeedMin has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateSpeedMinChange(double refOldValue, double refRequestedValue)
        {
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when SpeedMin has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of SpeedMin</param>
        /// <param name="refNewValue">the new value of SpeedMin</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleSpeedMinChanged(double refOldValue, double refNewValue)
        {
            // Keeps SpeedMin at or below SpeedMax by raising SpeedMax to match. For example, with
            // SpeedMax at 10, setting SpeedMin to 25 makes SpeedMax 25 too. The SpeedMax setter
            // then runs its own handler, which finds 25 < 25 false, so the calls stop after one
            // round. Because this runs before SpeedMin's own notifications, listeners see SpeedMax
            // change to 25 before they see SpeedMin change. If the order in the setter changes,
            // that sequence changes with it.
            if (SpeedMin > SpeedMax)
            {
                SpeedMax = SpeedMin;
            }
        }

        #endregion

        #region SpeedMax
        /// <summary>
        /// Property SpeedMax of type double.
        /// The property SpeedMax represents the SpeedMax pf the particle emitted.
        /// </summary>
        [IFWComposerRangeConstraint(Min = 0, Max = 100, Precision = 1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "SpeedMax", Category = "Particle", IsBrowsable = true)]
        public double SpeedMax
        {
            get
            {
                return m_refSpeedMax;
            }
            set
            {
                double refOldValue = m_refSpeedMax;
                // A change here may also move SpeedMin through HandleSpeedMaxChanged. Overrides of
                // this method control whether that chain starts at all.
                if (ValidateSpeedMaxChange(refOldValue, value))
                {
                    m_refSpeedMax = value;
                    HandleSpeedMaxChanged(refOldValue, m_refSpeedMax);
                    NotifyPropertyChanged("SpeedMax");
                    RaiseSpeedMaxChanged(refOldValue, m_refSpeedMax);
                }
            }
        }
        /// <summary>
        /// Event raised when SpeedMax changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<double> SpeedMaxChanged;
        /// <summary>
        /// Raise <see cref="SpeedMaxChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of SpeedMax</param>
        /// <param name="refNewValue">the new value of SpeedMax</param>
        protected void RaiseSpeedMaxChanged(double refOldValue, double refNewValue)
        {
            if (SpeedMaxChanged != null)
            {
                SpeedMaxChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when SpeedMax is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of SpeedMax</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if SpeedMax has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateSpeedMaxChange(double refOldValue, double refRequestedValue)
        {
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when SpeedMax has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of SpeedMax</param>
        /// <param name="refNewValue">the new value of SpeedMax</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleSpeedMaxChanged(double refOldValue, double refNewValue)
        {
            // This mirrors HandleSpeedMinChanged. Lowering SpeedMax below SpeedMin pulls SpeedMin
            // down to the same value. For example, with SpeedMin 8, setting SpeedMax to 3 makes
            // both 3. The nested SpeedMin setter runs HandleSpeedMinChanged, which finds 3 > 3
            // false and stops. The equality test in the Validate methods is what ends this
            // back-and-forth. If an override lets equal values pass, the two handlers would call
            // each other without end. A NaN fails both comparisons, so it is never clamped.
            if (SpeedMax < SpeedMin)
            {
                SpeedMin = SpeedMax;
            }
        }

        #endregion

        #region Size

        /// <summary>
        /// Property Size of type double.
        /// The property Size represents the Size.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "Size", Category = "Particle", IsBrowsable = false)]
        [IFWComposerRangeConstraint(Min = 1, Max = 100, Precision = 1)]
        public double Size
        {
            get
            {
                return m_refSize;
            }
            set
            {
                double refOldValue = m_refSize;
                if (ValidateSizeChange(refOldValue, value))
                {
                    m_refSize = value;
                    HandleSizeChanged(refOldValue, m_refSize);
                    NotifyPropertyChanged("Size");
                    RaiseSizeChanged(refOldValue, m_refSize);
                }
            }
        }
        /// <summary>
        /// Event raised when Size changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<double> SizeChanged;
        /// <summary>
        /// Raise <see cref="SizeChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of Size</param>
        /// <param name="refNewValue">the new value of Size</param>
        protected void RaiseSizeChanged(double refOldValue, double refNewValue)
        {
            if (SizeChanged != null)
            {
                SizeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when Size is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of Size</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if Size has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateSizeChange(double refOldValue, double refRequestedValue)
        {
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when Size has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of Size</param>
        /// <param name="refNewValue">the new value of Size</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleSizeChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion

        #region SizeMin
        /// <summary>
        /// Property SizeMin of type double.
        /// The property SizeMin represents the SizeMin pf the particle emitted.
        /// </summary>
        [IFWComposerRangeConstraint(Min = 1, Max = 200, Precision = 1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "SizeMin", Category = "Particle", IsBrowsable = true)]
        public double SizeMin
        {
            get
            {
                return m_refSizeMin;
            }
            set
            {
                double refOldValue = m_refSizeMin;
                // This is the entry point of the SizeMin–SizeMax pairing, and it may also change
                // SizeMax.
                if (ValidateSizeMinChange(refOldValue, value))
                {
                    m_refSizeMin = value;
                    HandleSizeMinChanged(refOldValue, m_refSizeMin);
                    NotifyPropertyChanged("SizeMin");
                    RaiseSizeMinChanged(refOldValue, m_refSizeMin);
                }
            }
        }
        /// <summary>
        /// Event raised when SizeMin changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<double> SizeMinChanged;
        /// <summary>
        /// Raise <see cref="SizeMinChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of SizeMin</param>
        /// <param name="refNewValue">the new value of SizeMin</param>
        protected void RaiseSizeMinChanged(double refOldValue, double refNewValue)
        {
            if (SizeMinChanged != null)
            {
                SizeMinChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when SizeMin is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of SizeMin</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if SizeMin has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateSizeMinChange(double refOldValue, double refRequestedValue)
        {
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when SizeMin has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of SizeMin</param>
        /// <param name="refNewValue">the new value of SizeMin</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleSizeMinChanged(double refOldValue, double refNewValue)
        {
            // Keeps SizeMin at or below SizeMax by raising SizeMax to match. With the defaults
            // SizeMin 10 and SizeMax 20, setting SizeMin to 50 makes SizeMax 50. Both SizeMin and
            // SizeMax are limited to 1..200 in the composer, so the raised value stays inside
            // SizeMax's range. SizeMax's change events fire before SizeMin's own.
            if (SizeMin > SizeMax)
            {
                SizeMax = SizeMin;
            }
        }

        #endregion

        #region SizeMax
        /// <summary>
        /// Property SizeMax of type double.
        /// The property SizeMax represents the SizeMax pf the particle emitted.
        /// </summary>
        [IFWComposerRangeConstraint(Min = 1, Max = 200, Precision = 1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "SizeMax", Category = "Particle", IsBrowsable = true)]
        public double SizeMax
        {
            get
            {
                return m_refSizeMax;
            }
            set
            {
                double refOldValue = m_refSizeMax;
                // A change here may also lower SizeMin through HandleSizeMaxChanged.
                if (ValidateSizeMaxChange(refOldValue, value))
                {
                    m_refSizeMax = value;
                    HandleSizeMaxChanged(refOldValue, m_refSizeMax);
                    NotifyPropertyChanged("SizeMax");
                    RaiseSizeMaxChanged(refOldValue, m_refSizeMax);
                }
            }
        }
        /// <summary>
        /// Event raised when SizeMax changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<double> SizeMaxChanged;
        /// <summary>
        /// Raise <see cref="SizeMaxChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of SizeMax</param>
        /// <param name="refNewValue">the new value of SizeMax</param>
        protected void RaiseSizeMaxChanged(double refOldValue, double refNewValue)
        {
            if (SizeMaxChanged != null)
            {
                SizeMaxChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when SizeMax is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of SizeMax</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if SizeMax has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateSizeMaxChange(double refOldValue, double refRequestedValue)
        {
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when SizeMax has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of SizeMax</param>
        /// <param name="refNewValue">the new value of SizeMax</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleSizeMaxChanged(double refOldValue, double refNewValue)
        {
            // This mirrors HandleSizeMinChanged. Lowering SizeMax below SizeMin brings SizeMin
            // down to the same value. For example, with SizeMin 10, setting SizeMax to 4 makes
            // both 4. The nested setter stops after one round because 4 > 4 is false.
            if (SizeMax < SizeMin)
            {
                SizeMin = SizeMax;
            }
        }

        #endregion

        #region Life

        /// <summary>
        /// Property Life of type double.
        /// The property Life represents the Life.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "Life", Category = "Particle", IsBrowsable = false)]
        [IFWComposerRangeConstraint(Min = 1, Max = 100, Precision = 1)]
        public double Life
        {
            get
            {
                return m_refLife;
            }
            set
            {
                double refOldValue = m_refLife;
                if (ValidateLifeChange(refOldValue, value))
                {
                    m_refLife = value;
                    HandleLifeChanged(refOldValue, m_refLife);
                    NotifyPropertyChanged("Life");
                    RaiseLifeChanged(refOldValue, m_refLife);
                }
            }
        }
        /// <summary>
        /// Event raised when Life changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<double> LifeChanged;
        /// <summary>
        /// Raise <see cref="LifeChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of Life</param>
        /// <param name="refNewValue">the new value of Life</param>
        protected void RaiseLifeChanged(double refOldValue, double refNewValue)
        {
            if (LifeChanged != null)
            {
                LifeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when Life is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of Life</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if Life has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateLifeChange(double refOldValue, double refRequestedValue)
        {
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when Life has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of Life</param>
        /// <param name="refNewValue">the new value of Life</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleLifeChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion

        #region LifeMin
        /// <summary>
        /// Property LifeMin of type double.
        /// The property LifeMin represents the LifeMin pf the particle emitted.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = 1, Max = 100, Precision = 0.1)]
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "LifeMin", Category = "Particle", IsBrowsable = true)]
        public double LifeMin
        {
            get
            {
                return m_refLifeMin;
            }
            set
            {
                double refOldValue = m_refLifeMin;
                // This is the entry point of the LifeMin–LifeMax pairing, and it may also raise
                // LifeMax.
                if (ValidateLifeMinChange(refOldValue, value))
                {
                    m_refLifeMin = value;
                    HandleLifeMinChanged(refOldValue, m_refLifeMin);
                    NotifyPropertyChanged("LifeMin");
                    RaiseLifeMinChanged(refOldValue, m_refLifeMin);
                }
            }
        }
        /// <summary>
        /// Event raised when LifeMin changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<double> LifeMinChanged;
        /// <summary>
        /// Raise <see cref="LifeMinChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of LifeMin</param>
        /// <param name="refNewValue">the new value of LifeMin</param>
        protected void RaiseLifeMinChanged(double refOldValue, double refNewValue)
        {
            if (LifeMinChanged != null)
            {
                LifeMinChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when LifeMin is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of LifeMin</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if LifeMin has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateLifeMinChange(double refOldValue, double refRequestedValue)
        {
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when LifeMin has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of LifeMin</param>
        /// <param name="refNewValue">the new value of LifeMin</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleLifeMinChanged(double refOldValue, double refNewValue)
        {
            // Keeps LifeMin at or below LifeMax. With the defaults 1 and 3, setting LifeMin to 7.5
            // makes LifeMax 7.5. Both use the 1..100 range at a precision of 0.1, so the copied
            // value is valid for LifeMax too.
            if (LifeMin > LifeMax)
            {
                LifeMax = LifeMin;
            }
        }

        #endregion

        #region LifeMax
        /// <summary>
        /// Property LifeMax of type double.
        /// The property LifeMax represents the LifeMax pf the particle emitted.
        /// </summary>
        [IFWComposerRangeConstraint(Min = 1, Max = 100, Precision = 0.1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "LifeMax", Category = "Particle", IsBrowsable = true)]
        public double LifeMax
        {
            get
            {
                return m_refLifeMax;
            }
            set
            {
                double refOldValue = m_refLifeMax;
                // A change here may also lower LifeMin through HandleLifeMaxChanged.
                if (ValidateLifeMaxChange(refOldValue, value))
                {
                    m_refLifeMax = value;
                    HandleLifeMaxChanged(refOldValue, m_refLifeMax);
                    NotifyPropertyChanged("LifeMax");
                    RaiseLifeMaxChanged(refOldValue, m_refLifeMax);
                }
            }
        }
        /// <summary>
        /// Event raised when LifeMax changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<double> LifeMaxChanged;
        /// <summary>
        /// Raise <see cref="LifeMaxChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of LifeMax</param>
        /// <param name="refNewValue">the new value of LifeMax</param>
        protected void RaiseLifeMaxChanged(double refOldValue, double refNewValue)
        {
            if (LifeMaxChanged != null)
            {
                LifeMaxChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when LifeMax is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of LifeMax</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if LifeMax has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateLifeMaxChange(double refOldValue, double refRequestedValue)
        {
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when LifeMax has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of LifeMax</param>
        /// <param name="refNewValue">the new value of LifeMax</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleLifeMaxChanged(double refOldValue, double refNewValue)
        {
            // This mirrors HandleLifeMinChanged. With LifeMin 1, setting LifeMax to 0.5 would pull
            // LifeMin to 0.5 as well. No range check is made here, so a value outside the composer
            // range passes through to the other bound unchanged.
            if (LifeMax < LifeMin)
            {
                LifeMin = LifeMax;
            }
        }

        #endregion

        #region DirectionAngle

        /// <summary>
        /// Property DirectionAngle of type double.
        /// The property DirectionAngle represents the DirectionAngle of the particle.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = -180, Max = 180, Precision = 5)]
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "DirectionAngle", Category = "Particle", IsBrowsable = true)]
        public double DirectionAngle
        {
            get
            {
                return m_refDirectionAngle;
            }
            set
            {
                double refOldValue = m_refDirectionAngle;
                if (ValidateDirectionAngleChange(refOldValue, value))
                {
                    m_refDirectionAngle = value;
                    HandleDirectionAngleChanged(refOldValue, m_refDirectionAngle);
                    NotifyPropertyChanged("DirectionAngle");
                    RaiseDirectionAngleChanged(refOldValue, m_refDirectionAngle);
                }
            }
        }
        /// <summary>
        /// Event raised when DirectionAngle changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<double> DirectionAngleChanged;
        /// <summary>
        /// Raise <see cref="DirectionAngleChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of DirectionAngle</param>
        /// <param name="refNewValue">the new value of DirectionAngle</param>
        protected void RaiseDirectionAngleChanged(double refOldValue, double refNewValue)
        {
            if (DirectionAngleChanged != null)
            {
                DirectionAngleChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when DirectionAngle is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of DirectionAngle</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if DirectionAngle has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateDirectionAngleChange(double refOldValue, double refRequestedValue)
        {
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when DirectionAngle has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of DirectionAngle</param>
        /// <param name="refNewValue">the new value of DirectionAngle</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleDirectionAngleChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion

        #region ConeAngle

        /// <summary>
        /// Property ConeAngle of type double.
        /// The property ConeAngle represents the ConeAngle of the particle.
        /// </summary>
        [IFWComposerRangeConstraint(Min = 0, Max = 360, Precision = 1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "ConeAngle", Category = "Particle", IsBrowsable = true)]
        public double ConeAngle
        {
            get
            {
                return m_refConeAngle;
            }
            set
            {
                double refOldValue = m_refConeAngle;
                if (ValidateConeAngleChange(refOldValue, value))
                {
                    m_refConeAngle = value;
                    HandleConeAngleChanged(refOldValue, m_refConeAngle);
                    NotifyPropertyChanged("ConeAngle");
                    RaiseConeAngleChanged(refOldValue, m_refConeAngle);
                }
            }
        }
        /// <summary>
        /// Event raised when ConeAngle changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<double> ConeAngleChanged;
        /// <summary>
        /// Raise <see cref="ConeAngleChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of ConeAngle</param>
        /// <param name="refNewValue">the new value of ConeAngle</param>
        protected void RaiseConeAngleChanged(double refOldValue, double refNewValue)
        {
            if (ConeAngleChanged != null)
            {
                ConeAngleChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when ConeAngle is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of ConeAngle</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if ConeAngle has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateConeAngleChange(double refOldValue, double refRequestedValue)
        {
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when ConeAngle has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of ConeAngle</param>
        /// <param name="refNewValue">the new value of ConeAngle</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleConeAngleChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion

        #region RotationVelocityMin

        /// <summary>
        /// Property RotationVelocityMin of type double.
        /// The property RotationVelocityMin represents the RotationVelocityMin of the particle emitted.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = -20, Max = 20, Precision = 1)]
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "RotationVelocityMin", Category = "Particle", IsBrowsable = true)]
        public double RotationVelocityMin
        {
            get
            {
                return m_refRotationVelocityMin;
            }
            set
            {
                double refOldValue = m_refRotationVelocityMin;
                // This is the entry point of the rotation velocity pairing, and it may also raise
                // RotationVelocityMax.
                if (ValidateRotationVelocityMinChange(refOldValue, value))
                {
                    m_refRotationVelocityMin = value;
                    HandleRotationVelocityMinChanged(refOldValue, m_refRotationVelocityMin);
                    NotifyPropertyChanged("RotationVelocityMin");
                    RaiseRotationVelocityMinChanged(refOldValue, m_refRotationVelocityMin);
                }
            }
        }
        /// <summary>
        /// Event raised when RotationVelocityMin changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<double> RotationVelocityMinChanged;
        /// <summary>
        /// Raise <see cref="RotationVelocityMinChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of RotationVelocityMin</param>
        /// <param name="refNewValue">the new value of RotationVelocityMin</param>
        protected void RaiseRotationVelocityMinChanged(double refOldValue, double refNewValue)
        {
            if (RotationVelocityMinChanged != null)
            {
                RotationVelocityMinChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when RotationVelocityMin is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of RotationVelocityMin</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if RotationVelocityMin has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateRotationVelocityMinChange(double refOldValue, double refRequestedValue)
        {
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when RotationVelocityMin has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of RotationVelocityMin</param>
        /// <param name="refNewValue">the new value of RotationVelocityMin</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleRotationVelocityMinChanged(double refOldValue, double refNewValue)
        {
            // Keeps RotationVelocityMin at or below RotationVelocityMax. Both may be negative
            // within -20..20. For example, with both at 0, setting RotationVelocityMin to 5 makes
            // RotationVelocityMax 5. Setting RotationVelocityMin to -5 leaves RotationVelocityMax
            // alone.
            if (RotationVelocityMin > RotationVelocityMax)
            {
                RotationVelocityMax = RotationVelocityMin;
            }
        }

        #endregion

        #region RotationVelocityMax

        /// <summary>
        /// Property RotationVelocityMax of type double.
        /// The property RotationVelocityMax represents the RotationVelocityMax of the particle emitted.
        /// </summary>
        [IFWComposerRangeConstraint(Min = -20, Max = 20, Precision = 1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "RotationVelocityMax", Category = "Particle", IsBrowsable = true)]
        public double RotationVelocityMax
        {
            get
            {
                return m_refRotationVelocityMax;
            }
            set
            {
                double refOldValue = m_refRotationVelocityMax;
                // A change here may also lower RotationVelocityMin through
                // HandleRotationVelocityMaxChanged.
                if (ValidateRotationVelocityMaxChange(refOldValue, value))
                {
                    m_refRotationVelocityMax = value;
                    HandleRotationVelocityMaxChanged(refOldValue, m_refRotationVelocityMax);
                    NotifyPropertyChanged("RotationVelocityMax");
                    RaiseRotationVelocityMaxChanged(refOldValue, m_refRotationVelocityMax);
                }
            }
        }
        /// <summary>
        /// Event raised when RotationVelocityMax changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<double> RotationVelocityMaxChanged;
        /// <summary>
        /// Raise <see cref="RotationVelocityMaxChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of RotationVelocityMax</param>
        /// <param name="refNewValue">the new value of RotationVelocityMax</param>
        protected void RaiseRotationVelocityMaxChanged(double refOldValue, double refNewValue)
        {
            if (RotationVelocityMaxChanged != null)
            {
                RotationVelocityMaxChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when RotationVelocityMax is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of RotationVelocityMax</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if RotationVelocityMax has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateRotationVelocityMaxChange(double refOldValue, double refRequestedValue)
        {
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when RotationVelocityMax has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of RotationVelocityMax</param>
        /// <param name="refNewValue">the new value of RotationVelocityMax</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleRotationVelocityMaxChanged(double refOldValue, double refNewValue)
        {
            // This mirrors HandleRotationVelocityMinChanged. For example, with RotationVelocityMin
            // 0, setting RotationVelocityMax to -12 also moves RotationVelocityMin to -12. The
            // nested setter ends the exchange because -12 > -12 is false.
            if (RotationVelocityMax < RotationVelocityMin)
            {
                RotationVelocityMin = RotationVelocityMax;
            }
        }

        #endregion

        #region Gravity

        /// <summary>
        /// Property Gravity of type double.
        /// The property Gravity represents the gravity force on the particle emitted.
        /// </summary>
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "Gravity", Category = "Particle", IsBrowsable = true)]
        [IFWComposerRangeConstraint(Min = 0, Max = 15, Precision = 0.1)]
        [IFWViewModelInterfaceProperty]
        public double Gravity
        {
            get
            {
                return m_refGravity;
            }
            set
            {
                double refOldValue = m_refGravity;
                if (ValidateGravityChange(refOldValue, value))
                {
                    m_refGravity = value;
                    HandleGravityChanged(refOldValue, m_refGravity);
                    NotifyPropertyChanged("Gravity");
                    RaiseGravityChanged(refOldValue, m_refGravity);
                }
            }
        }
        /// <summary>
        /// Event raised when Gravity changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<double> GravityChanged;
        /// <summary>
        /// Raise <see cref="GravityChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of Gravity</param>
        /// <param name="refNewValue">the new value of Gravity</param>
        protected void RaiseGravityChanged(double refOldValue, double refNewValue)
        {
            if (GravityChanged != null)
            {
                GravityChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when Gravity is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of Gravity</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if Gravity has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateGravityChange(double refOldValue, double refRequestedValue)
        {
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when Gravity has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of Gravity</param>
        /// <param name="refNewValue">the new value of Gravity</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleGravityChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion

        #region Quantity

        /// <summary>
        /// Property Quantity of type int.
        /// The property Quantity represents the amount of particle emitted.
        /// </summary>
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "Quantity", Category = "Particle", IsBrowsable = true)]
        [IFWComposerRangeConstraint(Min = 0, Max = 30, Precision = 1)]
        [IFWViewModelInterfaceProperty]
        public int Quantity
        {
            get
            {
                return m_refQuantity;
            }
            set
            {
                int refOldValue = m_refQuantity;
                // Quantity is an int, so equality here is exact. The composer range is 0..30, and
                // 0 is a valid setting.
                if (ValidateQuantityChange(refOldValue, value))
                {
                    m_refQuantity = value;
                    HandleQuantityChanged(refOldValue, m_refQuantity);
                    NotifyPropertyChanged("Quantity");
                    RaiseQuantityChanged(refOldValue, m_refQuantity);
                }
            }
        }
        /// <summary>
        /// Event raised when Quantity changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<int> QuantityChanged;
        /// <summary>
        /// Raise <see cref="QuantityChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of Quantity</param>
        /// <param name="refNewValue">the new value of Quantity</param>
        protected void RaiseQuantityChanged(int refOldValue, int refNewValue)
        {
            if (QuantityChanged != null)
            {
                QuantityChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when Quantity is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of Quantity</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if Quantity has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateQuantityChange(int refOldValue, int refRequestedValue)
        {
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when Quantity has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of Quantity</param>
        /// <param name="refNewValue">the new value of Quantity</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleQuantityChanged(int refOldValue, int refNewValue)
        {
        }

        #endregion

        #region IsDemoMode

        /// <summary>
        /// Property IsDemoMode of type bool.
        /// The property IsDemoMode represents the IsDemoMode.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "IsDemoMode", Category = "Particle", IsBrowsable = true)]
        public bool IsDemoMode
        {
            get
            {
                return m_refIsDemoMode;
            }
            set
            {
                bool refOldValue = m_refIsDemoMode;
                // For a bool, only a flip passes, so each accepted change toggles the value.
                if (ValidateIsDemoModeChange(refOldValue, value))
                {
                    m_refIsDemoMode = value;
                    HandleIsDemoModeChanged(refOldValue, m_refIsDemoMode);
                    NotifyPropertyChanged("IsDemoMode");
                    RaiseIsDemoModeChanged(refOldValue, m_refIsDemoMode);
                }
            }
        }
        /// <summary>
        /// Event raised when IsDemoMode changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<bool> IsDemoModeChanged;
        /// <summary>
        /// Raise <see cref="IsDemoModeChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of IsDemoMode</param>
        /// <param name="refNewValue">the new value of IsDemoMode</param>
        protected void RaiseIsDemoModeChanged(bool refOldValue, bool refNewValue)
        {
            if (IsDemoModeChanged != null)
            {
                IsDemoModeChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when IsDemoMode is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of IsDemoMode</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if IsDemoMode has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateIsDemoModeChange(bool refOldValue, bool refRequestedValue)
        {
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when IsDemoMode has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of IsDemoMode</param>
        /// <param name="refNewValue">the new value of IsDemoMode</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleIsDemoModeChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        #region ActiveTouch

        /// <summary>
        /// Property Touch of type bool.
        /// The property Touch represents whether or not the particle can be triggered with fingers.
        /// </summary>
        [IFWComposer(Description = ("sets the value corresponding to ..."), DisplayedName = "ActiveTouch", Category = "Particle", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public bool ActiveTouch
        {
            get
            {
                return m_refActiveTouch;
            }
            set
            {
                bool refOldValue = m_refActiveTouch;
                // This works the same way as IsDemoMode: only a real flip of ActiveTouch is
                // announced.
                if (ValidateActiveTouchChange(refOldValue, value))
                {
                    m_refActiveTouch = value;
                    HandleActiveTouchChanged(refOldValue, m_refActiveTouch);
                    NotifyPropertyChanged("ActiveTouch");
                    RaiseActiveTouchChanged(refOldValue, m_refActiveTouch);
                }
            }
        }
        /// <summary>
        /// Event raised when Touch changed.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event IFWPropertyChangedEventHandler<bool> ActiveTouchChanged;
        /// <summary>
        /// Raise <see cref="ActiveTouchChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">the old value of Touch</param>
        /// <param name="refNewValue">the new value of Touch</param>
        protected void RaiseActiveTouchChanged(bool refOldValue, bool refNewValue)
        {
            if (ActiveTouchChanged != null)
            {
                ActiveTouchChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Method called when Touch is requested to change.
        /// </summary>
        /// <param name="refOldValue">the old value of Touch</param>
        /// <param name="refRequestedValue">the value which was requested</param>
        /// <remarks>
        /// Override to validate or not the operation.
        /// </remarks>
        /// <returns><b>true</b> if Touch has to be applied; otherwise <b>false</b></returns>
        protected virtual bool ValidateActiveTouchChange(bool refOldValue, bool refRequestedValue)
        {
            if (refOldValue != refRequestedValue)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Method called when Touch has been changed.
        /// </summary>
        /// <param name="refOldValue">the old value of Touch</param>
        /// <param name="refNewValue">the new value of Touch</param>
        /// <remarks>
        /// Override to do some action.
        /// </remarks>
        protected virtual void HandleActiveTouchChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        #region SourceParticleImage

        /// <summary>
        /// Property SourceParticleImage of Type Uri.
        /// Represents the source Uri of image corresponding to the particle emitted.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Particle image"
            , Description = "sets the image corresponding to particle"
            , IsBrowsable = true
            , Category = "Particle"
            , Role = IFWComposerResourceRole.Image
            )]
        public virtual Uri SourceParticleImage
        {
            get { return m_refSourceParticleImage; }
            set
            {
                Uri refOldValue = m_refSourceParticleImage;
                // Uri's inequality operator compares by value, not by reference. Assigning a new
                // Uri instance with the same address is therefore treated as no change. Null to
                // null is also no change. Null against any Uri counts as a change.
                if (refOldValue != value)
                {
                    m_refSourceParticleImage = value;
                    HandleSourceParticleImageChanged(refOldValue, m_refSourceParticleImage);
                    NotifyPropertyChanged("SourceParticleImage");
                    // Unlike the numeric properties, this raises a tree event with no old or new
                    // values attached. Listeners that need the value must read SourceParticleImage
                    // from the sender.
                    RaiseSourceParticleImageChanged();
                }
            }
        }

        /// <summary>
        ///  Event raised when a content has been changed.
        /// </summary>
        [IFWComposer(
            Category = "Content",
            SubCategory = "",
            Family = " ",
            DisplayedName = "Content updated",
            Description = "Raised when content has been changed.",
            IsBrowsable = false)]
        [IFWViewModelInterfaceEvent]
        [IFWViewModelInterfaceTreeEvent(
            RoutingMode = IFWRoutingMode.Bubbling)]
        public event IFWTreeEventHandler SourceParticleImageChanged
        {
            // Handlers are stored by the base class under SourceParticleImageChangedTreeEvent, not
            // in a delegate field. That is how the event can bubble up through the view-model tree
            // to parents that subscribe.
            add { AddTreeEventHandler(SourceParticleImageChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(SourceParticleImageChangedTreeEvent, value); }
        }

        /// <summary>
        /// Raise <see cref="SourceParticleImageChanged"/>  event.
        /// </summary>
        protected void RaiseSourceParticleImageChanged()
        {
            // The event is routed in Bubble mode with this component as the source. Ancestors in
            // the tree can observe the change without subscribing to this instance directly.
            RaiseEvent(new IFWTreeEventArgs(SourceParticleImageChangedTreeEvent,
                this));
        }

        /// <summary>
        /// This is a static field shared by all instances. It is the key used both to register
        /// handlers and to raise the event, so the same instance must be used in the add, remove
        /// and raise paths.
        /// </summary>
        public static IFWTreeEvent SourceParticleImageChangedTreeEvent = new IFWTreeEvent(
            "SourceParticleImageChanged", IFWRoutingMode.Bubbling);

        #endregion

        #region IsLoading

        /// <summary>
        /// Get Is the source of the current component is loading
        /// </summary>
        public virtual bool IsLoading
        {
            get { return m_refIsLoading; }
            set
            {
                Boolean refIsLoading = m_refIsLoading;
                // The check against the stored flag means repeated assignments of the same state
                // raise nothing. Only real transitions reach HandleIsLoadingChanged and the
                // bubbling event.
                if (refIsLoading != value)
                {
                    m_refIsLoading = value;
                    HandleIsLoadingChanged(refIsLoading, m_refIsLoading);
                    NotifyPropertyChanged("IsLoading");
                    // As with the image event, no values are carried. Receivers read IsLoading
                    // from the source.
                    RaiseIsLoadingChanged();
                }
            }
        }

        /// <summary>
        /// When the isLoading change
        /// </summary>
        [IFWComposer(
            Category = "Content",
            SubCategory = "",
            Family = " ",
            DisplayedName = "isisLoadingChanged",
            Description = "",
            IsBrowsable = false)]
        [IFWViewModelInterfaceEvent]
        [IFWViewModelInterfaceTreeEvent(
            RoutingMode = IFWRoutingMode.Bubbling)]
        public event IFWTreeEventHandler IsLoadingChanged
        {
            // Subscriptions go to the base tree-event store under IsLoadingChangedTreeEvent, so
            // they share the routing used by RaiseIsLoadingChanged.
            add { AddTreeEventHandler(IsLoadingChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(IsLoadingChangedTreeEvent, value); }
        }

        /// <summary>
        /// Raise <see cref="IsLoadingChanged"/>  event.
        /// </summary>
        protected void RaiseIsLoadingChanged()
        {
            // This bubbles from this component upward with the component as the source.
            RaiseEvent(new IFWTreeEventArgs(IsLoadingChangedTreeEvent,
                this));
        }

        /// <summary>
        /// Routed event <see cref="IsLoadingChanged"/>.
        /// </summary>
        public static IFWTreeEvent IsLoadingChangedTreeEvent = new IFWTreeEvent(
            "IsLoadingChanged", IFWRoutingMode.Bubbling);

        #endregion

        /// <summary>
        /// Gets a <see cref="IFWIcon"/>.
        /// </summary>
        public IFWIcon Icon
        {
            // This always returns the same shared icon whatever the component's state, so no
            // change notification is needed.
            get { return IFWMediaIcons.Particle; }
        }
        #endregion

        #region Members
        // Speed of the particle
        protected double m_refSpeed = 10;
        // Min Speed of the particle
        protected double m_refSpeedMin;
        // Max Speed of the particle
        protected double m_refSpeedMax = 10;
        // Size of the particle
        protected double m_refSize = 1;
        // Size min of the particle when it emits
        protected double m_refSizeMin = 10;
        // Size max of the particle when it emits
        protected double m_refSizeMax = 20;
        // Life time of the particle
        protected double m_refLife = 2.5;
        // Life min time of the particle
        protected double m_refLifeMin = 1;
        // Life max time of the particle
        protected double m_refLifeMax = 3;
        // Direction angle of the particle
        protected double m_refDirectionAngle;
        // Deviation angle direction of the particle
        protected double m_refConeAngle = 360;
        // Min rotation velocity of the particle
        protected double m_refRotationVelocityMin;
        // Max rotation velocity of the particle
        protected double m_refRotationVelocityMax;
        // Gravity force on the particule
        protected double m_refGravity = 5;
        // Amount of particle Emitted
        protected int m_refQuantity = 6;
        // Demo mode displaying multiple particle effect continuously
        protected Boolean m_refIsDemoMode = true;
        // Is active on touch
        protected Boolean m_refActiveTouch = true;
        // Source image of the particle
        protected Uri m_refSourceParticleImage;
        // Is the source loading
        protected Boolean m_refIsLoading;

        #endregion

        #region Accessors

        #endregion

        #region Constructors

        #endregion

        #region Overrides

        #endregion

        #region Events

        /// <summary>
        /// Event raised when a particle emission is asked.
        /// </summary>
        /// <remarks>
        /// Warning: avoid raising expensive process.
        /// </remarks>
        public event EmitParticleTreeEventHandler EmitParticleAsked
        {
            // Handlers are registered under the routed key defined on
            // IFWEmitParticleTreeEventArgs. RaiseEmitParticleAsked raises args of that type, so
            // both sides use the same key.
            add { AddTreeEventHandler(IFWEmitParticleTreeEventArgs.EMIT_PARTICLE, value); }
            remove { RemoveTreeEventHandler(IFWEmitParticleTreeEventArgs.EMIT_PARTICLE, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when <see cref="IsLoading"/> changed.
        /// <para>
        /// Do nothing else.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        /// <remarks>
        /// Called by <see cref="IsLoading"/> setter after changed.
        /// </remarks>
        protected virtual void HandleIsLoadingChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Called when <see cref="SourceParticleImage"/> changed.
        /// <para>
        /// Do nothing else.
        /// </para>
        /// </summary>
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        /// <remarks>
        /// Called by <see cref="SourceParticleImage"/> setter after changed.
        /// </remarks>
        protected virtual void HandleSourceParticleImageChanged(Uri refOldValue, Uri refNewValue) { }

        #region IFWToolA2126Methods

        [IFWViewModelInterfaceMethod(Description = "Emit particle")]
        [IFWComposer(Category = "Particle",
            SubCategory = " ",
            Family = " ",
            DisplayedName = "Emit",
            Description = "Emit particle",
            IsBrowsable = true)]
        public virtual void Emit(
            [IFWComposer(DisplayedName = "X")]
            [IFWComposerRangeConstraint(Min = 0, Max = 10000, Precision = 1)] double dX,
            [IFWComposerRangeConstraint(Min = 0, Max = 10000, Precision = 1)]
            [IFWComposer(DisplayedName = "Y")] double dY)
        {
            // This only requests emission through a routed event and keeps no state. Whatever
            // subscribes to EmitParticleAsked produces the particles. With no subscriber, nothing
            // happens. The composer limits X and Y to 0..10000 with a step of 1. Callers from code
            // are not limited by those attributes.
            RaiseEmitParticleAsked(dX, dY);
        }

        #endregion

        /// <summary>
        /// Raised to notify that the emitParticle has been requested
        /// </summary>
        /// <param name="dX"></param>
        /// <param name="dY"></param>
        protected void RaiseEmitParticleAsked(double dX, double dY)
        {
            // The args carry this component and the point. The routing key comes from
            // IFWEmitParticleTreeEventArgs itself, matching the EmitParticleAsked add and remove
            // accessors.
            RaiseEvent(new IFWEmitParticleTreeEventArgs(this, dX, dY));
        }
        #endregion
    }
}
