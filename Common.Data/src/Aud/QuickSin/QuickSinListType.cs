using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Data.Aud.QuickSin
{
    public enum QuickSinListType
    {
        /// <summary>
        /// Normal is 0, so it is the value of an unset or default list type.
        /// </summary>
        Normal, // Обычные списки
        Hfe, // Высокочастотная эмфаза
        HfeLp, // Высокочастотная эмфаза с низкочастотной фильтрацией
        /// <summary>
        /// Practice lists are a separate kind from the three scored variants above.
        /// </summary>
        Practice // Тренировочные списки
    }
}
