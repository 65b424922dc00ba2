/*
 * Loads table-like config files into dictionaries of BaseData rows, and XML configs through
 * XmlSerializer. Load reads the file bytes and Parse splits them into bracketed rows of string
 * cells. Row 0 carries id directives, and row 1 names the columns, which reflection maps to public
 * fields. Every later row becomes a new instance whose fields are filled by type conversion. Each
 * row is stored under an id taken from its first cell, a running count or joined field values, and
 * Process runs on all entries once loading ends.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using UnityEngine;

public static class ConfigsToData {
    class Log : LoggerSingleton<Log> { public Log() { SetLoggerName("Data.Load"); } }
    // id - либо берется первый элемент строки, либо собирается "стабильная имя"

    public static void Load<T>(ref Dictionary<string, T> result, string from) where T : BaseData { Load(ref result, from, false, typeof(T)); }
    public static void Load<T>(ref Dictionary<string, T> result, string from, bool append) where T : BaseData { Load(ref result, from, append, typeof(T)); }
    public static void Load<T>(ref Dictionary<string, T> result, string from, System.Type inheritedType) where T: BaseData { Load(ref result, from, false, inheritedType); }
    /// <summary>
    /// inheritedType is the type actually instantiated, so a subclass of T can fill the same
    /// dictionary; append keeps existing entries and overwrites those with equal ids.
    /// </summary>
    public static void Load<T>(ref Dictionary<string, T> result, string from, bool append, System.Type inheritedType) where T : BaseData {
        var ofType = inheritedType;
        if (!append) 
            result = new Dictionary<string, T>();

        // For example from "weapons" reads "Converted/weapons.yaml.txt".
        var path = "Converted/" + from + ".yaml.txt";
        var bytes = Util.LoadConfigFile(path);
        List<string> header = null;
        var predefinedIds = new List<string>();

        Dictionary<string, FieldInfo> fieldInfos = null;
        var lines = new List<List<string>>(1024);
        Parse(bytes, ref lines);

        int n = -1;
        bool singleStabylId = false;
        bool multiStableId = false;
        foreach (var line in lines) {
            T resultRow;
            n++;

            if (n == 0) {
                // Directives sit in the first cell before a '!' and are comma-separated, e.g.
                // 'id=level-stage,drop-zeroes-in-sub-id!'; since Parse splits on commas, such a
                // cell must be quoted.
                if (line.Count >= 1 && line.First().ToString().Contains("!"))
                    predefinedIds = line.First().ToString().Split('!')[0].Split(',').Select(s => s.Trim()).ToList();

                singleStabylId = predefinedIds.Contains("id=auto");
                // id=auto takes precedence; otherwise the first other id= directive selects
                // composite ids.
                multiStableId = !singleStabylId && predefinedIds.Any(c => c.StartsWith("id=") && c != "id=auto");
                continue;
            }

            if (n == 1) {
                header = line;
                for (int i = 0; i < header.Count; i++) {
                    // Columns whose name starts with '#' become null and are skipped in every row.
                    if (header[i].StartsWith("#"))
                        header[i] = null;
                }

                // search duplicates in header
                var duplicates = from s in header
                                 group s by s into g
                                 where g.Count() > 1 && g.Key != null
                                 select g.Key;
                var d = duplicates.ToArray();
                
                continue;
            }

            int k = -1;
            resultRow = (T)Activator.CreateInstance(ofType);

            foreach (var column in line) {
                k++;

                var value = column;
                var name = header[k];
                if (string.IsNullOrEmpty(name))
                    continue;

                if (fieldInfos == null)
                    fieldInfos = new Dictionary<string, FieldInfo>();

                // Field lookups are cached per column name across rows.
                var fieldInfo = fieldInfos.ContainsKey(name) ? fieldInfos[name] : (fieldInfos[name] = ofType.GetField(name));
                try {
                    // Enum cells must match a member name exactly; empty int, float or bool cells
                    // keep the field's default; other values convert with invariant culture, so
                    // "1.5" always uses a dot. Conversion failures are caught and leave the field
                    // unchanged.
                    if (fieldInfo.FieldType.IsEnum)
                        fieldInfo.SetValue(resultRow, Enum.Parse(fieldInfo.FieldType, value));

                    else if (value == string.Empty && (fieldInfo.FieldType == typeof(int) || fieldInfo.FieldType == typeof(float) || fieldInfo.FieldType == typeof(bool)))
                        continue;

                    else
                        fieldInfo.SetValue(resultRow, Convert.ChangeType(value, fieldInfo.FieldType, CultureInfo.InvariantCulture));
                }
                catch (Exception) {
                }
            }

            // id
            string id = null;
            // Counts entries already in result, so in append mode after 5 existing entries the
            // next id is "5".
            if (singleStabylId)
                id = result.Count.ToString();

            else if (multiStableId) {
                var subIDs = predefinedIds.First(c => c.StartsWith("id=") && c != "id=auto");
                // '+' joins sub-values with no separator, otherwise '-' both splits and joins:
                // with level=3 and stage=0, id=level-stage gives "3-0" and id=level+stage gives
                // "30".
                var delimeter = subIDs.Contains("+") ? "+" : "-";
                // Sub-key names must be header column names, as their fields are read from the
                // fieldInfos cache.
                var subKeys = Util.Split(Util.Split(subIDs, new[] { "id=" })[1], new [] {delimeter}).ToList();
                
                // Removes numeric sub-keys whose value is 0, so level=3, stage=0 then gives "3".
                if (predefinedIds.Contains("drop-zeroes-in-sub-id"))
                    subKeys = subKeys.Where(f => !((fieldInfos[f].FieldType == typeof(int) || fieldInfos[f].FieldType == typeof(float)) && Convert.ToDouble(fieldInfos[f].GetValue(resultRow)) == 0)).ToList();
                
                // Empty string sub-values are omitted from the join.
                id = string.Join(delimeter == "+" ? string.Empty : delimeter, subKeys.Select(f => fieldInfos[f].GetValue(resultRow).ToString()).Where(s => s != string.Empty).ToArray());
            }

            else
                id = line.First();

            // Without a directive the id is the raw first cell; a later row with the same id
            // replaces the earlier one.
            resultRow.id = id;
            result[id] = resultRow;
        }

        // Runs after all rows are stored, so Process sees the full dictionary; in append mode it
        // also runs again on entries loaded earlier.
        foreach (var r in result) {
            r.Value.Process();
        }
    }

    // http://stackoverflow.com/a/5549454

    static void Parse(byte[] bytes, ref List<List<string>> result) {
        // Recognises rows written as [cell, cell, ...]; outside a row only '[' and ',' have any
        // effect, so characters between rows are dropped.
        var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8);
        result.Clear();

        bool joinLines = false;
        bool quoted = false;
        bool sol = true;// sol = start of line

        var currentLine = new List<string>(64);
        var sb = new StringBuilder();
        while (reader.Peek() >= 0) {
            var c = (char)reader.Read();

            if (joinLines) {
                // A quote opens quoting only at a cell's start and the next quote closes it; quote
                // characters are never stored, and ',' or ']' inside quotes stays in the cell.
                bool isQuote = c == '\'' || c == '"';
                bool isTerminator = c == ']';
                bool fieldEnded = false;
                if (isQuote) {
                    if (quoted)
                        quoted = false;
                    else if (sol)
                        quoted = true;
                        
                }

                if (!quoted) {
                    // Outside quotes ',' or ']' ends the cell and ']' also ends the row, so [a,
                    // 'b,c'] yields the cells "a" and "b,c".
                    if (c == ',' || isTerminator) {
                        joinLines = false;
                        currentLine.Add(sb.ToString());
                        sb.Length = 0;
                        if (isTerminator && currentLine != null) {
                            result.Add(currentLine);
                            currentLine = null;
                        }
                        fieldEnded = true;
                    }
                }

                if (!isQuote && !fieldEnded)
                    if (c != ' ' || !sol) {
                        sb.Append(c);
                        sol = false;
                    }
            }

            // Also runs in the iteration where a cell ended, so the ending ',' immediately starts
            // the next cell.
            if (!joinLines) {
                bool newLine = false;
                if (c == '[') {
                    newLine = true;
                    currentLine = new List<string>(64);
                }
                
                if (newLine || c == ',') {
                    joinLines = true;
                    quoted = false;
                    sol = true;
                }
            }
        }
    }

    public static void LoadFromXml<T>(ref T obj, string path) where T: class {
        LoadFromXml(ref obj, path, null);
    }

    /// <summary>
    /// Deserializes the whole file into a new object that replaces obj; null overrides use the
    /// attributes as declared on T.
    /// </summary>
    public static void LoadFromXml<T>(ref T obj, string path, XmlAttributeOverrides overrides) where T : class {
        using (var reader = new MemoryStream(Util.LoadConfigFile(path))) {
            var serializer = new XmlSerializer(typeof(T), overrides);
            obj = (T)serializer.Deserialize(reader);
        }
    }
}
