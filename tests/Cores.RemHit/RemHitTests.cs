/*
 * Unit tests for OutputControl, run against a stub routed device that reports one output and does
 * nothing on every hardware call. Each test builds its own control, so none of them share gain,
 * level or suspend state. Between them they check how input gain spreads over the channels, that
 * output gain may only attenuate, and that suspending and resuming updates must come in pairs.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.RemHit;
using Hardware.CommonHardware;
using Tests.Shims;
using Xunit;

namespace Tests.RemHit
{
    public class OutputControlTests
    {
        /// <summary>
        /// Stub device whose calls all do nothing or return false or zero, so each result the tests
        /// check comes from OutputControl's own bookkeeping and not from hardware.
        /// </summary>
        private class Device : BaseRoutedHardwareDevice
        {
            public override bool Open(bool quickOpen) => false;
            public override void Close() { }
            public override bool IsOpen { get => false; set { } }
            public override IList<OutputType> Outputs => new List<OutputType> { OutputType.AC1 };
            public override Dictionary<InputType, double> VuMeterValues => new Dictionary<InputType, double>();
            public override void SetRoutingValue(OutputType outputType, InputType inputType, double dampning) { }
            public override void ClearRoutingValues(OutputType outputType) { }
            public override bool MuteInput(OutputType outputType, InputType inputType, bool mute) => false;
            public override void SetLevel(OutputType outputType, double level) { }
            public override bool GetInputGainRange(InputType inputType, ref double min, ref double max) => false;
            public override bool SetInputGain(InputType inputType, double gain) => false;
            public override double GetMaxLevel(OutputType outputType, SignalType signalType, int? frequency) => 0;
            public override void Apply() { }
        }

        [Fact]
        public void InputGainWithoutChannelSetsBothChannels()
        {
            var control = new OutputControl(new FakeHardware { Device = new Device() }, IntPtr.Zero);
            // A gain given without a channel is stored for the channels at large, and the next
            // line then overrides channel 1 alone.
            control.SetInputGain(-6);
            control.SetInputGain(-3, 1);

            Assert.Equal(-6, control.GetInputGain(0));
            Assert.Equal(-3, control.GetInputGain(1));
            // Channel 5 was never set by index, yet it reads the channel-less value of -6, so any
            // channel without its own value falls back to that value.
            Assert.Equal(-6, control.GetInputGain(5));
        }

        [Fact]
        public void OutputGainIsAttenuationOnly()
        {
            var control = new OutputControl(new FakeHardware { Device = new Device() }, IntPtr.Zero);
            // A gain of 0 is accepted and 1 throws, so the bound lies between them: any positive
            // value, which would amplify, is refused.
            control.SetOutputGain(Earside.Both, 0);
            Assert.Throws<ArgumentException>(() => control.SetOutputGain(Earside.Left, 1));
        }

        [Fact]
        public void UnbalancedResumeIsRefused()
        {
            var control = new OutputControl(new FakeHardware { Device = new Device() }, IntPtr.Zero);
            // SuspendUpdate runs the action with updates held and resumes them when it returns, so
            // the suspend flag is already cleared on the next line and the new level of 40 has
            // been kept.
            control.SuspendUpdate(() => control.Level = 40);
            Assert.False(control.IsUpdateSuspended);
            Assert.Equal(40, control.Level);
            // Nothing is left suspended at this point, so a lone ResumeUpdate is unbalanced.
            // Assert.Throws checks for the exact type, which means the control must throw a plain
            // Exception and not a subclass.
            Assert.Throws<Exception>(() => control.ResumeUpdate(true));
        }
    }
}
