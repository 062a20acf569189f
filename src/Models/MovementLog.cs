/*
 * A logged action holds a timestamp, user, product details and level, with action text stored in
 * up to three languages and chosen for display by the current language.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace JallaRel.Models
{
    public class MovementLog
    {
        public int Id { get; set; }
        public DateTime Timestamp { get; set; } = DateTime.Now;
        public string? Username { get; set; }
        public string? Action { get; set; }
        public string? ActionEn { get; set; }
        public string? ActionFr { get; set; }
        public string? ProductInfo { get; set; }
        public string Level { get; set; } = "Info";

        /// <summary>
        /// Computed at read time and not stored as a column; a missing translation falls back to
        /// Action, then to an empty string.
        /// </summary>
        [NotMapped]
        public string DisplayAction
        {
            get
            {
                var lang = Services.LanguageManager.Instance.CurrentLanguage;
                if (lang == "en") return ActionEn ?? Action ?? string.Empty;
                if (lang == "fr") return ActionFr ?? Action ?? string.Empty;
                return Action ?? string.Empty;
            }
        }
    }
}
