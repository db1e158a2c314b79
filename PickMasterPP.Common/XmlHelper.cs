namespace PickMasterPP.Common
{
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Reads the settings file that ships beside the assemblies.
    /// </summary>
    public static class XmlHelper
    {
        public const string ConfigFileName = "PickMasterSettings.xml";

        /// <summary>Returns the value stored under the key, or an empty string when there is none.</summary>
        public static string GetConfigValue(string key)
        {
            // CodeBase is where the assembly was loaded from, also when a test runner shadow-copies it.
            string folder = Path.GetDirectoryName(new System.Uri(typeof(XmlHelper).Assembly.CodeBase).LocalPath);
            XElement element = XDocument.Load(Path.Combine(folder, ConfigFileName)).Root.Element(key);
            return element == null ? string.Empty : element.Value;
        }
    }
}
