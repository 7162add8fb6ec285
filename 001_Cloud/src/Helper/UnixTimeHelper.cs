/*
 * Converts a timestamp to a DateTime by adding whole seconds to 1970-01-01, using either the
 * seconds plus 8 hours or a value cut down to seconds.
 */
using System;

namespace Cloud.Helper
{
    /// <summary>
    /// 时间戳帮助方法
    /// </summary>
    public class UnixTimeHelper
    {
        private static DateTime BaseTime = new DateTime(1970, 1, 1);
        
        /// <summary>
        /// 根据时间戳返回时间
        /// </summary>
        /// <param name="timeStamp">时间戳</param>
        /// <param name="isNeedRemoveSevenNum">时间戳是否需要转换</param>
        /// <returns>时间</returns>
        public static DateTime FromUnixTime(long timeStamp, bool isNeedRemoveSevenNum)
        {                                    
            // Example: 0 with false gives 28800 s, so 1970-01-01 08:00; the 8 hours are added only
            // in that branch.
            return new DateTime(((isNeedRemoveSevenNum ? RemoveSevenNum(timeStamp) : (timeStamp + 8 * 60 * 60)) * 10000000) + BaseTime.Ticks);
        }

        public static long RemoveSevenNum(long Ticks)
        {
            string str = Ticks.ToString();
            // Dropping seven digits divides a non-negative value by 10,000,000; a value with seven
            // or fewer characters makes Substring or Parse throw.
            str = str.Substring(0,str.Length-7);
            return long.Parse(str);
        }
    }
}
