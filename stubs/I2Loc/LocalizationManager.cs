// Stand-in for I2 Localization (I2.Loc): LocalizationManager over a table of languages and terms that the host fills from a CSV file (Key,Lang1,Lang2...) or by call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace I2.Loc;

public class TermsPopupAttribute : Attribute
{
    public string Filter;
    public TermsPopupAttribute(string filter = null) => Filter = filter;
}

public static class LocalizationManager
{
    static readonly List<string> languages = new();
    static readonly Dictionary<(string, string), string> table = new();
    static readonly string[] rtlLanguages = { "Arabic", "Hebrew", "Persian", "Urdu", "Yiddish" };
    static string current;
    public static event Action OnLocalizeEvent;

    public static void AddTerm(string language, string term, string translation)
    {
        if (!languages.Contains(language)) languages.Add(language);
        if (!string.IsNullOrEmpty(translation)) table[(language, term)] = translation;
    }

    public static void LoadCsv(string path)
    {
        var rows = ParseCsv(File.ReadAllText(path));
        for (int r = 1; r < rows.Count; r++)
            for (int c = 1; c < rows[0].Count; c++)
                AddTerm(rows[0][c], rows[r][0], c < rows[r].Count ? rows[r][c] : null);
    }

    public static void ClearTerms()
    {
        languages.Clear(); table.Clear(); current = null;
    }

    static List<List<string>> ParseCsv(string text)
    {
        var rows = new List<List<string>> { new() };
        var cell = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char ch = text[i];
            if (quoted)
            {
                if (ch != '"') cell.Append(ch);
                else if (i + 1 < text.Length && text[i + 1] == '"') cell.Append(text[++i]);
                else quoted = false;
            }
            else if (ch == '"') quoted = true;
            else if (ch == ',') { rows[^1].Add(cell.ToString()); cell.Clear(); }
            else if (ch == '\n') { rows[^1].Add(cell.ToString()); cell.Clear(); rows.Add(new()); }
            else if (ch != '\r') cell.Append(ch);
        }
        rows[^1].Add(cell.ToString());
        return rows.Where(r => r.Count > 1 || r[0] != "").ToList();
    }

    static string Find(string language, bool allowDiscardingRegion)
    {
        if (language == null) return null;
        if (languages.Contains(language)) return language;
        static string Base(string l) => l.Split(" (")[0];
        return allowDiscardingRegion ? languages.Find(l => Base(l) == Base(language)) : null;
    }

    public static string CurrentLanguage
    {
        get => current ??= Find(GetCurrentDeviceLanguage(), true) ?? languages.FirstOrDefault();
        // Setting a language raises no OnLocalizeEvent here. I2 Localization re-localizes the
        // scene when the language changes.
        set { if (Find(value, true) is string l) current = l; }
    }

    public static bool IsRight2Left => CurrentLanguage is string l && rtlLanguages.Any(l.StartsWith);
    public static string getBracket_open => IsRight2Left ? ")" : "(";
    public static string getBracket_close => IsRight2Left ? "(" : ")";

    public static string GetCurrentDeviceLanguage()
    {
        var c = CultureInfo.CurrentUICulture;
        while (!c.IsNeutralCulture && !Equals(c.Parent, CultureInfo.InvariantCulture)) c = c.Parent;
        return c.EnglishName;
    }

    /// <summary>
    /// SkipDisabled is ignored, so every added language is listed. I2 Localization leaves out
    /// disabled languages when it is true.
    /// </summary>
    public static List<string> GetAllLanguages(bool SkipDisabled = true) => new List<string>(languages);

    public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true) =>
        Find(Language, AllowDiscartingRegion) != null;

    /// <summary>
    /// Only the event fires, and Force is ignored. I2 Localization also refreshes every Localize
    /// component.
    /// </summary>
    public static void LocalizeAll(bool Force = false) => OnLocalizeEvent?.Invoke();

    /// <summary>
    /// maxLineLengthForRTL, ignoreRTLnumbers, applyParameters and localParametersRoot are all
    /// ignored, so no parameter substitution happens.
    /// </summary>
    public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
        bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
    {
        if (Term == null || !table.TryGetValue((overrideLanguage ?? CurrentLanguage, Term), out var t)) return null;
        return FixForRTL ? ReverseTextIfNessesary(t) : t;
    }

    public static string GetTermTranslation(string Term, bool FixForRTL = true) => GetTranslation(Term, FixForRTL);

    public static string ReverseTextIfNessesary(string text)
    {
        if (!IsRight2Left || text == null) return text;
        var a = text.ToCharArray();
        Array.Reverse(a);
        return new string(a);
    }

    public static string FixHebrew(string text) => IsRight2Left && text != null ? string.Join("\n", text.Split('\n').Reverse()) : text;
}
