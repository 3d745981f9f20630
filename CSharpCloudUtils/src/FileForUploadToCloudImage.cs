/*
 * The constructor marks the file as an image before the base class's Initialize runs. Each
 * UploadFile call makes its own API instance, configures it from the saved cloud URL and the
 * client's credentials, and returns the result of the image upload.
 */
using System.IO;
using System.Xml;
using Cloud_API_ManagedWrapper;
using CSharpUtils;

namespace CSharpCloudUtils
{
    /// <summary>
    /// Uploads a photo under its own hash; the stone name is the file name without its extension.
    /// </summary>
    public class FileForUploadToCloudImage : FileForUploadToCloud
    {
        public FileForUploadToCloudImage(string in_filename, ClientParams in_clientParams)
        {
            m_fileType = FileForUploadToCloudType.IMAGE;
            Initialize(in_filename, in_clientParams);
            m_stoneName1 = Path.GetFileNameWithoutExtension(in_filename);
        }

        public override bool NeedToUpload()
        {
            return true;
        }

        public override COpResultManaged UploadFile(CloudUploadTargetManaged in_uploadType)
        {
            CCloudAPIManaged cloudAPI = CCloudAPIManaged.GetInstance(in_uploadType);
            // Read from User.config on every upload, so a changed URL applies to the next file.
            cloudAPI.SetBaseURL(ExternalPreferences.LoadPreference(ExternalPreferences.ExternalPreference.cloudUrl_str));
            cloudAPI.SetAuthorizationParams(m_clientParams.UserName, m_clientParams.Secret);
            return cloudAPI.UploadImage(m_stoneName1, m_fileName, m_hash);
        }

        protected override object InternalClone()
        {
            // A shallow copy, so the clone shares m_clientParams and any other reference fields
            // with the original.
            return this.MemberwiseClone();
        }

        public override void LoadDataFromXmlElementAttributes(XmlElement xe)
        {
        }
    }
}
