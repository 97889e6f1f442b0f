/*
 * Stand-in: a small working replacement for the third-party IniFile class that MainWindow uses,
 * with only the members MainWindow calls. Reading and writing the file are handed to the
 * ini-parser-netstandard package; this class adds only the escaping of backslashes and line
 * breaks in values, so that a note typed over several lines stays on one line of the file and
 * comes back the same.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IniParser;
using IniParser.Model;

namespace Playerdex
{
    public class IniFile : IEnumerable<KeyValuePair<string, IniSection>>
    {
        IniData _data = new IniData();

        /// <summary>
        /// Sections always come in file order, so ordered changes nothing.
        /// </summary>
        public void Load(string path, bool ordered)
        {
            _data = new FileIniDataParser().ReadFile(path, Encoding.UTF8);
        }

        public void Save(string path, FileMode mode)
        {
            using var writer = new StreamWriter(new FileStream(path, mode));
            new StreamIniDataParser().WriteData(writer, _data);
        }

        public IniSection this[string section]
        {
            get
            {
                if (!_data.Sections.ContainsSection(section))
                {
                    _data.Sections.AddSection(section);
                }
                return new IniSection(_data.Sections[section]);
            }
        }

        public IEnumerator<KeyValuePair<string, IniSection>> GetEnumerator()
        {
            return _data.Sections.Select(s => new KeyValuePair<string, IniSection>(s.SectionName, new IniSection(s.Keys))).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class IniSection
    {
        readonly KeyDataCollection _keys;

        public IniSection(KeyDataCollection keys)
        {
            _keys = keys;
        }

        public IniValue this[string key]
        {
            get { return new IniValue(Unescape(_keys[key] ?? "")); }
            set { _keys[key] = value.ToString().Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n"); }
        }

        static string Unescape(string text)
        {
            var result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length && "\\rn".Contains(text[i + 1]))
                {
                    i++;
                    result.Append(text[i] == 'r' ? '\r' : text[i] == 'n' ? '\n' : '\\');
                }
                else
                {
                    result.Append(text[i]);
                }
            }
            return result.ToString();
        }
    }

    public readonly struct IniValue
    {
        readonly string _text;

        public IniValue(string text)
        {
            _text = text;
        }

        /// <summary>
        /// Both give fallback when the key is missing or its text is no number or no true/false.
        /// </summary>
        public int ToInt(int fallback)
        {
            return int.TryParse(_text, out var value) ? value : fallback;
        }

        public bool ToBool(bool fallback)
        {
            return bool.TryParse(_text, out var value) ? value : fallback;
        }

        public override string ToString()
        {
            return _text ?? "";
        }

        public static implicit operator IniValue(string text)
        {
            return new IniValue(text);
        }

        public static implicit operator IniValue(bool value)
        {
            return new IniValue(value.ToString());
        }
    }
}
