/*
 * Bridges plug-in touch providers to WPF touch devices. At construction it loads every provider
 * type from plugin assemblies beside this assembly, and Attach subscribes to their events for a
 * window. Each raw batch is queued under a lock and processed on the root element's dispatcher
 * thread, inline when the provider says it is already there, otherwise through BeginInvoke.
 * Processing converts each sample's position into root coordinates, finds or creates the
 * IFWTouchDevice for its id, forwards the sample, and drops the device after an up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Touchtech.Surface;
using Window = System.Windows.Window;

namespace SellaNex.Input
{
    public class IFWTouchDeviceManager
    {
        /// <summary>
        /// The collections are created before Init because Init adds loaded providers to the
        /// provider list.
        /// </summary>
        public IFWTouchDeviceManager(UIElement refRootElement)
        {
            m_refRootElement = refRootElement;
            m_listRawTouchDevicesProviders = new List<IIFWRawTouchDeviceProvider>();
            m_arrayRawMultitouchEvents = new Queue<IFWRawTouchDeviceProviderEventArgs>();
            m_dictTouchDevices = new Dictionary<int, IFWTouchDevice>();
            Init();
        }
        #region Attributes

        public UIElement RootElement
        {
            get { return m_refRootElement; }
            set { m_refRootElement = value; }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Each provider is attached and subscribed on its own; if its Attach throws, it is logged
        /// and left unsubscribed while the rest continue. Calling Attach twice subscribes the
        /// handlers twice.
        /// </summary>
        public void Attach(Window refWindow, HwndSource hwndSource)
        {
            foreach (IIFWRawTouchDeviceProvider refProvider in m_listRawTouchDevicesProviders)
            {
                try
                {
                    refProvider.Attach(refWindow, hwndSource);
                    refProvider.IFWRawTouchDeviceProviderEvent += OnIFWRawTouchDeviceProviderEvent;
                    refProvider.IFWRawTouchDeviceProviderSimpleEvent += OnIFWRawTouchDeviceProviderSimpleEvent;
                }
                catch (Exception e)
                {
                    Console.WriteLine("IFWTouchExtensions error: could not attach touch device provider " + refProvider.GetType() + ", " + e);
                }

            }
        }
        /// <summary>
        /// Removing a handler that was never added has no effect, so detaching a provider that
        /// failed to attach is harmless.
        /// </summary>
        public void Detach(Window refWindow, HwndSource hwndSource)
        {
            foreach (IIFWRawTouchDeviceProvider refProvider in m_listRawTouchDevicesProviders)
            {
                try
                {
                    refProvider.Detach(refWindow, hwndSource);
                    refProvider.IFWRawTouchDeviceProviderEvent -= OnIFWRawTouchDeviceProviderEvent;
                    refProvider.IFWRawTouchDeviceProviderSimpleEvent -= OnIFWRawTouchDeviceProviderSimpleEvent;
                }
                catch (Exception e)
                {
                    Console.WriteLine("IFWTouchExtensions error: could not detach touch device provider " + refProvider.GetType() + ", " + e);
                }
            }
        }
        //Update Preferred Acquisition Delay for all Providers
        public void updatePluginsPreferredAcquisitionDelay(int nPreferredAcquisitionDelay)
        {
            // A provider that throws is logged and skipped; the others still receive the new
            // delay.
            foreach (IIFWRawTouchDeviceProvider provider in m_listRawTouchDevicesProviders)
            {
                try
                {
                    provider.setPreferredAcquisitionDelay(nPreferredAcquisitionDelay);
                }
                catch (Exception e)
                {
                    Console.WriteLine("IFWTouchExtensions error: could not set the preferred acquisition delay of touch device provider " + provider.GetType() + ", " + e);
                }
            }
            m_nPreferredAcquisitionDelay = nPreferredAcquisitionDelay;
        }

        public void StartForcingMouseUsage()
        {
            // Only providers that also implement IIFWMouseImpactingProvider are affected; the
            // others are ignored.
            IEnumerable<IIFWMouseImpactingProvider> mouseImpactingProviders = m_listRawTouchDevicesProviders.Where(item => item is IIFWMouseImpactingProvider).Select(item => item as IIFWMouseImpactingProvider);
            foreach (IIFWMouseImpactingProvider provider in mouseImpactingProviders)
            {
                provider.ForceMouseUsage = true;
            }
        }

        public void StopForcingMouseUsage()
        {
            IEnumerable<IIFWMouseImpactingProvider> mouseImpactingProviders = m_listRawTouchDevicesProviders.Where(item => item is IIFWMouseImpactingProvider).Select(item => item as IIFWMouseImpactingProvider);
            foreach (IIFWMouseImpactingProvider provider in mouseImpactingProviders)
            {
                provider.ForceMouseUsage = false;
            }
        }

        private void Init()
        {

            // Plugins are searched in this assembly's own directory, taken from its code-base URI
            // with escapes such as %20 decoded.
            String sPath = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(sPath);
            string path = Uri.UnescapeDataString(uri.Path);
            string pathDir = Path.GetDirectoryName(path);
            if (pathDir != null)
            {
                string[] dllLibs = Directory.GetFiles(pathDir, "IFWTouchExtensions.Plugin*.dll");
                if (dllLibs.Length > 0)
                {
                    // On surface hardware, files whose path contains PlugInWin32 are skipped;
                    // elsewhere every matching file is loaded.
                    bool isRunningOnSurfaceHardware = SurfaceEnvironmentHelper.IsRunningOnSurfaceHardware;

                    for (int k = 0; k < dllLibs.Length; k++)
                    {
                        if ((isRunningOnSurfaceHardware && !dllLibs[k].Contains("PlugInWin32")) || !isRunningOnSurfaceHardware)
                        {
                            try
                            {
                                FileInfo dllInfo = new FileInfo(dllLibs[k]);

                                Assembly assembly = Assembly.LoadFile(dllInfo.FullName);

                                Type[] types = assembly.GetTypes();

                                for (int i = 0; i < types.Length; ++i)
                                {
                                    // Every type implementing the provider interface, matched by
                                    // name, is created through its parameterless constructor; one
                                    // failure makes the catch skip the rest of that file.
                                    if (types[i].GetInterface(@"IIFWRawTouchDeviceProvider") != null)
                                    {
                                        IIFWRawTouchDeviceProvider provider = (IIFWRawTouchDeviceProvider)Activator.CreateInstance(types[i]);

                                        if (provider != null)
                                        {
                                            // New providers receive the stored delay, 15 ms by
                                            // default.
                                            provider.setPreferredAcquisitionDelay(m_nPreferredAcquisitionDelay);
                                            m_listRawTouchDevicesProviders.Add(provider);
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("IFWTouchExtensions error: could not load plugin " + dllLibs[k] + ", " + e);
                            }
                        }
                    }
                }
                else
                {
                    Console.WriteLine(@"IFWTouchExtensions warning: if this application is not running under Windows 7 with a multitouch device, you will need to add some IFWTouchExtensions plugins in the directory of this application");
                }

            }
        }


        void OnIFWRawTouchDeviceProviderSimpleEvent(object sender, IFWRawTouchDeviceProviderSimpleEventArgs e)
        {
            try
            {
                // Wrapping the sample in a one-element array lets both event kinds share the batch
                // path.
                IFWRawTouchDeviceProviderEventArgs rawEventArgs = new IFWRawTouchDeviceProviderEventArgs(new[] { e.RawTouchDeviceData }, e.IsOnDispatcher);
                OnIFWRawTouchDeviceProviderEvent(sender, rawEventArgs);
            }

            catch (Exception ex)
            {
                Console.WriteLine("IFWTouchDeviceManager error while processing a raw multitouch event:" + ex + "");
            }
        }

        void OnIFWRawTouchDeviceProviderEvent(object sender, IFWRawTouchDeviceProviderEventArgs e)
        {
            try
            {
                // The queue is shared between provider threads and the dispatcher, so each access
                // holds m_lockQueue. Null or empty batches are not queued, but they still trigger
                // a processing call that dequeues an earlier batch if there is one.
                lock (m_lockQueue)
                {
                    if ((e.RawTouchDeviceDataArray != null) && (e.RawTouchDeviceDataArray.Length != 0))
                    {
                        m_arrayRawMultitouchEvents.Enqueue(e);
                    }
                }
                // send the processing of this touch event to the main thread of the application
                if (!e.IsOnDispatcher)
                {
                    if (m_refRootElement != null)
                    {
                        // One processing call is posted per event, and each call dequeues one
                        // batch, so batches are handled in arrival order. With no root element
                        // nothing is posted and the batch stays queued.
                        m_refRootElement.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ProcessRawMultitouchEventsDelegate(ConvertRawMultitouchEventsIntoTouchEvents), null);
                    }
                }
                else
                {
                    // The provider reports it is already on the dispatcher thread, so the batch is
                    // processed synchronously.
                    ConvertRawMultitouchEventsIntoTouchEvents(null);
                }
            }


            catch (Exception ex)
            {
                Console.WriteLine("IFWTouchDeviceManager error while processing raw multitouch events:" + ex + "");
            }

        }

        delegate void ProcessRawMultitouchEventsDelegate(object args);

        /// <summary>
        /// Only the dequeue holds the lock; device updates run outside it on the dispatcher thread.
        /// </summary>
        void ConvertRawMultitouchEventsIntoTouchEvents(object args)
        {
            IFWRawTouchDeviceProviderEventArgs e = null;
            lock (m_lockQueue)
            {
                if (m_arrayRawMultitouchEvents.Count > 0)
                    e = m_arrayRawMultitouchEvents.Dequeue();
            }
            if (e != null)
            {
                IFWRawTouchDeviceData[] rawADataArray = e.RawTouchDeviceDataArray;

                if (rawADataArray.Length > 0)
                {
                    for (int i = 0; i < rawADataArray.Length; ++i)
                    {
                        IFWRawTouchDeviceData refRawDataElement = rawADataArray[i];

                        // Positions are converted only while the root element is visible;
                        // otherwise the sample keeps its provider coordinates.
                        if (m_refRootElement != null && m_refRootElement.IsVisible == true)
                        {
                            Point pointConverted = refRawDataElement.Position;
                            // Non-absolute positions are fractions of the virtual screen: with the
                            // virtual screen at (-1920, 0) sized 3840×1080, (0.5, 0.5) becomes
                            // screen point (0, 540).
                            if (refRawDataElement.Absolute == false)
                            {
                                Rect rect = new Rect(System.Windows.Forms.SystemInformation.VirtualScreen.Left, System.Windows.Forms.SystemInformation.VirtualScreen.Top, System.Windows.Forms.SystemInformation.VirtualScreen.Width, System.Windows.Forms.SystemInformation.VirtualScreen.Height);
                                pointConverted.X = rect.Left + (pointConverted.X * rect.Width);
                                pointConverted.Y = rect.Top + (pointConverted.Y * rect.Height);
                            }
                            // The converted position is written back into the sample object
                            // itself.
                            refRawDataElement.Position = m_refRootElement.PointFromScreen(pointConverted);
                        }
                        IFWTouchDevice touchDevice = null;
                        // Devices are keyed by sample id; the first sample for an id creates a
                        // device, whatever its event type.
                        if (!m_dictTouchDevices.TryGetValue(refRawDataElement.Id, out touchDevice))
                        {
                            touchDevice = new IFWTouchDevice(refRawDataElement.Id, m_refRootElement);
                            m_dictTouchDevices.Add(touchDevice.Id, touchDevice);
                        }

                        // The cast requires the root element to be a Window; anything else throws
                        // InvalidCastException.
                        touchDevice.UpdateData(refRawDataElement, (Window)m_refRootElement);

                        // After an up the device is removed, so the same id gets a fresh device on
                        // its next sample.
                        if (refRawDataElement.EventType == TouchDeviceEventType.TouchUp)
                        {
                            m_dictTouchDevices.Remove(touchDevice.Id);
                        }
                    }
                }
            }
        }

        #endregion

        protected UIElement m_refRootElement;
        protected List<IIFWRawTouchDeviceProvider> m_listRawTouchDevicesProviders;
        protected Dictionary<int, IFWTouchDevice> m_dictTouchDevices;
        protected Queue<IFWRawTouchDeviceProviderEventArgs> m_arrayRawMultitouchEvents;
        /// <summary>
        /// Guards only the raw event queue.
        /// </summary>
        protected object m_lockQueue = new object();

        /// <summary>
        /// Read by Init when providers are loaded and overwritten by
        /// updatePluginsPreferredAcquisitionDelay.
        /// </summary>
        protected int m_nPreferredAcquisitionDelay = 15; // 15 ms by default

    }
}
