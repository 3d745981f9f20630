/*
 * Fallback upload item for unrecognised extensions and for types the factory does not map. It
 * never asks to be uploaded, its upload returns null, and it has no extra XML data.
 */
using System.Xml;

namespace CSharpCloudUtils
{
    class FileForUploadToCloudUnknown : FileForUploadToCloud
    {

        public  FileForUploadToCloudUnknown(string in_filename, ClientParams in_clientParams)
        {
            m_fileType = FileForUploadToCloudType.UNKNOWN;
            Initialize(in_filename, in_clientParams);
        
        }
  
        public override bool NeedToUpload()
        {
            return false;
        }

        public override Cloud_API_ManagedWrapper.COpResultManaged UploadFile(Cloud_API_ManagedWrapper.CloudUploadTargetManaged in_uploadType)
        {
            // A null result makes CloudResponseUtils.CheckResponse return false without a message
            // box.
            return null;
        }


        protected override object InternalClone()
        {

            return this.MemberwiseClone();
        }


        public override void LoadDataFromXmlElementAttributes(XmlElement xe)
        {
        }
    }
}
