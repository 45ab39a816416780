namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Extension methods fot the HiType enum
    /// </summary>
    public static class HearingIsntrumentExtensions
    {
        /// <summary>
        /// Returns true, if you can connect a tube to the given HiType
        /// </summary>
        /// <param name="hiType">Hearing instrument type</param>
        /// <returns>True, if tube can be connected to the given HiType</returns>
        public static bool HaveTube(this HiType hiType)
        {
            // Any HiType not listed, including members added later, reports no tube.
            switch (hiType)
            {
                case HiType.BTE:
                case HiType.BODY:
                case HiType.OPEN:
                    return true;
            }

            return false;
        }
    }
}
