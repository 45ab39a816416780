/*
 * Declares an attribute holding an optional earliest and latest DateTime for a setting. Either
 * bound may be null, and the parameterless constructor leaves both null.
 */
using System;

namespace Common.Config.Attributes
{
    /// <summary>
    /// Specifies min and/or max allowed DateTime values.
    /// </summary>
    public class DateTimeValuesAttribute : Attribute
    {
        protected readonly DateTime? m_min;
        protected readonly DateTime? m_max;

        public DateTimeValuesAttribute()
        { }

        public DateTimeValuesAttribute(DateTime? min, DateTime? max)
        {
            m_min = min;
            m_max = max;
        }

        public DateTime? Min => m_min;
        public DateTime? Max => m_max;
    }
}
