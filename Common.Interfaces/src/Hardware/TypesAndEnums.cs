using System;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware;

/// <summary>
/// Defines PS cycle power types.
/// </summary>
public enum PowerType {
	/// <summary>
	/// Power outlet.
	/// </summary>
	Main,

	/// <summary>
	/// USB3 device.
	/// </summary>
	USB3,

	/// <summary>
	/// External device.
	/// </summary>
	External,
	Battery,
	Power,
	Control
}

/// <summary>
/// Enumeration used in firmware upload progress events.
/// </summary>
public enum ProgressState {
	/// <summary>
	/// No known state.
	/// </summary>
	Undefined,

	/// <summary>
	/// Prepare for firmware upload.
	/// </summary>
	Preparing,

	/// <summary>
	/// Uploading firmware.
	/// </summary>
	Uploading,

	/// <summary>
	/// Writing firmware.
	/// </summary>
	Writing,

	/// <summary>
	/// Firware update done.
	/// </summary>
	Finished,

	/// <summary>
	/// Rebooting.
	/// </summary>
	Rebooting,

	/// <summary>
	/// Reboot done.
	/// </summary>
	RebootDone,

	/// <summary>
	/// Power cycle required.
	/// </summary>
	PowerCycleRequired,

	/// <summary>
	/// File error.
	/// </summary>
	FileError,

	/// <summary>
	/// Communication error.
	/// </summary>
	CommunicationError,

	/// <summary>
	/// Firmware write error.
	/// </summary>
	WriteError,

	/// <summary>
	/// Firmware verification error.
	/// </summary>
	VerificationError,
}

/// <summary>
/// Specifies various caps for hardware monitor.
/// </summary>
[Flags]
public enum MonitorCaps {
	/// <summary>
	/// Specifies that driver has none of the below capabilities.
	/// </summary>
	HaveNone = 0,

	/// <summary>
	/// Specifies that driver have all levels below. 
	/// </summary>
	HaveAll = 0xFF,

	/// <summary>
	/// Specifies that driver have signal level.
	/// </summary>
	HaveSignalLevel = 1 << 0,

	/// <summary>
	/// Specifies that driver have masking level.
	/// </summary>
	HaveMaskingLevel = 1 << 1,

	/// <summary>
	/// Specifies that driver have talk-back level.
	/// </summary>
	HaveTalkBackLevel = 1 << 2,

	/// <summary>
	/// Specifies that driver have both left and right editable levels. 
	/// </summary>
	LinkedLevels = 1 << 8,

	/// <summary>
	/// Specifies that driver can set the signal in advanced mode.
	/// </summary>
	CanSetSignalAdvanced = 1 << 9,

	/// <summary>
	/// Specifies that driver can switch the signal on and off remotely.
	/// </summary>
	CanSetSignalOnOffRemote = 1 << 10,

	/// <summary>
	/// Specifies that driver can set talk-back in advanced mode.
	/// </summary>
	CanSetTalkbackAdvanced = 1 << 11,

	/// <summary>
	/// Specifies that driver has a signal level range.
	/// </summary>
	HasSignalLevelRange = 1 << 12,

	/// <summary>
	/// Specifies that the monitor is one object shared by all users.
	/// </summary>
	IsGlobalObject = 1 << 13,

	/// <summary>
	/// Specifies that driver can pause the sound.
	/// </summary>
	CanPauseSound = 1 << 14,
	HearDeviceCtrl = 1 << 3
}

/// <summary>
/// Used to select input
/// </summary>
public enum InputPinType {
	/// <summary>
	/// Unknown device type.
	/// </summary>
	Undefined,

	/// <summary>
	/// Readline USB 1 Io.
	/// </summary>
	Usb1,

	/// <summary>
	/// Readline USB 2 Io.
	/// </summary>
	Usb2,

	/// <summary>
	/// Hardware microphone 1.
	/// </summary>
	Mic1,

	/// <summary>
	/// Hardware microphone 2.
	/// </summary>
	Mic2,

	/// <summary>
	///  Microphone for Talk-back function.
	/// </summary>
	TalkBack,

	/// <summary>
	/// REM Reference microphone on the left ear.
	/// </summary>
	RefLeft,

	/// <summary>
	/// REM In the ear microphone (tube) on the left ear.
	/// </summary>
	TubeLeft,

	/// <summary>
	/// REM Reference microphone on the right ear.
	/// </summary>
	RefRight,

	/// <summary>
	/// REM In-the-ear microphone (tube) on the right ear
	/// </summary>
	TubeRight,

	/// <summary>
	/// REM Coupler microphone (only left ear is measured).
	/// Coupler is only measured in left side input.
	/// </summary>
	Coupler,

	/// <summary>
	/// REM Reference microphone. (Coupler)
	/// </summary>
	Reference,

	/// <summary>
	/// Speech Module/Impedance Module Audiometer #1 input.
	/// </summary>
	ChipA1,

