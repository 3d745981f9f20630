/*
 * Base for files queued for cloud upload, holding the name, type, m_stoneName1, a hash and client
 * credentials. Create picks a subclass from the extension or from an explicit type.
 * SetDataToXmlElementAsAttributes and CreateFromXmlElement round-trip the shared fields as Base64
 * XML attributes, and then the subclass reads its own. Subclass constructors set m_fileType and
 * then call Initialize.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;
using Cloud_API_ManagedWrapper;
using CSharpUtils;
namespace CSharpCloudUtils
{
    public abstract class FileForUploadToCloud : ICloneable
    {
        private const string XML_ATTRIBUTE_NAME_FILETYPE = "ffu_filetype";
        private const string XML_ATTRIBUTE_NAME_FILENAME = "ffu_filename";
        private const string XML_ATTRIBUTE_NAME_STONENAME1 = "ffu_stonename1";
        private const string XML_ATTRIBUTE_NAME_FILEHASH = "ffu_filehash";

        protected string m_fileName = "";
        protected FileForUploadToCloudType m_fileType;
        protected string m_stoneName1;
        /// <summary>
        /// Initialize fills this with a random 10-character string, and SetHash replaces it on
        /// restore. It is not derived from the file's contents here.
        /// </summary>
        protected string m_hash;
        /// <summary>
        /// This is null for objects rebuilt by CreateFromXmlElement.
        /// </summary>
        protected ClientParams m_clientParams;
        public abstract void LoadDataFromXmlElementAttributes(XmlElement xe);
        public abstract bool NeedToUpload();
        public abstract COpResultManaged UploadFile(CloudUploadTargetManaged in_uploadType);
        protected abstract object InternalClone();


        public static FileForUploadToCloud Create(string in_fileName, ClientParams in_clientParams)
        {
            FileForUploadToCloudType fileType = GetFileType(in_fileName);
            return Create(fileType, in_fileName, in_clientParams);
          
            
        }
        public static FileForUploadToCloud Create(FileForUploadToCloudType fileType, string in_fileName, ClientParams in_clientParams)
        {
            // FIREMETRICS_JSON and any other type not listed fall to default, so they come back as
            // the Unknown subclass.
            switch (fileType)
            {

                case FileForUploadToCloudType.UNKNOWN: return new FileForUploadToCloudUnknown(in_fileName, in_clientParams);
                case FileForUploadToCloudType.MOVIE: return new FileForUploadToCloudMovie(in_fileName, in_clientParams);
                case FileForUploadToCloudType.IMAGE: return new FileForUploadToCloudImage(in_fileName, in_clientParams);
                default: return new FileForUploadToCloudUnknown(in_fileName, in_clientParams);


            }
          
       
        }

        /// <summary>
        /// The extension is lower-cased and stripped of its dot. "Photo.JPG" gives "jpg", which is
        /// IMAGE, and "clip.webm" is MOVIE. A name without an extension gives "", which is UNKNOWN.
        /// </summary>
        private static FileForUploadToCloudType GetFileType(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);

            string ext = fi.Extension.ToLower();
            ext = ext.Replace(".", "");

            string[] imageExts = { "jpg", "jpeg", "bmp", "png" }, movieExts = { "mov", "avi", "mp4", "webm" };

            if (imageExts.Contains(ext)) return FileForUploadToCloudType.IMAGE;
            if (movieExts.Contains(ext)) return FileForUploadToCloudType.MOVIE;
            return FileForUploadToCloudType.UNKNOWN;

        }
        public virtual void SetDataToXmlElementAsAttributes(XmlElement xe)
        {
            // The attribute names are the constants CreateFromXmlElement reads back, so the two
            // methods must stay in step.
            xe.SetAttribute(XML_ATTRIBUTE_NAME_FILETYPE, m_fileType.ToString());
            xe.SetAttribute(XML_ATTRIBUTE_NAME_FILENAME, CryptUtils.GetBase64(m_fileName));
            xe.SetAttribute(XML_ATTRIBUTE_NAME_STONENAME1, CryptUtils.GetBase64(m_stoneName1));
            xe.SetAttribute(XML_ATTRIBUTE_NAME_FILEHASH, CryptUtils.GetBase64(m_hash));

        }
        public static FileForUploadToCloud CreateFromXmlElement(XmlElement xe)
        {
            // A missing type or file name returns null instead of throwing. Type text that is not
            // an enum name makes Enum.Parse throw.
            if (xe.HasAttribute(XML_ATTRIBUTE_NAME_FILETYPE) == false) return null;
            FileForUploadToCloudType fileType = (FileForUploadToCloudType) Enum.Parse(typeof(FileForUploadToCloudType),xe.GetAttribute(XML_ATTRIBUTE_NAME_FILETYPE));

            if (xe.HasAttribute(XML_ATTRIBUTE_NAME_FILENAME) == false) return null;
            string fileName = CryptUtils.FromBase64(xe.GetAttribute(XML_ATTRIBUTE_NAME_FILENAME));

            // Client params are not stored in XML, so the restored object has none.
            FileForUploadToCloud fuc = Create(fileType,fileName, null);

            if (xe.HasAttribute(XML_ATTRIBUTE_NAME_STONENAME1))
            {
                string stoneName = CryptUtils.FromBase64(xe.GetAttribute(XML_ATTRIBUTE_NAME_STONENAME1));
                fuc.SetStoneName(stoneName);
            }
            // If the hash attribute is absent, the restored object keeps the fresh random hash
            // from Initialize.
            if (xe.HasAttribute(XML_ATTRIBUTE_NAME_FILEHASH))
            {
                string hash = CryptUtils.FromBase64(xe.GetAttribute(XML_ATTRIBUTE_NAME_FILEHASH));
                fuc.SetHash(hash);
            }

            // The subclass reads its own attributes last, after the shared fields are set.
            fuc.LoadDataFromXmlElementAttributes(xe);

            return fuc;




        }

        public void SetStoneName(string stoneName)
        {
            m_stoneName1 = stoneName;
        }
        public void SetHash(string hash)
        {
            m_hash = hash;
        }
        protected void Initialize(string in_fileName, ClientParams in_clientParams)
        {
            m_fileName = in_fileName;
            m_clientParams = in_clientParams;
            // A random value gives each new object a distinct label even when two objects share a
            // file name.
            m_hash = StringUtils.GenerateRandomString(10);
        }
        public string GetStoneID()
        {
            return m_stoneName1;
        }
        public string GetFileLabel()
        {
            if (m_fileName == null || m_hash == null) return "";
            // Gives, for example, "a.png (hash = k3Fq9ZbT2w)". It returns "" if either part is
            // null.
            return m_fileName +" (hash = " + m_hash +")";
        }
        public string GetFileName()
        {
            return m_fileName;
        }
        public string GetFileHash()
        {
            return m_hash;
        }

        public FileForUploadToCloudType GetUploadedFileType()
        {
            return m_fileType;
        }
        protected void CorrectStoneID()
        {
            // A null m_stoneName1 is left as is, so RemoveAllSigns is never given null here.
            if (m_stoneName1 == null) return;
            m_stoneName1 = StringUtils.RemoveAllSigns(m_stoneName1);

        }

        public object Clone()
        {
            // The shown subclasses answer with MemberwiseClone, so a clone shares reference fields
            // such as m_clientParams with the original.
            return InternalClone();
        }
    }
}
