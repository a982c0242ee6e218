// Stand-in for the flood workbench editor's data framework and its parameter-file (PFS) library,
// which can't be had here. It holds only the members that the tools use, and it writes and reads
// real text files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace LANNOLOR.FloodWorkbenchEditor.Data
{
    /// <summary>
    /// Base of a workbench tool's settings. Save and Load do the host's part of saving and opening
    /// a tool file; the tool moves its settings with the Pfs* calls in WriteData and ReadData.
    /// A handle is the position of a read section in m_Sections plus one, so IntPtr.Zero is no
    /// section.
    /// </summary>
    public abstract class ToolsPfsBase
    {
        private readonly RootPfs m_Controller;
        private readonly List<string> m_Errors = new List<string>();
        private readonly List<PfsSection> m_Sections = new List<PfsSection>();
        private readonly Stack<string> m_OpenSections = new Stack<string>();
        private StringBuilder m_Text;
        private string m_ToolTitle;

        protected ToolsPfsBase(RootPfs controller)
        {
            m_Controller = controller;
        }

        /// <summary>
        /// Name of the file's top section.
        /// </summary>
        public string TargetName { get; set; }

        public string SectionName { get; set; }

        public int HelpTopicId { get; set; }

        public string ToolTitle
        {
            get
            {
                return m_ToolTitle;
            }
        }

        /// <summary>
        /// Errors that the tool added with AddError, for the host to show.
        /// </summary>
        public IReadOnlyList<string> Errors
        {
            get
            {
                return m_Errors;
            }
        }

        public abstract string GetDlgRuntimeClassName(int nIDD);

        public abstract string GetPropertyViewRuntimeClassName(int nIDD);

        public abstract bool ValidateData(string head, List<string> errorMessages, int validationType);

        public abstract string[] GetSyncStringList();

        /// <summary>
        /// Writes the top section, named by TargetName, with the tool's settings to the file.
        /// </summary>
        public void Save(string fileName)
        {
            m_Text = new StringBuilder();
            m_OpenSections.Clear();
            m_Sections.Clear();
            m_Sections.Add(new PfsSection(TargetName));
            PfsAddSection(IntPtr.Zero, TargetName);
            WriteData(new IntPtr(m_Sections.Count));
            PfsEndSection(IntPtr.Zero);
            File.WriteAllText(fileName, m_Text.ToString());
        }

        /// <summary>
        /// Parses the file and reads the tool's settings from its top section named by TargetName,
        /// or from IntPtr.Zero when the file has none.
        /// </summary>
        public void Load(string fileName)
        {
            PfsSection file = new PfsSection(string.Empty);
            Stack<PfsSection> open = new Stack<PfsSection>();
            open.Push(file);
            foreach (string fileLine in File.ReadAllLines(fileName))
            {
                string line = fileLine.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    PfsSection section = new PfsSection(line.Substring(1, line.Length - 2).Trim());
                    open.Peek().Sections.Add(section);
                    open.Push(section);
                }
                else if (line.StartsWith("EndSect"))
                {
                    open.Pop();
                }
                else if (equals > 0)
                {
                    open.Peek().Keywords.Add(new KeyValuePair<string, List<string>>(
                        line.Substring(0, equals).Trim(), SplitValues(line.Substring(equals + 1))));
                }
            }

            m_Sections.Clear();
            m_Sections.Add(file);
            ReadData(PfsGetSection(new IntPtr(1), TargetName, 1));
        }

        protected virtual void WriteData(IntPtr pfsRoot)
        {
        }

        protected virtual void ReadData(IntPtr pfsHandle)
        {
        }

        protected void SetToolTitle(string title)
        {
            m_ToolTitle = title;
        }

        protected void SetPropertyField<T>(ref T field, T value)
        {
            field = value;
        }

        protected void AddError(string message)
        {
            m_Errors.Add(message);
        }

        /// <summary>
        /// Opens a section nested in the one open now.
        /// </summary>
        protected void PfsAddSection(IntPtr pfsHandle, string name)
        {
            WriteLine("[" + name + "]");
            m_OpenSections.Push(name);
        }

        protected void PfsEndSection(IntPtr pfsHandle)
        {
            string name = m_OpenSections.Pop();
            WriteLine("EndSect  // " + name);
        }

        /// <summary>
        /// A string is written between single quotes, so a comma list stays one value.
        /// </summary>
        protected void PfsWriteKeyword(IntPtr pfsHandle, string name, string value)
        {
            WriteLine(name + " = '" + value + "'");
        }

        protected void PfsWriteKeyword(IntPtr pfsHandle, string name, int value)
        {
            WriteLine(name + " = " + value.ToString(CultureInfo.InvariantCulture));
        }

        protected void PfsWriteKeyword(IntPtr pfsHandle, string name, bool value)
        {
            WriteLine(name + " = " + (value ? "true" : "false"));
        }

        protected void PfsWriteKeyword(IntPtr pfsHandle, string name, float value)
        {
            WriteLine(name + " = " + value.ToString(CultureInfo.InvariantCulture));
        }

        protected void PfsWriteFilename(IntPtr pfsHandle, string name, string path)
        {
            WriteLine(name + " = |" + path + "|");
        }

        /// <summary>
        /// Gives the n-th subsection of that name, or IntPtr.Zero when there is none.
        /// </summary>
        protected IntPtr PfsGetSection(IntPtr pfsHandle, string name, int n)
        {
            PfsSection parent = FindSection(pfsHandle);
            PfsSection section = parent == null ? null : parent.Sections.Where(s => s.Name == name).ElementAtOrDefault(n - 1);
            if (section == null)
            {
                return IntPtr.Zero;
            }
            m_Sections.Add(section);
            return new IntPtr(m_Sections.Count);
        }

        /// <summary>
        /// Gives the p-th value of the n-th keyword of that name, converted with the invariant
        /// culture, or the fallback when the section, keyword or value is missing. A value that
        /// doesn't convert throws.
        /// </summary>
        protected T PfsReadParam<T>(IntPtr pfsHandle, string keyword, int n, int p, T fallback)
        {
            PfsSection section = FindSection(pfsHandle);
            List<string> values = section == null ? null : section.Keywords.Where(k => k.Key == keyword).Select(k => k.Value).ElementAtOrDefault(n - 1);
            if (values == null || values.Count < p)
            {
                return fallback;
            }
            return (T)Convert.ChangeType(values[p - 1], typeof(T), CultureInfo.InvariantCulture);
        }

        protected string PfsReadFilename(IntPtr pfsHandle, string keyword, int n, int p, string fallback)
        {
            return PfsReadParam(pfsHandle, keyword, n, p, fallback);
        }

        private PfsSection FindSection(IntPtr pfsHandle)
        {
            return pfsHandle == IntPtr.Zero ? null : m_Sections[(int)pfsHandle - 1];
        }

        private void WriteLine(string text)
        {
            m_Text.Append(' ', 3 * m_OpenSections.Count).AppendLine(text);
        }

        /// <summary>
        /// Splits a keyword's text at the commas outside '...' and |...|, and drops those quotes.
        /// Empty text has no values.
        /// </summary>
        private static List<string> SplitValues(string text)
        {
            List<string> values = new List<string>();
            if (text.Trim().Length == 0)
            {
                return values;
            }

            StringBuilder value = new StringBuilder();
            char quote = '\0';
            foreach (char c in text)
            {
                if (quote != '\0')
                {
                    if (c == quote)
                    {
                        quote = '\0';
                    }
                    else
                    {
                        value.Append(c);
                    }
                }
                else if (c == '\'' || c == '|')
                {
                    quote = c;
                }
                else if (c == ',')
                {
                    values.Add(value.ToString());
                    value.Clear();
                }
                else if (!char.IsWhiteSpace(c))
                {
                    value.Append(c);
                }
            }
            values.Add(value.ToString());
            return values;
        }

        /// <summary>
        /// A section read from a file: its keywords, each with its values, and its subsections.
        /// </summary>
        private sealed class PfsSection
        {
            public PfsSection(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public List<PfsSection> Sections { get; } = new List<PfsSection>();

            public List<KeyValuePair<string, List<string>>> Keywords { get; } = new List<KeyValuePair<string, List<string>>>();
        }
    }
}
