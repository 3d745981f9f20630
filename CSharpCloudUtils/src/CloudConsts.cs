/*
 * Holds shared cloud settings: an API base address, a cap on logged events, and size and quality
 * limits for JPEG and WebM output.
 */
namespace CSharpCloudUtils
{
    public class CloudConsts
    {
        public const string CLOUD_API_BASE_URL = "http://collector.dev.example/api/";
        public const uint LOG_EVENTS_MAX_NUMBER = 100000;

        /// <summary>
        /// Unlike the consts above, these public static fields are writable, so any code can change
        /// them at run time.
        /// </summary>
        static public uint JPEG_QSCALE = 3;
        static public uint JPEG_MAX_SIDE_SIZE = 300;
        static public uint WEBM_MAX_SIDE_SIZE = 600;
    }
}
