/*
 * Shows the "EnableSceneNavigationDataTracking" editor only while the composite's "Domain"/"Track
 * data" flag is true. Initialize stores the composite and panel, subscribes to the flag and
 * applies its current value. Clear releases both references and detaches the handler. Initialize
 * and Clear are virtual, so subclasses can add their own dependencies.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.MVVM.ViewModel;
using System;

namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    public class DesignEnterpriseAnalyticsActivityDCVMEditionImpactor : IPropertiesViewImpactor
    {
        #region Properties

        public DesignLocalCompositeVM Composite
        {
            get;
            set;
        }

        public PropertiesViewVM PropertiesView
        {
            get;
            set;
        }

        /// <summary>
        /// This is null when the composite has no "Track data" property; in that case nothing is
        /// subscribed and the update does nothing.
        /// </summary>
        public DesignPropertyVM AreLogEnabledProperty
        {
            get;
            set;
        }

        #endregion

        #region IPropertiesViewImpactor Members

        public virtual void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
        {
            this.Composite = refComposite;
            this.PropertiesView = refPropertiesView;

            // -------------- COMMON LOGIC --------------
            #region Track data property (Bool)
            this.AreLogEnabledProperty = Composite.GetProperty("Domain", "Track data");
            if (null != AreLogEnabledProperty)
            {
                this.AreLogEnabledProperty.ValueChanged += OnAreLogEnabledValueChanged;
                UpdateAreLogEnabledDependencies();
            }
            #endregion
        }
        public virtual void Clear()
        {
            this.Composite = null;
            this.PropertiesView = null;

            if (null != AreLogEnabledProperty)
            {
                this.AreLogEnabledProperty.ValueChanged -= OnAreLogEnabledValueChanged;
                this.AreLogEnabledProperty = null;
            }
        }
        #endregion


        #region Private Methods

        protected void OnAreLogEnabledValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            // A null new value leaves the editor's visibility unchanged.
            if (null != args.NewValue)
            {
                UpdateAreLogEnabledDependencies();
            }
        }

        protected void UpdateAreLogEnabledDependencies()
        {
            if (this.AreLogEnabledProperty != null)
            {
                // Convert.ToBoolean, unlike a cast, also accepts strings such as "True" or "false"
                // and numbers (non-zero gives true), and it turns a null value into false. A
                // string that is neither form throws a FormatException.
                bool visible = Convert.ToBoolean(AreLogEnabledProperty.CurrentValue);
                NamedValueViewVM EnableSceneNavigationDataTrackingView = this.PropertiesView.GetPropertyEditor("EnableSceneNavigationDataTracking");
                if (EnableSceneNavigationDataTrackingView != null)
                {
                    EnableSceneNavigationDataTrackingView.IsVisible = visible;
                }
            }
        }
        #endregion
    }
}
