/*
 * Holds advanced options for the NAL approach: limiting, reference position and orientation,
 * wideband compression threshold and coupler target type. Each is a change-notifying property
 * carrying the group, label, view and excluded-value attributes the settings editor reads. Values
 * are plain fields with defaults, and no property depends on another.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Targets;
using Newtonsoft.Json.Linq;
using Common.Config.TestSettings.Rem.Fitting.Enum;

namespace Common.Config.TestSettings.Rem.Fitting
{
        /// <summary>
        /// This class tracks settings specific to the NAL approach but are more advanced
        /// than the basic settings in the tabs.
        /// </summary>
        public class FittingNalSettings : Settings
        {
            /// <summary>
            /// Defaults apply to a newly constructed object. Values loaded from saved settings
            /// replace them through the setters.
            /// </summary>
            private NalLimiting m_limiting = NalLimiting.SSPL90;
            private NalReferencePosition m_referencePosition = NalReferencePosition.FreeField;
            /// <summary>
            /// No initializer, so orientation starts at the enum's zero value.
            /// </summary>
            private NalReferenceOrientation m_referenceOrientation;
            /// <summary>
            /// The default of 52 sits inside the 0–100 range, step 1, that the View attribute gives
            /// the slider. The setter itself does not clamp, so values assigned in code are stored
            /// as given.
            /// </summary>
            private int m_widebandSignalCompressionThreshold = 52;
            private NalCouplerTargetType m_couplerTargetType = NalCouplerTargetType.Adult;
            
            [Group(STR.Advanced_Group)]
            [ExcludedValues(NalLimiting.Invalid)]
            [Label(STR.Limiting_Desc)]
            public NalLimiting Limiting
            {
                get { return m_limiting; }
                set { SetProperty(value, ref m_limiting); }
            }

            [Group(STR.Advanced_Group)]
            [ExcludedValues(NalReferencePosition.Invalid)]
            [Label(STR.ReferencePosition_Desc)]
            public NalReferencePosition ReferencePosition
            {
                get { return m_referencePosition; }
                set { SetProperty(value, ref m_referencePosition); }
            }

            [Group(STR.Advanced_Group)]
            [ExcludedValues(NalReferencePosition.Invalid)]
            [Label(STR.ReferenceOrientation_Desc)]
            public NalReferenceOrientation ReferenceOrientation
            {
                get { return m_referenceOrientation; }
                set { SetProperty(value, ref m_referenceOrientation); }
            }

            [Group(STR.Advanced_Group)]
            [Label(STR.WidebandSignalCompressionThreshold_Desc)]
            [View(ViewType.Slider, 0, 100, 1)]
            public int WidebandSignalCompressionThreshold
            {
                get { return m_widebandSignalCompressionThreshold; }
                // Any int is accepted here. The slider's range only limits what the editor offers.
                set { SetProperty(value, ref m_widebandSignalCompressionThreshold); }
            }

            [Group(STR.Advanced_Group)]
            [ExcludedValues(NalCouplerTargetType.Invalid)]
            [Label(STR.CouplerTargetType_Desc)]
            [ToolTip("ClientOrAdultREUR")]
            public NalCouplerTargetType CouplerTargetType
            {
                // Defaults to Adult. The editor offers every NalCouplerTargetType value except
                // Invalid.
                get { return m_couplerTargetType; }
                set { SetProperty(value, ref m_couplerTargetType); }
            }
        }
    }
