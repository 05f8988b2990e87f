/*
 * Converts a path to a slash-separated relative form: backslashes become slashes, doubled slashes
 * and "./" collapse, and one leading slash is dropped.
 */
using System;

namespace LandeRa.Helpers
{
    public class PathHelper
    {
        public static string Normalize(string path)
        {
            path = path.Replace("\\", "/");
            path = path.Replace("//", "/");
            path = path.Replace("./", "/");
            path = path.Replace("//", "/");

            if (path.StartsWith("/"))
            {
                path = path.Substring(1);
            }
            return path;
        }
    }
}
