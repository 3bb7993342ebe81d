// Stand-in for the game's Localization: a word table that SetupLanguage fills and Localize reads.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    // The host's language file: word (without '$') to text.
    public static readonly Dictionary<string, string> s_words = new Dictionary<string, string>();

    public static Localization instance { get; private set; }

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public static void Initialize()
    {
        instance = new Localization();
        instance.SetupLanguage("English");
    }

    private void SetupLanguage(string language)
    {
        m_translations.Clear();
        foreach (KeyValuePair<string, string> word in s_words) AddWord(word.Key, word.Value);
    }

    private void AddWord(string key, string value) => m_translations[key] = value;

    // A word without a translation is left as it is.
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}
