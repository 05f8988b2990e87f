using System;
using Wrapper.Windows.RawInput;

namespace SellaNex.RFID
{
	/// <summary>
	/// Class that implements the RFID detection for the Microsoft® PixelSense™ device 
	/// using the capability of devices like the Touchatag.
	/// </summary>
    public class IFWRFIDMirrorDevice : IFWRFIDDevice
    {
		#region HID configuration
		public const int HID_USAGE_PAGE = 0xFF00;
		public const int HID_USAGE = 0x0001;
		/// <summary>
		/// Only reports exactly 65 bytes long are parsed; others are ignored.
		/// </summary>
		public const int HID_FRAMEREPORT_LENGTH = 65;
		public const int LEGACY_LIMIT = 15;

		/// Event sent at the beginning of each frame.
		public const string HID_REPORT_EVENT_NONE = "0000";

		/// When a new pose is detected.
		public const string HID_REPORT_EVENT_TAGGAINED = "0210";

		/// When a pose is destroyed.
		public const string HID_REPORT_EVENT_TAGLOST = "0220";
		#endregion

		/// <summary>
		/// Handler that process each RawInputEventArgs.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The RawInput event argument.</param>
		private void RawInput_Handler(object sender, RawInputEventArgs e)
        {
            if (e.Handle != IntPtr.Zero)
            {
                switch (e.RawType)
                {
                    case RawType.Undefined:
						{
							DeviceData data = (DeviceData)e.GetRawData();
							byte[,] dataInReport = data.GetDataBuffer();
							for (int reportIndex = 0; reportIndex < dataInReport.GetLength(0); ++reportIndex)
							{
								if (dataInReport.GetLength(1) == HID_FRAMEREPORT_LENGTH)
								{
									// Concatenates the decimal text of bytes 0-3, so the byte
									// values 2 and 16 combined with zeros give "0210".
									string event_type = dataInReport[reportIndex, 0].ToString() +
														dataInReport[reportIndex, 1].ToString() +
														dataInReport[reportIndex, 2].ToString() +
														dataInReport[reportIndex, 3].ToString();

									if (!HID_REPORT_EVENT_NONE.Equals(event_type))
									{
										string tag = "";
										// The tag is bytes 15 down to 4, in reverse order, each
										// appended as decimal text with no padding.
										for (int byteIndex = LEGACY_LIMIT; byteIndex > 3; byteIndex--)
										{
											tag = tag + dataInReport[reportIndex, byteIndex];
										}

										// Leading zeros are removed so the tag can be compared
										// like the trimmed tags in IFWRFIDGesture.
										tag = tag.TrimStart(new char[] { '0' });

										if (HID_REPORT_EVENT_TAGGAINED.Equals(event_type))
										{
											NotifyRFIDEvent(IFWRFIDState.Down, tag);
										}
										else if (HID_REPORT_EVENT_TAGLOST.Equals(event_type))
										{
											NotifyRFIDEvent(IFWRFIDState.Up, tag);
										}
									}
								}
							}
						}
						break;
                    default:
                        break;
                };
            
			}
        }

		/// <summary>
		/// Activated the RFID mechanism to detect pose modification and notify state change if relevant.
		/// </summary>
		public override void Connect()
		{
			// Registration must come before subscribing so that reports from this usage page
			// arrive at the handler.
			RawDevice.RegisterRawDevices(HID_USAGE_PAGE, HID_USAGE);
			RawDevice.RawInput += RawInput_Handler;
		}

		/// <summary>
		/// Desactivates the RFID mechanism to detect pose modification and notify state change if relevant.
		/// </summary>
		public override void Disconnect()
		{
			RawDevice.UnregisterRawDevices(HID_USAGE_PAGE, HID_USAGE);
			// Disconnect reverses Connect; calling Connect twice without Disconnect subscribes the
			// handler twice.
			RawDevice.RawInput -= RawInput_Handler;
		}
    }
}
