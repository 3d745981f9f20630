using System.IO;

namespace CSharpUtils
{
    public class FileUtils
    {
        /// <summary>
        /// True while the file cannot be opened for exclusive access, for example while it is
        /// still being written.
        /// </summary>
        public static bool IsFileInUse(string fileName)
        {
            try
            {
                using (new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }
    }
}
