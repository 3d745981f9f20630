/*
 * Connects the application to a cloud stone catalog and to a separately installed uploader tool.
 * On construction it reads the uploader's per-user config file and Base64-decodes four settings:
 * the catalog URL, the manufacturer ID, the manufacturer key and the monitored folder. Each cloud
 * call first configures the shared CCloudAPIManaged singleton with those settings before using it.
 * Basis and model requests run on BackgroundWorker threads and report back through a handler the
 * caller supplies, while stone parameters are fetched synchronously. The uploader's install folder
 * is read from the registry on every access and drives both IsUploaderEnabled and StartUploader.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;
using Cloud_API_ManagedWrapper;

namespace ViBoxCloud
{
    /// <summary>
    /// Exported to MEF under the contract name "CloudViewModel"; StoneViewModel imports it by the
    /// same name, so the two strings must stay equal.
    /// </summary>
    [Export("CloudViewModel", typeof(CloudViewModel))]
    public class CloudViewModel
    {
        private const string UPLOADER_EXECUTABLE_NAME = "CloudUploader.exe";
        /// <summary>
        /// Registry.GetValue takes a full path that begins with the hive name. This key is read
        /// first in the native view and then, below, under Wow6432Node.
        /// </summary>
        private const string UPLOADER_REGESTRY_KEY_X86 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{1FC4D417-5012-46C3-AE56-B4B2CADBD497}_is1";
        private const string UPLOADER_REGESTRY_KEY_X64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{1FC4D417-5012-46C3-AE56-B4B2CADBD497}_is1";
        private const string UPLOADER_PATH_VALUE_NAME = @"Inno Setup: App Path";

        /// <summary>
        /// Settings are read only once, here. If the config file is missing, all four settings stay
        /// null and IsUploaderEnabled stays false for the life of this instance.
        /// </summary>
        public CloudViewModel()
        {
            LoadUploaderSettings();
        }

        /// <summary>
        /// Needs both a monitored folder from the config and an install folder from the registry;
        /// the registry is queried again on every read of this property.
        /// </summary>
        public bool IsUploaderEnabled
        {
            get { return !string.IsNullOrEmpty(UploadFolderPath) && !string.IsNullOrEmpty(UploaderPath); }
        }

        public string UploaderPath 
        {
            get
            {
                object path = null;
                // GetValue returns null both when the key is absent and when the value is absent,
                // because null is passed as the default, so either case falls through to the
                // second view. Security, I/O and argument errors are swallowed and leave null,
                // which callers treat as not installed.
                try
                {
                    path = Registry.GetValue(UPLOADER_REGESTRY_KEY_X86, UPLOADER_PATH_VALUE_NAME, null)
                        ?? Registry.GetValue(UPLOADER_REGESTRY_KEY_X64, UPLOADER_PATH_VALUE_NAME, null);
                }
                catch (System.Security.SecurityException)
                { }
                catch (System.IO.IOException)
                { }
                catch (ArgumentException)
                { }

                // A value stored with a non-string registry type also comes back as null here.
                return path as string;
            }
        }

        /// <summary>
        /// A response counts as success only if it exists, carries an HTTP response, has result
        /// code OK and has a status in the 2xx range. Integer division maps 204 to 2, but 301 to 3
        /// and 404 to 4.
        /// </summary>
        public bool CheckResponse(COpResultManaged in_response, bool showMessage = true)
        {
            if (in_response == null)
            {
                return false;
            }
            if (!in_response.HasHTTPResponse())
            {
                return false;
            }

            if (in_response.GetCode() != ResultCodeManaged.OK
                || in_response.GetHTTPStatusCode() / 100 != 2)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Result of GetStoneModel. GetStoneModel sets only IsError and leaves Path null in both
        /// the success and the error case.
        /// </summary>
        public class DownloadEventArgs : EventArgs
        {
            public string Path { get; set; }

            public bool IsError { get; set; }

            public DownloadEventArgs(bool isError, string path = null)
            {
                IsError = isError;
                Path = path;
            }
        }

        /// <summary>
        /// Result of GetStoneBasis. Transform is the array returned by GetLastStoneBasis, or null
        /// on error.
        /// </summary>
        public class BasisEventArgs : EventArgs
        {
            public double[] Transform { get; set; }

            public bool IsError { get; set; }

            public BasisEventArgs(bool isError, double[] transform = null)
            {
                IsError = isError;
                Transform = transform;
            }
        }

        /// <summary>
        /// Returns false synchronously, without ever calling handler, when id or orientation is
        /// empty. Otherwise it starts a worker and returns true at once. The handler runs later
        /// from RunWorkerCompleted with a null sender; BackgroundWorker raises that event on the
        /// starting thread's synchronization context when there is one.
        /// </summary>
        public bool GetStoneBasis(string id, string orientation, EventHandler<BasisEventArgs> handler)
        {
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(orientation))
            {
                return false;
            }

            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.DoWork += (o, args) =>
                {
                    // The singleton is shared with GetStoneModel and GetStoneParams, so it is
                    // configured again with URL, temp folder and credentials on each call rather
                    // than assumed ready.
                    CCloudAPIManaged manager = CCloudAPIManaged.GetInstance();
                    // Result stays null when any setup step fails, and the completion handler
                    // turns that null into an error event.
                    args.Result = null;

                    if (!manager.SetBaseURL(CatalogUrl))
                    {
                        return;
                    }
                    if (!manager.SetTempFolder(System.IO.Path.GetTempPath()))
                    {
                        return;
                    }
                    if (!manager.SetAuthorizationParams(ManufacturerID, ManufacturerKey))
                    {
                        return;
                    }

                    args.Result = manager.GetLastStoneBasis(id, orientation);
                };
            worker.RunWorkerCompleted += (s, e) =>
            {
                // An exception thrown inside DoWork arrives here as e.Error instead of
                // propagating, so thrown errors and failed setup both end as IsError true.
                if (e.Error != null || e.Result == null)
                {
                    handler(null, new BasisEventArgs(true));
                    return;
                }
                handler(null, new BasisEventArgs(false, e.Result as double[]));
            };
            worker.RunWorkerAsync();
            return true;
        }

        /// <summary>
        /// Same contract as GetStoneBasis: false with no callback for an empty id or path,
        /// otherwise true followed later by a handler call. The worker asks the API for the model's
        /// download URL and saves the file to path.
        /// </summary>
        public bool GetStoneModel(string id, string path, EventHandler<DownloadEventArgs> handler)
        {
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(path))
            {
                return false;
            }

            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.DoWork += (o, args) =>
                {
                    CCloudAPIManaged manager = CCloudAPIManaged.GetInstance();
                    args.Result = null;

                    if (!manager.SetBaseURL(CatalogUrl))
                    {
                        return;
                    }
                    if (!manager.SetAuthorizationParams(ManufacturerID, ManufacturerKey))
                    {
                        return;
                    }

                    if (!manager.SetTempFolder(System.IO.Path.GetTempPath()))
                    {
                        return;
                    }

                    // A null or empty URL is treated as failure and no download is attempted.
                    string dmc = manager.GetDMCModelURL(id);
                    if (string.IsNullOrEmpty(dmc))
                    {
                        return;
                    }

                    // ServicePointManager.SecurityProtocol is process-wide, so this assignment
                    // also governs later HTTPS connections made through the .NET networking stack
                    // anywhere in the process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    using (WebClient downladClient = new WebClient())
                    {
                        try
                        {
                            // DownloadFile writes the file at path and replaces an existing one.
                            // Network and file errors are caught and leave Result null; any other
                            // exception reaches the completion handler through e.Error.
                            downladClient.DownloadFile(dmc, path);
                        }
                        catch (System.Net.WebException)
                        {
                            return;
                        }
                        catch (System.IO.IOException)
                        {
                            return;
                        }
                        // A non-null Result is the only success signal the completion handler
                        // checks.
                        args.Result = true;
                    }
                };
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null || e.Result == null)
                {
                    handler(null, new DownloadEventArgs(true));
                    return;
                }
                handler(null, new DownloadEventArgs(false));
            };
            worker.RunWorkerAsync();
            return true;
        }

        /// <summary>
        /// Runs synchronously and blocks the calling thread on the network call; StoneViewModel
        /// calls it from a thread-pool task. Returns null for an empty id, a null result or a
        /// response that fails CheckResponse.
        /// </summary>
        public CStoneParamsBaseManaged GetStoneParams(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            CCloudAPIManaged manager = CCloudAPIManaged.GetInstance();

            manager.SetBaseURL(CatalogUrl);
            manager.SetAuthorizationParams(ManufacturerID, ManufacturerKey);
            COpResultManaged res = manager.GetStoneParams(id);
            if (res == null)
            {
                return null;
            }
            if (!CheckResponse(res, false))
            {
                return null;
            }
            return res.GetStoneParams();
        }

        /// <summary>
        /// Does nothing when the registry has no install folder for the uploader; otherwise
        /// launches CloudUploader.exe from that folder.
        /// </summary>
        public void StartUploader() 
        {
            string path = UploaderPath;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            Process.Start(System.IO.Path.Combine(path, UPLOADER_EXECUTABLE_NAME));
        }

        #region Private fields

        /// <summary>
        /// These are filled only by LoadUploaderSettings; the private setters keep them read-only
        /// from outside. The key and the URL stay private and reach the cloud API only through the
        /// setup calls.
        /// </summary>
        public string UploadFolderPath { get; private set; }
        public string ManufacturerID { get; private set; }
        private string ManufacturerKey { get; set; }
        private string CatalogUrl { get; set; }


        #endregion

        #region Private methods

        /// <summary>
        /// Finds the add element under configuration/appSettings whose key attribute equals
        /// paramName, then Base64-decodes its value attribute as UTF-8. A missing configuration or
        /// appSettings element, or an add element with no key attribute, throws
        /// NullReferenceException, which LoadUploaderSettings catches.
        /// </summary>
        private string GetParam(XDocument xdoc, string paramName)
        {
            var pValue = (string)xdoc.Element("configuration")
                .Element("appSettings")
                .Elements("add").First(x => x.Attribute("key").Value == paramName)
                .Attribute("value");
            return Encoding.UTF8.GetString(Convert.FromBase64String(pValue));
        }

        /// <summary>
        /// Reads CloudUploader\User.config under the roaming application-data folder. Properties
        /// are assigned in order, so a failure partway leaves the earlier ones set and the later
        /// ones null. A missing file throws FileNotFoundException, an IOException, which leaves all
        /// four null.
        /// </summary>
        private void LoadUploaderSettings()
        {
            string settingsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CloudUploader", "User.config");

            try
            {
                var document = XDocument.Load(settingsPath);
                UploadFolderPath = GetParam(document, "ep_local_folder_monitoring");
                ManufacturerID = GetParam(document, "ep_login_username");
                ManufacturerKey = GetParam(document, "ep_login_secretkey");
                CatalogUrl = GetParam(document, "ep_cloud_api_base_url");
            }
            catch (NullReferenceException)
            { }
            catch (IOException)
            { }
        }

        #endregion
    }
}
