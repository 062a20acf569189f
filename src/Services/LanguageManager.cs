using System.IO;
using System.Text.Json;
using System.ComponentModel;
using System.Windows;

namespace JallaRel.Services
{
    public class LanguageManager : INotifyPropertyChanged
    {
        private static LanguageManager? _instance;
        /// <summary>
        /// Lazily created on first use; the ??= is not guarded for access from several threads.
        /// </summary>
        public static LanguageManager Instance => _instance ??= new LanguageManager();

        /// <summary>
        /// "ro" is the default when the file is missing, cannot be parsed or holds null for the
        /// key.
        /// </summary>
        private string _currentLanguage = "ro";
        public string CurrentLanguage
        {
            get => _currentLanguage;
            private set
            {
                _currentLanguage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentLanguage)));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// A relative path, so the file is read and written in the current working directory, not
        /// next to the executable.
        /// </summary>
        private readonly string _currentConfigPath = "language.json";

        private LanguageManager()
        {
            LoadLanguage();
        }

        private void LoadLanguage()
        {
            // A file that is missing, malformed or without the key leaves the current language as
            // it is, and parse errors are swallowed.
            if (File.Exists(_currentConfigPath))
            {
                string jsonString = File.ReadAllText(_currentConfigPath);
                try
                {
                    using JsonDocument doc = JsonDocument.Parse(jsonString);
                    if (doc.RootElement.TryGetProperty("CurrentLanguage", out JsonElement langElement))
                    {
                        CurrentLanguage = langElement.GetString() ?? "ro";
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// The language is set before it is saved; if the write throws, the new value stays in
        /// memory for this session.
        /// </summary>
        public void ChangeLanguage(string newLang)
        {
            CurrentLanguage = newLang;
            SaveLanguageSetting(newLang);
        }

        /// <summary>
        /// Overwrites the whole file, so it only ever holds the CurrentLanguage key.
        /// </summary>
        private void SaveLanguageSetting(string lang)
        {
            var jsonObj = new System.Text.Json.Nodes.JsonObject
            {
                ["CurrentLanguage"] = lang
            };
            var options = new JsonSerializerOptions { WriteIndented = true };
            File.WriteAllText(_currentConfigPath, jsonObj.ToJsonString(options));
        }
    }
}
