/*
 * Defines the kinds of event logged by the upload code, each tagged with display text and a
 * severity category, and LogEvent, the record of one such event. A LogEvent holds a timestamp,
 * type, trimmed description, optional upload file and URL, plus flags for data grid display and
 * user notification. GetEventAsLine writes the event as one XML element string and the XmlElement
 * constructor reads it back, with description and URL base64 encoded. A static counter shared by
 * all instances hands each new object the next EventID. GetEventCategory and GetString read the
 * enum attributes, and ShouldNotifyUser combines the Read flag with the category check in
 * LogEventTypeUtils.
 */
using CSharpUtils;
using System.Xml;
using System;

namespace CSharpCloudUtils
{
	using System.Linq;
	using System.Text;
	using System.Windows.Forms;
    
    /// <summary>
    /// Members are written to XML by name and read back with Enum.Parse, so renaming one makes
    /// older saved lines fail to parse, while reordering does not. The StringValue text feeds
    /// GetString and the category attribute feeds GetEventCategory.
    /// </summary>
    public enum LogEventType
    {
        [StringValue("Error creating the monitor")]
        [LogEventTypeCategory(LogEventCategory.ERROR)]
        LE_ERROR_CREATING_MONITOR,
        [StringValue("Unknown event")]
        [LogEventTypeCategory(LogEventCategory.WARNING)]
        LE_UNKNOWN,
        [StringValue("New file is coming out")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_NEW_FILE,
        [StringValue("Upload in progress")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_START_UPLOADING_FILE,
        [StringValue("File has been uploaded")]
        [LogEventTypeCategory(LogEventCategory.SUCCESS)]
        LE_FILE_UPLOADED,
        [StringValue("File has been rejected")]
        [LogEventTypeCategory(LogEventCategory.ERROR)]
        LE_FILE_REJECTED,
        [StringValue("Moving file to uploaded files folder")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_MOVING_TO_UPLOADED,
        [StringValue("Moving file to rejected files folder")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_MOVING_TO_REJECTED,
        [StringValue("Error of uploading file")]
        [LogEventTypeCategory(LogEventCategory.ERROR)]
        LE_ERROR_UPLOADING_FILE,
        [StringValue("Monitor is being created")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_MONITOR_CREATING,
        [StringValue("Monitor has been started")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_MONITOR_STARTED,
        [StringValue("Monitor has been stopped")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_MONITOR_STOPPED,
        [StringValue("Monitor has been destroyed")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_MONITOR_DESTROYED,
        [StringValue("Waiting for Internet connection")]
        [LogEventTypeCategory(LogEventCategory.WARNING)]
        LE_WAITING_INTERNET_CONNECTION,
        [StringValue("Internet connection has been established")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_INTERNET_CONNECTION_ESTABLISHED,
        [StringValue("Changed folder for monitoring")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_LOCAL_FOLDER_CHANGED_FOR_MONITORING,
        [StringValue("Changed folder for uploaded files")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_LOCAL_FOLDER_CHANGED_FOR_UPLOADED,
        [StringValue("Changed folder for rejected files")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_LOCAL_FOLDER_CHANGED_FOR_REJECTED,
        [StringValue("Wrong local folder path for monitoring")]
        [LogEventTypeCategory(LogEventCategory.ERROR)]
        LE_WRONG_LOCAL_FOLDER_FOR_MONITORING,
        [StringValue("Wrong local folder path for uploaded")]
        [LogEventTypeCategory(LogEventCategory.ERROR)]
        LE_WRONG_LOCAL_FOLDER_FOR_UPLOADED,
        [StringValue("Wrong local folder path for rejected")]
        [LogEventTypeCategory(LogEventCategory.ERROR)]
        LE_WRONG_LOCAL_FOLDER_FOR_REJECTED,
        [StringValue("Cloud API URL has been changed")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_CLOUD_API_URL_CHANGED,
        [StringValue("Wrong filename format")]
        [LogEventTypeCategory(LogEventCategory.ERROR)]
        LE_WRONG_FILENAME_FORMAT,
        [StringValue("Monitor is waiting for new files")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_WAITING_NEW_FILES,
        [StringValue("Sync paused")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_WAITING_FOR_START_MONITOR,
        [StringValue("Failed to download stones data")]
        [LogEventTypeCategory(LogEventCategory.ERROR)]
        LE_ERROR_GETTING_STONES_DATA,
        [StringValue("Stones data has been downloaded")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_STONES_DATA_DOWNLOADED,
        /// <summary>
        /// Shows the same text as LE_FILE_UPLOADED, so GetString output alone does not tell the two
        /// apart.
        /// </summary>
        [StringValue("File has been uploaded")]
        [LogEventTypeCategory(LogEventCategory.SUCCESS)]
        LE_URL_OBTAINED_FOR_MEDIA,
        [StringValue("XML file with stone parameters has been uploaded")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_XML_FILE_WITH_STONE_PARAMETERS_UPLOADED,
        [StringValue("Error of uploading XML file with stone parameters")]
        [LogEventTypeCategory(LogEventCategory.ERROR)]
        LE_ERROR_UPLOADING_XML_FILE_WITH_STONE_PARAMETERS,
        [StringValue("Metadata has been extracted from all files")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_METADATA_EXTRACTED_FROM_ALL_FILES_IN_FOLDER,
        [StringValue("Video has been downloaded")]
        [LogEventTypeCategory(LogEventCategory.INFORMATION)]
        LE_VIDEO_DOWNLOADED,
    }

    /// <summary>
    /// GetEventCategory returns UNKNOWN when an event type carries no category attribute.
    /// </summary>
    public enum LogEventCategory
    {
        [StringValue("Information")]
        INFORMATION,
        [StringValue("Warning")]
        WARNING,
        [StringValue("Error")]
        ERROR,
        [StringValue("Success")]
        SUCCESS,
        [StringValue("Unknown")]
        UNKNOWN,
    }

    public class LogEvent : ICloneable
    {
        public DateTime TimeStamp;
        public LogEventType EventType;
        public string DetailedDescription;
        public bool Read;
        public FileForUploadToCloud FileForUpload;
        public string URL;
        /// <summary>
        /// Attribute names shared by the XML constructor and GetEventAsLine; a saved line reads
        /// back only while both use the same names.
        /// </summary>
        private const string XML_ATTRIBUTE_NAME_TIMESTAMP = @"le_timestamp";
        private const string XML_ATTRIBUTE_NAME_EVENTTYPE = @"le_eventtype";
        private const string XML_ATTRIBUTE_NAME_DESCRIPTION = @"le_description";
        private const string XML_ATTRIBUTE_NAME_URL = @"le_url";

        /// <summary>
        /// Shared counter: each constructor takes its value and then increments it, so IDs go 1, 2,
        /// 3 in creation order within a process. IDs are not saved, so an event read from XML gets
        /// a new one.
        /// </summary>
        private static ulong EVENT_ID = 1;

        public ulong EventID;

        public bool NeedToUpdateLogLine;
        public bool LogLineUpdated;

        /// <summary>
        /// Every constructor sets this to -1 and NeedToAddToDataGrid to true; neither is written by
        /// GetEventAsLine.
        /// </summary>
        public int RowIndexInDataGrid;

        public bool NeedToAddToDataGrid;

        public bool Logged;

        /// <summary>
        /// Rebuilds an event from an element made by GetEventAsLine. Absent attributes keep the
        /// defaults set first (now, LE_UNKNOWN, empty description), while Logged and Read start
        /// true, so ShouldNotifyUser returns false for restored events; the other constructors
        /// leave Read false.
        /// </summary>
        public LogEvent(XmlElement xe)
        {
            this.TimeStamp = DateTime.Now;
            this.EventType = LogEventType.LE_UNKNOWN;
            this.DetailedDescription = "";
            this.RowIndexInDataGrid = -1;
            this.NeedToAddToDataGrid = true;
            this.EventID = EVENT_ID++;
            this.Logged = true;
            this.Read = true;
            // now reading the rest params
            if (xe.HasAttribute(XML_ATTRIBUTE_NAME_TIMESTAMP))
            {
                string strTimestamp = xe.GetAttribute(XML_ATTRIBUTE_NAME_TIMESTAMP);
                // The value was written with DateTime.ToString(), and both calls use the current
                // culture, so the line must be read under a culture that parses that format or
                // Parse throws FormatException.
                this.TimeStamp = DateTime.Parse(strTimestamp);
            }
            if (xe.HasAttribute(XML_ATTRIBUTE_NAME_EVENTTYPE))
            {
                string strEventType = xe.GetAttribute(XML_ATTRIBUTE_NAME_EVENTTYPE);
                // Throws ArgumentException if the text matches no LogEventType member.
                this.EventType = (LogEventType)Enum.Parse(typeof(LogEventType), strEventType);
            }
            if (xe.HasAttribute(XML_ATTRIBUTE_NAME_DESCRIPTION))
            {
                string strDescr = xe.GetAttribute(XML_ATTRIBUTE_NAME_DESCRIPTION);
                // Decoded with CryptUtils.FromBase64, matching the GetBase64 call in
                // GetEventAsLine.
                this.DetailedDescription = CryptUtils.FromBase64(strDescr);
            }
            if (xe.HasAttribute(XML_ATTRIBUTE_NAME_URL))
            {
                string strURL = xe.GetAttribute(XML_ATTRIBUTE_NAME_URL);
                this.URL = CryptUtils.FromBase64(strURL);
            }
            // The upload file's own attributes sit on the same element as the event's, so it is
            // rebuilt from that element too.
            FileForUpload = FileForUploadToCloud.CreateFromXmlElement(xe);
        }

        /// <summary>
        /// Builds a lone element in a throwaway document and returns its OuterXml, one line the
        /// XmlElement constructor can read back. EventID, Read, Logged and the grid flags are not
        /// written.
        /// </summary>
        public string GetEventAsLine()
        {
            XmlDocument doc = new XmlDocument();
            // create new element for event
            XmlElement eventElement = doc.CreateElement("event");
            eventElement.SetAttribute(XML_ATTRIBUTE_NAME_TIMESTAMP, this.TimeStamp.ToString());
            eventElement.SetAttribute(XML_ATTRIBUTE_NAME_EVENTTYPE, this.EventType.ToString());
            eventElement.SetAttribute(XML_ATTRIBUTE_NAME_DESCRIPTION, CryptUtils.GetBase64(this.DetailedDescription));
            eventElement.SetAttribute(XML_ATTRIBUTE_NAME_URL, CryptUtils.GetBase64(this.URL));
            if (this.FileForUpload != null)
            {
                FileForUpload.SetDataToXmlElementAsAttributes(eventElement);
            }
            return eventElement.OuterXml;
        }

        /// <summary>
        /// Leaves EventType as LE_UNKNOWN; a null details keeps the empty description, anything
        /// else is trimmed.
        /// </summary>
        public LogEvent(string details)
        {
            this.TimeStamp = DateTime.Now;
            this.EventType = LogEventType.LE_UNKNOWN;
            this.DetailedDescription = "";
            this.RowIndexInDataGrid = -1;
            this.NeedToAddToDataGrid = true;
            this.EventID = EVENT_ID++;
            if (details != null)
            {
                this.DetailedDescription = details.Trim();
            }
        }

        public LogEvent(LogEventType eventType, string details)
        {
            this.TimeStamp = DateTime.Now;
            this.EventType = LogEventType.LE_UNKNOWN;
            this.DetailedDescription = "";
            this.RowIndexInDataGrid = -1;
            this.NeedToAddToDataGrid = true;
            this.EventID = EVENT_ID++;
            this.EventType = eventType;
            if (details != null)
            {
                this.DetailedDescription = details.Trim();
            }

        }

        public LogEvent(LogEventType eventType, string details, FileForUploadToCloud fileForUpload)
        {
            this.TimeStamp = DateTime.Now;
            this.EventType = LogEventType.LE_UNKNOWN;
            this.DetailedDescription = "";
            this.RowIndexInDataGrid = -1;
            this.NeedToAddToDataGrid = true;
            this.EventID = EVENT_ID++;
            this.EventType = eventType;
            if (details != null)
            {
                this.DetailedDescription = details.Trim();
            }
            this.FileForUpload = fileForUpload;
            // An uploaded-file event starts with the URL text "In progress", which SetURL can
            // replace later.
            if (eventType == LogEventType.LE_FILE_UPLOADED)
            {
                this.URL = "In progress";
            }
        }

        /// <summary>
        /// Takes the URL as given and leaves the description empty.
        /// </summary>
        public LogEvent(LogEventType eventType, FileForUploadToCloud fileForUpload, string url)
        {
            this.TimeStamp = DateTime.Now;
            this.EventType = LogEventType.LE_UNKNOWN;
            this.DetailedDescription = "";
            this.RowIndexInDataGrid = -1;
            this.NeedToAddToDataGrid = true;
            this.EventID = EVENT_ID++;
            this.EventType = eventType;
            this.FileForUpload = fileForUpload;
            this.URL = url;
        }

        public void SetURL(string url)
        {
            this.URL = url;
        }

        public LogEvent(LogEventType eventType)
        {
            this.TimeStamp = DateTime.Now;
            this.EventType = LogEventType.LE_UNKNOWN;
            this.DetailedDescription = "";
            this.RowIndexInDataGrid = -1;
            this.NeedToAddToDataGrid = true;
            this.EventID = EVENT_ID++;
            this.EventType = eventType;
        }

        /// <summary>
        /// For LE_NEW_FILE this gives "&lt;timestamp&gt; -- New file is coming out --- details",
        /// using the type's StringValue text and the culture's default timestamp format.
        /// </summary>
        public string GetString()
        {
            string retStr = "";
            retStr += this.TimeStamp.ToString();
            retStr += " -- ";
            retStr += StringEnum.GetString(this.EventType);
            retStr += " --- ";
            retStr += this.DetailedDescription;
            return retStr;
        }

        public bool ShouldNotifyUser(LogEventCategory minCategoryLevel)
        {
            // An event marked read never notifies, whatever its category.
            if (this.Read)
            {
                // if event has been read, user already know it
                return false;
            }
            return LogEventTypeUtils.ShouldNotifyUser(this.EventType, minCategoryLevel);
        }

        /// <summary>
        /// The copy keeps the same EventID and flags; only FileForUpload is cloned separately, so
        /// changes to the copy's file object do not reach the original, while the strings are
        /// shared.
        /// </summary>
        public object Clone()
        {
            LogEvent copyObj = (LogEvent)this.MemberwiseClone();
            if (this.FileForUpload != null)
            {
                copyObj.FileForUpload = (FileForUploadToCloud)this.FileForUpload.Clone();
            }
            return copyObj;
        }

        /// <summary>
        /// Finds the enum field named by EventType through reflection and returns the category from
        /// its LogEventTypeCategory attribute, or UNKNOWN when the field has none.
        /// </summary>
        public LogEventCategory GetEventCategory()
        {
            System.Reflection.FieldInfo fieldInfo = this.EventType.GetType().GetField(this.EventType.ToString());
            LogEventTypeCategoryAttribute[] attributes = fieldInfo.GetCustomAttributes(typeof(LogEventTypeCategoryAttribute), false) as LogEventTypeCategoryAttribute[];
            if (attributes.Length > 0)
            {
                return attributes[0].Value;
            }
            return LogEventCategory.UNKNOWN;
        }
    }
}
