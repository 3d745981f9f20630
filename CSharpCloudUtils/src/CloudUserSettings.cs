/*
 * Groups the cloud URL and three local folder paths and writes them to external preferences.
 * Constructing CloudUserSettings builds fresh settings and saves them at once. The URL always
 * starts from the CLOUD_API_BASE_URL constant, while the folders are read from preferences. Each
 * non-null folder gets a trailing separator before it is saved.
 */
using CSharpUtils;
using System;

namespace CSharpCloudUtils
{
    public class CloudUserSettings
    {
        public CloudSettings CloudSettings;
        public LocalFoldersSettings LocalFoldersSettings;


        public CloudUserSettings()
        {
            InitializeSettingsFromPreferences();
        }

        public  void InitializeSettingsFromPreferences()
        {
            CloudSettings = new CloudSettings();
            LocalFoldersSettings = new LocalFoldersSettings();
            // Saving right after construction replaces any stored cloud URL with the constant
            // default. It also rewrites the folder preferences in their normalised form.
            SaveToExternal();
        }

        public  void SaveToExternal()
        {
            // Null checks let a caller clear either group without SaveToExternal throwing.
            if(CloudSettings != null) CloudSettings.SaveToExternal();
            if(LocalFoldersSettings != null) LocalFoldersSettings.SaveToExternal();
        }

       

    }
    public class CloudSettings
    {
        public string Url;

        public CloudSettings()
        {
            // Unlike the folder paths, the URL is not read back from preferences, so a saved URL
            // does not survive a new CloudSettings.
            Url = CloudConsts.CLOUD_API_BASE_URL;
        }
        public void  SaveToExternal()
        {
            ExternalPreferences.SavePreference(ExternalPreferences.ExternalPreference.cloudUrl_str, Url);
        }
    }

    public class LocalFoldersSettings
    {
        public string FolderForMonitoring;
        public string FolderForUploaded;
        public string FolderForRejected;

        public LocalFoldersSettings()
        {
            // A folder preference that loads as null stays null, and SaveToExternal then leaves it
            // unsaved.
            FolderForMonitoring = ExternalPreferences.LoadPreference(ExternalPreferences.ExternalPreference.folderForMonitoring_str);
            FolderForUploaded = ExternalPreferences.LoadPreference(ExternalPreferences.ExternalPreference.folderForUploaded_str);
            FolderForRejected = ExternalPreferences.LoadPreference(ExternalPreferences.ExternalPreference.folderForRejected_str);

       
        }
        public  void SaveToExternal()
        {
            // The field itself is changed, so the in-memory path matches what was saved. For
            // example, "C:\data" becomes "C:\data\", "C:/data/" is left as is, and an empty string
            // becomes a lone backslash.
            if (FolderForMonitoring != null)
            {
                if (FolderForMonitoring.EndsWith("\\") == false && FolderForMonitoring.EndsWith("/") == false)
                {
                    FolderForMonitoring = FolderForMonitoring + "\\";
                }

                ExternalPreferences.SavePreference(ExternalPreferences.ExternalPreference.folderForMonitoring_str, FolderForMonitoring);
            }
            if (FolderForUploaded != null)
            {
                if (FolderForUploaded.EndsWith("\\") == false && FolderForUploaded.EndsWith("/") == false)
                {
                    FolderForUploaded = FolderForUploaded + "\\";
                }

                ExternalPreferences.SavePreference(ExternalPreferences.ExternalPreference.folderForUploaded_str, FolderForUploaded);
            }
            if (FolderForRejected != null)
            {
                if (FolderForRejected.EndsWith("\\") == false && FolderForRejected.EndsWith("/") == false)
                {
                    FolderForRejected = FolderForRejected + "\\";
                }
                ExternalPreferences.SavePreference(ExternalPreferences.ExternalPreference.folderForRejected_str, FolderForRejected);
            }
        }
    }
}
