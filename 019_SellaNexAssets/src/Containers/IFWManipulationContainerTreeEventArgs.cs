/*
 * Event arguments for tree events about a manipulated container. They carry the container's X, Y
 * and Orientation after the manipulation, alongside the routed event and view model that the base
 * class receives. Two shared event descriptors, one for the start of a manipulation and one for
 * the manipulation itself, are both created with direct routing and broadcast dispatching. The
 * constructor sets the three values once, and their protected setters leave any later change to
 * subclasses.
 */
using System.Windows;
using SellaNex.Assets.Composites;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Containers
{
    /// <summary>
    /// X, Y and Orientation each carry the view-model interface and composer attributes, so they
    /// appear as browsable properties under a blank category.
    /// </summary>
    public class IFWManipulationContainerTreeEventArgs : IFWTreeEventArgs
    {
        //============================================================
        // Fields
        //============================================================

        /// <summary>
        /// Paremeter indicating a dispatchable tree event
        /// Dispatching : *Broadcasting
        /// </summary>
        public static IFWTreeEvent MANIPULATED = new IFWDispatchableTreeEvent("Manipulated", IFWRoutingMode.Direct, IFWDispatchingModes.Broadcasting);

        /// <summary>
        /// Built like MANIPULATED, with only the event name differing; being static, each
        /// descriptor is one instance shared by every set of these args.
        /// </summary>
        public static IFWTreeEvent MANIPULATION_STARTED = new IFWDispatchableTreeEvent("ManipulationStarted", IFWRoutingMode.Direct, IFWDispatchingModes.Broadcasting);

        //============================================================
        // Properties
        //============================================================

        #region Properties

        /// <summary>
        /// X coordinate after the manipulation has been done
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "X", DisplayedName = "X", Category = " ", IsBrowsable =true)]
        public double X { get; protected set; }

        /// <summary>
        /// Y coordinate after the manipulation has been done
        /// </summary>
        [IFWComposerAttribute(Description = "Y", DisplayedName = "Y", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public double Y { get; protected set; }

        /// <summary>
        /// Orientation after the manipulation has been done
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Orientation", DisplayedName = "Orientation", Category = " ", IsBrowsable = true)]
        public double Orientation { get; protected set; }

        #endregion

        //============================================================
        // Constructeur
        //============================================================

        #region Constructeur

        public IFWManipulationContainerTreeEventArgs(IFWTreeEvent refRoutedEvent, IFWTreeViewModel refViewModel, double x, double y, double orientation)
           : base(refRoutedEvent, refViewModel)
        {
            // The values are stored as given, with no range check on the coordinates and no
            // normalising of the orientation.
            this.X = x;

            this.Y = y;

            this.Orientation = orientation;
        }

        #endregion
    }
}
