/*
 * Image component for a snapshot, whose title follows the name of its source. Setting
 * SnapshotSourceName validates the change and stores it. It then recomputes Title through
 * GetTitle, notifies bindings and raises a plain event carrying the old and new names.
 */
using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Medias.DomainComponents
{
	[IFWDomainComponentDefinition(Name = "Snapshot", DefaultContractType = typeof(IIFWImageContract))]
	[IFWComposer(DisplayedName = "Snapshot", IsBrowsable=false)]
	public class IFWSnapshotDCVM : IFWImageDCVM
	{
		#region Members

		/// <summary>
		/// Null until set; GetTitle treats null and empty alike.
		/// </summary>
		protected string m_refSnapshotSourceName = null;
		#endregion

		#region Properties

		#region SnapshotSourceName
		/// <summary>
		/// Getter/setter for SnapshotSourceName.
		/// </summary>
		[IFWViewModelInterfaceProperty]
		public string SnapshotSourceName
		{
			get
			{
				return m_refSnapshotSourceName;
			}
			set
			{
				string valOldValue = m_refSnapshotSourceName;
				if (ValidateSnapshotSourceNameChange(valOldValue, value))
				{
					m_refSnapshotSourceName = value;
					// The hook runs before the notifications, so Title is already updated when
					// SnapshotSourceNameChanged handlers run.
					HandleSnapshotSourceNameChanged(valOldValue, m_refSnapshotSourceName);
					NotifyPropertyChanged("SnapshotSourceName");
					RaiseSnapshotSourceNameChanged(valOldValue, m_refSnapshotSourceName);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<string> SnapshotSourceNameChanged;

		protected void RaiseSnapshotSourceNameChanged(string refOldValue, string refNewValue)
		{
			if (SnapshotSourceNameChanged != null)
				SnapshotSourceNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateSnapshotSourceNameChange(string refOldValue, string refRequestedValue)
		{
			// The default rule only rejects an unchanged name; string != compares contents.
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleSnapshotSourceNameChanged(string refOldValue, string refNewValue)
		{
			this.Title = this.GetTitle();
		}
		#endregion 
		#endregion

		#region Constructors
		/// <summary>
		/// Constructeur par défaut
		/// </summary>
		public IFWSnapshotDCVM() : base()
		{

		}

		#endregion

		/// <summary>
		/// Retrieve the default file name without extension
		/// </summary>
		[IFWViewModelInterfaceMethod(Description="Retrieve the default file name without extension")]
		public override string GetTitle()
		{
			// A null or empty source name leaves only the fixed prefix; a name such as Cam1 yields
			// the prefix, a space, then Cam1.
			string valTitle = "Snashot";
			if (!string.IsNullOrEmpty(m_refSnapshotSourceName))
			{
				valTitle += " " + SnapshotSourceName;
			}
			
			return valTitle;
		}
	}
}
