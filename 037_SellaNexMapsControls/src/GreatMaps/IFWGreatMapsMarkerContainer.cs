/*
 * A content presenter that moves itself, through its own TranslateTransform, to the local position
 * of the IFWGreatMapsMarker in its DataContext. The marker is taken from DataContext on load and
 * on every DataContext change, and dropped on unload. While attached, the presenter listens to the
 * marker's PropertyChanged and copies LocalPositionX and LocalPositionY into the transform.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.Maps.Controls.GreatMaps.Markers;
using SellaNex.Maps.ViewModel;
using GMap.NET.WindowsPresentation;
using Microsoft.Maps.MapControl.WPF;

namespace SellaNex.Maps.Controls.GreatMaps
{
    public class IFWGreatMapsMarkerContainer : ContentPresenter
    {
        #region Framework properties

        protected IFWGreatMapsMarker m_refMarker;

        /// <summary>
        /// Unlike the view model properties, this setter raises no notification; it only validates
        /// and attaches.
        /// </summary>
        public IFWGreatMapsMarker Marker
        {
            get { return m_refMarker; }
            set
            {
                IFWGreatMapsMarker refOldValue = m_refMarker;
                if (ValidateMarkerChange(refOldValue, value))
                {
                    m_refMarker = value;
                    HandleMarkerChanged(refOldValue, m_refMarker);
                }
            }
        }

        protected virtual bool ValidateMarkerChange(IFWGreatMapsMarker refOldValue, IFWGreatMapsMarker refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// The old marker is unsubscribed before the new one is subscribed, so at most one marker
        /// is heard at a time. The new marker's position is copied at once. When set to null, the
        /// transform keeps its last offset.
        /// </summary>
        protected virtual void HandleMarkerChanged(IFWGreatMapsMarker refOldValue, IFWGreatMapsMarker refNewValue)
        {
            if (null != refOldValue)
            {
                refOldValue.PropertyChanged -= OnMarkerPropertyChanged;
            }

            if (null != refNewValue)
            {
                refNewValue.PropertyChanged += OnMarkerPropertyChanged;

                m_refTranslateTransform.X = refNewValue.LocalPositionX;
                m_refTranslateTransform.Y = refNewValue.LocalPositionY;
            }
        }

        #endregion Framework properties

        #region Common properties

        protected TranslateTransform m_refTranslateTransform;

        #endregion Common properties

        #region Constructors/Destructor

        /// <summary>
        /// One transform is created and set as RenderTransform; later updates change its X and Y in
        /// place instead of replacing it.
        /// </summary>
        public IFWGreatMapsMarkerContainer()
        {
            DataContextChanged += OnDataContextChanged;
            Unloaded += OnUnloaded;
            Loaded += OnLoaded;

            m_refTranslateTransform = new TranslateTransform();
            RenderTransform = m_refTranslateTransform;
        }

        #endregion Constructors/Destructor

        #region Event handlers

        /// <summary>
        /// Detaching on unload drops the marker's event subscription to this element, so a removed
        /// element isn't kept alive by the marker. A later load or DataContext change attaches a
        /// marker again.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            Marker = null;
        }

        /// <summary>
        /// Reattaches the marker from the current DataContext when the element is loaded again.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            Marker = DataContext as IFWGreatMapsMarker;
        }

        /// <summary>
        /// Applies DataContext changed
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            Marker = args.NewValue as IFWGreatMapsMarker;
        }

        /// <summary>
        /// Applies property changed on model.
        /// </summary>
        private void OnMarkerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (null == m_refTranslateTransform)
            {
                return;
            }

            if (null == Marker)
            {
                return;
            }

            // Property names are matched by literal string, and the two checks are independent;
            // any other property is ignored.
            if ("LocalPositionX" == args.PropertyName)
            {
                m_refTranslateTransform.X = Marker.LocalPositionX;
            }

            if ("LocalPositionY" == args.PropertyName)
            {
                m_refTranslateTransform.Y = Marker.LocalPositionY;
            }
        }

        #endregion Event handlers
    }
}
