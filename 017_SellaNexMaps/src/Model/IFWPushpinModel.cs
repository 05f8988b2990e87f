/*
 * Holds the data for one pushpin: a position, a label, a description and an image file name. Each
 * property setter first compares the stored value with the incoming one and, only when they
 * differ, stores the new value. It then calls the inherited NotifyPropertyChanged with the
 * property name, and finally raises a typed event carrying both the old and the new value. Callers
 * can therefore listen either to the general notification or to the typed per-property events.
 */
using System;
using ILMaps = SellaNex.Maps.Properties;
using System.ComponentModel;
using SellaNex.Maps.Model.Position;

namespace SellaNex.Maps.Model
{
    /// <summary>
    /// Represents an item_t called "Pushpin" that can be displayed on the map.
    /// </summary>
    public class IFWPushpinModel : IFWLayerItemModel
    {
        #region Attributes

        protected IFWPositionModel m_refPosition;

        /// <summary>
        /// Label and Description start as empty strings, so reading them before any set returns "".
        /// Setting either one to null afterwards counts as a change and fires both notifications.
        /// </summary>
        protected string m_refLabel = "";

        protected string m_refDescription = "";

        /// <summary>
        /// ImageFile and Position have no initializer and start as null.
        /// </summary>
        protected string m_refImageFile;

        #endregion Attributes

        #region Properties

        /// <summary>
        /// (IFWPositionModel, readwrite) 
        /// </summary>
        public IFWPositionModel Position
        {
            get { return this.m_refPosition; }
            set
            {
                // The old value is kept before assignment so that the typed event can report both
                // old and new values.
                IFWPositionModel refOldValue = m_refPosition;
                // When the same value is assigned again, the store is skipped and neither
                // notification fires.
                if (this.m_refPosition != value)
                {
                    this.m_refPosition = value;
                    // The general notification runs before the typed PositionChanged event, so its
                    // listeners already see the new value.
                    this.NotifyPropertyChanged("Position");
                    this.RaisePositionChanged(refOldValue, this.m_refPosition);
                }
            }
        }

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWPositionModel> PositionChanged;

        protected void RaisePositionChanged(IFWPositionModel refOldValue, IFWPositionModel refNewValue)
        {
            // With no subscribers the event is null and nothing is raised; the argument object is
            // created only when someone listens.
            if (this.PositionChanged != null)
                this.PositionChanged( this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<IFWPositionModel>(refOldValue, refNewValue));
        }

        /// <summary>
        /// (string, readwrite) 
        /// </summary>
        public string Label
        {
            get { return this.m_refLabel; }
            set
            {
                String refOldValue = m_refLabel;
                // String != compares content, so assigning "A" when "A" is already stored raises
                // nothing, even if the two are separate instances.
                if (this.m_refLabel != value)
                {
                    this.m_refLabel = value;
                    this.NotifyPropertyChanged("Label");
                    this.RaiseLabelChanged(refOldValue, this.m_refLabel);
                }
            }
        }

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<String> LabelChanged;

        protected void RaiseLabelChanged(String refOldValue, String refNewValue)
        {
            if (this.LabelChanged != null)
                this.LabelChanged( this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        /// (string, readwrite) 
        /// </summary>
        public string Description
        {
            get { return this.m_refDescription; }
            set
            {
                String refOldValue = m_refDescription;
                if (this.m_refDescription != value)
                {
                    this.m_refDescription = value;
                    this.NotifyPropertyChanged("Description");
                    this.RaiseDescriptionChanged(refOldValue, this.m_refDescription);
                }
            }
        }

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<String> DescriptionChanged;

        protected void RaiseDescriptionChanged(String refOldValue, String refNewValue)
        {
            if (this.DescriptionChanged != null)
                this.DescriptionChanged( this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        /// (string, readwrite) 
        /// </summary>
        public string ImageFile
        {
            get { return this.m_refImageFile; }
            set
            {
                String refOldValue = m_refImageFile;
                if (this.m_refImageFile != value)
                {
                    this.m_refImageFile = value;
                    this.NotifyPropertyChanged("ImageFile");
                    this.RaiseImageFileChanged(refOldValue, this.m_refImageFile);
                }
            }
        }

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<String> ImageFileChanged;

        protected void RaiseImageFileChanged(String refOldValue, String refNewValue)
        {
            if (this.ImageFileChanged != null)
                this.ImageFileChanged( this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        #endregion Properties
    }
}
