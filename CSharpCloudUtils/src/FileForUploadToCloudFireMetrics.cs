/*
 * Uploads a group of metric files in a single cloud call. It copies the caller's filename list and
 * always reports that it needs uploading. The upload configures the API instance with the stored
 * cloud URL and these client credentials, then sends every listed name. m_fileName only feeds the
 * label.
 */
using Cloud_API_ManagedWrapper;
using CSharpUtils;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CSharpCloudUtils
{
    public class FileForUploadToCloudFireMetrics : FileForUploadToCloud
    {
        private List<string> m_allFileNames = new List<string>();
        public FileForUploadToCloudFireMetrics(string in_fileName, List<string> in_allMetricFilenames, ClientParams in_clientParams) 
        {
            // Copying means later changes to the caller's list do not alter what gets uploaded.
            m_allFileNames.Clear();
            m_allFileNames.AddRange(in_allMetricFilenames);
            m_fileType = FileForUploadToCloudType.FIREMETRICS_JSON;
            Initialize(in_fileName, in_clientParams);
            
        }

        public override bool NeedToUpload()
        {
            return true;
        }

        public override COpResultManaged UploadFile(CloudUploadTargetManaged in_uploadType)
        {
            CCloudAPIManaged cloudAPI = CCloudAPIManaged.GetInstance(in_uploadType);
            cloudAPI.SetBaseURL(ExternalPreferences.LoadPreference(ExternalPreferences.ExternalPreference.cloudUrl_str));
            // m_clientParams must be non-null here, which objects built with credentials satisfy.
            cloudAPI.SetAuthorizationParams(m_clientParams.UserName, m_clientParams.Secret);
            return cloudAPI.UploadMetricFire(m_allFileNames.ToArray());
        }

        protected override object InternalClone()
        {

            // The shallow copy shares m_allFileNames, so changes to that list show in both the
            // clone and the original.
            return this.MemberwiseClone();
        }


        public override void LoadDataFromXmlElementAttributes(XmlElement xe)
        {
         
        }
    }
}
