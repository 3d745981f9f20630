// Stand-in for the results of the cloud service's client library (see CCloudAPIManaged.cs).
using System.Collections.Generic;
using System.Linq;

namespace Cloud_API_ManagedWrapper
{
    public enum CloudUploadTargetManaged
    {
        COLLECTOR,
    }

    public enum ResultCodeManaged
    {
        OK,
        ERROR_CODE_NO_INTERNET_CONNECTION,
        ERROR_CODE_NOT_FOUND,
    }

    public enum FileStatusCodeManaged
    {
        READY_CACHED,
    }

    public class COpResultManaged
    {
        private readonly ResultCodeManaged m_code;
        private readonly int m_httpStatusCode;
        private readonly string m_message;
        private readonly List<CStoneParamsBaseManaged> m_stones;

        internal COpResultManaged(ResultCodeManaged code, int httpStatusCode, string message, List<CStoneParamsBaseManaged> stones = null)
        {
            m_code = code;
            m_httpStatusCode = httpStatusCode;
            m_message = message;
            m_stones = stones;
        }

        /// <summary>
        /// The stand-in always answers.
        /// </summary>
        public bool HasHTTPResponse()
        {
            return true;
        }

        public ResultCodeManaged GetCode()
        {
            return m_code;
        }

        public int GetHTTPStatusCode()
        {
            return m_httpStatusCode;
        }

        public string GetMessage()
        {
            return m_message;
        }

        public string GetHTTPResponseContent()
        {
            return m_message;
        }

        public string GetString()
        {
            return m_code + " (HTTP " + m_httpStatusCode + "): " + m_message;
        }

        public bool HasStonesData()
        {
            return m_stones != null;
        }

        public int GetStonesCount()
        {
            return m_stones == null ? 0 : m_stones.Count;
        }

        public CStoneParamsBaseManaged GetStoneParams()
        {
            return m_stones == null ? null : m_stones.FirstOrDefault();
        }

        public CStoneParamsBaseManaged GetStoneParams(int stoneIndex)
        {
            return m_stones[stoneIndex];
        }

        public int GetStoneImagesCount(int stoneIndex)
        {
            return m_stones[stoneIndex].Images.Count;
        }

        public CStoneFileManaged GetStoneImage(int stoneIndex, int imageIndex)
        {
            return m_stones[stoneIndex].Images[imageIndex];
        }

        public int GetStoneVideosCount(int stoneIndex)
        {
            return m_stones[stoneIndex].Videos.Count;
        }

        public CStoneFileManaged GetStoneVideo(int stoneIndex, int videoIndex)
        {
            return m_stones[stoneIndex].Videos[videoIndex];
        }
    }

    public class CStoneParamsBaseManaged
    {
        private readonly string m_stoneID;
        private readonly Dictionary<string, string> m_fields;

        internal CStoneParamsBaseManaged(string stoneID, Dictionary<string, string> fields, List<CStoneFileManaged> images, List<CStoneFileManaged> videos)
        {
            m_stoneID = stoneID;
            m_fields = fields;
            Images = images;
            Videos = videos;
        }

        internal List<CStoneFileManaged> Images { get; private set; }

        internal List<CStoneFileManaged> Videos { get; private set; }

        public string GetStoneID()
        {
            return m_stoneID;
        }

        public int GetFieldsCount()
        {
            return m_fields.Count;
        }

        /// <summary>
        /// Null for a field the stone does not have.
        /// </summary>
        public string GetField(string name)
        {
            string value;
            return m_fields.TryGetValue(name, out value) ? value : null;
        }
    }

    public class CStoneFileManaged
    {
        private readonly string m_hash;
        private readonly string m_link;
        private readonly string m_status;

        internal CStoneFileManaged(string hash, string link, string status)
        {
            m_hash = hash;
            m_link = link;
            m_status = status;
        }

        public string GetHash()
        {
            return m_hash;
        }

        public string GetLink()
        {
            return m_link;
        }

        public string GetStatus()
        {
            return m_status;
        }
    }
}
