using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CSharpUtils
{
    /// <summary>
    /// The uploader's preferences, kept in CloudUploader/User.config under the user's application
    /// data folder as configuration/appSettings/add elements; each value is the Base64 of its UTF-8
    /// text. The viewer's CloudViewModel reads the same file.
    /// </summary>
    public class ExternalPreferences
    {
        /// <summary>
        /// The StringValue of each member is its key in User.config.
        /// </summary>
        public enum ExternalPreference
        {
            [StringValue("ep_login_username")]
            clientID_str,
            [StringValue("ep_login_secretkey")]
            clientSec_str,
            [StringValue("ep_cloud_api_base_url")]
            cloudUrl_str,
            [StringValue("ep_local_folder_monitoring")]
            folderForMonitoring_str,
            [StringValue("ep_local_folder_uploaded")]
            folderForUploaded_str,
            [StringValue("ep_local_folder_rejected")]
            folderForRejected_str,
        }

        private static readonly object s_fileLock = new object();

        internal static string GetPreferencesFolderPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CloudUploader");
        }

        private static string GetPreferencesFilePath()
        {
            return Path.Combine(GetPreferencesFolderPath(), "User.config");
        }

        /// <summary>
        /// Null when the preference was never saved.
        /// </summary>
        public static string LoadPreference(ExternalPreference preference)
        {
            lock (s_fileLock)
            {
                string path = GetPreferencesFilePath();
                XElement entry = File.Exists(path) ? FindEntry(XDocument.Load(path), preference) : null;
                return entry == null ? null : CryptUtils.FromBase64((string)entry.Attribute("value"));
            }
        }

        public static void SavePreference(ExternalPreference preference, string value)
        {
            lock (s_fileLock)
            {
                string path = GetPreferencesFilePath();
                XDocument document = File.Exists(path) ? XDocument.Load(path)
                    : new XDocument(new XElement("configuration", new XElement("appSettings")));
                XElement entry = FindEntry(document, preference);
                if (entry == null)
                {
                    entry = new XElement("add", new XAttribute("key", StringEnum.GetString(preference)));
                    document.Root.Element("appSettings").Add(entry);
                }
                entry.SetAttributeValue("value", CryptUtils.GetBase64(value));
                Directory.CreateDirectory(GetPreferencesFolderPath());
                document.Save(path);
            }
        }

        /// <summary>
        /// A folder for the files made while uploading; it is created when missing.
        /// </summary>
        public static string GetTempFolderPath()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CloudUploader")).FullName;
        }

        private static XElement FindEntry(XDocument document, ExternalPreference preference)
        {
            string key = StringEnum.GetString(preference);
            return document.Root.Element("appSettings").Elements("add").FirstOrDefault(x => (string)x.Attribute("key") == key);
        }
    }
}
