/*
 * Payload classes for tree events raised by media asset views: volume changes, 3D and 2D viewport
 * requests, viewport changes, page changes and reached playback times. Each class owns a static
 * IFWTreeEvent descriptor and passes it, with the source view model, to the IFWTreeEventArgs base
 * constructor, so building an instance ties it to that event. Values are set once in the
 * constructor and exposed through attributed properties with protected setters. Every event here
 * routes Direct except the page change, which uses Bubbling.
 */
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System;

namespace SellaNex.Assets.Medias.AssetViews.Events
{
    public class IFWVolumeChangedTreeEventArgs : IFWTreeEventArgs
    {
        /// <summary>
        /// Shared descriptor for every volume change; it is a public static field that is not
        /// readonly, so reassigning it changes the event that later instances pass to the base.
        /// </summary>
        public static IFWTreeEvent VOLUME_CHANGED = new IFWTreeEvent("VolumeChanged", IFWRoutingMode.Direct);

        /// <summary>
        /// Both volume properties are browsable in the composer, unlike the request-type arguments
        /// below, whose properties set IsBrowsable to false.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the old value.", DisplayedName = "Old value", Category = " ", IsBrowsable = true)]
        public double OldVolume { get; protected set; }

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the new value.", DisplayedName = "New value", Category = " ", IsBrowsable = true)]
        public double NewVolume { get; protected set; }

        /// <summary>
        /// Stores both values as given, with no range check, so a listener can compare them; for
        /// example, old 0.5 and new 0.8 means the volume rose by 0.3.
        /// </summary>
        public IFWVolumeChangedTreeEventArgs(IFWTreeViewModel refSource, double dOldVolume, double dNewVolume)
            : base(VOLUME_CHANGED, refSource)
        {
            this.OldVolume = dOldVolume;
            this.NewVolume = dNewVolume;
        }
    }

    /// <summary>
    /// Carries an orientation on three axes plus a zoom for a requested 3D viewport change; all
    /// four properties are hidden from the composer browser.
    /// </summary>
    public class IFW3DViewportChangeRequestedTreeEventArgs : IFWTreeEventArgs
    {
        public static IFWTreeEvent VIEWPORT_CHANGE_REQUESTED = new IFWTreeEvent("ViewportChangeRequested", IFWRoutingMode.Direct);

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the x-axis orientation", DisplayedName = "X", Category = " ", IsBrowsable = false)]
        public double X
        {
            get;
            protected set;
        }

