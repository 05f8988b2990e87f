/*
 * Shows the MinZoom and MaxZoom editors only while the composite's "Visual"/"Allow zoom" flag is
 * true, on top of the title, tools and controls handling inherited from the base impactor.
 * Initialize subscribes to the flag and applies its current value, and Clear detaches the handler
 * and drops the reference.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Impactors;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    public class DefaultObject3DViewEditionImpactor : TitleAndToolsAndControlsPropertiesViewImpactor
    {
        public DesignPropertyVM AllowZoomProperty
        {
            get;
            set;
        }

        public override void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
        {
            base.Initialize(refComposite, refPropertiesView);

            this.AllowZoomProperty = Composite.GetProperty("Visual", "Allow zoom");
            if (null != AllowZoomProperty)
            {
                this.AllowZoomProperty.ValueChanged += OnAllowZoomValueChanged;
                UpdateAllowZoomDependencies();
            }
        }

        public override void Clear()
        {
            base.Clear();

            if (null != this.AllowZoomProperty)
            {
                this.AllowZoomProperty.ValueChanged -= OnAllowZoomValueChanged;
                this.AllowZoomProperty = null;
            }
        }

        #region Private Methods
        protected void OnAllowZoomValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            // A null new value leaves both editors as they were.
            if (null != args.NewValue)
            {
                UpdateAllowZoomDependencies();
            }
        }

        protected void UpdateAllowZoomDependencies()
        {
            // There is no null check here. Within this class, the method is reached from
            // Initialize after the property was found, and from a handler that Clear removes. The
            // cast requires the value to be a boolean.
            bool visible = (bool)this.AllowZoomProperty.CurrentValue;

            NamedValueViewVM MinZoomView = this.PropertiesView.GetPropertyEditor("MinZoom");
            if (MinZoomView != null)
            {
                MinZoomView.IsVisible = visible;
            }
            NamedValueViewVM MaxZoomView = this.PropertiesView.GetPropertyEditor("MaxZoom");
            if (MaxZoomView != null)
            {
                MaxZoomView.IsVisible = visible;
            }
        }
        #endregion
    }
}
