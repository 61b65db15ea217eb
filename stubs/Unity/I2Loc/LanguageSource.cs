// Replacement (not a stand-in) for I2 Localization's LanguageSource and eSpreadsheetUpdateMode (namespace I2.Loc):
// a table of terms ("Category/Sub/Term") with their description, type and one translation per language, imported
// from and exported to I2's CSV layout: header `Key,Type,Desc,<language>...`, one term a row, fields quoted when they
// hold the separator, a quote or a line break.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public enum eSpreadsheetUpdateMode
    {
        Replace,
        Merge,
        AddNewTerms
    }

    public class LanguageSource : ScriptableObject
    {
        /// <summary>The category of terms without a '/' in their name.</summary>
        private const string EmptyCategory = "Default";

        internal readonly List<string> languages = new List<string>();
        private readonly Dictionary<string, TermData> _terms = new Dictionary<string, TermData>(StringComparer.Ordinal);

        private sealed class TermData
        {
            public string Type = "Text";
            public string Description = string.Empty;
            /// <summary>By language index; shorter than languages when later languages have no text.</summary>
            public readonly List<string> Translations = new List<string>();
        }

        internal static LanguageSource withLanguage(string language)
        {
            var source = CreateInstance<LanguageSource>();
            source.languages.Add(language);
            return source;
        }

        internal bool hasLanguage(string language)
        {
            return languages.Contains(language);
        }

        internal string getTranslation(string term, string language)
        {
            int index = languages.IndexOf(language);
            if (index < 0 || term == null || !_terms.TryGetValue(term, out var data) || index >= data.Translations.Count)
                return null;
            return data.Translations[index];
        }

        /// <summary>The distinct categories of the terms, sorted: the part before the last '/', or before the first
        /// one when onlyMainCategory. Also added to Categories when that is given.</summary>
        public List<string> GetCategories(bool OnlyMainCategory = false, List<string> Categories = null)
        {
            Categories ??= new List<string>();
            foreach (string term in _terms.Keys)
            {
                int slash = OnlyMainCategory ? term.IndexOf('/') : term.LastIndexOf('/');
                string category = slash < 0 ? EmptyCategory : term.Substring(0, slash);
                if (!Categories.Contains(category))
                    Categories.Add(category);
            }
            Categories.Sort(StringComparer.Ordinal);
            return Categories;
        }

        /// <summary>The terms of a category as CSV, named relative to it (all terms, full names, when Category is
        /// empty), sorted by name.</summary>
        public string Export_CSV(string Category, char Separator = ',')
        {
            var builder = new StringBuilder();
            builder.Append("Key").Append(Separator).Append("Type").Append(Separator).Append("Desc");
            foreach (string language in languages)
                appendField(builder.Append(Separator), language, Separator);
            builder.Append('\n');

            var names = new List<string>(_terms.Keys);
            names.Sort(StringComparer.Ordinal);
            foreach (string fullName in names)
            {
                string name;
                if (string.IsNullOrEmpty(Category) || (Category == EmptyCategory && fullName.IndexOf('/') < 0))
                    name = fullName;
                else if (fullName.StartsWith(Category + "/", StringComparison.Ordinal))
                    name = fullName.Substring(Category.Length + 1);
                else
                    continue;

                var data = _terms[fullName];
                appendField(builder, name, Separator);
                appendField(builder.Append(Separator), data.Type, Separator);
                appendField(builder.Append(Separator), data.Description, Separator);
                for (int i = 0; i < languages.Count; i++)
                    appendField(builder.Append(Separator), i < data.Translations.Count ? data.Translations[i] : null, Separator);
                builder.Append('\n');
            }
            return builder.ToString();
        }

        /// <summary>Reads I2 CSV into this source; the terms are named "Category/Key" unless Category is empty (or the
        /// empty category, "Default"). Replace clears the source first, Merge overwrites the texts the CSV has, and
        /// AddNewTerms only adds terms that are not here yet. Returns an error message, or "" when it worked.</summary>
        public string Import_CSV(string Category, string CSVstring, eSpreadsheetUpdateMode UpdateMode = eSpreadsheetUpdateMode.Replace, char Separator = ',')
        {
            var rows = readCSV(CSVstring, Separator);
            string[] header = rows.Count > 0 ? rows[0] : new string[0];
            if (header.Length < 2 || header[0] != "Key")
                return "Bad Spreadsheet Format.\nFirst columns should be 'Key', 'Type' and 'Desc'";

            if (UpdateMode == eSpreadsheetUpdateMode.Replace)
            {
                languages.Clear();
                _terms.Clear();
            }

            int typeColumn = -1;
            int descColumn = -1;
            int firstLanguageColumn = 1;
            for (int column = 1; column <= 2 && column < header.Length; column++)
            {
                if (header[column] == "Type")
                    typeColumn = column;
                else if (header[column] == "Desc" || header[column] == "Description")
                    descColumn = column;
                else
                    break;
                firstLanguageColumn = column + 1;
            }

            // Language columns map to this source's languages, adding the new ones. A header may carry I2's
            // disabled mark ("$English") and language code ("English [en]").
            var languageIndex = new int[header.Length];
            for (int column = firstLanguageColumn; column < header.Length; column++)
            {
                string language = header[column].TrimStart('$');
                int code = language.IndexOf(" [", StringComparison.Ordinal);
                if (code > 0)
                    language = language.Substring(0, code);
                if (language.Length == 0)
                {
                    languageIndex[column] = -1;
                    continue;
                }
                if (!languages.Contains(language))
                    languages.Add(language);
                languageIndex[column] = languages.IndexOf(language);
            }

            for (int r = 1; r < rows.Count; r++)
            {
                string[] row = rows[r];
                if (row.Length == 0 || string.IsNullOrEmpty(row[0]))
                    continue;
                string term = string.IsNullOrEmpty(Category) || Category == EmptyCategory ? row[0] : Category + "/" + row[0];
                if (_terms.TryGetValue(term, out var data))
                {
                    if (UpdateMode == eSpreadsheetUpdateMode.AddNewTerms)
                        continue;
                }
                else
                {
                    data = new TermData();
                    _terms.Add(term, data);
                }

                if (typeColumn > 0 && typeColumn < row.Length && row[typeColumn].Length > 0)
                    data.Type = row[typeColumn];
                if (descColumn > 0 && descColumn < row.Length)
                    data.Description = row[descColumn];
                for (int column = firstLanguageColumn; column < row.Length && column < header.Length; column++)
                {
                    int index = languageIndex[column];
                    if (index < 0 || string.IsNullOrEmpty(row[column]))
                        continue;
                    while (data.Translations.Count <= index)
                        data.Translations.Add(null);
                    data.Translations[index] = row[column];
                }
            }
            return string.Empty;
        }

        private static void appendField(StringBuilder builder, string text, char separator)
        {
            if (string.IsNullOrEmpty(text))
                return;
            if (text.IndexOf(separator) >= 0 || text.IndexOf('"') >= 0 || text.IndexOf('\n') >= 0 || text.IndexOf('\r') >= 0)
                builder.Append('"').Append(text.Replace("\"", "\"\"")).Append('"');
            else
                builder.Append(text);
        }

        /// <summary>Splits CSV text into rows of fields. A quoted field may hold separators, line breaks and doubled
        /// quotes; blank lines are skipped.</summary>
        private static List<string[]> readCSV(string text, char separator)
        {
            var rows = new List<string[]>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            text ??= string.Empty;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"')
                        field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                        field.Append(text[++i]);
                    else
                        quoted = false;
                }
                else if (c == '"')
                    quoted = true;
                else if (c == separator)
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n')
                {
                    endRow(rows, row, field);
                    row = new List<string>();
                }
                else if (c != '\r')
                    field.Append(c);
            }
            endRow(rows, row, field);
            return rows;
        }

        private static void endRow(List<string[]> rows, List<string> row, StringBuilder field)
        {
            row.Add(field.ToString());
            field.Clear();
            if (row.Count > 1 || row[0].Length > 0)
                rows.Add(row.ToArray());
        }
    }
}
