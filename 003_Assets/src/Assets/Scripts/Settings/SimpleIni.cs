/*
 * In-memory store of string settings grouped by category, read from and written back to ini text.
 * Loading walks the file line by line, tracking the latest header as the category for following
 * key lines.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

// A plain ini file: [Category] lines followed by key=value lines.
public class SimpleIni
{
    private Dictionary<string, Dictionary<string, string>> categories = new Dictionary<string, Dictionary<string, string>>();

    public void Initialize()
    {
        categories.Clear();
    }

    public void AddCategory(string category)
    {
        if (!categories.ContainsKey(category)) categories.Add(category, new Dictionary<string, string>());
    }

    public void AddSetStringValue(string category, string key, string value)
    {
        AddCategory(category);
        categories[category][key] = value;
    }

    public string GetStringValue(string category, string key)
    {
        string value;
        // A missing category or key returns an empty string, never null.
        return categories.ContainsKey(category) && categories[category].TryGetValue(key, out value) ? value : "";
    }

    public int GetVariableCount()
    {
        int count = 0;
        foreach (Dictionary<string, string> category in categories.Values) count += category.Count;
        return count;
    }

    public void LoadIniFile(string path, bool clearExisting)
    {
        // Without clearing, file values merge in and overwrite matching keys.
        if (clearExisting) Initialize();
        // Key lines before any header go into the category with an empty name.
        string category = "";
        foreach (string rawLine in File.ReadAllLines(path))
        {
            string line = rawLine.Trim();
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                category = line.Substring(1, line.Length - 2);
                AddCategory(category);
            }
            else if (line.Contains("="))
            {
                // Split at the first '=' only: "url=a=b" gives key "url" and value "a=b"; spaces
                // around '=' stay in key and value.
                int split = line.IndexOf('=');
                AddSetStringValue(category, line.Substring(0, split), line.Substring(split + 1));
            }
        }
    }

    public void WriteIniFile(string path)
    {
        StringBuilder builder = new StringBuilder();
        // Output order follows the dictionaries' enumeration order.
        foreach (KeyValuePair<string, Dictionary<string, string>> category in categories)
        {
            builder.AppendLine("[" + category.Key + "]");
            foreach (KeyValuePair<string, string> variable in category.Value) builder.AppendLine(variable.Key + "=" + variable.Value);
        }
        File.WriteAllText(path, builder.ToString());
    }
}
