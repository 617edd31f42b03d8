/*
 * Extends DirectoryInfo with Length, the total byte size of all files under it, subfolders
 * included.
 */
using System.IO;
using System.Linq;

namespace MetroLightKit.ConvertSvg
{
    public static class Extension
    {
        public static long Length(this DirectoryInfo di)
        {
            return di.GetFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);
        }
    }
}
