/*
 * Adds an ear side, a caloric type and an IsEmpty flag to a VNG curve. The parameterized
 * constructor writes the fields directly, with empty defaulting to false, and each property setter
 * passes its own name to SetProperty.
 */
using Common.Interfaces.Enums;

namespace Common.Data.Vng.Caloric
{
    public class CaloricCurveData : VngCurveData
    {
        private Earside m_earside;
        private CaloricType m_caloricType;
        private bool m_isEmpty;
        public CaloricCurveData()
        {
        }
        public CaloricCurveData( Earside earside, CaloricType caloricType, bool empty = false )
        {
            m_earside = earside;
            m_caloricType = caloricType;
            m_isEmpty = empty;
        }

        public Earside Earside
        {
            get { return m_earside; }
            set { SetProperty( value, ref m_earside, "Earside" ); }
        }
        public CaloricType CaloricType
        {
            get { return m_caloricType; }
            set { SetProperty( value, ref m_caloricType, "CaloricType" ); }
        }
        public bool IsEmpty
        {
            get { return m_isEmpty; }
            set { SetProperty( value, ref m_isEmpty, "IsEmpty" ); }
        }
    }
}
