/*
 * Holds a component's editable HTML text, a flag for saving it as HTML and a font list for the
 * editor. It reports changes both to bindings and to the component tree. Writing Text notifies
 * bindings first, then raises the bubbling TextChanged tree event that the event accessors
 * register against. Two protected helpers split leading opening tags and trailing closing tags off
 * an HTML string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.DomainComponents;
using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Medias.Common;
using SellaNex.Common;
using SellaNex.SystemCore.Reflection;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Medias.DomainComponents
{
	[SellaNex.Attributes.IFWComposer(DisplayedName = "RichText", IsBrowsable = true)]
	[SellaNex.Assets.Attributes.IFWDomainComponentDefinition(Name = "RichText", DefaultContractType = typeof(IIFWRichTextContract))]
	public class IFWRichTextDCVM : IFWDomainComponentVM, IIFWRichTextContract
	{
		#region Members

		/// <summary>
		/// Starts as an empty string rather than null; Dispose later sets it to null through the
		/// setter.
		/// </summary>
		protected string m_refText = "";
		protected bool m_refSaveAsHTML = true;
		protected string m_refFontFamiliesList = "";

		#endregion

		#region Properties

		#region Text
		[IFWComposer(DisplayedName = "HTML Text", IsBrowsable = true, Category = "Text")]
		[IFWViewModelInterfaceProperty]
		public string Text
		{
			get
			{
				return m_refText;
			}
			set
			{
				// Assigning an equal string does nothing, so one value never fires the
				// notifications twice; string != compares contents.
				if (m_refText != value)
				{
					m_refText = value;
					NotifyPropertyChanged("Text");
					RaiseEvent(new IFWTreeEventArgs(IFWRichTextDCVM.TextChangedTreeEvent, this));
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

		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Save As HTML", IsBrowsable = false, Category = "Text")]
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
					// The plain SaveAsHTMLChangedEvent fires before the property-change
					// notification, so its handlers run first.
					NotifySaveAsHTML();
					NotifyPropertyChanged("SaveAsHTML");
				}
			}
		}
		#endregion

		#region FontFamiliesList
		/// <summary>
		/// Liste de polices à afficher pour l'édition de texte
		/// </summary>
		[IFWComposer(DisplayedName = "Font list", IsBrowsable = true, Category = "Text",SubCategory = "Text Style")]
		[IFWViewModelInterfaceProperty]
		public string FontFamiliesList
		{
			get { return m_refFontFamiliesList; }
			set
			{
				if (m_refFontFamiliesList != value)
				{
					m_refFontFamiliesList = value;

					NotifyPropertyChanged("FontFamiliesList");
				}
			}
		}
		#endregion


		#endregion

		#region Public events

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
				AddTreeEventHandler(IFWRichTextDCVM.TextChangedTreeEvent, value);
			}
			remove
			{
				RemoveTreeEventHandler(IFWRichTextDCVM.TextChangedTreeEvent, value);
			}
		}

		#endregion

		#region Public methods
		public override void Dispose()
		{
			// Going through the setter means subscribers get a last change notification and tree
			// event, when text was set, before the base class disposes.
			Text = null;
			base.Dispose();
		}
		#endregion

		#region IfwIcon

		public virtual IFWIcon Icon
		{
			get { return IFWMediaIcons.Text; }
		}

		#endregion

		#region Protected

		/// <summary>
		/// Fonctions qui permettent de recuperer les balises avec leurs attributs
		/// sous la forme <div rel="rule" features="superpixel:true;coinsDecoupes:false" class="insertLinkable recordable hasRecords"> 
		/// </summary>
		/// <param name="strHtmlContent"></param>
		/// <returns></returns>
		protected string[] GetStartTags(string strHtmlContent)
		{
			List<string> valTagList = new List<string>();
			// Loops only while the remainder begins with '<'; empty input returns no tags.
			// Example: "<p><b>Hi</b></p>" yields "<p>" and "<b>", then stops at "Hi</b></p>".
			while (strHtmlContent.IndexOf('<') == 0)
			{
				int p = strHtmlContent.IndexOf('>');
				if (p == -1)
					break;

				valTagList.Add(strHtmlContent.Substring(0, p + 1));
				// Trimming removes whitespace between tags so the next tag again sits at index 0.
				strHtmlContent = strHtmlContent.Substring(p + 1).Trim();
			}
			return valTagList.ToArray();
		}

		protected string[] GetEndTags(string strHtmlContent)
		{
			List<string> valTagList = new List<string>();
			// Collects closing tags from the end inward; null or empty input returns an empty
			// array. Example: "<p><b>Hi</b></p>" yields "</p>" then "</b>", outermost first,
			// stopping at "Hi".
			while (!string.IsNullOrEmpty(strHtmlContent) && strHtmlContent.LastIndexOf('>') == strHtmlContent.Length - 1)
			{
				int nIndex = strHtmlContent.LastIndexOf("</");
				// A trailing '>' with no "</" before it, such as a lone "<p>", ends the scan.
				if (nIndex == -1)
					break;

				valTagList.Add(strHtmlContent.Substring(nIndex, strHtmlContent.Length - nIndex));
				strHtmlContent = strHtmlContent.Substring(0, nIndex).Trim();
			}
			return valTagList.ToArray();
		}

		#endregion
	}
}
