using SellaNex.Maps.Model.Position;
using SellaNex.MVVM;
using SellaNex.MVVM.ViewModel;
using System;

namespace SellaNex.Maps.ViewModel
{
    /// <summary>
    /// Pushpin view-model contract. Label, ImageFile and IsLabelDisplayed changes are announced
    /// through the events below.
    /// </summary>
    public interface IIFWPushpinVM : IIFWLayerItemVM
    {

        /// <summary>
        /// Model is the underlying pushpin data. ImageFile is exposed here as a Uri, whereas the
        /// model stores it as a string.
        /// </summary>
        SellaNex.Maps.Model.IFWPushpinModel Model { get; set; }

        #region Properties

        /// <summary>
        /// Gets or sets whether the label is displayed or not
        /// </summary>
        bool IsLabelDisplayed { get; set; }

        /// <summary>
        /// Gets the pushpin unique identifier
        /// </summary>
        string GUID { get; set; }

        /// <summary>
        /// Gets or sets the pushpin label
        /// </summary>
        string Label { get; set; }

        /// <summary>
        /// Gets or sets the pushpin description text
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets or sets the pushpin image file
        /// </summary>
        Uri ImageFile { get; set; }
        #endregion

        #region Events

        event IFWPropertyChangedEventHandler<bool> IsLabelDisplayedChanged;

        event IFWPropertyChangedEventHandler<string> LabelChanged;

        event IFWPropertyChangedEventHandler<Uri> ImageFileChanged;

        #endregion
    }

    /// <summary>
    /// Adds a strongly typed position; T must be a reference type implementing IIFWPositionVM.
    /// </summary>
    public interface IIFWPushpinVM<T> : IIFWPushpinVM where T : class, IIFWPositionVM
    {

        #region Properties

        /// <summary>
        /// Gets or sets the pushpin position
        /// </summary>
        T Position { get; set; }
        #endregion

        #region Events

        event IFWPropertyChangedEventHandler<T> PositionChanged;

        #endregion
    }
}
