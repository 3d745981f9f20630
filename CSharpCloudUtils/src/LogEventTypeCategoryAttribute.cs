/*
 * Tags a LogEventType member with a category, which GetEventCategory reads back through Value.
 */
using System;

namespace CSharpCloudUtils
{
    public class LogEventTypeCategoryAttribute : System.Attribute
    {

        private LogEventCategory m_cat;

        public LogEventTypeCategoryAttribute(LogEventCategory cat)
        {
            m_cat = cat;
        }
        public LogEventCategory Value
        {
            get { return m_cat; }
        }
    }

    
}
