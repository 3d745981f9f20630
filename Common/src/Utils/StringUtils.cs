/*
 * Turns a string into a usable file name by replacing each character the platform forbids in file
 * names with a hyphen.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;

namespace Common.Utils
{
    public class StringUtils
    {
        public static string CleanFileName(string fileName)
        {
            // Null or empty input is returned unchanged.
            if(string.IsNullOrEmpty(fileName))
                return fileName;

            return Path.GetInvalidFileNameChars()
                .Aggregate(fileName, (current, c) => current.Replace(c.ToString(), "-"));
        }
    }
}
