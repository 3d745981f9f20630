// Stand-in for the cloud service and its native client library, which cannot be had here. It
// makes no network call: a base URL is served from the folder CloudApiStandIn/<host>/<path> under
// the temp folder of this machine, so every process that uses one URL sees the same stones:
//   stones/<stone id>/fields.txt                 the stone's fields, one "name=value" a line
//   stones/<stone id>/images/<hash>.<ext>        uploaded images
//   stones/<stone id>/videos/<hash>.<ext>        uploaded videos
//   stones/<stone id>/basis_<orientation>.txt    the stone's last basis, numbers apart by spaces
//   stones/<stone id>/model.dmc                  the stone's model
//   metrics/                                     uploaded metric files
// A stored file has the status READY_CACHED. An upload gives its stone the field "link", the
// file URI of the stone's folder, unless the stone has one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Cloud_API_ManagedWrapper
{
    public class CCloudAPIManaged
    {
        private string m_root;

        public static CCloudAPIManaged GetInstance(CloudUploadTargetManaged uploadTarget = CloudUploadTargetManaged.COLLECTOR)
        {
            return new CCloudAPIManaged();
        }

        public bool SetBaseURL(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return false;
            m_root = Path.Combine(Path.GetTempPath(), "CloudApiStandIn", uri.Host, uri.AbsolutePath.Trim('/'));
            return true;
        }

        public bool SetAuthorizationParams(string userName, string secret)
        {
            return !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(secret);
        }

        public bool SetTempFolder(string folder)
        {
            return Directory.Exists(folder);
        }

        public COpResultManaged UploadImage(string stoneID, string fileName, string hash)
        {
            return StoreFile(stoneID, "images", fileName, hash);
        }

        /// <summary>
        /// Stores the video as it is; the stand-in makes no other formats.
        /// </summary>
        public COpResultManaged UploadVideoInAllFormats(string stoneID, string fileName, string hash, string tempFolder,
            uint webmMaxSideSize, uint imagesMaxSideSize, uint imagesQScale, uint framesSideSize)
        {
            return StoreFile(stoneID, "videos", fileName, hash);
        }

        public COpResultManaged UploadMetricFire(string[] fileNames)
        {
            string folder = Directory.CreateDirectory(Path.Combine(m_root, "metrics")).FullName;
            foreach (string fileName in fileNames)
                File.Copy(fileName, Path.Combine(folder, Path.GetFileName(fileName)), true);
            return new COpResultManaged(ResultCodeManaged.OK, 200, "Metrics uploaded");
        }

        public COpResultManaged GetStones()
        {
            string folder = Path.Combine(m_root, "stones");
            var stones = Directory.Exists(folder) ? Directory.GetDirectories(folder).Select(ReadStone).ToList() : new List<CStoneParamsBaseManaged>();
            return new COpResultManaged(ResultCodeManaged.OK, 200, stones.Count + " stones", stones);
        }

        /// <summary>
        /// A 404 result for a stone that is not stored, or when no base URL is set.
        /// </summary>
        public COpResultManaged GetStoneParams(string stoneID)
        {
            if (m_root == null || !Directory.Exists(StoneFolder(stoneID)))
                return new COpResultManaged(ResultCodeManaged.ERROR_CODE_NOT_FOUND, 404, "Stone not found: " + stoneID);
            return new COpResultManaged(ResultCodeManaged.OK, 200, "Stone " + stoneID,
                new List<CStoneParamsBaseManaged> { ReadStone(StoneFolder(stoneID)) });
        }

        public double[] GetLastStoneBasis(string stoneID, string orientation)
        {
            string file = Path.Combine(StoneFolder(stoneID), "basis_" + orientation + ".txt");
            if (!File.Exists(file))
                return null;
            return File.ReadAllText(file).Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(number => double.Parse(number, CultureInfo.InvariantCulture)).ToArray();
        }

        public string GetDMCModelURL(string stoneID)
        {
            string file = Path.Combine(StoneFolder(stoneID), "model.dmc");
            return File.Exists(file) ? new Uri(file).AbsoluteUri : null;
        }

        private string StoneFolder(string stoneID)
        {
            return Path.Combine(m_root, "stones", stoneID);
        }

        private COpResultManaged StoreFile(string stoneID, string kind, string fileName, string hash)
        {
            string stoneFolder = StoneFolder(stoneID);
            string folder = Directory.CreateDirectory(Path.Combine(stoneFolder, kind)).FullName;
            File.Copy(fileName, Path.Combine(folder, hash + Path.GetExtension(fileName)), true);
            if (ReadStone(stoneFolder).GetField("link") == null)
                File.AppendAllText(Path.Combine(stoneFolder, "fields.txt"), Environment.NewLine + "link=" + new Uri(stoneFolder).AbsoluteUri);
            return new COpResultManaged(ResultCodeManaged.OK, 200, "Uploaded " + Path.GetFileName(fileName));
        }

        private static CStoneParamsBaseManaged ReadStone(string stoneFolder)
        {
            string fieldsFile = Path.Combine(stoneFolder, "fields.txt");
            var fields = new Dictionary<string, string>();
            if (File.Exists(fieldsFile))
            {
                foreach (string line in File.ReadAllLines(fieldsFile).Where(l => l.Contains('=')))
                    fields[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
            }
            return new CStoneParamsBaseManaged(Path.GetFileName(stoneFolder), fields,
                ReadFiles(Path.Combine(stoneFolder, "images")), ReadFiles(Path.Combine(stoneFolder, "videos")));
        }

        private static List<CStoneFileManaged> ReadFiles(string folder)
        {
            if (!Directory.Exists(folder))
                return new List<CStoneFileManaged>();
            return Directory.GetFiles(folder).Select(file => new CStoneFileManaged(Path.GetFileNameWithoutExtension(file),
                new Uri(file).AbsoluteUri, ((int)FileStatusCodeManaged.READY_CACHED).ToString())).ToList();
        }
    }
}
