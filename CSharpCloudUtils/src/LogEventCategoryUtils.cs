/*
 * Ranks log categories: INFORMATION is 5, WARNING is 7, and UNKNOWN, ERROR and SUCCESS share 10.
 */
using System.Collections.Generic;

namespace CSharpCloudUtils
{
    public class LogEventCategoryUtils
    {
        public static bool IsEqualOrGreater(LogEventCategory c1, LogEventCategory c2)
        {
           Dictionary<LogEventCategory, int> dic = new Dictionary<LogEventCategory,int>();

           dic.Add(LogEventCategory.INFORMATION, 5);
           dic.Add(LogEventCategory.WARNING, 7);
           dic.Add(LogEventCategory.UNKNOWN, 10);
           dic.Add(LogEventCategory.ERROR, 10);
            dic.Add(LogEventCategory.SUCCESS, 10);

           // For example, ERROR versus SUCCESS is true in both directions. A category missing from
           // the table throws KeyNotFoundException.
           return (dic[c1] >= dic[c2]);
        }
    }
}
