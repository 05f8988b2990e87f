/*
 * Supports remote control of the player by working against its WPF window, and reads TUIO input
 * device settings. GetPlayerWindow finds the player window.
 * ConvertScreenCordinatesToWindowCoordinates and GetNameOfElementAt each look that window up again
 * on every call, so a screen point can be converted first and the result passed on to find the
 * named visual under it. GetTuioClients is separate from the window code: it reads the input
 * device configuration XML and turns each tuio device into a TuioClientInformation with pixel and
 * normalized rectangles on the virtual screen. The class keeps no state besides the default port
 * constant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Xml.Linq;

using SellaNex.Helpers;
using SellaNex.Presentation.ViewModel.Services.RemoteControl.Response;
using System.Windows.Forms;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl
{
    public static class UIHelper
    {
        #region Members
        /// <summary>
        /// Port given to a tuio device that has no Port param with a Value attribute.
        /// </summary>
        private const int INPUTDEVICESCONFIGURATION_DEVICE_TUIO_DEFAULT_PORT = 3333;
        #endregion

        /// <summary>
        /// A window qualifies when its runtime type declares a public IsMaximized property. The
        /// loop never breaks, so when several windows qualify, the last one in
        /// Application.Current.Windows is returned. Returns null when there is no current
        /// application or no window qualifies.
        /// </summary>
        public static Window GetPlayerWindow()
        {
            Window result = null;

            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Windows != null)
            {
                for (int nIndex = 0; nIndex < System.Windows.Application.Current.Windows.Count; nIndex++)
                {
                    Window currentWindow = System.Windows.Application.Current.Windows[nIndex];

                    if (currentWindow != null)
                    {
                        Type currentWindowType = currentWindow.GetType();

                        if (currentWindowType.GetProperty("IsMaximized") != null)
                        {
                            result = currentWindow;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Point is a struct passed by value, so changing ptScreenCoordinates below does not affect
        /// the caller's point. If no player window is found, the result is (0,0). If the conversion
        /// throws, the error goes to the console and the result is also (0,0).
        /// </summary>
        public static Point ConvertScreenCordinatesToWindowCoordinates(Point ptScreenCoordinates, bool bNormalizedCoordinates = false)
        {
            Point result = new Point();

            try
            {
                if (bNormalizedCoordinates)
                {
                    // Normalized input is a fraction of the whole virtual screen, which spans all
                    // monitors. For example, with Left -1920 and Width 3840, an X of 0.75 becomes
                    // -1920 + 2880 = 960 pixels.
                    ptScreenCoordinates.X = SystemInformation.VirtualScreen.Left + (ptScreenCoordinates.X * SystemInformation.VirtualScreen.Width);
                    ptScreenCoordinates.Y = SystemInformation.VirtualScreen.Top + (ptScreenCoordinates.Y * SystemInformation.VirtualScreen.Height);
                }

                Window currentPlayerWindow = GetPlayerWindow();

                if (currentPlayerWindow != null)
                {
                    // PointFromScreen takes both the window position and the DPI scaling into
                    // account.
                    result = currentPlayerWindow.PointFromScreen(ptScreenCoordinates);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ConvertScreenCordinatesToWindowCoordinates: can not convert coordinates. Error:" + ex);
            }

            return result;
        }

        /// <summary>
        /// The hit-tested element is walked up to the root. The result is the view model Name of an
        /// IIFWVisualControl whose view model is not a screen, collection or presentation
        /// container. If the flag is false, the walk stops at the first such control, even when its
        /// name is null or empty. If the flag is true, the walk goes past controls with empty
        /// names. If it reaches the root without finding a real name, the last null or empty name
        /// seen is returned. The result is null when there is no window or nothing is hit.
        /// </summary>
        public static string GetNameOfElementAt(Point ptWindowCoordinates, bool bReturnFirstElementWithARealName = false)
        {
            string result = null;
            Window currentPlayerWindow = GetPlayerWindow();

            if (currentPlayerWindow != null)
            {
                // InputHitTest returns null where nothing is hit. Null fails the DependencyObject
                // check below, so the result stays null.
                IInputElement elementAtPosition = currentPlayerWindow.InputHitTest(ptWindowCoordinates);

                if (elementAtPosition is DependencyObject)
                {
                    DependencyObject parent = (elementAtPosition as DependencyObject);
                    bool bBreak = false;

                    while (!bBreak && parent != null)
                    {
                        if (parent is SellaNex.Assets.Controls.IIFWVisualControl)
                        {
                            SellaNex.Assets.Controls.IIFWVisualControl control = (parent as SellaNex.Assets.Controls.IIFWVisualControl);

                            // The screen, collection and presentation view models are skipped so
                            // that the name comes from the visual itself and not from a container
                            // that encloses it.
                            if (control != null && control.ViewModel != null &&
                                !(control.ViewModel is SellaNex.Presentation.Visuals.Screen.ScreenVM) &&
                                !(control.ViewModel is SellaNex.Presentation.ViewModel.Visuals.Collection.CollectionVM) &&
                                !(control.ViewModel is SellaNex.Presentation.Visuals.Presentation.PresentationVM))
                            {
                                result = control.ViewModel.Name;

                                // For example, with the flag true, a control named "" lets the
                                // walk continue, while a parent named "Button1" sets the result
                                // and stops the walk.
                                bBreak = !bReturnFirstElementWithARealName || !string.IsNullOrEmpty(result);
                            }
                        }

                        // The walk follows visual parents, and logical parents for content
                        // elements that are not visuals, and ends at the root.
                        parent = (parent is Visual || parent is System.Windows.Media.Media3D.Visual3D) ? VisualTreeHelper.GetParent(parent) : LogicalTreeHelper.GetParent(parent);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Each Device element whose Type is tuio (compared case-insensitively) gives one entry, in
        /// document order. If the file is missing, an error is logged and an empty list is
        /// returned. If no tuio device exists, a warning is logged and the list is empty. A parse
        /// or value error is logged, and any entries already added are still returned, because the
        /// list is created outside the try.
        /// </summary>
        public static List<TuioClientInformation> GetTuioClients(IIFWServicesLocator refServicesLocator)
        {
            List<TuioClientInformation> result = new List<TuioClientInformation>();
            // The configuration path comes from the shared IFWInputDeviceHelper instance, not from
            // refServicesLocator. refServicesLocator is used only for logging.
            string strConfigurationFile = IFWInputDeviceHelper.INSTANCE.ConfigurationFile;

            if (File.Exists(strConfigurationFile))
            {
                try
                {
                    XElement currentXmlDocument = XElement.Load(strConfigurationFile);
                    // Display elements are gathered once, from anywhere in the document. Each
                    // device with a Screen param looks its display up in this list.
                    var elementsQuery = from item in currentXmlDocument.Descendants("Display")
                                        select item;

                    List<XElement> elementsDisplay = elementsQuery.ToList();
                    IEnumerable<XElement> elements = from item in currentXmlDocument.Descendants("Device") // select "Device" elements
                                                     let attr = item.Attribute("Type") // let attr => ("Type" attribute of "Device" elements)
                                                     where attr != null && attr != null && (string.Equals(attr.Value, "tuio", StringComparison.OrdinalIgnoreCase)) // "Type" attribute value is tuio
                                                     select item;

                    List<XElement> devices = elements.ToList();
                    if (devices != null && devices.Count > 0)
                    {
                        foreach (XElement device in devices)
                        {
                            //First search the Screen Param
                            #region Find screen param
                            int nDisplay = (from dev_parm in device.Descendants("Param")
                                            let attr_parm = dev_parm.Attribute("Name")
                                            where attr_parm != null && attr_parm != null && string.Equals(attr_parm.Value, "Screen", StringComparison.OrdinalIgnoreCase) && dev_parm.Attribute("Value") != null
                                            select (int)dev_parm.Attribute("Value")).DefaultIfEmpty(-1).FirstOrDefault();
                            #endregion

                            //Then get the port..
                            #region Find port param
                            int port = (from dev_parm in device.Descendants("Param")
                                        let attr_parm = dev_parm.Attribute("Name")
                                        where attr_parm != null && attr_parm != null && string.Equals(attr_parm.Value, "Port", StringComparison.OrdinalIgnoreCase) && dev_parm.Attribute("Value") != null
                                        select (int)dev_parm.Attribute("Value")).DefaultIfEmpty(INPUTDEVICESCONFIGURATION_DEVICE_TUIO_DEFAULT_PORT).FirstOrDefault();
                            #endregion

                            TuioClientInformation currentclient = new TuioClientInformation();
                            currentclient.Port = port;
                            //Assign default values
                            if(nDisplay == -1)
                            {
                                currentclient.X = SystemInformation.VirtualScreen.Left;
                                currentclient.Y = SystemInformation.VirtualScreen.Top;
                                currentclient.Width = SystemInformation.VirtualScreen.Width;
                                currentclient.Height = SystemInformation.VirtualScreen.Height;
                                currentclient.NormalizedX = 0.0f;
                                currentclient.NormalizedY = 0.0f;
                                currentclient.NormalizedWidth = 1.0f;
                                currentclient.NormalizedHeight = 1.0f;
                            }
                            else
                            {
                                //Find display config
                                var global = from item in elementsDisplay
                                             let attrId = item.Attribute("Id")
                                             select new { item, attrId };

                                // Ids are matched as text against the number's string, so Id "2"
                                // matches Screen 2 but Id "02" does not. The first matching
                                // Display wins.
                                var matchingDisplays = global.Where(a => a.attrId != null && a.attrId != null && string.Equals(a.attrId.Value, nDisplay.ToString(), StringComparison.OrdinalIgnoreCase));
                                var matchingConfigs = matchingDisplays.Select(a => a.item);

                                XElement config = matchingConfigs.FirstOrDefault();
                                if (config != null)
                                {
                                    #region Find IsAbsolute param
                                    // If no IsAbsolute param is present, the value defaults to 1,
                                    // so Left, Top, Width and Height are read as pixels. Only the
                                    // value 0 selects the relative mode. Any other integer is
                                    // treated as absolute.
                                    int isAbsolute = (from item in config.Descendants("Param")
                                                      let attrName = item.Attribute("Name")
                                                      where attrName != null && attrName != null && string.Equals(attrName.Value, "IsAbsolute", StringComparison.OrdinalIgnoreCase) && item.Attribute("Value") != null
                                                      select (int)item.Attribute("Value")).DefaultIfEmpty(1).FirstOrDefault();
                                    #endregion

                                    #region Find Left param
                                    // Left and Top default to 0. Width and Height below default to
                                    // 1, which in relative mode spans the full virtual screen.
                                    double left = (from item in config.Descendants("Param")
                                                   let attrName = item.Attribute("Name")
                                                   where attrName != null && attrName != null && string.Equals(attrName.Value, "Left", StringComparison.OrdinalIgnoreCase) && item.Attribute("Value") != null
                                                   select (double)item.Attribute("Value")).DefaultIfEmpty(0.0).FirstOrDefault();
                                    #endregion

                                    #region Find Top param
                                    double top = (from item in config.Descendants("Param")
                                                  let attrName = item.Attribute("Name")
                                                  where attrName != null && attrName != null && string.Equals(attrName.Value, "Top", StringComparison.OrdinalIgnoreCase) && item.Attribute("Value") != null
                                                  select (double)item.Attribute("Value")).DefaultIfEmpty(0.0).FirstOrDefault();
                                    #endregion

                                    #region Find Width param
                                    double width = (from item in config.Descendants("Param")
                                                    let attrName = item.Attribute("Name")
                                                    where attrName != null && attrName != null && string.Equals(attrName.Value, "Width", StringComparison.OrdinalIgnoreCase) && item.Attribute("Value") != null
                                                    select (double)item.Attribute("Value")).DefaultIfEmpty(1.0).FirstOrDefault();
                                    #endregion

                                    #region Find Height param
                                    double height = (from item in config.Descendants("Param")
                                                     let attrName = item.Attribute("Name")
                                                     where attrName != null && attrName != null && string.Equals(attrName.Value, "Height", StringComparison.OrdinalIgnoreCase) && item.Attribute("Value") != null
                                                     select (double)item.Attribute("Value")).DefaultIfEmpty(1.0).FirstOrDefault();
                                    #endregion

                                    // In relative mode, the fractions are scaled to virtual-screen
                                    // pixels. In absolute mode, the pixels are used as they are
                                    // and then normalized by dividing. For example, with a virtual
                                    // screen of Left 0 and Width 3840, a relative Left of 0.5
                                    // gives X 1920 and NormalizedX 0.5. An absolute Left of 1920
                                    // gives the same two values. The int casts truncate the
                                    // fractional pixels.
                                    currentclient.X = (int)((isAbsolute == 0) ? (SystemInformation.VirtualScreen.Left + left * SystemInformation.VirtualScreen.Width) : left);
                                    currentclient.Y = (int)((isAbsolute == 0) ? (SystemInformation.VirtualScreen.Top + top * SystemInformation.VirtualScreen.Height) : top);
                                    currentclient.Width = (int)((isAbsolute == 0) ? (width * SystemInformation.VirtualScreen.Width) : width);
                                    currentclient.Height = (int)((isAbsolute == 0) ? (height * SystemInformation.VirtualScreen.Height) : height);
                                    currentclient.NormalizedX = (isAbsolute == 0) ? left : (left - SystemInformation.VirtualScreen.Left) / SystemInformation.VirtualScreen.Width;
                                    currentclient.NormalizedY = (isAbsolute == 0) ? top : (top - SystemInformation.VirtualScreen.Top) / SystemInformation.VirtualScreen.Height;
                                    currentclient.NormalizedWidth = (isAbsolute == 0) ? width : width / SystemInformation.VirtualScreen.Width;
                                    currentclient.NormalizedHeight = (isAbsolute == 0) ? height : height / SystemInformation.VirtualScreen.Height;
                                }
                                else
                                {
                                    // A Screen number with no matching Display falls back to the
                                    // full virtual screen, as when the device has no Screen param
                                    // at all.
                                    currentclient.X = SystemInformation.VirtualScreen.Left;
                                    currentclient.Y = SystemInformation.VirtualScreen.Top;
                                    currentclient.Width = SystemInformation.VirtualScreen.Width;
                                    currentclient.Height = SystemInformation.VirtualScreen.Height;
                                    currentclient.NormalizedX = 0.0f;
                                    currentclient.NormalizedY = 0.0f;
                                    currentclient.NormalizedWidth = 1.0f;
                                    currentclient.NormalizedHeight = 1.0f;
                                }
                            }
                            result.Add(currentclient);
                        }
                    }
                    else
                    {
                        // The Device elements were found but none has Type tuio, so the result
                        // stays empty.
                        IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "No TUIO device defined in " + strConfigurationFile, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                    }
                }
                catch (Exception m_Exception)
                {
                    // Reaching this point leaves all entries added before the failure in the list
                    // that is returned.
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "Error while parsing configuration file " + strConfigurationFile, m_Exception, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "inputdeviceconfiguration file does not exist at " + strConfigurationFile, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
            }

            return result;

        }
    }
}
