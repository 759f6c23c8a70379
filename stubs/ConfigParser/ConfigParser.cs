// Stand-in for the Salaros.ConfigParser package (not served here): only the members ScoutSender
// calls, with the INI reading and writing handed on to ini-parser-netstandard.
using IniParser;
using IniParser.Model;
using System.IO;

namespace Salaros.Configuration
{
    public class ConfigParser
    {
        private readonly string path;
        private readonly IniData data = new IniData();
        private readonly FileIniDataParser parser = new FileIniDataParser();

        public ConfigParser(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                data = parser.ReadFile(path);
            }
        }

        public string GetValue(string section, string key, string defaultValue = null)
        {
            string value = data.Sections.ContainsSection(section) ? data[section][key] : null;
            return value ?? defaultValue;
        }

        public void SetValue(string section, string key, string value)
        {
            data[section][key] = value;
        }

        public void Save(string path = null)
        {
            path = path ?? this.path;
            string folder = Path.GetDirectoryName(path);
            if (folder != "")
            {
                Directory.CreateDirectory(folder);
            }
            parser.WriteFile(path, data);
        }
    }
}
