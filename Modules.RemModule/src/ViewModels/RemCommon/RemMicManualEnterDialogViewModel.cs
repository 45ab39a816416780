/*
 * Copies the four stored calibration values into plain properties at construction and lets the
 * view edit them. On OK, it writes back only the values that differ from the stored ones. An ear
 * is saved only if one of its values was accepted, and the core is reset once if either ear
 * changed. Cancel leaves the calibration untouched, since nothing is written before OK.
 */
using System.Windows;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.RemModule.Views.RemCommon;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Manual entry of the REM microphones' calibration values (reference and probe of each ear),
    /// for when no machine calibration may be done. OK stores and saves the values that changed;
    /// the core then starts its measurements afresh.
    /// </summary>
    public class RemMicManualEnterDialogViewModel : BaseDialogViewModel
    {
        private readonly IRemCore m_remCore;
        private readonly IRemHitCalibration m_calibration;

        public RemMicManualEnterDialogViewModel(IRemCore remCore, IRemHitCalibration calibration)
        {
            m_remCore = remCore;
            m_calibration = calibration;
            m_title = Resources.Microphone_Calibration;
            // Replaces the base dialog's buttons; OK is enabled only when a calibration object
            // exists.
            m_buttons.Clear();
            m_buttons.Add(new DialogButton(ButtonType.OK, () => m_calibration != null));
            m_buttons.Add(new DialogButton(ButtonType.Cancel));

            LeftReference = Get(Earside.Left, RemHitCalibrationType.Reference);
            LeftProbe = Get(Earside.Left, RemHitCalibrationType.Probe);
            RightReference = Get(Earside.Right, RemHitCalibrationType.Reference);
            RightProbe = Get(Earside.Right, RemHitCalibrationType.Probe);
        }

        public double LeftReference { get; set; }
        public double LeftProbe { get; set; }
        public double RightReference { get; set; }
        public double RightProbe { get; set; }

        /// <summary>
        /// A missing calibration reads as 0 for every field.
        /// </summary>
        private double Get(Earside earside, RemHitCalibrationType micType) => m_calibration?.GetCalValue(earside, micType) ?? 0;

        protected override bool OnOK()
        {
            if (m_calibration == null)
                return true;

            // The non-short-circuit | makes both Set calls run, so the probe value is still
            // written when the reference value has already changed.
            var left = Set(Earside.Left, RemHitCalibrationType.Reference, LeftReference) | Set(Earside.Left, RemHitCalibrationType.Probe, LeftProbe);
            var right = Set(Earside.Right, RemHitCalibrationType.Reference, RightReference) | Set(Earside.Right, RemHitCalibrationType.Probe, RightProbe);
            if (left)
                m_calibration.Save(Earside.Left);
            if (right)
                m_calibration.Save(Earside.Right);
            if (left || right)
                m_remCore.Reset(true);
            return true;
        }

        private bool Set(Earside earside, RemHitCalibrationType micType, double value)
        {
            // Unchanged values are skipped, and a changed value counts only if SetCalValue accepts
            // it. For example, with the left reference unchanged at 1.5 and the left probe
            // accepted from 0 to 0.7, left is true and only the left ear is saved.
            return value != Get(earside, micType) && m_calibration.SetCalValue(earside, micType, value);
        }

        protected override FrameworkElement GenerateView() => new RemMicManualEnterDialogView(this);
    }
}
