using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace LorlaVel.VSF.DataStore
{
    /// <summary>
    /// A named set of values kept in one XML file per settings class:
    /// &lt;Settings&gt;&lt;Setting Name="..."&gt;value&lt;/Setting&gt;...&lt;/Settings&gt;.
    /// Application level files live in the program's folder; Machine level files in a LorlaVel
    /// folder of the machine-wide application-data folder.
    /// </summary>
    public class Settings
    {
        public enum Level { Application, Machine }

        private readonly string _fileName;
        private readonly Level _level;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public Settings(string fileName, Level level)
        {
            _fileName = string.IsNullOrEmpty(fileName) ? GetType().Name + ".config" : fileName;
            _level = level;
        }

        public Settings(string fileName) : this(fileName, Level.Application)
        {
        }

        public Settings(Level level) : this(null, level)
        {
        }

        /// <summary>
        /// The full path of the settings file.
        /// </summary>
        private string FilePath
        {
            get
            {
                string folder = _level == Level.Machine
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LorlaVel")
                    : AppDomain.CurrentDomain.BaseDirectory;
                return Path.Combine(folder, _fileName);
            }
        }

        /// <summary>
        /// Returns the stored value converted to the type of defaultValue, or defaultValue when
        /// nothing is stored.
        /// </summary>
        public object GetValue(string name, object defaultValue)
        {
            string stored;
            lock (_values)
            {
                if (!_values.TryGetValue(name, out stored))
                {
                    return defaultValue;
                }
            }
            return defaultValue == null ? stored : TypeConversion.ConvertType(stored, defaultValue.GetType());
        }

        public void SetValue(string name, object value)
        {
            lock (_values)
            {
                _values[name] = (string)TypeConversion.ConvertType(value, typeof(string));
            }
        }

        /// <summary>
        /// Reads the file; without one every value keeps its default.
        /// </summary>
        public void Load()
        {
            string path = FilePath;
            lock (_values)
            {
                _values.Clear();
                if (!File.Exists(path))
                {
                    return;
                }
                foreach (XElement setting in XDocument.Load(path).Root.Elements("Setting"))
                {
                    _values[(string)setting.Attribute("Name")] = setting.Value;
                }
            }
        }

        public void Save()
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            XElement root = new XElement("Settings");
            lock (_values)
            {
                foreach (KeyValuePair<string, string> pair in _values)
                {
                    root.Add(new XElement("Setting", new XAttribute("Name", pair.Key), pair.Value));
                }
            }
            new XDocument(root).Save(path);
        }
    }
}
