using System.IO;
using System.Reflection;

namespace MileZa.Utils
{
    public static class Tools
    {
        /// <summary>
        /// Text of a resource embedded under Resources, by its '/' path (e.g. "Content/termos-uso.html").
        /// </summary>
        public static string StringFromResource(string path)
        {
            using (Stream stream = typeof(Tools).GetTypeInfo().Assembly.GetManifestResourceStream("MileZa.Resources." + path.Replace('/', '.')))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
