/*
 * Classifies EqPoint filter types by enum order: LowPassButterworth and every later member count
 * as high order.
 */
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Common
{
    public static class FilterTypeExtensions
    {
        public static bool IsHighOrder(this EqPoint.FilterType type)
        {
            return (type >= EqPoint.FilterType.LowPassButterworth);
        }
    }
}
