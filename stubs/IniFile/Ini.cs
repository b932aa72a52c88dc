/*
 * Replaces the IniFile package: an INI reader/writer (Ini, IniLoadSettings, Section, Property)
 * in the members Config.cs uses. Comments and blank lines are kept on save; a section's
 * indexer yields a PropertyValue that converts explicitly to string, int, float, ulong and bool
 * (invariant culture), a missing key reading as null (the numeric and bool casts then throw).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace IniFile
{
    public class IniLoadSettings
    {
        // These two only matter when reading from a file or stream, which no caller does
        public Encoding Encoding { get; set; } = new UTF8Encoding(false);
        public bool DetectEncoding { get; set; }
        public bool CaseSensitive { get; set; }
    }

    public class Ini : IEnumerable<Section>
    {
        private readonly IniLoadSettings settings;
        private readonly List<Section> sections = new List<Section>();
        // Comment and blank lines before the first section
        private readonly List<string> leading = new List<string>();

        public Ini(IniLoadSettings settings = null)
        {
            this.settings = settings ?? new IniLoadSettings();
        }

        public int Count => sections.Count;

        public void Add(Section section)
        {
            section.Comparison = settings.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            sections.Add(section);
        }

        public static Ini Load(string text, IniLoadSettings settings = null)
        {
            Ini ini = new Ini(settings);
            Section current = null;
            string[] lines = text.Split('\n');
            // A final newline leaves one empty piece that is no line of its own
            int count = lines.Length > 0 && lines[lines.Length - 1].Length == 0 ? lines.Length - 1 : lines.Length;
            for (int i = 0; i < count; i++)
            {
                string line = lines[i].TrimEnd('\r');
                string trimmed = line.Trim();
                int eq = trimmed.IndexOf('=');
                if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                {
                    current = new Section(trimmed.Substring(1, trimmed.Length - 2).Trim());
                    ini.Add(current);
                }
                else if (current != null && eq > 0 && trimmed[0] != ';' && trimmed[0] != '#')
                {
                    current.AddLine(new Property(trimmed.Substring(0, eq).Trim(), trimmed.Substring(eq + 1).Trim().Replace("\\n", "\n")));
                }
                else if (current != null)
                {
                    current.AddLine(line);
                }
                else
                {
                    ini.leading.Add(line);
                }
            }
            return ini;
        }

        public void SaveTo(string path)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string line in leading)
            {
                sb.Append(line).Append(Environment.NewLine);
            }
            foreach (Section section in sections)
            {
                section.WriteTo(sb);
            }
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }

        public IEnumerator<Section> GetEnumerator() => sections.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Section : IEnumerable<Property>
    {
        // Properties, and strings for the comment and blank lines between them
        private readonly List<object> items = new List<object>();
        private readonly string comment;
        internal StringComparison Comparison = StringComparison.OrdinalIgnoreCase;

        public Section(string name, string comment = null)
        {
            Name = name;
            this.comment = comment;
        }

        public string Name { get; }

        // A new property goes after the last one, so that the blank and comment lines that end
        // the section stay before the next section
        public void Add(Property property) => items.Insert(items.FindLastIndex(item => item is Property) + 1, property);

        public void AddBlankLine() => items.Add("");

        // Loading keeps the file's order
        internal void AddLine(object line) => items.Add(line);

        public PropertyValue this[string name]
        {
            get
            {
                Property property = Find(name);
                return property != null ? property.Value : default(PropertyValue);
            }
            set
            {
                Property property = Find(name);
                if (property != null)
                    property.Value = value;
                else
                    Add(new Property(name, (string)value));
            }
        }

        private Property Find(string name)
        {
            foreach (Property property in this)
            {
                if (string.Equals(property.Name, name, Comparison))
                    return property;
            }
            return null;
        }

        internal void WriteTo(StringBuilder sb)
        {
            if (comment != null)
                sb.Append("; ").Append(comment).Append(Environment.NewLine);
            sb.Append('[').Append(Name).Append(']').Append(Environment.NewLine);
            foreach (object item in items)
            {
                Property property = item as Property;
                // A value of several lines (a list from the control panel) is kept on one line, its line breaks as \n.
                sb.Append(property != null ? property.Name + "=" + ((string)property.Value ?? "").Replace("\r\n", "\n").Replace("\n", "\\n") : (string)item).Append(Environment.NewLine);
            }
        }

        public IEnumerator<Property> GetEnumerator()
        {
            foreach (object item in items)
            {
                if (item is Property property)
                    yield return property;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Property
    {
        public Property(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public PropertyValue Value { get; set; }
    }

    public struct PropertyValue
    {
        private readonly string text;

        private PropertyValue(string text)
        {
            this.text = text;
        }

        public static implicit operator PropertyValue(string text) => new PropertyValue(text);
        public static explicit operator string(PropertyValue value) => value.text;
        public static explicit operator int(PropertyValue value) => int.Parse(value.text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        public static explicit operator float(PropertyValue value) => float.Parse(value.text, NumberStyles.Float, CultureInfo.InvariantCulture);
        public static explicit operator ulong(PropertyValue value) => ulong.Parse(value.text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        // bool.Parse takes True/true/TRUE and throws on anything else, null included
        public static explicit operator bool(PropertyValue value) => bool.Parse(value.text);

        public override string ToString() => text;
    }
}
