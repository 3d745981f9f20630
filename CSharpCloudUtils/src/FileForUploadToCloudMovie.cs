/*
 * Prepares a movie file for cloud upload by choosing a stone name, and for the strict naming
 * pattern a hash, from the filename or the file's metadata, then sending the video through the
 * cloud API. NeedToUpload must run before UploadFile, because it fills m_stoneName1 and, through
 * ParsedFilename, m_hash, which the uploads read. The three size and quality fields start from
 * CloudConsts defaults, can be changed through the setters, and go unchanged to both upload calls.
 */
using System;
using System.Xml;
using CSharpUtils;
using Cloud_API_ManagedWrapper;

namespace CSharpCloudUtils
{
    public class FileForUploadToCloudMovie : FileForUploadToCloud
    {
        /// <summary>
        /// Passed to both UploadVideoInAllFormats calls, so the setters must run before UploadFile
        /// for a change to take effect.
        /// </summary>
        private uint m_webmMaxSideSize = CloudConsts.WEBM_MAX_SIDE_SIZE;
        private uint m_imagesMaxSideSize = CloudConsts.JPEG_MAX_SIDE_SIZE;
        private uint m_imagesQScale = CloudConsts.JPEG_QSCALE;

        public FileForUploadToCloudMovie(string in_filename, ClientParams in_clientParams)
        {
            // Marks the object as a movie before the filename and client params are handed to the
            // base Initialize.
            m_fileType = FileForUploadToCloudType.MOVIE;
            Initialize(in_filename, in_clientParams);
        }

        public void SetWebmMaxSideSize(uint val)
        {
            m_webmMaxSideSize = val;
        }

        public void SetImagesMaxSideSize(uint val)
        {
            m_imagesMaxSideSize = val;
        }

        public void SetImagesQScale(uint val)
        {
            m_imagesQScale = val;
        }

        /// <summary>
        /// Accepts only names of 4 or 5 underscore-separated parts once the last extension is cut,
        /// and a fifth part must be exactly "source". For "a_B12_c_H9.mp4" the parts are a, B12, c,
        /// H9, giving stone name B12 and hash H9; "a_B12_c_H9_source.mp4" gives the same, while
        /// "a_B12_c.mp4" is rejected and leaves both fields untouched.
        /// </summary>
        private bool ParsedFilename()
        {
            System.IO.FileInfo fi = new System.IO.FileInfo(m_fileName);
            string name = fi.Name;
            name = name.Substring(0, name.LastIndexOf('.'));

            string[] splittedByUnderscore = name.Split('_');
            if (splittedByUnderscore == null || splittedByUnderscore.Length < 4 || splittedByUnderscore.Length > 5) return false;
            if (splittedByUnderscore.Length == 5 && splittedByUnderscore[4] != "source") return false;
            m_stoneName1 = splittedByUnderscore[1];
            // storing stone hash into hash variable
            m_hash = splittedByUnderscore[3];
            return true;
        }

        /// <summary>
        /// Every path returns true; the real work is choosing m_stoneName1, trying in order the
        /// strict pattern, a stone ID from the file's metadata, the prefix before the first '_' or
        /// '+', and finally the whole name.
        /// </summary>
        public override bool NeedToUpload()
        {
            if (ParsedFilename())
            {
                // will upload standart filenames
                return true;
            }

            // trying to extract stoneID from metadata of file
            CCloudMetadataUtilsManaged mum = new CCloudMetadataUtilsManaged();
            string stoneID = mum.GetStoneID(m_fileName);
            if (stoneID != null)
            {
                m_stoneName1 = stoneID;
                // will upload because contain metadata with stoneID
                return true;
            }

            System.IO.FileInfo fi = new System.IO.FileInfo(m_fileName);
            string name = fi.Name;
            name = name.Substring(0, name.LastIndexOf('.'));

            int nameUnderscPos = name.IndexOf('_');
            int namePlusPos = name.IndexOf('+');
            // A separator at index 0 is ignored, since it would give an empty prefix. For
            // "R17+front_2" the '+' is at 3 and the '_' at 9, so the smaller position, 3, gives
            // "R17".
            if (nameUnderscPos > 0 || namePlusPos > 0)
            {
                int pos = nameUnderscPos;
                if (nameUnderscPos <= 0)
                    pos = namePlusPos;
                else
                {
                    if (namePlusPos <= 0)
                        pos = nameUnderscPos;
                    else
                        pos = Math.Min(nameUnderscPos, namePlusPos);
                }

                m_stoneName1 = name.Substring(0, pos);
                return true;
            }
            // last attempt - just trying to get filename as stone name
            m_stoneName1 = name;
            return true;
        }

        public override COpResultManaged UploadFile(CloudUploadTargetManaged in_uploadType)
        {
            // creating upload session
            CCloudAPIManaged fum = CCloudAPIManaged.GetInstance(in_uploadType);
            fum.SetBaseURL(CSharpUtils.ExternalPreferences.LoadPreference(CSharpUtils.ExternalPreferences.ExternalPreference.cloudUrl_str));
            fum.SetAuthorizationParams(m_clientParams.UserName, m_clientParams.Secret);


            // The first upload uses a fresh 10-character random hash and 300u; only if
            // CheckResponse accepts its result does the second upload run with m_hash and 460u,
            // otherwise that first result is returned.
            string hash = CSharpUtils.StringUtils.GenerateRandomString(10u);
            COpResultManaged retOpRes = fum.UploadVideoInAllFormats(m_stoneName1, m_fileName, hash, ExternalPreferences.GetTempFolderPath(),
                m_webmMaxSideSize, m_imagesMaxSideSize, m_imagesQScale, 300u);

            if (!CloudResponseUtils.CheckResponse(retOpRes, false))
            {
                return retOpRes;
            }

            // now uploading video to create new frame for movie
            return fum.UploadVideoInAllFormats(m_stoneName1, m_fileName, m_hash, ExternalPreferences.GetTempFolderPath(),
                m_webmMaxSideSize, m_imagesMaxSideSize, m_imagesQScale, 460u);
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
