using System;
using Cloud_API_ManagedWrapper;
using CSharpCloudUtils;

namespace CSharpCloudUploader
{
    /// <summary>
    /// The uploader's start: the folder monitor works on its own thread until the process is
    /// stopped.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            ClientParams clientParams = new ClientParams();
            CloudUserSettings settings = new CloudUserSettings();
            CloudFolderMonitor monitor = new CloudFolderMonitor();
            if (!monitor.Initialize(clientParams, settings, CloudUploadTargetManaged.COLLECTOR, false))
            {
                Console.WriteLine("The folder monitor could not start: check the folders, client ID and secret in User.config.");
                return 1;
            }
            return 0;
        }
    }
}
