// Replacement (not a stand-in) for I2 Localization's LocalizationManager (namespace I2.Loc): the current language
// and term lookup over the language sources. Sources starts with one source that has the language "English" and no
// terms; the game merges its language bundle into it. As in I2, the chosen language is kept in PlayerPrefs
// ("I2 Language") and restored on the next start once a source has it.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private const string LanguagePrefsKey = "I2 Language";

        public static List<LanguageSource> Sources = new List<LanguageSource> { LanguageSource.withLanguage("English") };

        private static string _currentLanguage;

        /// <summary>Setting a language that no source has is ignored.</summary>
        public static string CurrentLanguage
        {
            get
            {
                // The saved language is taken up also when its texts come after the first read (the language bundle).
                string saved = PlayerPrefs.GetString(LanguagePrefsKey, string.Empty);
                if (saved != _currentLanguage && HasLanguage(saved))
                    _currentLanguage = saved;
                else if (_currentLanguage == null)
                {
                    string system = Application.systemLanguage.ToString();
                    _currentLanguage = HasLanguage(system) ? system : firstLanguage();
                }
                return _currentLanguage;
            }
            set
            {
                if (!HasLanguage(value) || value == _currentLanguage)
                    return;
                _currentLanguage = value;
                PlayerPrefs.SetString(LanguagePrefsKey, value);
            }
        }

        public static bool HasLanguage(string language)
        {
            foreach (var source in Sources)
            {
                if (source.hasLanguage(language))
                    return true;
            }
            return false;
        }

        /// <summary>The term's text in the current language from the first source that has one, else null.</summary>
        public static string GetTranslation(string Term)
        {
            string language = CurrentLanguage;
            foreach (var source in Sources)
            {
                string translation = source.getTranslation(Term, language);
                if (!string.IsNullOrEmpty(translation))
                    return translation;
            }
            return null;
        }

        private static string firstLanguage()
        {
            foreach (var source in Sources)
            {
                if (source.languages.Count > 0)
                    return source.languages[0];
            }
            return "English";
        }
    }
}
