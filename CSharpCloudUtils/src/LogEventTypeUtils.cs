/*
 * Decides whether a log event should reach the user. It finds the event's category from the
 * attribute on its enum member and compares that category's rank with a minimum level.
 */
namespace CSharpCloudUtils
{
    public class LogEventTypeUtils
    {
        public static bool ShouldNotifyUser(LogEventType eventType, LogEventCategory minCategoryLevel)
        {
            LogEventCategory cat = LogEventTypeUtils.GetEventCategory(eventType);

            bool enoughHighCat = LogEventCategoryUtils.IsEqualOrGreater(cat, minCategoryLevel);

            // Upload events show only when their category strictly outranks the minimum. For
            // example, with both ranked 10, the general check gives true but this line turns it to
            // false.
            if (eventType == LogEventType.LE_FILE_UPLOADED && LogEventCategoryUtils.IsEqualOrGreater(minCategoryLevel, cat)) enoughHighCat = false;
            return enoughHighCat;
        }
        public static LogEventCategory GetEventCategory(LogEventType eventType)
        {
            System.Reflection.FieldInfo fi = eventType.GetType().GetField(eventType.ToString());
            LogEventTypeCategoryAttribute[] attributes =
                (LogEventTypeCategoryAttribute[])fi.GetCustomAttributes(
                typeof(LogEventTypeCategoryAttribute), false);

            // Members without the attribute count as UNKNOWN, which ranks at 10.
            if (attributes.Length > 0)
            {
                return attributes[0].Value;
            }
            return LogEventCategory.UNKNOWN;

        }
    }
}
