/*
 * Represents a named visual in a mashup tree whose only possible child is the composite held by
 * its base class. Name, ParentNode and OriginalAbsolutePath each change through a setter that asks
 * a virtual validator, stores the value, runs a virtual hook, sends the generic property
 * notification and then raises a typed event with old and new values. The full constructor records
 * the full path of the clone that the processing context maps the source visual to. Replacing the
 * composite rewires the composite's ParentNode to point back at this node.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.XmlModel.Interfaces;

namespace SellaNex.Presentation.Model.MashUp
{
	public class MashupVisualModel : MashupCompositeModel, SellaNex.Presentation.Model.Interfaces.IPresentationModelNode, INamedModel
	{
		public string Name
		{
			get
			{
				return m_refName;
			}

			set
			{
				var refOldValue = m_refName;
				// The default validator rejects a value equal to the current one (string
				// equality), so reassigning the same name raises nothing.
				if (ValidateNameChange(refOldValue, value))
				{
					m_refName = value;

					// The hook runs after the field is stored but before listeners hear of the
					// change, so an override already sees the new value in place.
					HandleNameChanged(refOldValue, m_refName);

					NotifyPropertyChanged("Name");
					RaiseNameChanged(refOldValue, m_refName);
				}
			}
		}

		protected string m_refName = null;

		public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string> NameChanged;

		protected void RaiseNameChanged(string refOldValue, string refNewValue)
		{
			if (NameChanged != null)
			{
				NameChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Call on set property, return true to validate the property change
		/// </summary>
		/// <param name="refOldValue">Old value</param>
		/// <param name="refRequestedValue">Requested value</param>
		/// <returns>Return true to validate the change</returns>

		protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue)
		{
			// Overrides can tighten this rule; returning false silently drops the assignment.
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Call after change (when ValidateNameChange return true)
		/// </summary>
		/// <param name="refOldValue">Old value</param>
		/// <param name="refNewValue">New value</param>

		protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
		{
		}

		public SellaNex.Presentation.Model.Interfaces.IPresentationModelNode ParentNode
		{
			get
			{
				return m_refParentNode;
			}

			set
			{
				SellaNex.Presentation.Model.Interfaces.IPresentationModelNode refOldValue = m_refParentNode;
				// The operands are interface-typed, so the default check compares references: a
				// different node object with the same content still counts as a change.
				if (ValidateParentNodeChange(refOldValue, value))
				{
					m_refParentNode = value;

					HandleParentNodeChanged(refOldValue, m_refParentNode);

					NotifyPropertyChanged("ParentNode");
					RaiseParentNodeChanged(refOldValue, m_refParentNode);
				}
			}
		}

		protected SellaNex.Presentation.Model.Interfaces.IPresentationModelNode m_refParentNode = null;

		public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Interfaces.IPresentationModelNode> ParentNodeChanged;

		protected void RaiseParentNodeChanged(SellaNex.Presentation.Model.Interfaces.IPresentationModelNode refOldValue, SellaNex.Presentation.Model.Interfaces.IPresentationModelNode refNewValue)
		{
			if (ParentNodeChanged != null)
			{
				ParentNodeChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<SellaNex.Presentation.Model.Interfaces.IPresentationModelNode>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Call on set property, return true to validate the property change
		/// </summary>
		/// <param name="refOldValue">Old value</param>
		/// <param name="refRequestedValue">Requested value</param>
		/// <returns>Return true to validate the change</returns>

		protected virtual bool ValidateParentNodeChange(SellaNex.Presentation.Model.Interfaces.IPresentationModelNode refOldValue, SellaNex.Presentation.Model.Interfaces.IPresentationModelNode refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Call after change (when ValidateParentNodeChange return true)
		/// </summary>
		/// <param name="refOldValue">Old value</param>
		/// <param name="refNewValue">New value</param>

		protected virtual void HandleParentNodeChanged(SellaNex.Presentation.Model.Interfaces.IPresentationModelNode refOldValue, SellaNex.Presentation.Model.Interfaces.IPresentationModelNode refNewValue)
		{
		}

		public string OriginalAbsolutePath
		{
			get
			{
				return m_refOriginalAbsolutePath;
			}

			set
			{
				var refOldValue = m_refOriginalAbsolutePath;
				if (ValidateOriginalAbsolutePathChange(refOldValue, value))
				{
					m_refOriginalAbsolutePath = value;

					HandleOriginalAbsolutePathChanged(refOldValue, m_refOriginalAbsolutePath);

					NotifyPropertyChanged("OriginalAbsolutePath");
					RaiseOriginalAbsolutePathChanged(refOldValue, m_refOriginalAbsolutePath);
				}
			}
		}

		protected string m_refOriginalAbsolutePath = null;

		public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string> OriginalAbsolutePathChanged;

		protected void RaiseOriginalAbsolutePathChanged(string refOldValue, string refNewValue)
		{
			if (OriginalAbsolutePathChanged != null)
			{
				OriginalAbsolutePathChanged(this, new SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Call on set property, return true to validate the property change
		/// </summary>
		/// <param name="refOldValue">Old value</param>
		/// <param name="refRequestedValue">Requested value</param>
		/// <returns>Return true to validate the change</returns>

		protected virtual bool ValidateOriginalAbsolutePathChange(string refOldValue, string refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		public MashupVisualModel()
		{
			// The field already starts null, and the default validator rejects an unchanged value,
			// so this assignment raises no notification or event.
			ParentNode = null;
		}

		public MashupVisualModel(string strName, MashupBuilderProcessingContext refContext, VisualModel refVisualModel)
			: base(refVisualModel)
		{
			ParentNode = null;
			// A null strName matches the initial null and is skipped under the default validator,
			// which leaves Name null with no event.
			Name = strName;
			// The stored path comes from the clone that the context maps refVisualModel to, not
			// from refVisualModel itself.
			VisualModel lRefMashedVisual = refContext.GetMashupModelForClone(refVisualModel) as VisualModel;
			OriginalAbsolutePath = lRefMashedVisual.GetFullPath();
		}

		/// <summary>
		/// Call after change (when ValidateOriginalAbsolutePathChange return true)
		/// </summary>
		/// <param name="refOldValue">Old value</param>
		/// <param name="refNewValue">New value</param>

		protected virtual void HandleOriginalAbsolutePathChanged(string refOldValue, string refNewValue)
		{
		}

		protected override void HandleCompositeChanged(Common.CompositeModel refOldValue, Common.CompositeModel refNewValue)
		{
			// The base handling runs before the parent links are rewired.
			base.HandleCompositeChanged(refOldValue, refNewValue);
			if (refOldValue != null)
			{
				// Detaches the replaced composite so it no longer names this node as its parent.
				refOldValue.ParentNode = null;
			}
			if (refNewValue != null)
			{
				// Makes the new composite report this node as its parent, matching GetChild, which
				// returns it as the only child.
				refNewValue.ParentNode = this;
			}
		}

		#region Composite Methods

		public int GetChildrenCount()
		{
			// There is at most one child: the composite, if present.
			return Composite == null ? 0 : 1;
		}

		public IPresentationModelNode GetChild(int nIndex)
		{
			IPresentationModelNode refChildModel = null;

			// Any index other than 0, including a negative one, yields null rather than an
			// exception; for example, GetChild(1) returns null even when a composite exists.
			if ((Composite != null) && (nIndex == 0))
			{
				refChildModel = Composite;
			}

			return refChildModel;
		}

		public IPresentationModelNode GetChild(string strName)
		{
			IPresentationModelNode refChildModel = null;

			if (Composite != null)
			{
				// Only the single composite's name is compared, with no deeper search, so a name
				// belonging to a grandchild returns null.
				if (Composite.Name == strName)
				{
					refChildModel = Composite;
				}
			}

			return refChildModel;
		}
		#endregion

		public string GetFullPath()
		{
			// Returns just this node's name, not a path joined with its ancestors, even when
			// ParentNode is set; for example, a visual named Header yields Header.
			return Name;
		}

		#region Methods

		public IPresentationModelNode GetRootNode()
		{
			// This node is always treated as the root, regardless of ParentNode.
			return this;
		}

		#endregion
	}
}
