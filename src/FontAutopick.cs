using System.IO;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using LanviMex.Utils;

/************
 * Since TextMesh Pro doesn't support fallback fonts, this component acts as
 * a mini font fallback system. It tracks, on a text by text basis, which is
 * the font that misses the least characters required from those defined.
 *
 * It will set the font and material of the text to the one that matches in
 * order to have only one requirement for character drawing that will not
 * require an extra drawcall.
 *
 * The usability of this component is extremely limited because even though
 * it works dynamically with the solution, it requires a hardcoded list of
 * fonts that it will use to pick which one is best.
 *
 * It only helps when text has unsupported characters. Text will always be
 * drawn breaking batching.
 *
 * This isn't a scalable solution either because if a small part of a sentence
 * is in another alphabet it will change the entire font. It was tradeoff
 * between what could be done and what could not for the deadlines we had.
 *
 */

[RequireComponent(typeof(TextMeshPro))]
public class FontAutopick : MonoBehaviour {
    /// <summary>
    /// Each name is both a folder and an asset name under Fonts/.
    /// </summary>
    static private string[] _fontsNames = {
        "Ahkio-Bold",
        "TypeType - TTMasters-Black"
    };

    private TMP_FontAsset _defaultFont;
    private Material _defaultMaterial;
    private string _text;

    private Dictionary<string,TMP_FontAsset> _fonts;

    private TextMeshPro _tmp {
        get { return GetComponent<TextMeshPro>(); }
    }

    private void Start() {
        // don't overwrite labels if they are directly set to specific fonts, ie. CustomOnly
        string defaultFontName = Path.GetFileName(LocalizationUtil.getLocalizedString(_tmp.font.name, _tmp.font.name));
        // The default font is the localized name of the current font. If the names already match,
        // the current font and material are kept; otherwise both are loaded. If either load fails,
        // the code falls back to the current ones.
        _defaultFont = _tmp.font.name == defaultFontName ? _tmp.font : loadFont(defaultFontName);
        _defaultMaterial = _tmp.font.name == defaultFontName ? _tmp.fontSharedMaterial : loadFontMaterial(defaultFontName, _tmp.fontSharedMaterial.name);

        if (_defaultFont == null || _defaultMaterial == null) {
            _defaultFont = _tmp.font;
            _defaultMaterial = _tmp.fontSharedMaterial;
        }

        _fonts = new Dictionary<string, TMP_FontAsset>();
        _fonts.Add(_defaultFont.name,_defaultFont);

        TMP_FontAsset font = null;
        foreach (string fontName in _fontsNames) {
            // The default font may already be in the dictionary, and Dictionary.Add throws on a
            // duplicate key.
            if (_fonts.ContainsKey(fontName)) {
                continue;
            }
            font = loadFont(fontName);
            if (font != null) {
                _fonts.Add(fontName,font);
            }
        }

        OnTextUpdate();
    }

    private void Update() {
        if (_tmp == null) {
            return;
        }

        // The text is polled every frame. Fonts are re-evaluated only when the string differs.
        if (_tmp.text != _text) {
            OnTextUpdate();
        }
    }

    private void OnTextUpdate() {
        _text = _tmp.text;

        if (_text == null) {
            return;
        }

        // Returns to the default font as soon as it covers every character.
        if (_defaultFont != _tmp.font && fontMisses(_defaultFont, _text) == 0) {
            _tmp.font = _defaultFont;
            _tmp.font.material = _defaultMaterial;
            return;
        }

        // check misses on the currently selected font first to avoid swapping
        // maybe there's a small chance, though, that one font is not the one
        // that already rendered all the required font that could lead to some
        // kind of instability
        int lessMisses = fontMisses(_tmp.font, _text);
        if (lessMisses == 0) {
        	return;
        }

        int misses;
        TMP_FontAsset pick = null;
        // Only strictly fewer misses win. For example, if the current font misses 3 characters and
        // two others miss 1, the first of those met is picked. On a tie, the current font stays.
        foreach (KeyValuePair<string,TMP_FontAsset> font in _fonts) {
            if (font.Value == _tmp.font) {
            	continue;
            }
            misses = fontMisses(font.Value, _text);
            if (misses < lessMisses) {
                lessMisses = misses;
                pick = font.Value;
            }
        }

        if (pick != null) {
            _tmp.font = pick;
            // The material is looked up under the picked font's folder by the default material's
            // name.
            _tmp.font.material = loadFontMaterial(pick.name,_defaultMaterial.name);
        }
    }

    /// <summary>
    /// Every occurrence counts, so a missing character that appears three times adds 3.
    /// </summary>
    private int fontMisses(TMP_FontAsset font, string text) {
        int misses = 0;
        foreach (var c in text)
            if (!font.characterDictionary.ContainsKey(c))
                misses++;

        return misses;
    }

    private TMP_FontAsset loadFont(string name) {
        return ResourceCache.Load<TMP_FontAsset>(string.Format("Fonts/{0}/{1}", name, name));
    }

    private Material loadFontMaterial(string font, string material) {
        return ResourceCache.Load<Material>(string.Format("Fonts/{0}/{1}", font, material));
    }
}
