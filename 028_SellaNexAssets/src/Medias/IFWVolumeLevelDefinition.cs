/*
 * Describes one volume band as a view model: a lower and an upper volume plus an image URI. Each
 * setter raises a property-change notification only when the value actually differs.
 */
using System;

using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Medias
{
    public class IFWVolumeLevelDefinition : IFWViewModel
    {
        #region Fields

        protected double m_refMinVolume = 0.0;
        protected double m_refMaxVolume = 0.0;
        protected Uri m_refImageUri;

        #endregion //Fields

        #region Properties

        public double MinVolume
        {
            get { return m_refMinVolume; }
            set
            {
                // Equality goes through IFWMathHelper.Equal rather than ==, and a value it reports
                // as equal raises no notification.
                if (IFWMathHelper.Equal(m_refMinVolume, value) == false)
                {
                    m_refMinVolume = value;
                    NotifyPropertyChanged("MinVolume");
                }
            }
        }

        public double MaxVolume
        {
            get { return m_refMaxVolume; }
            set
            {
                if (IFWMathHelper.Equal(m_refMaxVolume, value) == false)
                {
                    m_refMaxVolume = value;
                    NotifyPropertyChanged("MaxVolume");
                }
            }
        }

        public Uri ImageUri
        {
            get { return m_refImageUri; }
            set
            {
                // Uri's != compares by value, so assigning an equal but separate Uri instance
                // raises no notification.
                if (m_refImageUri != value)
                {
                    m_refImageUri = value;
                    NotifyPropertyChanged("ImageUri");
                }
            }
        }
        #endregion //Properties
    }
}
