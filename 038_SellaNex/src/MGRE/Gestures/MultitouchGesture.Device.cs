using System;
using System.Windows;
using System.Windows.Input;
using System.Runtime.InteropServices;

namespace SellaNex.MGRE.Gestures
{
    #region MultitouchGestureDevice
    /// <summary>
    /// A polymorphyc class is needed to use the common architecture of WPF events and trigger GestureBindings.
    /// </summary>
    public partial class MultitouchGestureDevice : InputDevice
    {
        #region Private fields
        /// <summary>
        /// Set only for the duration of one dispatch; null whenever no gesture event is being
        /// processed.
        /// </summary>
        private IInputElement _target;
        private PresentationSource _activeSource;
        private bool m_bIsInDesignMode;
        #endregion

        #region Constructors
        /// <summary>
        /// MultitouchGestureDevice constructor. It's responsible of the Interaction Engine initialization.
        /// </summary>
        public MultitouchGestureDevice()
        {
            // A new device has no target and no presentation source until a dispatch sets the
            // target; ActiveSource is never assigned here, so it stays null.
            _target = null;
            _activeSource = null;

            //check if design mode
            m_bIsInDesignMode = Application.Current != null ? Utils.GetIsInDesignTool(Application.Current.MainWindow) : false;

            //init the interaction engine
            if (!m_bIsInDesignMode)
            {
                // The native engine is started once per device instance, so creating several
                // devices calls InteractionEngineInit several times.
                try
                {
                    MultitouchGestureDevice.InteractionEngineInit();
                }
                catch (Exception e)
                {
                    // Unable to load or initialize the unmanaged Interaction Engine DLL.
                    Console.WriteLine(e.ToString());
                    // Any failure to load or start the native engine shuts the whole application
                    // down, since gestures cannot be recognised without it.
                    if (Application.Current != null)
                    {
                        Application.Current.Shutdown();
                    }
                }
            }
        }

        /// <summary>
        /// MultitouchGestureDevice destructor. It's responsible of the Interaction Engine clean-up.
        /// </summary>
        ~MultitouchGestureDevice()
        {
            // Mirrors the constructor: the engine is only cleaned up when it was initialised, so
            // the design mode flag must not change after construction.
            if (!m_bIsInDesignMode)
            {
                // Runs on the finalizer thread at an unpredictable time; only a missing DLL is
                // caught, any other exception from the native call escapes the finalizer.
                try
                {
                    MultitouchGestureDevice.InteractionEngineClean();
                }
                catch (DllNotFoundException e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
        }

        #region Imported functions
        /// <summary>
        /// Both imports must keep the Cdecl convention and the same library name, or init and clean
        /// would hit different or mismatched native entry points.
        /// </summary>
        [DllImport("mgrelibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void InteractionEngineInit();

        [DllImport("mgrelibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void InteractionEngineClean();
        #endregion
        #endregion

        #region Override methods
        /// <summary>
        /// Returns the target element for the device.
        /// </summary>
        public override IInputElement Target
        {
            get
            {
                return _target;
            }
        }

        /// <summary>
        /// Sets the target element for the device.
        /// </summary>
        /// <param name="target">The new target element.</param>
        public void SetTarget(IInputElement target)
        {
            _target = target;
        }

        /// <summary>
        /// Returns the source of the presentation for the device.
        /// </summary>
        public override PresentationSource ActiveSource
        {
            get
            {
                return _activeSource;
            }
        }
        #endregion
    }
    #endregion
}
