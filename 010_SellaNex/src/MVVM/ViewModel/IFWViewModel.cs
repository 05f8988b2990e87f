using System;
using System.ComponentModel;
using System.Xml.Serialization;
using SellaNex.Attributes;
using SellaNex.MVVM.Contracts;
using SellaNex.SystemCore;

namespace SellaNex.MVVM.ViewModel
{
    /// <summary>
    /// IFWViewModel
    /// </summary>
    public class IFWViewModel : IFWDisposableObject, IIFWViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the references count which tells how many handles are currently using this instance
        /// </summary>
        /// <value>
        /// The references count.
        /// </value>
        [IstarSync(skip = true)]
        [XmlIgnore]
        public override int ReferencesCount
        {
            get
            {
                return base.ReferencesCount;
            }
            protected set
            {
                // The backing field is read before the base setter runs, so a notification goes
                // out only when the count really changes. AddReference and RemoveReference
                // therefore notify once per change.
                int refToNotify = m_nReferencesCount;
                base.ReferencesCount = value;
                if (refToNotify != m_nReferencesCount)
                {
                    NotifyPropertyChanged("ReferencesCount");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has been disposed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has been disposed; otherwise, <c>false</c>.
        /// </value>
        [IstarSync(skip = true)]
        [XmlIgnore]
        public override bool HasBeenDisposed
        {
            get
            {
                return base.HasBeenDisposed;
            }
            protected set
            {
                // Same pattern as the reference count. Because Dispose sets the flag before
                // raising Disposed, this notification reaches PropertyChanged subscribers before
                // the Disposed event.
                bool old = m_bHasBeenDisposed;
                base.HasBeenDisposed = value;
                if (old != m_bHasBeenDisposed)
                {
                    NotifyPropertyChanged("HasBeenDisposed");
                }
            }
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify the PropertyChanged subscribers for a change
        /// </summary>
        /// <param name="info">name of the property that has changed</param>
        protected void NotifyPropertyChanged(String info)
        {
            // PropertyChanged subscribers are not cleared by Dispose, only Disposed subscribers
            // are, so notifications can still reach them afterwards.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion INotifyPropertyChanged
    }
}
