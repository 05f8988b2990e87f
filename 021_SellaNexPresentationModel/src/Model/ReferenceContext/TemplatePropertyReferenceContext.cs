using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Templates.Asset;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
	#region TemplatePropertyReferenceContext
	/// <summary>
	/// This class represents the template property ReferenceContext.
	/// </summary>
	public class TemplatePropertyReferenceContext : ReferenceContext
	{
	#region Automatic property 'Template'
		/// <summary>
		/// This property is the template in the following AssetModel
		/// </summary>
		protected AssetTemplateModel m_refTemplate;

		/// <summary>
		/// Setting the same reference again does nothing; only a different instance runs the hook,
		/// the PropertyChanged notification and TemplateChanged, in that order.
		/// </summary>
		public AssetTemplateModel Template
		{
			get
			{
				return m_refTemplate;
			}

			set
			{
				AssetTemplateModel refOldValue = m_refTemplate;

				if (refOldValue != value)
				{
					m_refTemplate = value;
					// The hook runs before any listener hears of the change, so an override sees
					// the new field value while outside observers have not reacted yet.
					HandleTemplateChanged(refOldValue, m_refTemplate);
					NotifyPropertyChanged("Template");
					RaiseTemplateChanged(refOldValue, m_refTemplate);
				}
			}
		}
		#endregion

		#region Event 'TemplateChanged'
		public event IFWPropertyChangedEventHandler<AssetTemplateModel> TemplateChanged;

		/// <summary>
		/// Old and new values are passed so handlers can detach from the previous template and
		/// attach to the new one.
		/// </summary>
		protected void RaiseTemplateChanged(AssetTemplateModel refOldValue, AssetTemplateModel refNewValue)
		{
			if (TemplateChanged != null)
			{
				TemplateChanged(this, new IFWPropertyChangedEventArgs<AssetTemplateModel>(refOldValue, refNewValue));
			}
		}
		#endregion

	#region Automatic property 'PropertyPath'
		/// <summary>
		/// This property is the path to a property
		/// </summary>
		protected string m_refPropertyPath;

		/// <summary>
		/// Strings compare by value here, so assigning an equal path held in a different string
		/// instance raises no notifications.
		/// </summary>
		public string PropertyPath
		{
			get
			{
				return m_refPropertyPath;
			}

			set
			{
				string refOldValue = m_refPropertyPath;

				if (refOldValue != value)
				{
					m_refPropertyPath = value;
					HandlePropertyPathChanged(refOldValue, m_refPropertyPath);
					NotifyPropertyChanged("PropertyPath");
					RaisePropertyPathChanged(refOldValue, m_refPropertyPath);
				}
			}
		}
		#endregion

		#region Event 'PropertyPathChanged'
		/// <summary>
		/// Events triggered when the property 'PropertyPath changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<string> PropertyPathChanged;

		/// <summary>
		/// Triggers the event 'PropertyPath changed'. This method can be overriden if you want.
		/// </summary>
		/// <param name="refOldValue">The old value of the property 'PropertyPath'.</param>
		/// <param name="refNewValue">The new value of the property 'PropertyPath'.</param>
		protected void RaisePropertyPathChanged(string refOldValue, string refNewValue)
		{
			if (PropertyPathChanged != null)
			{
				PropertyPathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}
		#endregion

	#region Constructor
		/// <summary>
		/// Build a new instance of the <see cref="TemplatePropertyReferenceContext"/> class.
		/// </summary>
		public TemplatePropertyReferenceContext(AssetTemplateModel refAssetTemplateModel, string strPropertyPath)
		{
			// Construction goes through the setters, so overridden hooks run from the base
			// constructor before any subclass constructor body has run.
			Template = refAssetTemplateModel;
			PropertyPath = strPropertyPath;
		}
		#endregion

		#region Handled methods

		protected virtual void HandleTemplateChanged(AssetTemplateModel refOldValue, AssetTemplateModel refNewValue)
		{
		}

		protected virtual void HandlePropertyPathChanged(string refOldValue, string refNewValue)
		{
		}
		#endregion

		/// <summary>
		/// The properties are cleared before base disposal so listeners get a final change to null
		/// while the object is still intact; if already null, nothing is raised.
		/// </summary>
		public override void Dispose()
		{
			Template = null;
			PropertyPath = null;
			base.Dispose();
		}
	}
	#endregion
}
