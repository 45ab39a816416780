using System;
using Common.Data.Vng.Caloric;
using Common.Interfaces.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Data.Vng
{
    /// <summary>
    /// Определение стороны глаза
    /// </summary>
    [Flags]
    public enum EyeSide
    {
        /// <summary>
        /// These values are sequential, not separate bits: Left is 0 and Both is not Left | Right.
        /// Compare with == instead of bit tests, because HasFlag(Left) is true for every value.
        /// </summary>
        Undefined = -1,

        /// <summary>
        /// Левый
        /// </summary>
        Left = 0,

        /// <summary>
        /// Правый
        /// </summary>
        Right = 1,

        /// <summary>
        /// Оба глаза
        /// </summary>
        Both = 2,
    }

    /// <summary>
    /// Определяет тип саккады для видеокамеры
    /// </summary>
    public enum SaccadeType
    {
        /// <summary>
        /// Undefined is 0, so a new or default value reads as no saccade phase.
        /// </summary>
        Undefined,

        /// <summary>
        /// Начала саккады
        /// </summary>
        Start,

        /// <summary>
        /// Конец саккады
        /// </summary>
        End,

        /// <summary>
        /// Continue is 3 and has no summary; it comes after Start and End in order.
        /// </summary>
        Continue
    }
}
