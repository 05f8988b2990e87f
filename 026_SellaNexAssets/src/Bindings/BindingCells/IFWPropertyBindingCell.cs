/*
 * Reads one named member of the source. It tries an IIFWDynamicType dynamic property first, then
 * an IIFWDynamicContract dynamic property, then a public property found by reflection, and falls
 * back to null. Change notifications from INotifyPropertyChanged and from both dynamic interfaces
 * trigger a re-read only when they concern this name.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.ComponentModel;

using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.Bindings.BindingCells;
using SellaNex.Assets.Visuals;
using SellaNex.Dynamic;
using SellaNex.Assets.Patterns.Dynamics;
using SellaNex.Events;

#endregion

namespace SellaNex.Assets.Bindings.BindingCells 
{
	public class IFWPropertyBindingCell : IFWAbstractPropertyBindingCell
	{
		#region Constructor
		
		public IFWPropertyBindingCell(
			object refSourceObject,
			string strSourcePropertyName,
			List<string> lstFollowingPropertyPath)
			: base(
				refSourceObject,
				strSourcePropertyName,
				lstFollowingPropertyPath)
		{
		}
		
		#endregion
		
		#region Protected members
		
		protected void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Exact, case-sensitive match, unlike the dynamic handlers below, which compare
			// lowercased names. For those, "Title" and "title" match.
			if (e.PropertyName == m_strSourcePropertyName)
			{
				UpdateCellValue();
			}
		}
		
		protected void OnSourceDynamicPropertyAddedOrRemoved(object sender, IFWGenericEventArgs<IFWDynamicPropertyInfo> e)
		{
			// Reacts to both addition and removal; after a removal, UpdateCellValue falls through
			// to the next kind of lookup.
			if (e.Param.Name.ToLowerInvariant() == m_strSourcePropertyName.ToLowerInvariant())
			{
				UpdateCellValue();
			}
		}

		protected void OnSourceDynamicPropertyValueChanged(object sender, IFWGenericEventArgs<string> e)
		{
			if (m_strSourcePropertyName != null && e.Param.ToLowerInvariant() == m_strSourcePropertyName.ToLowerInvariant())
			{
				UpdateCellValue();
			}
		}

		[Obsolete]
		protected void OnDynamicContractSourceDynamicPropertyAddedRemovedOrChanged(object sender, IFWGenericEventArgs<string> e)
		{
			if (e.Param.ToLowerInvariant() == m_strSourcePropertyName.ToLowerInvariant())
			{
				UpdateCellValue();
			}
		}

		/// <summary>
		/// A source implementing several of these interfaces is subscribed through each of them.
		/// </summary>
		protected override void BindToSourceChanges()
		{
			if (m_refSourceObject is INotifyPropertyChanged)
			{
				(m_refSourceObject as INotifyPropertyChanged).PropertyChanged += OnSourcePropertyChanged;
			}

			if (m_refSourceObject is IIFWDynamicType)
			{
				(m_refSourceObject as IIFWDynamicType).DynamicPropertyAdded += OnSourceDynamicPropertyAddedOrRemoved;
				(m_refSourceObject as IIFWDynamicType).DynamicPropertyRemoved += OnSourceDynamicPropertyAddedOrRemoved;
				(m_refSourceObject as IIFWDynamicType).DynamicPropertyValueChanged += OnSourceDynamicPropertyValueChanged;
			}

			if (m_refSourceObject is IIFWDynamicContract)
			{
				(m_refSourceObject as IIFWDynamicContract).DynamicPropertyAdded += OnDynamicContractSourceDynamicPropertyAddedRemovedOrChanged;
				(m_refSourceObject as IIFWDynamicContract).DynamicPropertyRemoved += OnDynamicContractSourceDynamicPropertyAddedRemovedOrChanged;
				(m_refSourceObject as IIFWDynamicContract).DynamicPropertyValueChanged += OnDynamicContractSourceDynamicPropertyAddedRemovedOrChanged;
			}
		}
		
		/// <summary>
		/// Detaches the same handlers. The base Dispose calls this before clearing
		/// m_refSourceObject, so the source is still reachable here.
		/// </summary>
		protected override void UnbindFromSourceChanges()
		{
			if (m_refSourceObject is INotifyPropertyChanged)
			{
				(m_refSourceObject as INotifyPropertyChanged).PropertyChanged -= OnSourcePropertyChanged;
			}

			if (m_refSourceObject is IIFWDynamicType)
			{
				(m_refSourceObject as IIFWDynamicType).DynamicPropertyAdded -= OnSourceDynamicPropertyAddedOrRemoved;
				(m_refSourceObject as IIFWDynamicType).DynamicPropertyRemoved -= OnSourceDynamicPropertyAddedOrRemoved;
				(m_refSourceObject as IIFWDynamicType).DynamicPropertyValueChanged -= OnSourceDynamicPropertyValueChanged;
			}

			if (m_refSourceObject is IIFWDynamicContract)
			{
				(m_refSourceObject as IIFWDynamicContract).DynamicPropertyAdded -= OnDynamicContractSourceDynamicPropertyAddedRemovedOrChanged;
				(m_refSourceObject as IIFWDynamicContract).DynamicPropertyRemoved -= OnDynamicContractSourceDynamicPropertyAddedRemovedOrChanged;
				(m_refSourceObject as IIFWDynamicContract).DynamicPropertyValueChanged -= OnDynamicContractSourceDynamicPropertyAddedRemovedOrChanged;
			}
		}
		
		protected override void UpdateCellValue()
		{
			IIFWDynamicType refAsDynamicType = m_refSourceObject as IIFWDynamicType;
			// A dynamic property shadows a reflected property of the same name. A failed
			// GetDynamicPropertyValue yields null rather than the reflected value.
			if (refAsDynamicType != null && refAsDynamicType.HasDynamicProperty(m_strSourcePropertyName))
			{
				object refValue = null;
				if (refAsDynamicType.GetDynamicPropertyValue(m_strSourcePropertyName, out refValue))
				{
					CellValue = refValue;
				}
				else
				{
					CellValue = null;
				}
			}
			else if ((m_refSourceObject as IIFWDynamicContract) != null && (m_refSourceObject as IIFWDynamicContract).HasDynamicProperty(m_strSourcePropertyName))
			{
				object objValue = null;
				(m_refSourceObject as IIFWDynamicContract).GetDynamicPropertyValue(m_strSourcePropertyName, out objValue);
				CellValue = objValue;
			}
			else
			{
				// A name with no matching public property gives null instead of throwing.
				var prop = m_refSourceObject.GetType().GetProperty(m_strSourcePropertyName);

				if (prop != null)
				{
					CellValue = IFWReflection.GetValueOfProperty(m_refSourceObject, m_strSourcePropertyName);
				}
				else
				{
					CellValue = null;
				}
			}
		}
		#endregion
	}
}
