namespace LanviMex.Utils
{
    /// <summary>
    /// Looks texts up in the I2 language sources. Terms are grouped by category: "UI Text/" for
    /// labels and buttons, "Messages/" for popup texts and "Strings/" for server data (cards,
    /// items, events). The English text the code carries is the fallback when a term is missing,
    /// so a term is named after its text unless the caller gives it a name of its own.
    /// </summary>
    public static class LocalizationUtil
    {
        private const string UI_CATEGORY = "UI Text/";
        private const string MESSAGE_CATEGORY = "Messages/";
        private const string STRING_CATEGORY = "Strings/";

        /// <summary>
        /// The translation of a full term such as "Messages/Quit Game?". A missing term gives
        /// defaultValue, or, with none, the term without its category ("Quit Game?").
        /// </summary>
        public static string getLocalizedString(string key, string defaultValue = null)
        {
            string translation = string.IsNullOrEmpty(key) ? null : I2.Loc.LocalizationManager.GetTranslation(key);
            if (!string.IsNullOrEmpty(translation))
                return translation;

            if (defaultValue != null || key == null)
                return defaultValue;
            return key.Substring(key.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// A label: "Yes".LocalizeUI() looks up "UI Text/Yes".
        /// </summary>
        public static string LocalizeUI(this string text, string componentName = null)
        {
            return getLocalizedString(UI_CATEGORY + (componentName ?? text), text);
        }

        /// <summary>
        /// The same as LocalizeUI.
        /// </summary>
        public static string Localize(this string text, string componentName = null)
        {
            return LocalizeUI(text, componentName);
        }

        /// <summary>
        /// A popup text, usually named: LocalizeMessage("Your deck ...", "Min Deck Size Message")
        /// looks up "Messages/Min Deck Size Message".
        /// </summary>
        public static string LocalizeMessage(string text, string componentName = null)
        {
            return getLocalizedString(MESSAGE_CATEGORY + (componentName ?? text), text);
        }

        /// <summary>
        /// A server text under its data key: LocalizeString(name, "item_5_name") looks up
        /// "Strings/item_5_name" and falls back to the name the server sent.
        /// </summary>
        public static string LocalizeString(string text, string key)
        {
            return getLocalizedString(STRING_CATEGORY + key, text);
        }
    }
}
