using System;
using System.Collections.Generic;
using System.Linq;



using SellaNex.Composer.Extensibility.Helpers;

using SellaNex.Assets.Visuals;
using SellaNex.Assets.Composites;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Services;

using System.Windows.Media.Effects;

using SellaNex.MVVM.ViewModel;
using System.ComponentModel.Composition;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    public class ShowAtLocationEditionOverlayInfos : AnimationEditionOverlayInfos
    {
        #region XArgument

        /// <summary>
        /// Defines the backing store for the <see cref="XArgument"/> property.
        /// </summary>
        protected SellaNex.Composer.Common.DesignActionArgumentVM m_refXArgument;

        /// <summary>
        /// Checks whether a requested change of the <see cref="XArgument"/> property differs from the current value.
        /// </summary>
        /// <param name="refOldValue">Old value of the property changed : previous XArgument value</param>
        /// <param name="refRequestedValue">The value that is about to be assigned to the property (<see cref="XArgument"/>)</param>
        /// <returns>True if the property change is approved, False otherwise.</returns>
        protected virtual bool ValidateXArgumentChange(SellaNex.Composer.Common.DesignActionArgumentVM refOldValue, SellaNex.Composer.Common.DesignActionArgumentVM refRequestedValue)
        {
            // Approves a change only when the reference differs; reassigning the same argument
            // instance is rejected.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Notifies clients and events subscribers over an internal change to the <see cref="XArgument"/> property value.
        /// </summary>
        /// <param name="refOldValue">Old value of the property changed : previous XArgument value</param>
        /// <param name="refNewValue">New value of the property changed : new XArgument value</param>
        /// <remarks>You may override this method to react to changes over the <see cref="XArgument"/>
        /// property before the <see cref="PropertyChanged"/> event is fired.</remarks>
        protected virtual void HandleXArgumentChanged(SellaNex.Composer.Common.DesignActionArgumentVM refOldValue, SellaNex.Composer.Common.DesignActionArgumentVM refNewValue)
        {
        }

        /// <summary>
        /// Used internally to raise the event <see cref="XArgumentChanged"/>.
        /// </summary>
        /// <param name="refOldValue">Old value of the property changed : previous XArgument value</param>
        /// <param name="refNewValue">New value of the property changed : new XArgument value</param>
        protected void RaiseXArgumentChanged(SellaNex.Composer.Common.DesignActionArgumentVM refOldValue, SellaNex.Composer.Common.DesignActionArgumentVM refNewValue)
        {
            // When nothing is subscribed the field is null and no event args are built.
            if (m_refXArgumentChangedHandler != null)
            {
                m_refXArgumentChangedHandler(this, new IFWPropertyChangedEventArgs<SellaNex.Composer.Common.DesignActionArgumentVM>(refOldValue, refNewValue));
            }
        }

        private IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM> m_refXArgumentChangedHandler;
        /// <summary>
        /// Occurs when the <see cref="XArgument"/> property changed value.
        /// </summary>
        public event IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM> XArgumentChanged
        {
            // Adds without a lock: builds a new combined delegate from a snapshot and publishes it
            // only if the field still holds that snapshot.
            add
            {
                IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM> handler0 = this.m_refXArgumentChangedHandler;
                IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM> handler1 = null;
                IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM> refValue;

                // If another thread replaced the handler between the read and the CompareExchange,
                // the returned value differs from the snapshot and the loop retries with the newer
                // list, so no subscription is lost.
                do
                {
                    handler1 = handler0;
                    refValue = (IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM>)Delegate.Combine(handler1, value);
                    // CompareExchange returns the value the field held before the call; it equals
                    // handler1 only when the swap took place.
                    handler0 = System.Threading.Interlocked.CompareExchange(ref this.m_refXArgumentChangedHandler, refValue, handler1);
                }
                while (handler0 != handler1);
            }
            // Same retry loop as add, using Delegate.Remove; removing a handler that is not
            // subscribed leaves the list unchanged.
            remove
            {
                IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM> handler0 = this.m_refXArgumentChangedHandler;
                IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM> handler1 = null;
                IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM> refValue;
                do
                {
                    handler1 = handler0;
                    refValue = (IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM>)Delegate.Remove(handler1, value);
                    handler0 = System.Threading.Interlocked.CompareExchange(ref this.m_refXArgumentChangedHandler, refValue, handler1);
                }
                while (handler0 != handler1);
            }
        }

        #endregion

        #region YArgument

        /// <summary>
        /// Defines the backing store for the <see cref="YArgument"/> property.
        /// </summary>
        protected SellaNex.Composer.Common.DesignActionArgumentVM m_refYArgument;

        /// <summary>
        /// Checks whether a requested change of the <see cref="YArgument"/> property differs from the current value.
        /// </summary>
        /// <param name="refOldValue">Old value of the property changed : previous YArgument value</param>
        /// <param name="refRequestedValue">The value that is about to be assigned to the property (<see cref="YArgument"/>)</param>
        /// <returns>True if the property change is approved, False otherwise.</returns>
        protected virtual bool ValidateYArgumentChange(SellaNex.Composer.Common.DesignActionArgumentVM refOldValue, SellaNex.Composer.Common.DesignActionArgumentVM refRequestedValue)
        {
            // Approves a change only when the reference differs; reassigning the same argument
            // instance is rejected.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Notifies clients and events subscribers over an internal change to the <see cref="YArgument"/> property value.
        /// </summary>
        /// <param name="refOldValue">Old value of the property changed : previous YArgument value</param>
        /// <param name="refNewValue">New value of the property changed : new YArgument value</param>
        /// <remarks>You may override this method to react to changes over the <see cref="YArgument"/>
        /// property before the <see cref="PropertyChanged"/> event is fired.</remarks>
        protected virtual void HandleYArgumentChanged(SellaNex.Composer.Common.DesignActionArgumentVM refOldValue, SellaNex.Composer.Common.DesignActionArgumentVM refNewValue)
        {
        }

        /// <summary>
        /// Used internally to raise the event <see cref="YArgumentChanged"/>.
        /// </summary>
        /// <param name="refOldValue">Old value of the property changed : previous YArgument value</param>
        /// <param name="refNewValue">New value of the property changed : new YArgument value</param>
        protected void RaiseYArgumentChanged(SellaNex.Composer.Common.DesignActionArgumentVM refOldValue, SellaNex.Composer.Common.DesignActionArgumentVM refNewValue)
        {
            if (m_refYArgumentChangedHandler != null)
            {
                m_refYArgumentChangedHandler(this, new IFWPropertyChangedEventArgs<SellaNex.Composer.Common.DesignActionArgumentVM>(refOldValue, refNewValue));
            }
        }

        private IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM> m_refYArgumentChangedHandler;
        /// <summary>
        /// Occurs when the <see cref="YArgument"/> property changed value.
        /// </summary>
        public event IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM> YArgumentChanged
        {
            // Adds without a lock: builds a new combined delegate from a snapshot and publishes it
            // only if the field still holds that snapshot, retrying otherwise.
            add
            {
                IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM> handler0 = this.m_refYArgumentChangedHandler;
                IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM> handler1 = null;
                IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM> refValue;

                do
                {
                    handler1 = handler0;
                    refValue = (IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM>)Delegate.Combine(handler1, value);
                    handler0 = System.Threading.Interlocked.CompareExchange(ref this.m_refYArgumentChangedHandler, refValue, handler1);
                }
                while (handler0 != handler1);
            }
            // Same retry loop as add, using Delegate.Remove; removing a handler that is not
            // subscribed leaves the list unchanged.
            remove
            {
                IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM> handler0 = this.m_refYArgumentChangedHandler;
                IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM> handler1 = null;
                IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM> refValue;
                do
                {
                    handler1 = handler0;
                    refValue = (IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignActionArgumentVM>)Delegate.Remove(handler1, value);
                    handler0 = System.Threading.Interlocked.CompareExchange(ref this.m_refYArgumentChangedHandler, refValue, handler1);
                }
                while (handler0 != handler1);
            }
        }

        #endregion

        /// <summary>
        /// The action argument named "X", or null when the action has none or after Dispose.
        /// </summary>
        public SellaNex.Composer.Common.DesignActionArgumentVM XArgument
        {
            get { return m_refXArgument; }
            set
            {
                // Order on change: store the field, run the overridable hook, send
                // PropertyChanged, then raise XArgumentChanged, so the hook and listeners already
                // read the new value.
                var refOldValue = m_refXArgument;
                // Notify only if property changed
                if (refOldValue != value)
                {
                    m_refXArgument = value;
                    this.HandleXArgumentChanged(refOldValue, m_refXArgument);
                    // One PropertyChanged notification for all properties (Framework + Model)
                    NotifyPropertyChanged("XArgument");
                    RaiseXArgumentChanged(refOldValue, m_refXArgument);
                }
            }
        }

        /// <summary>
        /// The action argument named "Y", or null when the action has none or after Dispose.
        /// </summary>
        public SellaNex.Composer.Common.DesignActionArgumentVM YArgument
        {
            get { return m_refYArgument; }
            set
            {
                // Same order as XArgument: store, hook, PropertyChanged, then YArgumentChanged.
                var refOldValue = m_refYArgument;
                // Notify only if property changed
                if (refOldValue != value)
                {
                    m_refYArgument = value;
                    this.HandleYArgumentChanged(refOldValue, m_refYArgument);
                    // One PropertyChanged notification for all properties (Framework + Model)
                    NotifyPropertyChanged("YArgument");
                    RaiseYArgumentChanged(refOldValue, m_refYArgument);
                }
            }
        }

        /// <summary>
        /// refAction must not be null; its Arguments are read straight away.
        /// </summary>
        public ShowAtLocationEditionOverlayInfos(SellaNex.Composer.Common.DesignActionVM refAction)
        {
            // FirstOrDefault gives null when no argument is named "X" and the first match when
            // several share the name.
            XArgument = refAction.Arguments.Where(item => item.Definition.Name == "X").FirstOrDefault();
            YArgument = refAction.Arguments.Where(item => item.Definition.Name == "Y").FirstOrDefault();
        }

        /// <summary>
        /// The base class is disposed first; the arguments are cleared afterwards.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // Setting null goes through the setters, so listeners receive a final change
            // notification to null, unless the argument was already null.
            XArgument = null;
            YArgument = null;
        }
    }
}
