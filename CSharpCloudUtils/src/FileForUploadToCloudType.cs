/*
 * Kinds of file the cloud upload classes can handle.
 */
namespace CSharpCloudUtils
{
    public enum FileForUploadToCloudType
    {
        UNKNOWN,
        IMAGE,
        MOVIE,
        FIREMETRICS_JSON,
        VIDEORECORD_JSON
    }
}
