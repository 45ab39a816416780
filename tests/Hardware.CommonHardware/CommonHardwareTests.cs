/*
 * Unit tests for the building blocks of the common hardware layer: product info without supervisor
 * access, mixer line routing and muting, power supply state, REM calibration data, and the mapping
 * from output and input types to device pins. The small subclasses below fill in each abstract
 * base only as far as needed, so the behaviour under test is the base classes' own. Each test
 * makes fresh objects, and the only shared state it reads is the static supervisor flag.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Hardware.CommonHardware;
using Xunit;

namespace Tests.CommonHardware
{
    public class ProductInfoTests
    {
        [Fact]
        public unsafe void WithoutSupervisorKeyNothingIsWritten()
        {
            // The product info is built on a null mode-switch pointer, so every result checked
            // below comes from the access checks alone.
            var info = new ProductInfo("device", (CModeSwitch*)null, ProductType.REM, 0);

            // HaveSupervisorAccess is read on the type, not on the instance, so this checks state
            // held for the whole process, and the test holds only while no supervisor key is
            // present.
            Assert.False(ProductInfo.HaveSupervisorAccess);
            Assert.False(info.CanWrite);
            // Without supervisor access the write is refused and reports false, and afterwards the
            // serial and the text are still null.
            Assert.False(info.Write(1, 0, 0, "123", 0xFFFFFFFF, 0));
            Assert.Null(info.Serial);
            Assert.Null(info.GetText(true));
        }
    }

    public class MixerLineTests
    {
        /// <summary>
        /// Mixer line for the AC1Left output with only Mic1 and Mic2 as inputs. Every index maps to
        /// 0 and Write discards its data, so only the base class's damping, mute and routing state
        /// is exercised.
        /// </summary>
        private class Line : BaseMixerLine
        {
            public Line() : base(OutputPinType.AC1Left, new List<InputPinType> { InputPinType.Mic1, InputPinType.Mic2 }) { }
            protected override int InputIndex(InputPinType inputType) => 0;
            protected override int OutputIndex() => 0;
            protected override unsafe void Write(byte* data, uint size) { }
        }

        [Fact]
        public void InputIsRoutedOnlyBelowTheMuteDamping()
        {
            var line = new Line();
            // A new line starts with every input muted, so it is routed to nothing.
            Assert.False(line.IsRoutedToAny);
            Assert.True(line.IsInputMuted(InputPinType.Mic1));

            // A damping of 199 lies below the mute damping, so Mic1 counts as routed and the line
            // has a signal. Mic2 keeps its muted start state.
            line.SetExternalDamping(InputPinType.Mic1, 199);
            Assert.True(line.IsRoutedTo(InputPinType.Mic1));
            Assert.False(line.IsRoutedTo(InputPinType.Mic2));
            Assert.True(line.HaveSignal);

            // MuteExternalDampings mutes every input again, and the line ends up routed to
            // nothing, as when it was new.
            line.MuteExternalDampings();
            Assert.False(line.IsRoutedToAny);
        }

        [Fact]
        public void MuteInputReportsOnlyAChange()
        {
            var line = new Line();
            line.SetExternalDamping(InputPinType.Mic1, 10);
            // NeedUpdate is cleared here so that the next assertion sees only the flag set by the
            // mute itself.
            line.NeedUpdate = false;

            Assert.True(line.MuteInput(InputPinType.Mic1, true));
            Assert.True(line.NeedUpdate);
            // MuteInput returns true only when the mute state actually changes. Muting Mic1 a
            // second time changes nothing, and TalkBack is not one of this line's inputs, so both
            // calls return false.
            Assert.False(line.MuteInput(InputPinType.Mic1, true));
            Assert.False(line.MuteInput(InputPinType.TalkBack, true));
            Assert.True(line.IsInputMuted(InputPinType.Mic1));
            Assert.False(line.HaveSignal);
        }
    }

    public class HardwarePowerTests
    {
        [Fact]
        public void UnknownSupplyCountsAsConnected()
        {
            // A new power object has no state recorded for Main, and an unknown supply reads as
            // connected until SetConnected records otherwise.
            var power = new BaseHardwarePower();
            Assert.True(power.IsConnected(PowerType.Main));

            power.SetConnected(PowerType.Main, false);
            Assert.False(power.IsConnected(PowerType.Main));
        }
    }

    public class RemCalibrationTests
    {
        private static RemHitMicrophoneData Mic(double value) => new RemHitMicrophoneData { Serial = "s", Value = value };

        [Fact]
        public void BothSidesNeedReferenceAndProbe()
        {
            var calibration = new RemCalibration();
            // The left side gets both a Reference and a Probe value, while the right side gets
            // only a Reference.
            calibration.SetData(Earside.Left, RemHitCalibrationType.Reference, Mic(1));
            calibration.SetData(Earside.Left, RemHitCalibrationType.Probe, Mic(2));
            calibration.SetData(Earside.Right, RemHitCalibrationType.Reference, Mic(3));

            Assert.True(calibration.IsValid(Earside.Left));
            Assert.False(calibration.IsValid(Earside.Right));
            // A single side is valid only when it has both a Reference and a Probe. Both is valid
            // only when the left and right sides are each valid, so the incomplete right side
            // makes it false.
            Assert.False(calibration.IsValid(Earside.Both));
            // SetCalValue rejects NaN and returns false, which leaves the right side's probe
            // unset.
            Assert.False(calibration.SetCalValue(Earside.Right, RemHitCalibrationType.Probe, double.NaN));
        }

        [Fact]
        public void BinaryRoundTripKeepsTheValues()
        {
            var calibration = new RemCalibration();
            calibration.SetCalValue(Earside.Right, RemHitCalibrationType.Probe, -3.5);
            calibration.SetDeviceSerial(Earside.Right, "P-1");

            var copy = new RemCalibration();
            // ToBinary and FromBinary carry both the calibration value and the device serial of
            // each side into a fresh object.
            Assert.True(copy.FromBinary(calibration.ToBinary()));
            Assert.Equal(-3.5, copy.GetCalValue(Earside.Right, RemHitCalibrationType.Probe));
            Assert.Equal("P-1", copy.GetDeviceSerial(Earside.Right));
            // A two-byte array is too short to hold a calibration, so FromBinary reports false.
            Assert.False(copy.FromBinary(new byte[] { 1, 2 }));
        }
    }
    public class DevicePinTests
    {
        /// <summary>
        /// Minimal device with no outputs. Output and Input expose the base class's protected pin
        /// mapping so the tests can call it directly.
        /// </summary>
        private class Device : BaseHardwareDevice
        {
            public override bool Open(bool quickOpen) => false;
            public override void Close() { }
            public override bool IsOpen { get => false; set { } }
            public override IList<OutputType> Outputs => new List<OutputType>();
            public override Dictionary<InputType, double> VuMeterValues => new Dictionary<InputType, double>();
            public OutputPinType Output(OutputType outputType) => GetOutputPin(outputType);
            public InputPinType Input(InputType inputType) => GetInputPin(inputType);
        }

        [Fact]
        public void OutputsMapToTheirPinsAndMixedOutputsAreRejected()
        {
            var device = new Device();
            Assert.Equal(OutputPinType.AC2Right, device.Output(OutputType.AC2Right));
            // Output types are mapped to pins, and the names may differ: USB1Left becomes
            // UsbOut1Left.
            Assert.Equal(OutputPinType.UsbOut1Left, device.Output(OutputType.USB1Left));
            // An output value that combines two flags has no single pin, so the mapping throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => device.Output(OutputType.AC1 | OutputType.BC));
        }

        [Fact]
        public void InputsMapToThePinOfTheSameName()
        {
            var device = new Device();
            Assert.Equal(InputPinType.Reference, device.Input(InputType.Reference));
            Assert.Equal(InputPinType.Coupler, device.Input(InputType.Coupler));
            Assert.Equal(InputPinType.ToneGenerator2, device.Input(InputType.ToneGenerator2));
            // Undefined has no pin and throws, while every named input maps to the pin with the
            // same name.
            Assert.Throws<ArgumentException>(() => device.Input(InputType.Undefined));
        }
    }
}
