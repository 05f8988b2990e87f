/*
 * Resolves a bracketed step such as "[2]" against a dictionary, a collection or an
 * IIFWDataSourceContract. During the base constructor Key is still null, so the first read yields
 * null. Setting Key here then triggers HandleKeyChanged, which performs the real read. Collection
 * and data-source notifications each re-read the whole value.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;
using SellaNex.Assets.Bindings.BindingCells;
using SellaNex.Assets.Visuals;

using System.Collections.Specialized;

using SellaNex.Assets.Contracts;
using SellaNex.Assets.Contracts.EventArgs;

using SellaNex.Interfaces;

#endregion

namespace SellaNex.Assets.Bindings.BindingCells 
{
	public class IFWArrayPropertyBindingCell : IFWAbstractPropertyBindingCell
	{
		#region Constructor

		public IFWArrayPropertyBindingCell(
			object refSourceObject,
			string strSourcePropertyName,
			List<string> lstFollowingPropertyPath)
			: base(
				refSourceObject,
				strSourcePropertyName,
				lstFollowingPropertyPath)
		{
			// The first and last characters are dropped whatever they are, and then spaces are
			// trimmed. Example: "[ 2 ]" becomes Substring(1, 3) = " 2 ", then "2". Key is
			// therefore a string when set here.
			Key = m_strSourcePropertyName.Substring(1, m_strSourcePropertyName.Length - 2).Trim();
		}
		
		#endregion
		
		#region Members
		
		protected object m_refKey;
		public object Key
		{
			get
			{ return m_refKey; }
			set
			{
				object refOldValue = m_refKey;
				
				// Reference comparison, so a new string with the same text still re-reads the
				// value.
				if (m_refKey != value)
				{
					m_refKey = value;
					HandleKeyChanged(refOldValue, m_refKey);
				}
			}
		}
		
		#endregion
		
		#region Protected members
		
		protected void OnSourceObjectCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateCellValue();
		}

		protected void OnSourceObjectDataReset(IFWTreeViewModel refSource, IFWDataResetEventArgs refArgs)
		{
			UpdateCellValue();
		}

		protected void OnSourceObjectDataRemoved(IFWTreeViewModel refSource, IFWDataRemovedEventArgs refArgs)
		{
			UpdateCellValue();
		}

		protected void OnSourceObjectDataAdded(IFWTreeViewModel refSource, IFWDataAddedEventArgs refArgs)
		{
			UpdateCellValue();
		}
		
		protected virtual void HandleKeyChanged(object refOldValue, object refNewValue)
		{
			UpdateCellValue();
		}

		protected override void BindToSourceChanges()
		{
			if (m_refSourceObject is INotifyCollectionChanged)
			{
				(m_refSourceObject as INotifyCollectionChanged).CollectionChanged += OnSourceObjectCollectionChanged;
			}
			if (m_refSourceObject is IIFWDataSourceContract)
			{
				(m_refSourceObject as IIFWDataSourceContract).DataAdded += OnSourceObjectDataAdded;
				(m_refSourceObject as IIFWDataSourceContract).DataRemoved += OnSourceObjectDataRemoved;
				(m_refSourceObject as IIFWDataSourceContract).DataReset += OnSourceObjectDataReset;
			}
		}
		
		protected override void UnbindFromSourceChanges()
		{
			if (m_refSourceObject is INotifyCollectionChanged)
			{
				(m_refSourceObject as INotifyCollectionChanged).CollectionChanged -= OnSourceObjectCollectionChanged;
			}
			if (m_refSourceObject is IIFWDataSourceContract)
			{
				(m_refSourceObject as IIFWDataSourceContract).DataAdded -= OnSourceObjectDataAdded;
				(m_refSourceObject as IIFWDataSourceContract).DataRemoved -= OnSourceObjectDataRemoved;
				(m_refSourceObject as IIFWDataSourceContract).DataReset -= OnSourceObjectDataReset;
			}
		}
		
		protected override void UpdateCellValue()
		{
			bool bSuccess = false;
			
			if (Key != null)
			{
				// The dictionary test comes first, so a dictionary that is also an ICollection is
				// looked up by key, never by position.
				if (m_refSourceObject is IDictionary)
				{
					if ((m_refSourceObject as IDictionary).Contains(Key))
					{
						bSuccess = true;
						CellValue = (m_refSourceObject as IDictionary)[Key];
					}
				}
				else if (m_refSourceObject is ICollection)
				{
					int nCount = (m_refSourceObject as ICollection).Count;
					
					if (nCount > 0)
					{
						bool bIsIndex = false;
						int nIndex = 0;
						
						if (Key is int || Key is long)
						{
							bIsIndex = true;
							nIndex = Convert.ToInt32(Key);
						}
						else if (Key is string)
						{
							// A string key that is not a number, such as "name", leaves bIsIndex
							// false, and the value becomes null.
							bIsIndex = int.TryParse(Key as string, out nIndex);
						}
						
						if (bIsIndex && nIndex < nCount)
						{
							IEnumerator enumerator = (m_refSourceObject as ICollection).GetEnumerator();
							

							// we can't use something like (m_refSourceObject as ICollection)[nIndex] as the value corresponding to the index.
							// that's why we have to move the enumerator through the collection (e.g. collection["3"]).
							enumerator.Reset();
							// Steps nIndex + 1 times so Current lands on position nIndex. Example:
							// Key "2" on a five-item collection moves three times and yields the
							// third item.
							for (; nIndex >= 0; --nIndex)
							{
								enumerator.MoveNext();
							}
							
							CellValue = enumerator.Current;
							bSuccess = true;
						}
					}
				}
				else if (m_refSourceObject is IIFWDataSourceContract)
				{
					IIFWDataSourceContract refSourceContract = m_refSourceObject as IIFWDataSourceContract;
					
					// The source exposes a window of Count items starting at StartIndex.
					long lngCount = refSourceContract.Count;
					long lngFirstItem = refSourceContract.StartIndex;
					
					if ( lngCount!= 0)
					{
						bool bIsIndex = false;
						int nIndex = 0;
						
						if (Key is int || Key is long)
						{
							bIsIndex = true;
							nIndex = Convert.ToInt32(Key);
						}
						else if (Key is string)
						{
							bIsIndex = int.TryParse(Key as string, out nIndex);
						}
						
						if (bIsIndex)
						{
							// Example: with StartIndex 10 and Count 5, Key "12" converts to 2 and
							// is accepted, while Key "9" converts to -1 and is rejected, giving
							// null.
							long lngIndexConverted = nIndex - lngFirstItem; //(if nIndex < lngFirstItem, then lngIndexConverted < 0)
							if (lngIndexConverted >= 0 && lngIndexConverted < lngCount)
							{
								// GetData receives the unconverted index; the converted one is
								// only used for the range check.
								List<IIFWContract> lstResult = refSourceContract.GetData(nIndex, 1);
								if (lstResult != null && lstResult.Count > 0)
								{
									CellValue = lstResult[0];
								}
								
								// Success is recorded even when GetData returns nothing, so
								// CellValue then keeps its previous value instead of being
								// cleared.
								bSuccess = true;
							}
						}
					}
				}
			}
			
			// Any case not matched above, including a null Key or an empty source, clears the
			// value.
			if (!bSuccess)
			{
				CellValue = null;
			}
		}
		
		#endregion
	}
}
