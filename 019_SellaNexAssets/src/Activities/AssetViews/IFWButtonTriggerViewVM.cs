/*
 * Holds the style settings of a button view (flat, shadow, corner radius, outline color and
 * pressed veil color) on top of the button trigger view model it extends. Each property follows
 * the same path: its setter stores the new value only when it differs, then calls
 * NotifyPropertyChanged with the property name, and finally raises its own typed changed event
 * with the old and new values. The attributes register the class as "Button" for the trigger
 * contract and place each setting under the "Style" category. PressedVeilColor alone sends its
 * change through two overridable hooks, so subclasses can reject a change or react to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Activities.Contracts;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Attributes;
using System.Xml.Linq;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.Activities.AssetViews
{
    /// <summary>
    /// Button asset view view model
    /// </summary>
    [IFWComposer(DisplayedName = "Button", IsBrowsable = true)]
    [IFWAssetViewDefinition(Name = "Button", ContractType = typeof(IIFWTriggerContract))]
    public class IFWButtonTriggerViewVM : IFWAbstractButtonTriggerViewVM
    {
        #region Members

        /// <summary>
        /// Button radius
        /// </summary>
        protected double m_refRadius = 10;
        /// <summary>
        /// Indicates whether button is flat of not
        /// </summary>
        protected bool m_refFlat = false;
        /// <summary>
        /// Indicates whether button shadow is visible or not
        /// </summary>
        protected bool m_refShadow = false;
        /// <summary>
        /// Outline color
        /// </summary>
        protected IFWColor m_refOutlineColor = new IFWColor("#7F000000");
        /// <summary>
        /// Pressed veil color
        /// </summary>
        protected IFWColor m_refPressedVeilColor = new IFWColor("#7F000000");

        #endregion

        #region Properties

        /// <summary>
        /// Flat defaults to false. Setting the value it already has does nothing: neither
        /// notification fires and no event args are built.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Flat", IsBrowsable = true, Category = "Style")]
        public bool Flat
        {
            get { return m_refFlat; }
            set
            {
                 
                // The old value is captured before the field is overwritten, so the typed event
                // can report both states.
                bool oldvalue = m_refFlat;
                if(m_refFlat != value)
                {
                    m_refFlat = value;
                    // The field is written first, so handlers reacting to either notification read
                    // the new value through the getter. The generic notification always comes
                    // before the typed event.
                    NotifyPropertyChanged("Flat");
                RaiseFlatChanged(oldvalue, m_refFlat);
                }
            }
        }

        /// <summary>
        /// Backing delegate for FlatChanged. It stays null until someone subscribes, which
        /// RaiseFlatChanged checks for. The same pattern backs every other changed event in this
        /// class.
        /// </summary>
        private IFWPropertyChangedEventHandler<bool> _flatChanged = null;
        public event IFWPropertyChangedEventHandler<bool> FlatChanged
        {
            // Subscribing or unsubscribing builds a new combined delegate and stores it with
            // Interlocked.Exchange. Removing a handler that was never added leaves the list
            // unchanged, and removing the last one sets the field back to null.
            add { System.Threading.Interlocked.Exchange(ref _flatChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Combine(_flatChanged, value)); }
            remove { System.Threading.Interlocked.Exchange(ref _flatChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Remove(_flatChanged, value)); }
        }

        /// <summary>
        /// Calls the subscribers synchronously, with this instance as sender. When there are no
        /// subscribers it returns without allocating event args.
        /// </summary>
        protected void RaiseFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (_flatChanged != null)
            {
                _flatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Shadow defaults to false and follows the same store, notify and raise sequence as Flat.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Shadow", IsBrowsable = true, Category = "Style")]
        public bool Shadow
        {
            get { return m_refShadow; }
            set
            {
                 
                bool oldvalue = m_refShadow;
                if(m_refShadow != value)
                {
                    m_refShadow = value;
                    NotifyPropertyChanged("Shadow");
                RaiseShadowChanged(oldvalue, m_refShadow);
                }
            }
        }

        private IFWPropertyChangedEventHandler<bool> _shadowChanged = null;
        public event IFWPropertyChangedEventHandler<bool> ShadowChanged
        {
            add { System.Threading.Interlocked.Exchange(ref _shadowChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Combine(_shadowChanged, value)); }
            remove { System.Threading.Interlocked.Exchange(ref _shadowChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Remove(_shadowChanged, value)); }
        }

        protected void RaiseShadowChanged(bool refOldValue, bool refNewValue)
        {
            if (_shadowChanged != null)
            {
                _shadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Radius defaults to 10. The 0 to 50 range and precision of 1 are only declared through
        /// the attribute; the setter itself stores any double it receives, including negatives.
        /// </summary>
        [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Radius", IsBrowsable = true, Category = "Style")]
        public double Radius
        {
            get { return m_refRadius; }
            set
            {
                 
                double oldvalue = m_refRadius;
                // Doubles are compared through IFWMathHelper.Equal instead of the != operator, so
                // whether a nearly equal value counts as a change depends on that helper.
                if(!IFWMathHelper.Equal(m_refRadius,value))
                {
                    m_refRadius = value;
                    NotifyPropertyChanged("Radius");
                RaiseRadiusChanged(oldvalue, m_refRadius);
                }
            }
        }

        private IFWPropertyChangedEventHandler<double> _radiusChanged = null;
        public event IFWPropertyChangedEventHandler<double> RadiusChanged
        {
            add { System.Threading.Interlocked.Exchange(ref _radiusChanged, (IFWPropertyChangedEventHandler<double>)System.Delegate.Combine(_radiusChanged, value)); }
            remove { System.Threading.Interlocked.Exchange(ref _radiusChanged, (IFWPropertyChangedEventHandler<double>)System.Delegate.Remove(_radiusChanged, value)); }
        }

        protected void RaiseRadiusChanged(double refOldValue, double refNewValue)
        {
            if (_radiusChanged != null)
            {
                _radiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The outline color starts from the "#7F000000" string given to IFWColor. The pressed veil
        /// color starts from the same string but as a separate instance.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Outline color", IsBrowsable = true, Category = "Style")]
        public IFWColor OutlineColor
        {
            get { return m_refOutlineColor; }
            set
            {
                 
                IFWColor oldvalue = m_refOutlineColor;
                // Whether a new color counts as a change depends on how IFWColor defines !=. A
                // null that differs from the current value is stored and raised like any other
                // value.
                if(m_refOutlineColor != value)
                {
                    m_refOutlineColor = value;
                    NotifyPropertyChanged("OutlineColor");
                RaiseOutlineColorChanged(oldvalue, m_refOutlineColor);
                }
            }
        }

        private IFWPropertyChangedEventHandler<IFWColor> _outlineColorChanged = null;
        public event IFWPropertyChangedEventHandler<IFWColor> OutlineColorChanged
        {
            add { System.Threading.Interlocked.Exchange(ref _outlineColorChanged, (IFWPropertyChangedEventHandler<IFWColor>)System.Delegate.Combine(_outlineColorChanged, value)); }
            remove { System.Threading.Interlocked.Exchange(ref _outlineColorChanged, (IFWPropertyChangedEventHandler<IFWColor>)System.Delegate.Remove(_outlineColorChanged, value)); }
        }

        protected void RaiseOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (_outlineColorChanged != null)
            {
                _outlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Unlike the other style properties, the change check and a step before notification are
        /// handed to the virtual hooks below, letting subclasses filter the veil color or react to
        /// it.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Pressed color", IsBrowsable = true, Category = "Style", Description = "Indicates the color of the veil when button is pressed")]
        public IFWColor PressedVeilColor
        {
            get { return m_refPressedVeilColor; }
            set
            {
                 
                IFWColor oldvalue = m_refPressedVeilColor;
                // A subclass can override the validation to reject a value. When it returns false,
                // nothing is stored and no notification or event fires.
                if(ValidatePressedVeilColorChange(oldvalue, value))
                {
                    m_refPressedVeilColor = value;
                    // The hook runs after the field holds the new value but before any listener is
                    // told, so an override sees the updated state and can act first.
                    HandlePressedVeilColorChanged(oldvalue, m_refPressedVeilColor);
                    NotifyPropertyChanged("PressedVeilColor");
                RaisePressedVeilColorChanged(oldvalue, m_refPressedVeilColor);
                 }
            }
        }

        private IFWPropertyChangedEventHandler<IFWColor> _pressedVeilColorChanged = null;
        public event IFWPropertyChangedEventHandler<IFWColor> PressedVeilColorChanged
        {
            add { System.Threading.Interlocked.Exchange(ref _pressedVeilColorChanged, (IFWPropertyChangedEventHandler<IFWColor>)System.Delegate.Combine(_pressedVeilColorChanged, value)); }
            remove { System.Threading.Interlocked.Exchange(ref _pressedVeilColorChanged, (IFWPropertyChangedEventHandler<IFWColor>)System.Delegate.Remove(_pressedVeilColorChanged, value)); }
        }

        protected void RaisePressedVeilColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (_pressedVeilColorChanged != null)
            {
                _pressedVeilColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The default validation accepts exactly the values that differ from the current one under
        /// IFWColor's != operator, matching the checks of the other properties.
        /// </summary>
        protected virtual bool ValidatePressedVeilColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty by default. Overrides receive the old value and the new value, which is already
        /// stored.
        /// </summary>
        protected virtual void HandlePressedVeilColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }
        #endregion
    }
}
