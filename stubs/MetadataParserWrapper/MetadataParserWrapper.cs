// Stand-in for the native metadata parsing library: a metadata file is read as an XML document.
using System;
using System.Xml;

namespace MetadataParserWrapper
{
    public class MetadataParserWrapper
    {
        /// <summary>
        /// True when the file can be read and parsed as a metadata document.
        /// </summary>
        public bool ReadAndParseMetadata(string fileName)
        {
            try
            {
                new XmlDocument().Load(fileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
