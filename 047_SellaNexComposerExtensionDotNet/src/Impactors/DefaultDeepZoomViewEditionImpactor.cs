/*
 * Ties the visibility of the MinZoom and MaxZoom editors to the Visual "Allow zoom" flag, on top
 * of the title rules of its base. Initialize subscribes to the flag and applies it once. Changes
 * carrying a non-null new value reapply it, and Clear unsubscribes after the base cleanup.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Impactors;

namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    public class DefaultDeepZoomViewEditionImpactor : TitlePropertiesViewImpactor
    {       
        public DesignPropertyVM AllowZoomProperty
        {
            get;
            set;
        }

        #region Initialize

        public override void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
        {
            base.Initialize(refComposite, refPropertiesView);

            AllowZoomProperty = Composite.GetProperty("Visual", "Allow zoom");

            if (AllowZoomProperty != null)
            {
                AllowZoomProperty.ValueChanged += OnAllowZoomValueChanged;
                UpdateAllowZoomDependencies();
            }
        }

        public override void Clear()
        {
            base.Clear();

            if (AllowZoomProperty != null)
            {
                AllowZoomProperty.ValueChanged -= OnAllowZoomValueChanged;
                AllowZoomProperty = null;
            }
        }

        #endregion

        #region Allow zoom dependencies

        protected void OnAllowZoomValueChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            // Null new values are ignored, so both zoom editors keep their last visibility.
            if (args.NewValue != null)
            {
                UpdateAllowZoomDependencies();
            }
        }

        protected void UpdateAllowZoomDependencies()
        {
            // There is no null guard on the property here, because this runs only after Initialize
            // found it. Its value must be a boxed bool or the cast throws.
            bool bAllowZoom = (bool)AllowZoomProperty.CurrentValue;

            // Each zoom editor is looked up by name and skipped if the panel lacks it.
            NamedValueViewVM refProperty = PropertiesView.GetPropertyEditor("MinZoom");
            if (refProperty != null)
                refProperty.IsVisible = bAllowZoom;

            refProperty = PropertiesView.GetPropertyEditor("MaxZoom");
            if (refProperty != null)
                refProperty.IsVisible = bAllowZoom;
        }

        #endregion

    }
}
