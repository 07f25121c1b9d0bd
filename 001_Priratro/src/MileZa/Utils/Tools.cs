using System.IO;
using System.Reflection;

namespace MileZa.Utils
{
    public static class Tools
    {
        /// <summary>
        /// Texto de um recurso embutido em Resources, pelo caminho com '/' (ex.: "Content/termos-uso.html").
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
