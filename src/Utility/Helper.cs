using System;

namespace KIWIMonitor.Utility
{
    public static class Helper
    {
        /// <summary>Время (местное, если не указано иное) в секунды Unix.</summary>
        public static long DateTimeToUnixTimeStamp(DateTime dt)
        {
            return new DateTimeOffset(dt).ToUnixTimeSeconds();
        }
    }
}
