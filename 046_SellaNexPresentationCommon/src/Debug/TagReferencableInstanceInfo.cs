/*
 * Holds what is known about one tracked disposable object for the debug reference view: its type
 * name, namespace, reference count, creation time, hash code, text form and a list of reference
 * tags. Each setter raises a change notification only when the new value differs, so bound views
 * refresh only on real changes. The constructor fills every field from the object once. After
 * that, the listener keeps ReferencesCount and ReferenceTags current as references come and go,
 * and TraceInfos flattens the tags into semicolon-separated lines.
 */
using System;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Presentation.Common.Debug
{
	/// <summary>
	/// Stores informations about a referencable object.
	/// </summary>
	public class TagReferencableInstanceInfo : IFWTreeViewModel, IReferencableInstanceInfo
	{
		#region Fields.

		/// <summary>
		/// Starts as an empty string while the other string fields start as null; the constructor
		/// assigns all of them.
		/// </summary>
		protected string m_refClassName = "";
		protected IDisposable m_refDisposableObject;
		protected string m_refNamespace;
        protected int m_refReferencesCount;
        protected string m_refCreationTime;
        protected string m_refHashCode;
        protected string m_refDescription;

		#endregion Fields.


		#region Properties.

		/// <summary>
		/// Gets/sets the instance.
		/// </summary>
		public IDisposable DisposableObject
		{
			get { return m_refDisposableObject; }
			set
			{
				if (m_refDisposableObject != value)
				{
					m_refDisposableObject = value;
					NotifyPropertyChanged("DisposableObject");
				}
			}
		}

		/// <summary>
		/// Gets/sets the class name.
		/// </summary>
		public string ClassName
		{
			get { return m_refClassName; }
			set
			{
				if (m_refClassName != value)
				{
					m_refClassName = value;
					NotifyPropertyChanged("ClassName");
				}
			}
		}

		/// <summary>
		/// Gets/sets the namespace.
		/// </summary>
		public string Namespace
		{
			get { return m_refNamespace; }
			set
			{
				if (m_refNamespace != value)
				{
					m_refNamespace = value;
					NotifyPropertyChanged("Namespace");
				}
			}
		}

		/// <summary>
		/// Gets/sets the references count.
		/// </summary>
		public int ReferencesCount
		{
			get { return m_refReferencesCount; }
			set
			{
				if (m_refReferencesCount != value)
				{
					m_refReferencesCount = value;
					NotifyPropertyChanged("ReferencesCount");
				}
			}
		}

		public string CreationTime
		{
			get { return m_refCreationTime; }
			set
			{
				if (m_refCreationTime != value)
				{
					m_refCreationTime = value;
					NotifyPropertyChanged("CreationTime");
				}
			}
		}

        public string HashCode
        {
            get { return m_refHashCode; }
            set
            {
                if (m_refHashCode != value)
                {
                    m_refHashCode = value;
                    NotifyPropertyChanged("HashCode");
                }
            }
        }

        public string Description
        {
            get { return m_refDescription; }
            set
            {
                if (m_refDescription != value)
                {
                    m_refDescription = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }


        /// <summary>
        /// Holds one entry per reference added with that tag, so a tag used by two references
        /// appears twice; the listener removes one entry for each released reference.
        /// </summary>
        protected IFWObservableCollectionEx<string> m_refReferenceTags = new IFWObservableCollectionEx<string>();
        public IFWObservableCollectionEx<string> ReferenceTags
		{
			get { return m_refReferenceTags; }
			set
			{
				if (m_refReferenceTags != value)
				{
					m_refReferenceTags = value;
					NotifyPropertyChanged("ReferenceTags");
				}
			}
		}

		#endregion Properties.


		#region Methods.

		/// <summary>
		/// Creates the informations for the given object.
		/// </summary>
		public TagReferencableInstanceInfo(IFWDisposableObject refDisposableObject)
		{
			// CreationTime is the clock time when this info was built, which is when the listener
			// first saw a reference to the object, not when the object itself was constructed.
			Type refType = refDisposableObject.GetType();
			
			DisposableObject = refDisposableObject;
			ClassName = refType.Name;
			Namespace = refType.Namespace;
			// A starting value only; the listener overwrites it from the object on every add or
			// remove event.
			ReferencesCount = refDisposableObject.ReferencesCount;
            CreationTime = DateTime.Now.ToLongTimeString();
		    HashCode = refDisposableObject.GetHashCode().ToString();
		    Description = refDisposableObject.ToString();
		}

		/// <summary>
		/// Emits one line per tag, and only the first line carries the header columns. For example,
		/// ClassName "Foo", CreationTime "12:00:00", count 2 and tags "A", "B" give
		/// "Foo;12:00:00;2;A\n;;;B\n". An info with no tags gives an empty string.
		/// </summary>
		public string TraceInfos()
		{
			string strTraceInfos = "";
			string strHeader = ClassName + ";" + CreationTime + ";" + ReferencesCount + ";";
			foreach (string strReferenceTag in ReferenceTags)
			{
				strTraceInfos = strTraceInfos + strHeader + strReferenceTag + "\n";
				strHeader = ";;;";
			}
			return strTraceInfos;
		}

		#endregion Methods.
	}
}
