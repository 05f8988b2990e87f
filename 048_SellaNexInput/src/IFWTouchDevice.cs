/*
 * Turns raw touch samples into WPF touch input: each instance is one custom TouchDevice.
 * UpdateData overwrites its position, contact size, orientation and tag, then activates it and
 * reports down, move or up according to the sample's event type. GetTouchPoint builds the
 * TouchPoint WPF asks for from that stored state, mapped into the requested element's coordinates
 * when possible, and GetOrientation maps the stored angle the same way. A down must come before
 * move or up; otherwise those are only logged.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using SellaNex.Input.Tag;

using Microsoft.Surface.Presentation.Input;
using TagData = SellaNex.Input.Tag.TagData;

namespace SellaNex.Input
{
    public class IFWTouchDevice : TouchDevice
    {
        /// <summary>
        /// The root element is the coordinate space the stored position is expressed in.
        /// </summary>
        public IFWTouchDevice(int nTouchDeviceID, UIElement refRootElement)
            : base(nTouchDeviceID)
        {
            this.m_refRootElement = refRootElement;
        }

        // Called by the IFWTouchDeviceManager in order to update the touch device
        public void UpdateData(IFWRawTouchDeviceData refRawTouchDeviceData, Window refWindow)
        {
            // Reference comparison; the manager passes its own root element cast to Window, so
            // these usually match, and otherwise the given window becomes the new coordinate root.
            if (this.m_refRootElement != refWindow)
            {
                Console.WriteLine("IFWTouchDevice warning: the same TouchDevice ID has been used on two different windows");
                m_refRootElement = refWindow;
            }
            m_ptPosition = refRawTouchDeviceData.Position;

            m_sizeDimension = refRawTouchDeviceData.Dimension;

            // Only surface samples carry orientation and tag; for plain samples those fields keep
            // whatever values they held before.
            if (refRawTouchDeviceData is IFWRawSurfaceTouchDeviceData)
            {
                var data = refRawTouchDeviceData as IFWRawSurfaceTouchDeviceData;
                if (data != null)
                {
                    // For example, a raw value of π/2 is stored as 90.
                    m_dOrientation = data.Orientation * 180 / Math.PI; // conversion of radians into degrees
                    m_refTagData = data.TagData;
                }
            }
            // now forward to the parent class data depending on refRawTouchDeviceData.EventType value
            if (refRawTouchDeviceData.EventType == TouchDeviceEventType.TouchDown)
            {
                m_eCurrentTouchAction = TouchAction.Down;
                // Activate needs an active source, so the window's presentation source is set
                // first.
                SetActiveSource(PresentationSource.FromVisual(refWindow));
                // A repeated down for an already active id skips activation and just reports
                // another down.
                if (!IsActive)
                {
                    try
                    {
                        Activate();
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Error TouchDevice " + this.Id + " was already active when activated");
                    }
                }
                ReportDown();
            }
            else if (refRawTouchDeviceData.EventType == TouchDeviceEventType.TouchMove)
            {
                // Move and up are reported only after a down has activated the device; otherwise
                // the sample is logged and dropped, although its position was already stored
                // above.
                if (IsActive == true)
                {
                    m_eCurrentTouchAction = TouchAction.Move;
                    ReportMove();
                }
                else
                {
                    Console.WriteLine("Error TouchDevice " + this.Id + " is not active and thus can not report a TouchMove event");
                }

            }
            else if (refRawTouchDeviceData.EventType == TouchDeviceEventType.TouchUp)
            {
                if (IsActive == true)
                {
                    m_eCurrentTouchAction = TouchAction.Up;
                    // Up is reported while the device is still active, then it is deactivated.
                    ReportUp();
                    try
                    {
                        Deactivate();
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Error TouchDevice " + this.Id + " was already unactive when deactivated");
                    }
                }
                else
                {
                    Console.WriteLine("Error TouchDevice " + this.Id + " is not active and thus can not report a TouchUp event");
                }
            }
        }

        /// <summary>
        /// Returns at most the current point, since no history of positions is kept; an exception
        /// from GetTouchPoint is logged and yields an empty collection.
        /// </summary>
        public override TouchPointCollection GetIntermediateTouchPoints(IInputElement relativeTo)
        {
            // the object being returned by this function
            TouchPointCollection collection = new TouchPointCollection();
            try
            {

                // firstly try to retrieve the touch point which is supposed to correctly
                // take the relativeTo into account

                TouchPoint point = null;
                {
                    point = this.GetTouchPoint(relativeTo); // this function may throw a invalidoperationexception
                }

                if (point != null)
                {
                    collection.Add(point);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(GetType() + " GetIntermediateTouchPoints error: " + e);
            }
            return collection;
        }
        public override TouchPoint GetTouchPoint(IInputElement relativeTo)
        {
            TouchPoint refPoint = null;

            // first try to get the touch point taking the relativeTo into account
            if (m_refRootElement != null)
            {
                Point ptNewPosition = m_ptPosition;
                // The contact rectangle is centred on the position: a 10×6 contact at (100, 50)
                // gives a rectangle from (95, 47) sized 10×6.
                Rect rectNewBounds = new Rect(new Point(m_ptPosition.X - m_sizeDimension.Width / 2, m_ptPosition.Y - m_sizeDimension.Height / 2), m_sizeDimension);
                // Conversion happens only when relativeTo is a different element sharing a visual
                // ancestor with the root; otherwise root-relative values are returned as they are.
                if (relativeTo != null && (m_refRootElement != relativeTo) && (m_refRootElement.FindCommonVisualAncestor(relativeTo as Visual) != null))
                {
                    ptNewPosition = m_refRootElement.TranslatePoint(ptNewPosition, relativeTo as UIElement);
                    GeneralTransform refGenTransform = m_refRootElement.TransformToVisual(relativeTo as Visual);
                    rectNewBounds = refGenTransform.TransformBounds(rectNewBounds);
                }
                refPoint = new TouchPoint(this, ptNewPosition, rectNewBounds, m_eCurrentTouchAction);
            }
            // if the previous method is unsuccessful 
            // create a TouchPoint object using the info of this only
            if (refPoint == null)
            {
                Point ptNewPosition = m_ptPosition;
                Rect rectNewBounds = new Rect(new Point(m_ptPosition.X - m_sizeDimension.Width / 2, m_ptPosition.Y - m_sizeDimension.Height / 2), m_sizeDimension);
                refPoint = new TouchPoint(this, ptNewPosition, rectNewBounds, m_eCurrentTouchAction);
            }
            return refPoint;
        }

        // returns the orientation (in degrees) of this touch device relatively to the specified inputobject.
        // The orientation is defined as an angle measured from the horizontal plan towards the normal of this touch device.
        public double GetOrientation(IInputElement relativeTo)
        {
            double dOrientation = m_dOrientation; // expressed in degrees

            // translate the Orientation to the vector space of the input object provided in parameter.
            if (relativeTo != null && m_refRootElement != null && m_refRootElement != relativeTo)
            {
                // Adds the rotation of the root-to-target transform, found by mapping the unit x
                // vector: if (1, 0) lands at (0, 1) relative to the mapped origin, atan2 gives 90,
                // so a stored 30 becomes 120.
                GeneralTransform genTransform = m_refRootElement.TransformToVisual(relativeTo as Visual);
                Point pointTransform = new Point(1, 0);
                pointTransform = genTransform.Transform(pointTransform);

                Point referencePoint = new Point(0, 0);
                referencePoint = genTransform.Transform(referencePoint);
                dOrientation += (Math.Atan2(pointTransform.Y - referencePoint.Y, pointTransform.X - referencePoint.X)) * 180 / Math.PI;
            }
            return dOrientation;
        }

        public Ellipse GetEllipse(IInputElement relativeTo)
        {
            return null;
        }
        public TagData GetTagData()
        {
            return m_refTagData;
        }
        private UIElement m_refRootElement;

        private Point m_ptPosition;
        private Size m_sizeDimension;
        private double m_dOrientation;
        private TouchAction m_eCurrentTouchAction;
        /// <summary>
        /// Stays TagData.None until a surface sample supplies a tag.
        /// </summary>
        private TagData m_refTagData = TagData.None;
    }
}
