/*
 * Plain-text component holding one string, which starts as the word Text, and a SaveAsHTML flag,
 * which starts false. Writing Text, directly or through the SetText action, notifies bindings and
 * then raises the bubbling TextChanged tree event. Handlers reach that event through the accessors
 * on TextChanged. Dispose clears the text through the same setter before the base class is
 * disposed.
 */
using System;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System.ComponentModel;
using SellaNex.Common;
using SellaNex.Assets.Medias.Common;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.Medias.DomainComponents
{
	[SellaNex.Assets.Attributes.IFWDomainComponentDefinition(Name = "Text", DefaultContractType = typeof(IIFWTextContract))]
	[SellaNex.Attributes.IFWComposer(DisplayedName = "Simple Text", IsBrowsable = true)]
	public class IFWTextDCVM : IFWDomainComponentVM, IIFWTextContract
	{
		#region Members

		/// <summary>
		/// Non-empty default, unlike the rich-text component, whose text starts as an empty string.
		/// </summary>
		protected string m_refText = "Text";
		protected bool m_refSaveAsHTML = false;
		#endregion

		#region Properties
		
		#region Text
		[IFWComposer(DisplayedName = "Text", IsBrowsable = true, Category = "Text")]
		[IFWViewModelInterfaceProperty]
		public string Text
		{
			get
			{
				return m_refText;
			}
			set
			{
				// Same-value assignments are ignored, so neither notification repeats.
				if (m_refText != value)
				{
					m_refText = value;
					NotifyPropertyChanged("Text");
					RaiseEvent(new IFWTreeEventArgs(IFWTextDCVM.TextChangedTreeEvent, this));
					
				}
			}
		}
		#endregion

		#region SaveAsHTML

		public event EventHandler SaveAsHTMLChangedEvent;

		protected void NotifySaveAsHTML()
		{
			if (SaveAsHTMLChangedEvent != null)
				SaveAsHTMLChangedEvent(this, new EventArgs());
		}

		[IFWComposer(DisplayedName = "Save As HTML", IsBrowsable = false, Category = "Text")]
		[IFWViewModelInterfaceProperty]
		public bool SaveAsHTML
		{
			get
			{
				return m_refSaveAsHTML;
			}
			set
			{
				if (m_refSaveAsHTML != value)
				{
					m_refSaveAsHTML = value;
					NotifySaveAsHTML();
					NotifyPropertyChanged("SaveAsHTML");
				}
			}
		}
		#endregion

		#endregion

		#region Public events

		/// <summary>
		/// A separate static instance from the one in IFWRichTextDCVM, though both carry the name
		/// TextChanged.
		/// </summary>
		public static IFWTreeEvent TextChangedTreeEvent = new IFWTreeEvent("TextChanged", IFWRoutingMode.Bubbling);


		/// <summary>
		/// Evenement raised when the text has changed
		/// </summary>
		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
		[IFWViewModelInterfaceEvent(Description = "Evenement raised when the text has changed")]
		public event IFWTreeEventHandler TextChanged
		{
			add
			{
				AddTreeEventHandler(IFWTextDCVM.TextChangedTreeEvent, value);
			}
			remove
			{
				RemoveTreeEventHandler(IFWTextDCVM.TextChangedTreeEvent, value);
			}
		}

		#endregion

		#region Public methods
		public override void Dispose()
		{
			// Setting through the property raises final change notifications, when the text was
			// non-null, before base disposal.
			Text = null;
			base.Dispose();
		}


		/// <summary>
		/// Change the text.
		/// </summary>
		[IFWViewModelInterfaceMethod(Description = "Change the text.")]
		[IFWComposerAnimatedAction(ImpactedProperties = new string[]{"Text"})]
		[IFWComposer(Category = "Text", SubCategory = " ", Family = " ", DisplayedName = "Set text", Description = "Change the text.", IsBrowsable = true)]
		public void SetText([IFWViewModelInterfaceMethodArgument(Description = "Text")]
		[IFWComposer(DisplayedName = "Text")]
							string value)
		{
			// Routes through the setter so the action triggers the same notifications and tree
			// event as a direct assignment.
			this.Text = value;
		}

		#endregion

		#region IfwIcon

		public virtual IFWIcon Icon
		{
			get { return IFWMediaIcons.Text; }
		}

		#endregion
	}
}
