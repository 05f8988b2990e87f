/*
 * Shows the four book cover editors (flat, radius, fill colour and outline colour) only while the
 * Visual "Show book cover" flag is true. This is in addition to the title, tools and controls
 * rules of its base. Initialize subscribes and applies the rule once, changes with a non-null new
 * value reapply it, and Clear unsubscribes after the base cleanup.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Impactors;

namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    public class DefaultDocumentViewEditionImpactor : TitleAndToolsAndControlsPropertiesViewImpactor
    {
        public DesignPropertyVM ShowBookCoverProperty
        {
            get;
            set;
        }


        #region Initialize

        public override void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
        {
            base.Initialize(refComposite, refPropertiesView);

            // Composite is available only because base.Initialize ran first.
            ShowBookCoverProperty = Composite.GetProperty("Visual", "Show book cover");

            if (ShowBookCoverProperty != null)
            {
                ShowBookCoverProperty.ValueChanged += OnShowBookCoverValueChanged;
                UpdateBookCoverStyleDependencies();
            }
        }

        public override void Clear()
        {
            base.Clear();

            if (ShowBookCoverProperty != null)
            {
                ShowBookCoverProperty.ValueChanged -= OnShowBookCoverValueChanged;
                ShowBookCoverProperty = null;
            }
        }

        #endregion

        #region Book cover dependencies

        protected void OnShowBookCoverValueChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            // A null new value leaves the cover editors untouched.
            if (args.NewValue != null)
            {
                UpdateBookCoverStyleDependencies();
            }
        }

        protected void UpdateBookCoverStyleDependencies()
        {
            // Runs only when the property was found during Initialize, and its value must be a
            // boxed bool for this cast to succeed.
            bool bShowBookCover = (bool)ShowBookCoverProperty.CurrentValue;

            // Each cover editor is fetched by name and skipped when missing, so a panel lacking
            // some of them still updates the rest.
            NamedValueViewVM refProperty = PropertiesView.GetPropertyEditor("BookCoverFlat");
            if (refProperty != null)
                refProperty.IsVisible = bShowBookCover;

            refProperty = PropertiesView.GetPropertyEditor("BookCoverRadius");
            if (refProperty != null)
                refProperty.IsVisible = bShowBookCover;

            refProperty = PropertiesView.GetPropertyEditor("BookCoverFillColor");
            if (refProperty != null)
                refProperty.IsVisible = bShowBookCover;

            refProperty = PropertiesView.GetPropertyEditor("BookCoverOutlineColor");
            if (refProperty != null)
                refProperty.IsVisible = bShowBookCover;
        }

        #endregion
    }
}
