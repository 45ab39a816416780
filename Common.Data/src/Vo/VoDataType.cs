/*
 * Kinds of data records. Members take implicit values 0 to 7 in declaration order, so reordering
 * them changes their numbers.
 */
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Data.Vo
{
    public enum VoDataType
    {
        /// <summary>
        /// This member is zero, so an unset field of this type reads as Undefined.
        /// </summary>
        Undefined,

        /// <summary>
        /// In-Ear
        /// </summary>
        InsideEar,

        /// <summary>
        /// Aided
        /// </summary>
        HearingAid,

        /// <summary>
        /// Портрет
        /// </summary>
        Portrait,

        Ear,

        Pictures,

        SingleFrame,

        Telecoil
    }
}
