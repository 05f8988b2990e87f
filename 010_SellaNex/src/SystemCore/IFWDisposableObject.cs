using System;
using System.Xml.Serialization;
using SellaNex.Attributes;
using SellaNex.Interfaces;

namespace SellaNex.SystemCore
{
    /// <summary>
    /// Defines an IIFWDisposable 
    /// </summary>
    public class IFWDisposableObject : IIFWDisposable
    {
        #region Events

        /// <summary>
        /// Occurs when [reference added].
        /// </summary>
        public static event EventHandler<IFWDisposableReferencingEventArgs> ReferenceAdded;

        /// <summary>
        /// Occurs when [reference removed].
        /// </summary>
        public static event EventHandler<IFWDisposableReferencingEventArgs> ReferenceRemoved;

        /// <summary>
        /// Occurs when [reference added on disposed item].
        /// </summary>
        public static event EventHandler<IFWDisposableReferencingEventArgs> ReferenceAddedOnDisposedItem;

        /// <summary>
        /// Occurs when [reference removed from non referenced item].
        /// </summary>
        public static event EventHandler<IFWDisposableReferencingEventArgs> ReferenceRemovedFromNonReferencedItem;

        /// <summary>
        /// Occurs when [disposed].
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// Raise Disposed to the subscribers
        /// </summary>
        protected void RaiseDisposed()
        {
            // Handlers receive null event arguments.
            if (Disposed != null)
            {
                Disposed(this, null);
            }
        }
        #endregion

        #region Private members

        /// <summary>
        /// the next unique id to affect  
        /// </summary>
        private static long s_nNextDisposableId = 0;

        #endregion

        #region Attributes
        
        /// <summary>
        /// Unique id giving this instance a distinct reference
        /// </summary>
        protected Int64 m_nObjectUniqueId;

        /// <summary>
        /// the number of handles using this object
        /// </summary>
        protected int m_nReferencesCount;

        /// <summary>
        /// has this object been disposed
        /// </summary>
        protected bool m_bHasBeenDisposed;

        #endregion Attributes

        #region Properties

        #region ObjectUniqueId
        /// <summary>
        /// Gets the unique id of the instance
        /// </summary>
        /// <value>
        /// The unique id of the instance
        /// </value>
        [IstarSync(skip = true)]
        [System.ComponentModel.Browsable(false)]
        [XmlIgnore]
        public virtual long ObjectUniqueId
        {
            get { return m_nObjectUniqueId; }
            protected set { m_nObjectUniqueId = value; }
        }

        #endregion ObjectUniqueId

        #region ReferencesCount

        /// <summary>
        /// Gets the references count which tells how many handles are currently using this instance
        /// </summary>
        /// <value>
        /// The references count.
        /// </value>
        [IstarSync(skip = true)]
        [System.ComponentModel.Browsable(false)]
        [XmlIgnore]
        public virtual int ReferencesCount
        {
            get { return m_nReferencesCount; }
            protected set { m_nReferencesCount = value; }
        }

        #endregion ReferencesCount

        #region HasBeenDisposed

        /// <summary>
        /// Gets a value indicating whether this instance has been disposed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has been disposed; otherwise, <c>false</c>.
        /// </value>
        [IstarSync(skip = true)]
        [System.ComponentModel.Browsable(false)]
        [XmlIgnore]
        public virtual bool HasBeenDisposed
        {
            get { return m_bHasBeenDisposed; }
            protected set { m_bHasBeenDisposed = value; }
        }

        #endregion HasBeenDisposed

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWDisposableObject"/> class.
        /// </summary>
        public IFWDisposableObject()
        {
            // initialize
            ObjectUniqueId = s_nNextDisposableId++;
        }

        #endregion Constructors

        #region Public members

        /// <summary>
        /// Adds a new reference to this instance
        /// </summary>
        /// <param name="strReferenceTag">any string that can be used to track the references</param>
        public virtual void AddReference(string strReferenceTag = null)
        {
            // Referencing a disposed object throws, unless something subscribes to
            // ReferenceAddedOnDisposedItem. In that case only the event is raised and the count
            // stays unchanged.
            if (HasBeenDisposed)
            {
                if (ReferenceAddedOnDisposedItem != null)
                {
                    ReferenceAddedOnDisposedItem(this, new IFWDisposableReferencingEventArgs(strReferenceTag, this));
                }
                else
                {
                    throw new IFWReferencableAlreadyDisposedException(this);
                }
            }
            else
            {
                // Goes through the virtual setter so overrides can react to the count change.
                ++ReferencesCount;
                if (ReferenceAdded != null)
                {
                    ReferenceAdded(this, new IFWDisposableReferencingEventArgs(strReferenceTag, this));
                }
            }
        }

        /// <summary>
        /// Removes a reference to this instance
        /// </summary>
        /// <param name="strReferenceTag">any string that can be used to track the references</param>
        /// <exception cref="System.Exception">This instance is still referenced ! When using the reference features, do not call Dispose directly !</exception>
        /// <exception cref="System.Exception">The instance has already been disposed !</exception>
        public virtual void RemoveReference(string strReferenceTag = null)
        {
            // The decrement happens before the check, so an unmatched removal leaves the count
            // below zero. Only the event is raised and no exception is thrown.
            --ReferencesCount;
            if (ReferencesCount < 0)
            {
                if (ReferenceRemovedFromNonReferencedItem != null)
                {
                    ReferenceRemovedFromNonReferencedItem(this, new IFWDisposableReferencingEventArgs(strReferenceTag, this));
                }
                return;
            }
            if (ReferenceRemoved != null)
            {
                ReferenceRemoved(this, new IFWDisposableReferencingEventArgs(strReferenceTag, this));
            }

            // Releasing the last reference disposes the object, and that Dispose call passes
            // because the count is now zero.
            if (ReferencesCount == 0)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <exception cref="System.Exception">This instance is still referenced ! When using the reference features, do not call Dispose directly !</exception>
        /// <exception cref="System.Exception">The instance has already been disposed !</exception>
        public virtual void Dispose()
        {
            // check that no one is referencing this object
            if (ReferencesCount > 0)
            {
                // An object that still holds references must be released with RemoveReference;
                // Dispose is only valid once the count is zero or less.
                throw new Exception("This instance is still referenced ! When using the reference features, do not call Dispose directly !");
            }

            // check that it was not already disposed
            if (HasBeenDisposed)
            {
                // A second Dispose throws, including one reached through RemoveReference after a
                // direct Dispose.
                throw new Exception("The instance has already been disposed !");
            }

            // don't do it twice
            HasBeenDisposed = true;

            // The flag is set before raising, so handlers already see HasBeenDisposed as true, and
            // a Dispose call from a handler throws.
            RaiseDisposed();

            // Subscribers are dropped after the single notification, so they are not kept alive by
            // this object.
            Disposed = null;
        }

        #endregion Public members
    }
}
