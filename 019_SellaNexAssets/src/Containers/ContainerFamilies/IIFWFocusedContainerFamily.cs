using System;

using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Interfaces;


using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.Containers;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows;
namespace SellaNex.Assets.Containers.ContainerFamilies
{
    /// <summary>
    /// A scrolled, indexed container family that can also take focus and step between indexes.
    /// </summary>
    public interface IIFWFocusedContainerFamily : IIFWIndexedContainerFamily, IIFWScrolledContainerFamily
    {
        #region Properties

        /// <summary>
        /// Gets / sets the focus state of the collection
        /// </summary>
        bool IsFocused { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the collection needs to be scrolled into focus
        /// </summary>
        event EventHandler ScrollIntoFocusRequested;

        /// <summary>
        /// Raised when the collection's index needs to be set to the previous index
        /// </summary>
        event IFWTreeEventHandler GoToPreviousRequested;

        /// <summary>
        /// Raised when the collection's index needs to be set to the next index
        /// </summary>
        event IFWTreeEventHandler GoToNextRequested;

        /// <summary>
        /// Raised when IsFocused changes.
        /// </summary>
        event IFWPropertyChangedEventHandler<bool> IsFocusedChanged;

        /// <summary>
        /// These two events pair with IsFocused to mark entering and leaving focus.
        /// </summary>
        event IFWTreeEventHandler MovedIntoFocus;
        event IFWTreeEventHandler MovedOutOfFocus;

        #endregion

        #region Methods

        /// <summary>
        /// Scrolls the collection into focus.
        /// </summary>
        void ScrollIntoFocus();

        /// <summary>
        /// Steps the index back or forward, matching the GoToPreviousRequested and
        /// GoToNextRequested events.
        /// </summary>
        void Previous();
        void Next();

        #endregion
    }
}
