/*
 * Keeps the title style editors of a properties view visible only while the composite's show-title
 * property is true. Initialize stores the composite and view, subscribes to that property and
 * applies it once; Clear drops them and unsubscribes. Derived impactors call this Initialize first
 * and this Clear first.
 */
using SellaNex.Composer.Common.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common.Impactors
{
	public class TitlePropertiesViewImpactor : IPropertiesViewImpactor
	{
		#region Properties
		public DesignLocalCompositeVM Composite { get; set; }
		public PropertiesViewVM PropertiesView { get; set; }
		
		public DesignPropertyVM ShowTitleProperty { get; set; }
		#endregion Properties

		#region Implementation of IPropertiesViewImpactor
		public virtual void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
		{
			Composite = refComposite;
			PropertiesView = refPropertiesView;
			
			// Show Title is ShowTitle
			ShowTitleProperty = Composite.GetProperty("Visual", "Show title");
			if (ShowTitleProperty != null)
			{
				ShowTitleProperty.ValueChanged += OnShowTitleValueChanged;

				// Update ShowTitle dependencies
				UpdateShowTitleDependencies();
			}
		}
		/// <summary>
		/// After Clear the handler is detached, so later changes no longer reach
		/// UpdateShowTitleDependencies and its read of the now-null PropertiesView.
		/// </summary>
		public virtual void Clear()
		{
			Composite = null;
			PropertiesView = null;
			
			// Show Space Title is ShowTitle
			if (ShowTitleProperty != null)
			{
				ShowTitleProperty.ValueChanged -= OnShowTitleValueChanged;
				ShowTitleProperty = null;
			}
		}
		#endregion Implementation of IPropertiesViewImpactor

		#region EventHandlers
		/// <summary>
		/// A change to a null value is ignored.
		/// </summary>
		protected void OnShowTitleValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
		{
			if (args.NewValue != null)
				UpdateShowTitleDependencies();
		}
		#endregion EventHandlers

		#region Misc
		/// <summary>
		/// All four title editors follow the flag together, and a missing editor is skipped.
		/// CurrentValue must hold a boxed bool, or the cast throws.
		/// </summary>
		protected void UpdateShowTitleDependencies()
		{
			if (ShowTitleProperty != null)
			{
				bool bShowTitle = (bool)ShowTitleProperty.CurrentValue;

				// Title Flat
				var titleFlatEditor = PropertiesView.GetPropertyEditor("TitleFlat");
				if (titleFlatEditor != null)
					titleFlatEditor.IsVisible = bShowTitle;

				// Title Radius
				var titleRadiusEditor = PropertiesView.GetPropertyEditor("TitleRadius");
				if (titleRadiusEditor != null)
					titleRadiusEditor.IsVisible = bShowTitle;

				// Title Fill Color
				var titleFillColorEditor = PropertiesView.GetPropertyEditor("TitleFillColor");
				if (titleFillColorEditor != null)
					titleFillColorEditor.IsVisible = bShowTitle;

				// Title Outline Color
				var titleOutlineColorEditor = PropertiesView.GetPropertyEditor("TitleOutlineColor");
				if (titleOutlineColorEditor != null)
					titleOutlineColorEditor.IsVisible = bShowTitle;
			}
		}
		#endregion Misc
	}
}
