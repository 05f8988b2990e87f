/*
 * Holds the X and Y offset arguments of a move-by action for its edition overlay, picked from the
 * action's argument list when the object is constructed. Each argument is a change-notifying
 * property: the setter calls an overridable hook, then raises PropertyChanged, then raises its
 * typed changed event. Dispose clears both arguments after the base class has been disposed.
 */
using System;
using System.Linq;

using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common;



namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    public class AnimatedMoveByEditionOverlayInfos : AnimationEditionOverlayInfos
    {
        #region XArgument property

        protected DesignActionArgumentVM m_refXArgument = default(DesignActionArgumentVM);
        public event IFWPropertyChangedEventHandler<DesignActionArgumentVM> XArgumentChanged;
        /// <summary>
        /// The setter does nothing when the same reference is assigned. Otherwise the Handle hook
        /// already sees the new value stored, and the property-change notification and
        /// XArgumentChanged follow in that order. YArgument below works the same way.
        /// </summary>
        public DesignActionArgumentVM XArgument { get { return m_refXArgument; } set { if (m_refXArgument != value) { DesignActionArgumentVM p_refOldValue = m_refXArgument; m_refXArgument = value; HandleXArgumentChanged(p_refOldValue, m_refXArgument); NotifyPropertyChanged("XArgument"); RaiseXArgumentChanged(p_refOldValue, m_refXArgument); } } }
        protected void RaiseXArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue) { if (XArgumentChanged != null) XArgumentChanged(this, new IFWPropertyChangedEventArgs<DesignActionArgumentVM>(refOldValue, refNewValue)); }
        protected virtual bool ValidateXArgumentChange(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refRequestedValue) { return refOldValue != refRequestedValue; }
        protected virtual void HandleXArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue) { }

        #endregion

        #region YArgument property

        protected DesignActionArgumentVM m_refYArgument = default(DesignActionArgumentVM);
        public event IFWPropertyChangedEventHandler<DesignActionArgumentVM> YArgumentChanged;
        public DesignActionArgumentVM YArgument { get { return m_refYArgument; } set { if (m_refYArgument != value) { DesignActionArgumentVM p_refOldValue = m_refYArgument; m_refYArgument = value; HandleYArgumentChanged(p_refOldValue, m_refYArgument); NotifyPropertyChanged("YArgument"); RaiseYArgumentChanged(p_refOldValue, m_refYArgument); } } }
        protected void RaiseYArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue) { if (YArgumentChanged != null) YArgumentChanged(this, new IFWPropertyChangedEventArgs<DesignActionArgumentVM>(refOldValue, refNewValue)); }
        protected virtual bool ValidateYArgumentChange(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refRequestedValue) { return refOldValue != refRequestedValue; }
        protected virtual void HandleYArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue) { }

        #endregion


        #region Constructor

        public AnimatedMoveByEditionOverlayInfos(DesignActionVM refAction) :
            base()
        {
            // Matches by exact definition name. When no argument has that name, FirstOrDefault
            // leaves the property null, and no change is raised because it was already null. A
            // null refAction throws when Arguments is read.
            XArgument = refAction.Arguments.Where(item => item.Definition.Name == "X offset").FirstOrDefault();
            YArgument = refAction.Arguments.Where(item => item.Definition.Name == "Y offset").FirstOrDefault();
        }

        #endregion
        
        #region IFWDisposableObject and IDisposable implementation

        public override void Dispose()
        {
            base.Dispose();

            // Assigning null goes through the normal setter, so XArgumentChanged and
            // YArgumentChanged listeners are told of the release with null as the new value.
            this.XArgument = null;
            this.YArgument = null;
        }

        #endregion
    }
}
