using Common.Interfaces.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Data.Vng.Caloric
{
    /// <summary>
    /// Тип проводимого теста
    /// </summary>
    public enum CaloricType
    {
        /// <summary>
        /// Охлаждение канала
        /// </summary>
        Cool,

        /// <summary>
        /// Нагрев канала
        /// </summary>
        Warm
    }
}
