// Stand-in for the LANNOLOR PFS library, which is not part of this project. PFS files are text
// files of nested sections, "[NAME]" ... "EndSect  // NAME", holding keywords "Name = p1, p2".
// Handles are IntPtr values that stand for a file, a section or a keyword parameter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace LANNOLOR.PFS
{
    public static class PFSDllWrapper
    {
        private class Section
        {
            public string Name;
            public readonly List<object> Items = new List<object>();
        }

        private class Keyword
        {
            public string Name;
            public List<string> Params;
        }

        private class PfsFile
        {
            public readonly Section Root = new Section();
            public readonly Stack<Section> Open = new Stack<Section>();
        }

        private static readonly Dictionary<long, object> Handles = new Dictionary<long, object>();
        private static long _nextHandle;
        private static readonly CultureInfo CI = CultureInfo.InvariantCulture;

        private static IntPtr NewHandle(object target)
        {
            lock (Handles)
            {
                Handles[++_nextHandle] = target;
                return new IntPtr(_nextHandle);
            }
        }

        private static object Target(IntPtr handle)
        {
            lock (Handles)
            {
                return Handles[handle.ToInt64()];
            }
        }

        private static Section SectionOf(IntPtr handle)
        {
            var target = Target(handle);
            var file = target as PfsFile;
            return file != null ? file.Root : (Section)target;
        }

        /// <summary>
        /// The host's part: a new, empty file to write sections into.
        /// </summary>
        public static IntPtr pfsFileNew()
        {
            var file = new PfsFile();
            file.Open.Push(file.Root);
            return NewHandle(file);
        }

        public static void pfsFileClose(IntPtr hFile)
        {
            lock (Handles)
            {
                Handles.Remove(hFile.ToInt64());
            }
        }

        public static void pfsAddSection(IntPtr hFile, string name)
        {
            var file = (PfsFile)Target(hFile);
            var section = new Section { Name = name };
            file.Open.Peek().Items.Add(section);
            file.Open.Push(section);
        }

        public static void pfsEndSection(IntPtr hFile)
        {
            ((PfsFile)Target(hFile)).Open.Pop();
        }

        public static void pfsAddKeyword(IntPtr hFile, string name, params object[] parameters)
        {
            var file = (PfsFile)Target(hFile);
            file.Open.Peek().Items.Add(new Keyword { Name = name, Params = parameters.Select(Format).ToList() });
        }

        private static string Format(object value)
        {
            if (value is string)
                return "'" + value + "'";
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is Enum)
                return System.Convert.ToInt32(value).ToString(CI);
            if (value is double)
                return ((double)value).ToString("R", CI);
            if (value is float)
                return ((float)value).ToString("R", CI);
            return System.Convert.ToString(value, CI);
        }

        /// <summary>
        /// The n-th (1-based) direct subsection of that name, or IntPtr.Zero.
        /// </summary>
        public static IntPtr pfsSectionByNameNum(IntPtr hTarget, string name, int n)
        {
            var section = SectionOf(hTarget).Items.OfType<Section>().Where(s => s.Name == name).Skip(n - 1).FirstOrDefault();
            return section == null ? IntPtr.Zero : NewHandle(section);
        }

        public static int pfsGetNoKeywords(IntPtr hSection)
        {
            return SectionOf(hSection).Items.OfType<Keyword>().Count();
        }

        private static string RawParam(IntPtr hSection, string keyword, int keywordNo, int paramNo)
        {
            var found = SectionOf(hSection).Items.OfType<Keyword>().Where(k => k.Name == keyword).Skip(keywordNo - 1).FirstOrDefault();
            if (found == null || paramNo < 1 || paramNo > found.Params.Count)
                return null;
            return found.Params[paramNo - 1];
        }

        /// <summary>
        /// Parameter paramNo of the keywordNo-th keyword of that name, both 1-based; the fallback
        /// when there is none.
        /// </summary>
        public static T pfsGetKeywordParam<T>(IntPtr hSection, string keyword, int keywordNo, int paramNo, T fallback)
        {
            var raw = RawParam(hSection, keyword, keywordNo, paramNo);
            return raw == null ? fallback : (T)Parse(raw, typeof(T));
        }

        private static object Parse(string raw, Type type)
        {
            if (type == typeof(string))
                return raw.Trim('\'');
            if (type == typeof(bool))
                return raw == "true" || (raw != "false" && int.Parse(raw, CI) != 0);
            if (type.IsEnum)
                return Enum.ToObject(type, int.Parse(raw, CI));
            return System.Convert.ChangeType(raw, type, CI);
        }

        /// <summary>
        /// A handle to one parameter, or IntPtr.Zero when the keyword or parameter is missing.
        /// </summary>
        public static IntPtr pfsKeywordParam(IntPtr hSection, string keyword, int keywordNo, int paramNo)
        {
            var raw = RawParam(hSection, keyword, keywordNo, paramNo);
            return raw == null ? IntPtr.Zero : NewHandle(raw);
        }

        public static double pfsGetDouble(IntPtr hParam)
        {
            return (double)Parse((string)Target(hParam), typeof(double));
        }

        /// <summary>
        /// The host's part: writes the file as text.
        /// </summary>
        public static void pfsFileWrite(IntPtr hFile, string path)
        {
            var sb = new StringBuilder();
            WriteItems(sb, ((PfsFile)Target(hFile)).Root, 0);
            File.WriteAllText(path, sb.ToString());
        }

        private static void WriteItems(StringBuilder sb, Section section, int depth)
        {
            var indent = new string(' ', depth * 3);
            foreach (var item in section.Items)
            {
                var keyword = item as Keyword;
                if (keyword != null)
                {
                    sb.AppendLine(indent + keyword.Name + " = " + string.Join(", ", keyword.Params));
                    continue;
                }

                var sub = (Section)item;
                sb.AppendLine(indent + "[" + sub.Name + "]");
                WriteItems(sb, sub, depth + 1);
                sb.AppendLine(indent + "EndSect  // " + sub.Name);
            }
        }

        /// <summary>
        /// The host's part: reads a text file written by pfsFileWrite into a new file handle.
        /// </summary>
        public static IntPtr pfsFileRead(string path)
        {
            var file = new PfsFile();
            var open = new Stack<Section>();
            open.Push(file.Root);
            foreach (var rawLine in File.ReadAllLines(path))
            {
                var line = rawLine.Trim();
                if (line.Length == 0)
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    var section = new Section { Name = line.Substring(1, line.Length - 2) };
                    open.Peek().Items.Add(section);
                    open.Push(section);
                }
                else if (line.StartsWith("EndSect"))
                {
                    open.Pop();
                }
                else
                {
                    // Every other line is taken as a keyword, and this stub knows no comments: a
                    // line of only a // comment has no '=' and makes Substring throw, and a
                    // comment after a keyword ends up in its last parameter. The real reader skips
                    // // comments, so only text written by pfsFileWrite reads back reliably here.
                    var eq = line.IndexOf('=');
                    open.Peek().Items.Add(new Keyword { Name = line.Substring(0, eq).Trim(), Params = SplitParams(line.Substring(eq + 1)) });
                }
            }

            file.Open.Push(file.Root);
            return NewHandle(file);
        }

        /// <summary>
        /// Splits on commas outside quotes.
        /// </summary>
        private static List<string> SplitParams(string text)
        {
            var result = new List<string>();
            var current = new StringBuilder();
            var quoted = false;
            foreach (var c in text)
            {
                if (c == '\'')
                    quoted = !quoted;
                if (c == ',' && !quoted)
                {
                    result.Add(current.ToString().Trim());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            result.Add(current.ToString().Trim());
            return result;
        }
    }
}