	/// <summary>
	/// Speech Module/Impedance Module Audiometer #2 input.
	/// </summary>
	ChipA2,

	/// <summary>
	/// Speech Module/Impedance Module Masking #1 input.
	/// </summary>
	ChipB1,

	/// <summary>
	/// Speech Module, Not used.
	/// </summary>
	ChipB2,

	/// <summary>
	/// Tone Generator module. (Verification module).
	/// Note: This input is not directly available as input pin type.
	/// </summary>
	ToneGenerator1,

	/// <summary>
	/// Tone Generator module. (Verification module).
	/// Note: This input is not directly available as input pin type.
	/// </summary>
	ToneGenerator2,

	/// <summary>
	/// Equalizer module. (Verification module).
	/// Note: This input is not directly avaiable as input pin type.
	/// </summary>
	Equalizer1,

	/// <summary>
	/// Equalizer module. (Verification module)
	/// Note: This input is not directly avaiable as input pin type.
	/// </summary>
	Equalizer2,
	AccExt1,
	AccExt2,
	AccExt3,
	AccExt4,
	Mic3,
	ExtInput,
	ControlInput,
	Fm,
	AudInput,
	PhoneIn,
	IN_LEFT_HIGH_PASS,
	IN_RIGHT_HIGH_PASS,
	OUT_LEFT_HIGH_PASS,
	OUT_RIGHT_HIGH_PASS,
	CoreMic,
	ProbeMic,
	BTMic,
	BTLEMic,
	MicFeedback,
	Mic4,
	PC,
	PC1,
	PCAudio,
	PC2,
	UCS1,
	UCS2,
	UCS3,
	InterfaceAudio,
	TT,
	AnalogPhone,
	WirelessPhone,
	Comm,
	StreamingAudioBridge,
	Dongle,
	UsbAudioLine1,
	CD,
	Bluetooth,
	AUX1,
	FMTuner,
	DABTuner,
	PlaybackMode1,
	PlaybackMode1Mixed,
	PlaybackMode2,
	XSPortLeft,
	XSPortRight,
	XS1,
	XS2,
	OpticalIn,
	OpticalOut,
	CDMerus,
	TapeIn
}

/// <summary>
/// Used to specify which connector is being used/assigned
/// bitflag because of wireless transmitter /receiver.
/// bitflag because of earphone left/right esint serial number.
/// </summary>
[Flags]
public enum OutputPinType {
	/// <summary>
	/// No output pin.
	/// </summary>
	Undefined = 0x00,

	/// <summary>
	/// AC output 1.
	/// </summary>
	AC1 = 1,

	/// <summary>
	/// AC output 1 left.
	/// </summary>
	AC1Left = AC1 + Left,

	/// <summary>
	/// AC output 1 right.
	/// </summary>
	AC1Right = AC1 + Right,

	/// <summary>
	/// AC output 2
	/// </summary>
	AC2 = 2,

	/// <summary>
	/// AC output 2 left.
	/// </summary>
	AC2Left = AC2 + Left,

	/// <summary>
	/// AC output 2 right.
	/// </summary>
	AC2Right = AC2 + Right,

	/// <summary>
	/// BC output.
	/// </summary>
	BC = 4,

	/// <summary>
	/// BC output left.
	/// </summary>
	BCLeft = BC + Left,

	/// <summary>
	/// BC output right.
	/// </summary>
	BCRight = BC + Right,

	/// <summary>
	/// Free field output.
	/// </summary>
	FF = 8,

	/// <summary>
	/// Free Field output left. (Not supported by hardware)
	/// </summary>
	FFLeft = FF + Left,

	/// <summary>
	/// Free Field output right.
	/// </summary>
	FFRight = FF + Right,

	/// <summary>
	/// Free field amplifier.
	/// </summary>
	FFAmp = 16,

	/// <summary>
	/// Free field amplifier left.
	/// </summary>
	FFAmpLeft = FFAmp + Left,

	/// <summary>
	/// Free field amplifier right.
	/// </summary>
	FFAmpRight = FFAmp + Right,

	/// <summary>
	/// Hardware monitor headset.
	/// </summary>
	MonitorHeadset = 32,

	/// <summary>
	/// Hardware monitor headset left.
	/// </summary>
	MonitorHeadsetLeft = MonitorHeadset + Left,

	/// <summary>
	/// Hardware monitor headset right.
	/// </summary>
	MonitorHeadsetRight = MonitorHeadset + Right,

	/// <summary>
	/// Client headset output
	/// </summary>
	ClientHeadset = 64,

	/// <summary>
	/// Client headset output left.
	/// </summary>
	ClientHeadsetLeft = ClientHeadset + Left,

	/// <summary>
	/// Client headset output right.
	/// </summary>
	ClientHeadsetRight = ClientHeadset + Right,

	/// <summary>
	/// TeleLoop.
	/// </summary>
	TeleLoop = 128,

