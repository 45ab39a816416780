/*
 * Lists audiometer features; Description attributes give short labels to three of them, and the
 * other members have none.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Common
{
    public enum AudFeature
    {
        [Description("HiFi")]
        HighFrequency,

        [Description("AutoAud")]
        AutoAudiometry,

        Screener,

        Masking,

        Speech,

        Kiosk,
        [Description("BC")]
        BoneConduction,
        Speaker,
        QuickSin,
        TwoChannels,
        DPOae,
        Hda1Speech
    }
}