        [IFWComposer(Description = "Indicates the y-axis orientation", DisplayedName = "Y", Category = " ", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public double Y
        {
            get;
            protected set;
        }

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the z-axis orientation", DisplayedName = "Z", Category = " ", IsBrowsable = false)]
        public double Z
        {
            get;
            protected set;
        }

        [IFWComposer(Description = "Indicates the zoom", DisplayedName = "Zoom", Category = " ", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public double Zoom
        {
            get;
            protected set;
        }

        /// <summary>
        /// Maps dXOrientation, dYOrientation and dZOrientation to X, Y and Z in that order, and
        /// dZoom to Zoom, without validation.
        /// </summary>
        public IFW3DViewportChangeRequestedTreeEventArgs(IFWTreeViewModel refSource, double dXOrientation, double dYOrientation, double dZOrientation, double dZoom)
            : base(VIEWPORT_CHANGE_REQUESTED, refSource)
        {
            this.X = dXOrientation;
            this.Y = dYOrientation;
            this.Z = dZOrientation;
            this.Zoom = dZoom;
        }
    }

    /// <summary>
    /// Reports the viewport rectangle after a change, given by its top left corner and its size;
    /// all four values are browsable.
    /// </summary>
    public class IFWViewportChangedTreeEventArgs : IFWTreeEventArgs
    {
        public static IFWTreeEvent VIEWPORT_CHANGED = new IFWTreeEvent("ViewportChanged", IFWRoutingMode.Direct);

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the x-axis value for top left corner of viewport", DisplayedName = "X", Category = " ", IsBrowsable = true)]
        public double X
        {
            get;
            protected set;
        }

        [IFWComposer(Description = "Indicates the y-axis value for top left corner of viewport", DisplayedName = "Y", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public double Y
        {
            get;
            protected set;
        }

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the width of viewport", DisplayedName = "Width", Category = " ", IsBrowsable = true)]
        public double Width
        {
            get;
            protected set;
        }

        [IFWComposer(Description = "Indicates the height of viewport", DisplayedName = "Height", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public double Height
        {
            get;
            protected set;
        }

        /// <summary>
        /// Arguments come in the order x, y, width, height; a call such as (src, 10, 20, 300, 200)
        /// describes a rectangle spanning x 10 to 310 and y 20 to 220.
        /// </summary>
        public IFWViewportChangedTreeEventArgs(IFWTreeViewModel refSource, double dX, double dY, double dWidth, double dHeight)
            : base(VIEWPORT_CHANGED, refSource)
        {
            this.X = dX;
            this.Y = dY;
            this.Width = dWidth;
            this.Height = dHeight;
        }
    }

    /// <summary>
    /// Same rectangle layout as IFWViewportChangedTreeEventArgs, but for a requested change, with
    /// its properties hidden from the composer browser.
    /// </summary>
    public class IFWViewportChangeRequestedTreeEventArgs : IFWTreeEventArgs
    {
        public static IFWTreeEvent VIEWPORT_CHANGE_REQUESTED = new IFWTreeEvent("ViewportChangeRequested", IFWRoutingMode.Direct);

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the x-axis value for top left corner of viewport", DisplayedName = "X", Category = " ", IsBrowsable = false)]
        public double X
        {
            get;
            protected set;
        }

        [IFWComposer(Description = "Indicates the y-axis value for top left corner of viewport", DisplayedName = "Y", Category = " ", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public double Y
        {
            get;
            protected set;
        }

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the width of viewport", DisplayedName = "Width", Category = " ", IsBrowsable = false)]
        public double Width
        {
            get;
            protected set;
        }

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the height of viewport", DisplayedName = "Height", Category = " ", IsBrowsable = false)]
        public double Height
        {
            get;
            protected set;
        }

        public IFWViewportChangeRequestedTreeEventArgs(IFWTreeViewModel refSource, double dX, double dY, double dWidth, double dHeight)
            : base(VIEWPORT_CHANGE_REQUESTED, refSource)
        {
            this.X = dX;
            this.Y = dY;
            this.Width = dWidth;
            this.Height = dHeight;
        }
    }

    public class IFWPageChangedTreeEventArgs : IFWTreeEventArgs
    {
        /// <summary>
        /// The only event in this file created with IFWRoutingMode.Bubbling; all the others use
        /// Direct.
        /// </summary>
        public static IFWTreeEvent PAGE_CHANGED = new IFWTreeEvent("PageChanged", IFWRoutingMode.Bubbling);

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the page number.", DisplayedName = "PageNumber", Category = " ", IsBrowsable = true)]
        public int PageNumber { get; protected set; }
        
        /// <summary>
        /// Stores the page number as given; the code places no bound on it, so zero or negative
        /// values pass through.
        /// </summary>
        public IFWPageChangedTreeEventArgs(IFWTreeViewModel refSource, int nPageNumber)
            : base(PAGE_CHANGED, refSource)
        {
            this.PageNumber = nPageNumber;
        }
    }

    public class IFWReachedTimeTreeEventArgs : IFWTreeEventArgs
    {
        public static IFWTreeEvent REACHED_TIME = new IFWTreeEvent("ReachedTime", IFWRoutingMode.Direct);

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the reached time", DisplayedName = "Time", Category = " ", IsBrowsable = true)]
        public TimeSpan Time { get; protected set; }
        
        /// <summary>
        /// Copies the TimeSpan value; because TimeSpan is a struct, later changes to the caller's
        /// variable do not affect Time.
        /// </summary>
        public IFWReachedTimeTreeEventArgs(IFWTreeViewModel refSource, TimeSpan refTime)
            : base(REACHED_TIME, refSource)
        {
            this.Time = refTime;
        }
    }
}
