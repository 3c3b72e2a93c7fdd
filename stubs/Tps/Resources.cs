// Stand-in for the pendant UI framework: string tables, settings store and UI language.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

namespace DRAVEVIO.Robotics.Tps.Resources
{
    /// <summary>The calling assembly's "Strings" table; a missing id comes back as the id itself.</summary>
    public class TpsResourceManager : ResourceManager
    {
        /// <summary>
        /// The base ResourceManager throws MissingManifestResourceException when the assembly has
        /// no Strings resource, and gives null for a name it lacks. The GetString override below
        /// returns the name itself in both cases.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TpsResourceManager()
            : this(Assembly.GetCallingAssembly())
        {
        }

        private TpsResourceManager(Assembly assembly)
            : base(assembly.GetName().Name + ".Strings", assembly)
        {
        }

        public override string GetString(string name)
        {
            return GetString(name, null);
        }

        public override string GetString(string name, CultureInfo culture)
        {
            string text = null;
            try
            {
                text = base.GetString(name, culture);
            }
            catch (MissingManifestResourceException)
            {
            }
            return text ?? name;
        }

        /// <summary>A blank placeholder image (32 pixels when the name says so, else 16).</summary>
        public Image GetImage(string fileName)
        {
            int size = fileName != null && fileName.Contains("32") ? 32 : 16;
            return new Bitmap(size, size);
        }
    }
}

namespace DRAVEVIO.Robotics.Tps.Settings
{
    /// <summary>
    /// Settings kept as "id|name=value" lines in a file of TPS_SETTINGS_DIR (default: temp/tps-settings).
    /// Instances of one file share their values, so one that stores does not undo another's changes.
    /// </summary>
    public class TpsFPSystemSettings
    {
        private static readonly Dictionary<string, Dictionary<string, string>> Stores = new Dictionary<string, Dictionary<string, string>>();
        private readonly string _file;
        private readonly Dictionary<string, string> _values;

        public TpsFPSystemSettings(string name)
        {
            string dir = Environment.GetEnvironmentVariable("TPS_SETTINGS_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                dir = Path.Combine(Path.GetTempPath(), "tps-settings");
            }
            _file = Path.Combine(dir, (string.IsNullOrEmpty(name) ? "system" : name) + ".txt");
            if (Stores.TryGetValue(_file, out _values))
            {
                return;
            }
            Stores[_file] = _values = new Dictionary<string, string>();
            if (File.Exists(_file))
            {
                foreach (string line in File.ReadAllLines(_file))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                    {
                        _values[line.Substring(0, eq)] = line.Substring(eq + 1);
                    }
                }
            }
        }

        public string GetProperty(string settingId, string name)
        {
            string value;
            return _values.TryGetValue(Key(settingId, name), out value) ? value : null;
        }

        public void SetProperty(string settingId, string name, string value)
        {
            _values[Key(settingId, name)] = value;
        }

        private static string Key(string settingId, string name)
        {
            return (settingId + "|" + name).Replace("=", "_").Replace("\n", " ");
        }

        public void StoreSettings()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in _values)
            {
                lines.Add(pair.Key + "=" + (pair.Value ?? "").Replace("\n", " "));
            }
            File.WriteAllLines(_file, lines.ToArray());
        }
    }

    /// <summary>Remembers the data type last chosen for an assignment.</summary>
    public class FPChangeInstrSysSettings : IDisposable
    {
        private readonly TpsFPSystemSettings _settings = new TpsFPSystemSettings("changeinstr");

        public string LastAssignmentDataType
        {
            get { return _settings.GetProperty("ChangeInstr", "LastAssignmentDataType") ?? ""; }
            set
            {
                _settings.SetProperty("ChangeInstr", "LastAssignmentDataType", value);
                _settings.StoreSettings();
            }
        }

        public void Dispose()
        {
        }
    }
}

namespace DRAVEVIO.Robotics.Tps.Globalization
{
    public static class TpsCultureInfo
    {
        public static string GetLanguage()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }
    }
}
