/*
 * Holds named metadata values, each tagged with an Encoding, and links them to the parser wrapper.
 * CollectMetadata empties the store and raises OnCollectMetadata so subscribers refill it via
 * AddMetadata. LoadSettings parses a file, raises OnApplyMetadata for subscribers to apply it,
 * then shows any text they left in MetadataErrors as a warning notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Common.Notifications;
using MetadataParserWrapper;

namespace Common.Metadata
{
    [Export("MetadataStorage", typeof(MetadataStorage))]
    public class MetadataStorage
    {
        public MetadataParserWrapper.MetadataParserWrapper MetadataParser { get; private set; }
        
        private Dictionary<string, Tuple<object, Encoding>> _internalMetadataStorage;

        public string MetadataErrors { get; set; }
        public EventHandler OnCollectMetadata { get; set; }
        public EventHandler OnApplyMetadata { get; set; }

        public MetadataStorage()
        {
            Clear();
            MetadataParser = new MetadataParserWrapper.MetadataParserWrapper();
        }

        [Import("NotificationsViewModel", typeof (NotificationsViewModel))]
        public NotificationsViewModel NotificationsViewModel { get; set; }

        public void LoadSettings(string fileName)
        {
            // A null or empty name skips parsing and reports an error without raising
            // OnApplyMetadata.
            if (String.IsNullOrEmpty(fileName) || !MetadataParser.ReadAndParseMetadata(fileName))
            {
                NotificationsViewModel.AddNotification(Notification.CreateNotification("Settings", "Failed to read settings from " + fileName, NotificationSeverity.Error));
                return;
            }
            // Reset so that only problems reported by this run's OnApplyMetadata handlers reach
            // the warning.
            MetadataErrors = string.Empty;
            if (OnApplyMetadata != null) OnApplyMetadata(this, EventArgs.Empty);
            if (string.IsNullOrEmpty(MetadataErrors) || NotificationsViewModel == null) return;
            NotificationsViewModel.AddNotification(Notification.CreateNotification("Settings", MetadataErrors, NotificationSeverity.Warning));
            
        }

        public void Clear()
        {
            _internalMetadataStorage = new Dictionary<string, Tuple<object, Encoding>>();
        }

        public void AddMetadata(string fieldName, object data, Encoding enc = Encoding.SE_NONE)
        {
            // Indexer assignment overwrites an existing entry, so a repeated field name keeps the
            // last value and encoding.
            _internalMetadataStorage[fieldName] = new Tuple<object, Encoding>(data, enc);
        }

        public void RemoveMetadata(string fieldName)
        {
            _internalMetadataStorage.Remove(fieldName);
        }

        public Dictionary<string, Tuple<object, Encoding>> GetMetadataCopy()
        {
            return _internalMetadataStorage;
        }

        public void CollectMetadata()
        {
            // A new dictionary for each collection keeps entries from an earlier collection out of
            // the result.
            Clear();
            if (OnCollectMetadata != null) OnCollectMetadata(this, null);
        }
    }

    public enum Encoding
    {
        SE_NONE,
        SE_BASE64,
        SE_CDATA,
    }
}
