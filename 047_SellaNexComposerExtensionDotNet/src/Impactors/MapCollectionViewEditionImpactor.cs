/*
 * Shows the MapsAPIKey and Language editors only while the map provider property is set to Bing.
 * Initialize first lets the base set up, then fetches the property bound to View/MapProvider,
 * subscribes to its ValueChanged event and applies the visibility once. Each later value change
 * reapplies it. Clear unhooks the handler after the base has cleared its own state.
 */
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Impactors;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    public class MapCollectionViewEditionImpactor : ControlsPropertiesViewImpactor
    {
        #region Properties

        public DesignPropertyVM MapProviderProperty { get; set; }

        #endregion

        #region ControlsPropertiesViewImpactor members

        /// <summary>
        /// base.Initialize runs first because Composite, which is read next, comes from the base
        /// class. The property is fetched under the tag "MCVEI_I", and that tag is released once
        /// the handler is attached. If no property is bound to the path, no handler is attached and
        /// the editors keep their current visibility.
        /// </summary>
        public override void Initialize(DesignLocalCompositeVM refComposite,
                                    PropertiesViewVM refPropertiesView)
        {
            base.Initialize(refComposite, refPropertiesView);

            MapProviderProperty = Composite.GetPropertyForBindingPath("View/MapProvider", "MCVEI_I");

            if (MapProviderProperty != null)
            {
                MapProviderProperty.ValueChanged += OnMapProviderPropertyValueChanged;
                MapProviderProperty.RemoveReference("MCVEI_I");

                UpdateMapProviderDependencies();
            }
        }

        public override void Clear()
        {
            base.Clear();

            if (MapProviderProperty != null)
            {
                MapProviderProperty.ValueChanged -= OnMapProviderPropertyValueChanged;
                MapProviderProperty = null;
            }
        }

        #endregion

        #region Eventhandlers

        protected virtual void OnMapProviderPropertyValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdateMapProviderDependencies();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Casts the current value to IFWMapProvider. Only Bing shows the Bing editors; MapQuest or
        /// any other value hides them.
        /// </summary>
        protected void UpdateMapProviderDependencies()
        {
            if (MapProviderProperty != null)
            {
                var mapProvider = (IFWMapProvider)MapProviderProperty.CurrentValue;

                switch (mapProvider)
                {
                    case IFWMapProvider.Bing:
                        ChangeBingMapsPropertiesVisibility(true);
                        break;
                    case IFWMapProvider.MapQuest:
                    default:
                        ChangeBingMapsPropertiesVisibility(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Each editor is looked up by name and skipped if absent, so a view that lacks one of them
        /// still updates the other. The method is virtual so a derived impactor can change which
        /// editors follow the Bing setting.
        /// </summary>
        protected virtual void ChangeBingMapsPropertiesVisibility(bool isVisible)
        {
            var mapsApiKeyProperty = PropertiesView.GetPropertyEditor("MapsAPIKey");
            if (mapsApiKeyProperty != null)
                mapsApiKeyProperty.IsVisible = isVisible;

            var languageProperty = PropertiesView.GetPropertyEditor("Language");
            if (languageProperty != null)
                languageProperty.IsVisible = isVisible;
        }

        #endregion
    }
}
