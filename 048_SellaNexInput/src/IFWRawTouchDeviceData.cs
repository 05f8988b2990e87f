using System;
using System.Windows;
using SellaNex.Input.Tag;
using Microsoft.Surface.Presentation.Input;
using TagData = SellaNex.Input.Tag.TagData;

namespace SellaNex.Input
{
    /// <summary>
    /// One raw touch report from a provider plugin, queued by IFWTouchDeviceManager and then turned
    /// into an IFWTouchDevice update.
    /// </summary>
    public class IFWRawTouchDeviceData
    {
				public IFWRawTouchDeviceData()
				{
					// A new report is taken as absolute unless the provider says otherwise. When
					// false, the manager reads Position as a fraction of the virtual screen.
					Absolute = true;
				}
	        // the ID associated to the touch device
        public int Id { get; set; }

        // the event type associated with this data. It can be: TouchDown, TouchMove or TouchUp.
        public TouchDeviceEventType EventType { get; set; }

        // the position of the touch device on the screen.
        // it must be set relatively to the root element of the window to which the touch device
        // is supposed to be currently attached.
        // for instance, to convert a point from the screen into a point relative to the root element of
        // the window of the touch manager object associated to this touch device, use the 
        // following piece of code:
        // myTouchManager.RootElement.PointFromScreen(myscreenpoint);
        public Point Position { get; set; }

				/// <summary>
				/// True: Position is in screen pixels. False: Position is normalized, 0 to 1 on
				/// each axis across the virtual screen.
				/// </summary>
				public Boolean Absolute { get; set; }

        // the dimension of the touch device's area on the screen.
        // for instance, a touch device with only one point has a zero dimention
        // whereas a surface touch device with a square of the surface in contact with the screen
        // has a non null dimension.
        public Size Dimension { get; set; }
    }

    /// <summary>
    /// Raw report that also carries an orientation and tag data.
    /// </summary>
    public class IFWRawSurfaceTouchDeviceData : IFWRawTouchDeviceData
    {
        public IFWRawSurfaceTouchDeviceData()
        {
            // Starts with no tag so that untagged contacts never carry a null TagData.
            TagData = TagData.None;
        }
        //the orientation (in radian) of the contact of the surface touch device with the window
        public double Orientation { get; set; }

        // The information about the tag on which the contact has been made.
        public TagData TagData { get; set ; }
    }
}
