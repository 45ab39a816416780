/*
 * Holds four integer gap settings for the masking noise screen, each exposed as a property over a
 * private field. The Group, Label and View attributes on each property supply a group key, a label
 * key and slider arguments (20, 80, 5) for whatever builds the settings view from them. Setters
 * store the new value, and the first three raise a change notification through the base Settings
 * class.
 */
using Common.Config.Attributes;

namespace Common.Config.TestSettings.Aud.Common
{
    /// <summary>
    /// 蒙蔽噪声设置界面
    /// </summary>
    public class MaskingSettings : global::Common.Config.Settings
    {
        /// <summary>
        /// Each backing field starts at 0 until its setter assigns a value.
        /// </summary>
        private int m_headphoneAirAirGap;
        private int m_insertAirAirGap;
        private int m_airBoneGap;
        private int m_boneBoneGap;

        /// <summary>
        /// 气导-气导差值
        /// </summary>
        [Group("Aircounductor_Group")]
        [Label("HeadphoneAirAirGab_Desc")]
        [View(ViewType.Slider, 20, 80, 5)]
        public int HeadphoneAirAirGap
        {
            get
            {
                return m_headphoneAirAirGap;
            }
            set
            {
                // Returning early on an equal value means a no-op set raises no notification;
                // setting 45 when the field already holds 45 returns here.
                if (value == m_headphoneAirAirGap) return;
                m_headphoneAirAirGap = value;
                // The string must match the property name exactly, since it is the name listeners
                // receive as the changed property.
                base.OnPropertyChanged("HeadphoneAirAirGap");
            }
        }

        /// <summary>
        /// 气导-气导差值
        /// </summary>
        [Group("Aircounductor_Group")]
        [Label("InsertAirAirGap_Desc")]
        [View(ViewType.Slider, 20, 80, 5)]
        public int InsertAirAirGap
        {
            get
            {
                return m_insertAirAirGap;
            }
            set
            {
                if (value == m_insertAirAirGap) return;
                m_insertAirAirGap = value;
                base.OnPropertyChanged("InsertAirAirGap");
            }
        }

        /// <summary>
        /// 气导-骨导差值
        /// </summary>
        [Group("Aircounductor_Group")]
        [Label("AirBoneGap_Desc")]
        [View(ViewType.Slider, 20, 80, 5)]
        public int AirBoneGap
        {
            get
            {
                return m_airBoneGap;
            }
            set
            {
                if (value == m_airBoneGap) return;
                m_airBoneGap = value;
                base.OnPropertyChanged("AirBoneGap");
            }
        }


        /// <summary>
        /// 骨导-骨导差值
        /// </summary>
        [Group("Boneconductor_Group")]
        [Label("AirBoneGap_Desc")]
        [View(ViewType.Slider, 20, 80, 5)]
        public int BoneBoneGap
        {
            get
            {
                return m_boneBoneGap;
            }
            set
            {
                m_boneBoneGap = value;
            }
        }
    }
}