	/// <summary>
	/// Teleloop left. (Not supported by hardware)
	/// </summary>
	TeleLoopLeft = TeleLoop + Left,

	/// <summary>
	/// Teleloop right. (Not supported by hardware)
	/// </summary>
	TeleLoopRight = TeleLoop + Right,

	/// <summary>
	/// Extension output 1.
	/// </summary>
	UsbOut1 = 256,

	/// <summary>
	/// Extension output 1 left.
	/// </summary>
	UsbOut1Left = UsbOut1 + Left,

	/// <summary>
	/// Extension output 1 right.
	/// </summary>
	UsbOut1Right = UsbOut1 + Right,

	/// <summary>
	/// Exstension output 2.
	/// </summary>
	UsbOut2 = 512,

	/// <summary>
	/// Extension output 2 left.
	/// </summary>
	UsbOut2Left = UsbOut2 + Left,

	/// <summary>
	/// Extension output 2 right.
	/// </summary>
	UsbOut2Right = UsbOut2 + Right,

	/// <summary>
	/// Speech module 1410 Masking #1.
	/// </summary>
	ChipB = 1024,

	/// <summary>
	/// Speech module 1410 Masking #1 left.
	/// </summary>
	ChipB1 = ChipB + Left,

	/// <summary>
	/// Speech module 1410 Masking #1 right.
	/// </summary>
	ChipB2 = ChipB + Right,

	/// <summary>
	/// Speech module 1410 Audiometer 1.
	/// </summary>
	ChipA = 2048,

	/// <summary>
	/// Speech module 1410 Audiometer 1 left.
	/// </summary>
	ChipA1 = ChipA + Left,

	/// <summary>
	/// Speech module 1410 Audiometer 1 right.
	/// </summary>
	ChipA2 = ChipA + Right,

	/// <summary>
	/// Equalizer #1.
	/// </summary>
	Equalizer1 = 4096,

	/// <summary>
	/// Equalizer #2.
	/// </summary>
	Equalizer2 = 8192,

	/// <summary>
	/// Left side flag.
	/// </summary>
	Left = 1 << 29,

	/// <summary>
	/// Right side flag.
	/// </summary>
	Right = 1 << 30,

	/// <summary>
	/// Both flag.
	/// </summary>
	Both = Left + Right,

	/// <summary>
	/// Side flag. Same as Both.
	/// </summary>
	Side = Both,
	Phone = 1 << 14,
	Fm = 1 << 15,
	Aux = 1 << 16,
	Guide = 1 << 17
}

/// <summary>
/// Specifies the REM Hit calibration (microphone) types.
/// </summary>
public enum RemHitCalibrationType {
	/// <summary>
	/// Unknown calibration type.
	/// </summary>
	Undefined,

	/// <summary>
	/// Reference microphone.
	/// </summary>
	Reference,

	/// <summary>
	/// Probe microphone.
	/// </summary>
	Probe,

	/// <summary>
	/// Coupler microphone.
	/// </summary>
	Coupler,
	NormalFq,
	Coupler125Hz,
}

/// <summary>
/// Specifies the filter types used when reading an SPL meter.
/// </summary>
public enum SplMeterFilterType {
	/// <summary>
	/// No filter defined.
	/// </summary>
	Undefined,

	/// <summary>
	/// Filter selected automatically.
	/// </summary>
	Auto,

	/// <summary>
	/// Tone filter.
	/// </summary>
	Tone,

	/// <summary>
	/// Narrow band noise filter.
	/// </summary>
	NarrowBandNoise,

	/// <summary>
	/// Broad band noise filter.
	/// </summary>
	BroadBandNoise,
}

/// <summary>
/// Specifies various caps for talk forward.
/// </summary>
[Flags]
public enum TalkForwardCaps {
	/// <summary>
	/// No capabilities.
	/// </summary>
	None = 0,

	/// <summary>
	/// Normal capabilities.
	/// </summary>
	Normal = HaveInputVUMeter | HaveInputGain | SupportAuxStream,

	/// <summary>
	/// Specifies that an input VU meter is available.
	/// </summary>
	HaveInputVUMeter = 1 << 0,

	/// <summary>
	/// Specifies that input gain is available.
	/// </summary>
	HaveInputGain = 1 << 1,

	/// <summary>
	/// Specifies that an auxiliary stream is supported.
	/// </summary>
	SupportAuxStream = 1 << 2,

	/// <summary>
	/// Specifies that an input audio stream is needed.
	/// </summary>
	NeedInputAudioStream = 1 << 3,

	/// <summary>
	/// Specifies that a mono microphone can be sent.
	/// </summary>
	CanSendMonoMic = 1 << 4,

	/// <summary>
	/// Specifies that a stereo microphone can be sent.
	/// </summary>
	CanSendStereoMic = 1 << 5,

	/// <summary>
	/// Specifies that voice (VOX) detection is available.
	/// </summary>
	CanVoXDetection = 1 << 6,
}
