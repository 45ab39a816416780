/*
 * Base class for audio hardware devices. Subclasses supply opening, closing, outputs and VU meter
 * values, while this class holds the IHardware handle and an IConfiguration resolved from
 * SuiteProps at construction. It maps output and input types to pin types, asks native code
 * whether a device is present, and stores or loads per-device JSON under the company data path, in
 * a folder named after the hardware Id. Serial and text queries go through GetInterface, which
 * here only yields a lazily created BaseTalkForward, so they return null until a subclass supplies
 * IProductInfo. Errors reach listeners through the DeviceError event, and both Dispose paths end
 * in the subclass's Close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Common.Interfaces.Hardware;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Common.Interfaces.Configuration;
using System.IO;

namespace Hardware.CommonHardware
{
	//---------------------------------------------------------------------
    public unsafe abstract class BaseHardwareDevice : IHardwareDevice, IAudHardwareDevice
    {
		//---------------------------------------------------------------------
		public static int MuteDamping;
		//---------------------------------------------------------------------
		public static int MUTE_DAMPING;
		//---------------------------------------------------------------------
		public static int MaxDamping;
		//---------------------------------------------------------------------
		public static int MAX_DAMPING;
		//---------------------------------------------------------------------
		protected IHardware m_hardware;
		//---------------------------------------------------------------------
		protected BaseTalkForward m_baseTalkForward;
		//---------------------------------------------------------------------
		protected IConfiguration m_configuration;
		//---------------------------------------------------------------------
		private Action<uint, string> m_deviceError;

		//---------------------------------------------------------------------
		static BaseHardwareDevice()
		{
			// Each pair of differently cased fields gets the same value, so callers may read
			// either spelling; the mute value is one above the maximum damping.
			MUTE_DAMPING = 200;
			MuteDamping = 200;
			MaxDamping = 199;
			MAX_DAMPING = 199;
		}

		//---------------------------------------------------------------------
		[return: MarshalAs(UnmanagedType.U1)]
		public abstract bool Open([MarshalAs(UnmanagedType.U1)] bool quickOpen);
		//---------------------------------------------------------------------
		public abstract void Close();
		//---------------------------------------------------------------------
		public abstract bool IsOpen
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get;
			[param: MarshalAs(UnmanagedType.U1)]
			set;
		}
		//---------------------------------------------------------------------
		public abstract IList<OutputType> Outputs
		{
			get;
		}
		//---------------------------------------------------------------------
		public abstract Dictionary<InputType, double> VuMeterValues
		{
			get;
		}

		//---------------------------------------------------------------------
		protected virtual OutputPinType GetOutputPin(OutputType outputType)
		{
			string name;
			// Only the listed values pass: each single output, each output combined with Left or
			// with Right, Left, Right, and Left|Right.
			switch (outputType)
			{
				case OutputType.AC1:
				case OutputType.AC2:
				case OutputType.BC:
				case OutputType.FF:
				case OutputType.FFAmp:
				case OutputType.MonitorHeadset:
				case OutputType.ClientHeadset:
				case OutputType.TeleLoop:
				case OutputType.USB1:
				case OutputType.USB2:
				case OutputType.Left:
				case OutputType.AC1 | OutputType.Left:
				case OutputType.AC2 | OutputType.Left:
				case OutputType.BC | OutputType.Left:
				case OutputType.FF | OutputType.Left:
				case OutputType.FFAmp | OutputType.Left:
				case OutputType.MonitorHeadset | OutputType.Left:
				case OutputType.ClientHeadset | OutputType.Left:
				case OutputType.TeleLoop | OutputType.Left:
				case OutputType.USB1 | OutputType.Left:
				case OutputType.USB2 | OutputType.Left:
				case OutputType.Right:
				case OutputType.AC1 | OutputType.Right:
				case OutputType.AC2 | OutputType.Right:
				case OutputType.BC | OutputType.Right:
				case OutputType.FF | OutputType.Right:
				case OutputType.FFAmp | OutputType.Right:
				case OutputType.MonitorHeadset | OutputType.Right:
				case OutputType.ClientHeadset | OutputType.Right:
				case OutputType.TeleLoop | OutputType.Right:
				case OutputType.USB1 | OutputType.Right:
				case OutputType.USB2 | OutputType.Right:
				case OutputType.Left | OutputType.Right:
				{
					// The conversion keeps the numeric value, so the result is the OutputPinType
					// with the same underlying number; for example BC|Left returns the pin whose
					// value equals that combined flag value.
					return (OutputPinType)outputType;
				}
			}
			// Any value not listed, including combinations not in the case list, ends here and
			// throws.
			name = outputType.ToString();
			throw new ArgumentException(string.Concat("GetOutputPin: Invalid OutputType ", name));
		}

		//---------------------------------------------------------------------
		protected virtual InputPinType GetInputPin(InputType inputType)
		{
			// The underlying value is shifted down by one before matching, so value 1 gives Usb1
			// and value 13 gives ToneGenerator2; value 0 becomes -1 and falls through.
			switch ((int)(inputType - 1))
			{
				case 0:
				{
					return InputPinType.Usb1;
				}
				case 1:
				{
					return InputPinType.Usb2;
				}
				case 2:
				{
					return InputPinType.Mic1;
				}
				case 3:
				{
					return InputPinType.Mic2;
				}
				case 4:
				{
					return InputPinType.TalkBack;
				}
				case 5:
				{
					return InputPinType.RefLeft;
				}
				case 6:
				{
					return InputPinType.TubeLeft;
				}
				case 7:
				{
					return InputPinType.RefRight;
				}
				case 8:
				{
					return InputPinType.TubeRight;
				}
				case 9:
				{
					return InputPinType.Reference;
				}
				case 10:
				{
					return InputPinType.Coupler;
				}
				case 11:
				{
					return InputPinType.ToneGenerator1;
				}
				case 12:
				{
					return InputPinType.ToneGenerator2;
				}
			}
			// Values outside 1 to 13 throw instead of returning a default pin.
			string name = inputType.ToString();
			throw new ArgumentException(string.Concat("GetInputPin: Invalid parameter: ", name));
		}

		//---------------------------------------------------------------------
		[return: MarshalAs(UnmanagedType.U1)]
		protected unsafe bool FindDevice(int vid, int pid)
		{
			bool found = NativeMethods.CheckDevicePresent(vid, pid, 0, 0);
			// Keeps this instance reachable until the native presence check has returned.
			GC.KeepAlive(this);
			return found;
		}

		//---------------------------------------------------------------------
		[return: MarshalAs(UnmanagedType.U1)]
		protected unsafe bool FindDevice(char* deviceId, Guid* deviceClass)
		{
			bool found;
			// With a device class, the check uses PixCheckDevicePresent; without one, it falls
			// back to the identifier-only check used by the single-argument overload.
			if (deviceClass != null)
			{
				bool present = NativeMethods.PixCheckDevicePresent(deviceId, deviceClass, 0);
				GC.KeepAlive(this);
				return present;
			}
			GC.KeepAlive(this);
			found = NativeMethods.CheckDevicePresent(deviceId, 0, 0);
			GC.KeepAlive(this);
			return found;
		}

		//---------------------------------------------------------------------
		[return: MarshalAs(UnmanagedType.U1)]
		protected unsafe bool FindDevice(char* deviceId)
		{
			bool found = NativeMethods.CheckDevicePresent(deviceId, 0, 0);
			GC.KeepAlive(this);
			return found;
		}

		//---------------------------------------------------------------------
		[return: MarshalAs(UnmanagedType.U1)]
		protected bool StoreDeviceData(object data, string tag)
		{
			bool result;
			string path;
			string folder;
			// Needs m_hardware set through the IHardware constructor; with the parameterless
			// constructor it is null and this dereference throws.
			string id = m_hardware.Id;
			folder = "Common\\DeviceData";
			// The file sits at CompanyDataPath\Common\DeviceData\<hardware Id>\<tag>, so each
			// device keeps its own data and the tag picks the file; if tag is a rooted path,
			// Path.Combine drops the earlier parts.
			path = Path.Combine(m_configuration.CompanyDataPath, folder, id, tag);
			// The result of SaveJson is passed through unchanged.
			result = SuiteProps.SaveJson(data, path, JsonTools.Flags.None);
			GC.KeepAlive(this);
			return result;
		}

		//---------------------------------------------------------------------
		[return: MarshalAs(UnmanagedType.U1)]
		protected bool LoadDeviceData(object data, string tag)
		{
			bool result;
			string path;
			string folder;
			string id = m_hardware.Id;
			folder = "Common\\DeviceData";
			path = Path.Combine(m_configuration.CompanyDataPath, folder, id, tag);
			// Reads from the same path StoreDeviceData writes, handing the caller's object to
			// LoadJson, so a tag stored earlier can be read back under the same hardware Id.
			result = SuiteProps.LoadJson(data, path);
			GC.KeepAlive(this);
			return result;
		}

		//---------------------------------------------------------------------
		public BaseHardwareDevice(IHardware hardware)
			: this()
		{
			// The flag becomes true only after the assignment, so if the try block does not
			// finish, the finally block disposes the partly built device.
			bool constructed;
			constructed = false;
			try
			{
				m_hardware = hardware;
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					// Dispose calls the subclass's Close, so any cleanup for an unfinished
					// construction goes through that override.
					Dispose();
				}
			}
		}

		//---------------------------------------------------------------------
		public BaseHardwareDevice()
		{
			// Runs first in both constructors, because the IHardware constructor chains here
			// before it stores the hardware.
			m_configuration = SuiteProps.Resolve<IConfiguration>();
			GC.KeepAlive(this);
		}

		//---------------------------------------------------------------------
		public virtual HardwareCaps Capabilities
		{
			get
			{
				return HardwareCaps.Undefined;
			}
		}
		//---------------------------------------------------------------------
		public virtual IHardware Hardware
		{
			get
			{
				return m_hardware;
			}
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// Reserved for devices that can be present but not connected; every other device counts as
		/// connected.
		/// </summary>
		public virtual bool IsConnected
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return true;
			}
		}
		//---------------------------------------------------------------------
		public virtual bool IsSimulated
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return false;
			}
		}
		//---------------------------------------------------------------------
		public virtual bool IsDemoMode
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return false;
			}
		}
		//---------------------------------------------------------------------
		public virtual string Serial
		{
			get
			{
				IProductInfo productInfo;
				string serial;
				IHardware hardware = m_hardware;
				// The result is null when there is no hardware, no device on it, or no
				// IProductInfo interface.
				if (hardware != null && hardware.Device != null)
				{
					// The base GetInterface returns null for IProductInfo, so a serial is only
					// found when a subclass overrides GetInterface.
					productInfo = this.GetInterface<IProductInfo>();
					if (productInfo != null)
					{
						serial = productInfo.Serial;
					}
					else
					{
						serial = null;
					}
					GC.KeepAlive(this);
					return serial;
				}
				GC.KeepAlive(this);
				return null;
			}
		}
		//---------------------------------------------------------------------
		public virtual string LongSerial
		{
			get
			{
				// Defaults to the short serial; subclasses override it when a longer form exists.
				return Serial;
			}
		}
		//---------------------------------------------------------------------
		public virtual object DeviceData
		{
			get
			{
				return null;
			}
		}

		//---------------------------------------------------------------------
		public virtual void SetLed(LedColors ledColor)
		{
		}
		//---------------------------------------------------------------------
		public virtual void SetProbeLed(Earside side, LedColors ledColor)
		{
		}
		//---------------------------------------------------------------------
		public virtual bool UseProbeLeds
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// The getter returns true whatever is assigned, because the base setter discards
				// the value.
				return true;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
			}
		}
		//---------------------------------------------------------------------
		public virtual void SetImpedance(OutputType outputType, int? impedance)
		{
		}
		//---------------------------------------------------------------------
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool SetHighPassFilter(OutputType outputType, int frequency)
		{
			// The base reports that no high-pass filter was set; subclasses that support filtering
			// override it.
			return false;
		}
		//---------------------------------------------------------------------
		public virtual bool IsPatientResponsePushed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return false;
			}
		}
		//---------------------------------------------------------------------
		public virtual int TalkMicrophoneNumber
		{
			get
			{
				// The talk and hit microphone numbers both default to 1.
				return 1;
			}
		}
		//---------------------------------------------------------------------
		public virtual int RemMicrophoneNumber
		{
			get
			{
				// Defaults to the second microphone, unlike the talk and hit microphones.
				return 2;
			}
		}
		//---------------------------------------------------------------------
		public virtual int HitMicrophoneNumber
		{
			get
			{
				return 1;
			}
		}

		//---------------------------------------------------------------------
		public virtual event Action<uint, string> DeviceError
		{
			// Synchronized accessors lock on the instance, so concurrent add and remove calls
			// cannot lose a handler while combining delegates.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_deviceError = (Action<uint, string>)Delegate.Combine(m_deviceError, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_deviceError = (Action<uint, string>)Delegate.Remove(m_deviceError, value);
				GC.KeepAlive(this);
			}
		}
		[SpecialName]
		//---------------------------------------------------------------------
		protected virtual void raise_DeviceError(uint code, string message)
		{
			// Reading the field into a local first means a handler removed on another thread
			// between the null check and the call cannot leave a null delegate to invoke.
			Action<uint, string> handler = m_deviceError;
			if (handler != null)
			{
				handler(code, message);
			}
		}

		//---------------------------------------------------------------------
		public virtual void InvokeDeviceError(uint code, string message)
		{
			// Public entry point that lets outside code raise DeviceError; it adds nothing to
			// raise_DeviceError.
			raise_DeviceError(code, message);
		}

		//---------------------------------------------------------------------
		public virtual double LevelLatency
		{
			get
			{
				// Base default; subclasses with a different level latency override it.
				return 20;
			}
		}

		//---------------------------------------------------------------------
		public virtual string GetText([MarshalAs(UnmanagedType.U1)] bool longFormat)
		{
			IProductInfo productInfo;
			string text;
			IHardware hardware = m_hardware;
			// Same guards as Serial: returns null unless the hardware, its device and an
			// IProductInfo interface are all present.
			if (hardware != null && hardware.Device != null)
			{
				productInfo = this.GetInterface<IProductInfo>();
				if (productInfo != null)
				{
					text = productInfo.GetText(longFormat);
				}
				else
				{
					text = null;
				}
				GC.KeepAlive(this);
				return text;
			}
			GC.KeepAlive(this);
			return null;
		}

		//---------------------------------------------------------------------
		public virtual T GetInterface<T>()
		{
			// The first request creates one BaseTalkForward, and every later request returns that
			// same instance.
			if (typeof(T) == typeof(IHardwareTalkForward))
			{
				if (m_baseTalkForward == null)
				{
					m_baseTalkForward = new BaseTalkForward();
				}
				return (T)(object)m_baseTalkForward;
			}
			// Every other interface yields null; if T is a value type, unboxing the null throws,
			// so T should be a reference type.
			return (T)(object)null;
		}
		//---------------------------------------------------------------------
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool UpdatePower(IHardwarePower power)
		{
			// The base reports that power was not updated.
			return false;
		}

		//---------------------------------------------------------------------
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both branches end in Close, because CloseOnFinalize only forwards to it.
			if (disposing)
			{
				Close();
			}
			else
			{
				CloseOnFinalize();
			}
		}
		//---------------------------------------------------------------------
		public void Dispose()
		{
			// Closes the device, then suppresses finalization so cleanup does not run again.
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		//---------------------------------------------------------------------
		private void CloseOnFinalize()
		{
			// Gives the non-disposing path its own method while it still forwards to Close.
			Close();
		}
	}
}
