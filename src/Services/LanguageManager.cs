/*
 * Keeps the UI language (ro, en or fr) in a lazily created singleton that reads and writes it in
 * language.json and raises PropertyChanged when it is set. Translator picks one of three supplied
 * strings for code. TranslateExtension binds a XAML property to CurrentLanguage through
 * TranslateConverter, so bound text updates after ChangeLanguage. SecureStorage keeps a
 * username-to-encrypted-password map in saved_accounts.json beside the executable and rewrites the
 * whole file on each change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace JallaRel.Services
{
    public class LanguageManager : INotifyPropertyChanged
    {
        private static LanguageManager? _instance;
        public static LanguageManager Instance => _instance ??= new LanguageManager();

        /// <summary>
        /// Default when language.json is missing, unparsable, lacks the property or holds null.
        /// </summary>
        private string _currentLanguage = "ro";
        public string CurrentLanguage
        {
            get => _currentLanguage;
            // Raises PropertyChanged even when the value is unchanged, which refreshes every
            // binding made by TranslateExtension.
            private set
            {
                _currentLanguage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentLanguage)));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Relative path, so it resolves against the process's current directory, not the
        /// executable folder used by SecureStorage.
        /// </summary>
        private readonly string _currentConfigPath = "language.json";

        private LanguageManager()
        {
            LoadLanguage();
        }

        private void LoadLanguage()
        {
            if (File.Exists(_currentConfigPath))
            {
                string jsonString = File.ReadAllText(_currentConfigPath);
                // A parse error, or a non-string value (GetString throws), is swallowed and the
                // default language stays.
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
        /// Any string is accepted and saved, but Translator and TranslateConverter treat anything
        /// other than en or fr as Romanian.
        /// </summary>
        public void ChangeLanguage(string newLang)
        {
            CurrentLanguage = newLang;
            SaveLanguageSetting(newLang);
        }

        private void SaveLanguageSetting(string lang)
        {
            // Overwrites the whole file with only this property.
            var jsonObj = new System.Text.Json.Nodes.JsonObject
            {
                ["CurrentLanguage"] = lang
            };
            var options = new JsonSerializerOptions { WriteIndented = true };
            File.WriteAllText(_currentConfigPath, jsonObj.ToJsonString(options));
        }
    }

    /// <summary>
    /// Every public call rereads the file through LoadAll, so no state is cached between calls.
    /// </summary>
    public static class SecureStorage
    {
        private static readonly string FilePath = System.IO.Path.Combine(AppContext.BaseDirectory, "saved_accounts.json");
        private static readonly byte[] Key = System.Text.Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_SECRET_KEY!"); // 32 bytes for AES-256
        private static readonly byte[] IV = System.Text.Encoding.UTF8.GetBytes("REPLACE_16B_IV!!"); // 16 bytes for AES, used by entries saved without their own IV
        /// <summary>
        /// Marks values whose own random IV makes up the first 16 bytes of the Base64 payload.
        /// Values without the prefix are decrypted with the fixed IV.
        /// </summary>
        private const string PerEntryIvPrefix = "v2:";

        /// <summary>
        /// Replaces any existing entry, so only the latest password for a username is kept.
        /// </summary>
        public static void SaveAccount(string username, string password)
        {
            var accounts = LoadAll();
            accounts[username] = Encrypt(password);
            var json = System.Text.Json.JsonSerializer.Serialize(accounts);
            System.IO.File.WriteAllText(FilePath, json);
        }

        public static void RemoveAccount(string username)
        {
            var accounts = LoadAll();
            if (accounts.ContainsKey(username))
            {
                accounts.Remove(username);
                var json = System.Text.Json.JsonSerializer.Serialize(accounts);
                System.IO.File.WriteAllText(FilePath, json);
            }
        }

        /// <summary>
        /// A missing file, invalid JSON or a JSON null all yield an empty dictionary. The next save
        /// then replaces the file.
        /// </summary>
        public static Dictionary<string, string> LoadAll()
        {
            if (!System.IO.File.Exists(FilePath)) return new Dictionary<string, string>();
            try
            {
                var json = System.IO.File.ReadAllText(FilePath);
                return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
            }
            catch { return new Dictionary<string, string>(); }
        }

        /// <summary>
        /// Returns null only for an unknown username. A value that cannot be decrypted comes back
        /// as an empty string.
        /// </summary>
        public static string? GetPassword(string username)
        {
            var accounts = LoadAll();
            if (accounts.TryGetValue(username, out var enc)) return Decrypt(enc);
            return null;
        }

        private static string Encrypt(string? plainText)
        {
            // Null or empty input is returned as is, so an empty password is stored without
            // encryption.
            if (string.IsNullOrEmpty(plainText)) return plainText!;
            using var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = Key;
            aes.GenerateIV();
            var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            using var ms = new System.IO.MemoryStream();
            // A fresh random IV goes in front of the ciphertext. Decrypt splits these 16 bytes
            // back off.
            ms.Write(aes.IV, 0, aes.IV.Length);
            // The using blocks close the CryptoStream before ms.ToArray, which flushes the final
            // padded block.
            using (var cs = new System.Security.Cryptography.CryptoStream(ms, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
            using (var sw = new System.IO.StreamWriter(cs))
                sw.Write(plainText);
            // Example: a 5-byte password pads to one 16-byte block, and with the 16-byte IV that
            // makes 32 bytes, which is 44 Base64 characters after "v2:".
            return PerEntryIvPrefix + Convert.ToBase64String(ms.ToArray());
        }

        private static string Decrypt(string? cipherText)
        {
            if (string.IsNullOrEmpty(cipherText)) return cipherText!;
            // Bad Base64, bad padding or a wrong key all end in the catch and return an empty
            // string, not an exception.
            try
            {
                byte[] iv;
                byte[] buffer;
                if (cipherText.StartsWith(PerEntryIvPrefix, StringComparison.Ordinal))
                {
                    var raw = Convert.FromBase64String(cipherText.Substring(PerEntryIvPrefix.Length));
                    if (raw.Length < 16) return "";
                    iv = raw[..16];
                    buffer = raw[16..];
                }
                else
                {
                    iv = IV;
                    buffer = Convert.FromBase64String(cipherText);
                }
                using var aes = System.Security.Cryptography.Aes.Create();
                aes.Key = Key; aes.IV = iv;
                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                using var ms = new System.IO.MemoryStream(buffer);
                using var cs = new System.Security.Cryptography.CryptoStream(ms, decryptor, System.Security.Cryptography.CryptoStreamMode.Read);
                using var sr = new System.IO.StreamReader(cs);
                return sr.ReadToEnd();
            }
            catch { return ""; }
        }
    }

    public static class Translator
    {
        /// <summary>
        /// Any language other than en or fr falls back to the Romanian text.
        /// </summary>
        public static string Get(string ro, string en, string fr)
        {
            var lang = LanguageManager.Instance.CurrentLanguage;
            if (lang == "en") return en;
            if (lang == "fr") return fr;
            return ro;
        }

        /// <summary>
        /// Both the text and the caption go through Get. The call returns the button the user
        /// clicked.
        /// </summary>
        public static MessageBoxResult Msg(string ro, string en, string fr, string titleRo = "Sistem", string titleEn = "System", string titleFr = "Système",
            MessageBoxButton btn = MessageBoxButton.OK, MessageBoxImage img = MessageBoxImage.Information)
        {
            return MessageBox.Show(Get(ro, en, fr), Get(titleRo, titleEn, titleFr), btn, img);
        }
    }

    // Markup extension to use in XAML: {sp:Translate Ro="Salut", En="Hi", Fr="Salut"}
    public class TranslateExtension : MarkupExtension
    {
        public string Ro { get; set; } = "";
        public string En { get; set; } = "";
        public string Fr { get; set; } = "";

        public TranslateExtension() { }
        public TranslateExtension(string ro, string en, string fr) { Ro = ro; En = en; Fr = fr; }

        /// <summary>
        /// Returns a binding on CurrentLanguage instead of a fixed string, so the target updates
        /// when the language changes. The three texts are copied into the converter here.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var binding = new Binding("CurrentLanguage")
            {
                Source = LanguageManager.Instance,
                Converter = new TranslateConverter(Ro, En, Fr)
            };
            return binding.ProvideValue(serviceProvider);
        }
    }

    public class TranslateConverter : System.Windows.Data.IValueConverter
    {
        private readonly string ro, en, fr;
        public TranslateConverter(string r, string e, string f) { ro = r; en = e; fr = f; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-string value falls back to Romanian, the same rule as Translator.Get.
            var lang = value as string ?? "ro";
            if (lang == "en") return en;
            if (lang == "fr") return fr;
            return ro;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => null!;
    }
}
