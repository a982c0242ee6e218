/*
 * Holds the settings of a hazard mapping tool and moves them to and from a sectioned parameter
 * file through the Pfs helpers it inherits. The constructor ends by calling RestoreDefault, which
 * gives every setting a value, including two DataTables that hold only labels: one for the
 * speed/depth hazard table and one for the coefficient table. WriteData flattens those tables into
 * comma-joined, invariant-culture keyword strings. It also maps the display template name to a
 * section name and encodes the output flags of each quantity as lists of names. ReadData walks the
 * same sections, splits the strings and rebuilds both tables with BuildHazardData and
 * BuildHxVHazardData. ValidateData checks the output file against the grid flag that ReadData
 * derives from the result file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using LANNOLOR.FloodWorkbenchEditor.Data;

namespace LANNOLOR.HazardMapping.Data
{
    /// <summary>
    /// The Pfs* helpers, SetPropertyField and AddError are called unqualified and are not defined
    /// here, so they come from ToolsPfsBase or a class above it.
    /// </summary>
    public class HazardMappingPfs : ToolsPfsBase
    {

        /// <summary>
        /// The only entry that GetSyncStringList returns.
        /// </summary>
        public const string SP_General = "HazardMappingPfs.General";
        /// <summary>
        /// Not written by WriteData. ReadData sets it from the extension of ResultFile, and
        /// ValidateData compares it with the extension of the output file.
        /// </summary>
        private bool m_IsGridBasedResult;
        private string m_ResultFile;
        /// <summary>
        /// Written as Item_Number in the TwoD_Results section, next to the result file name.
        /// </summary>
        private int m_ResultItem;
        private bool m_UseTemplate;
        /// <summary>
        /// Holds a display name such as "Hazard (v ; h)". WriteData stores the matching section
        /// name instead, and ReadData turns it back into the display name.
        /// </summary>
        private string m_TemplateName;

        private bool m_OutputMaxHazard;
        private bool m_OutputPeakTime;
        private bool m_OutputDepth;
        private bool m_OutputVelocity;
        private string m_OutputFile;

        /// <summary>
        /// Row 0 is a header: cell 0 holds the label "Speed/depth" and cells 1 onward hold depths.
        /// Each later row holds a speed in cell 0 and, in cells 1 onward, the hazard value for each
        /// depth column.
        /// </summary>
        private DataTable m_HazardData;
        /// <summary>
        /// Two rows, each with a label in column 0 and values from column 1 on. Row 0 holds the v *
        /// h coefficients and row 1 the hazard value for each coefficient.
        /// </summary>
        private DataTable m_CoeffHazard;

        /// <summary>
        /// Written as n in the UK_Method section, next to IsUKOne and m_LandUse.
        /// </summary>
        private float m_UK_n;
        private string m_LandUse;

        /// <summary>
        /// Rows are Hazard, Velocity, Depth and Surface, in ThresholdsIndex order. Columns are the
        /// start, peak and duration thresholds, written as keywords such as Velocity_peak.
        /// </summary>
        private float[,] m_Thresholds = new float[,]
                                             {
                                                 {0.001f, 0.001f, 0.001f}, {0.05f, 0.001f, 0.001f},
                                                 {0.05f, 0.001f, 0.001f}, {0.05f, 0.001f, 0.001f}
                                             };

        /// <summary>
        /// Written as Fac in the Italy_Method section.
        /// </summary>
        private float m_Fac;

        /// <summary>
        /// Rows follow AnalysisIndex: Output_Hazard, Output_Velocity, Output_Depth, Output_Surface.
        /// Columns are Dynamic, Max, Min, TimeToStart, TimeToPeak and Duration, the order
        /// BuildSelectionString uses. For example, the default velocity row gives
        /// "Dynamic,TimeToStart".
        /// </summary>
        private bool[,] m_SelectedAnalysis = new bool[,]
                                                 {
                                                     {true, true, true, true, true, true},
                                                     {true, false, false, true, false, false},
                                                     {true, false, true, false, true, false},
                                                     {true, false, false, true, true, false}
                                                 };

        /// <summary>
        /// Its default is set here and not in RestoreDefault, so calling RestoreDefault leaves its
        /// value unchanged.
        /// </summary>
        private bool m_IsUKOne = true;
        /// <summary>
        /// Every property setter here goes through SetPropertyField. Fields assigned directly, as
        /// RestoreDefault and ReadData do for the tables, m_UK_n, m_Fac and m_LandUse, do not.
        /// </summary>
        public bool IsGridBasedResult
        {
            get
            {
                return m_IsGridBasedResult;
            }
            set
            {
                SetPropertyField(ref m_IsGridBasedResult, value);
            }
        }

        public string ResultFile
        {
            get
            {
                return m_ResultFile;
            }
            set
            {
                SetPropertyField(ref m_ResultFile, value);
            }
        }

        public int ResultItem
        {
            get
            {
                return m_ResultItem;
            }
            set
            {
                SetPropertyField(ref m_ResultItem, value);
            }
        }

        public bool UseTemplate
        {
            get
            {
                return m_UseTemplate;
            }
            set
            {
                SetPropertyField(ref m_UseTemplate, value);
            }
        }

        public string TemplateName
        {
            get
            {
                return m_TemplateName;
            }
            set
            {
                SetPropertyField(ref m_TemplateName, value);
            }
        }

        public bool OutputMaxHazard
        {
            get
            {
                return m_OutputMaxHazard;
            }
            set
            {
                SetPropertyField(ref m_OutputMaxHazard, value);
            }
        }

        public bool OutputPeakTime
        {
            get
            {
                return m_OutputPeakTime;
            }
            set
            {
                SetPropertyField(ref m_OutputPeakTime, value);
            }
        }

        public bool OutputDepth
        {
            get
            {
                return m_OutputDepth;
            }
            set
            {
                SetPropertyField(ref m_OutputDepth, value);
            }
        }

        public bool OutputVelocity
        {
            get
            {
                return m_OutputVelocity;
            }
            set
            {
                SetPropertyField(ref m_OutputVelocity, value);
            }
        }

        public string OutputFile
        {
            get
            {
                return m_OutputFile;
            }
            set
            {
                SetPropertyField(ref m_OutputFile, value);
            }
        }

        public DataTable HazardData
        {
            get
            {
                return m_HazardData;
            }
            set
            {
                SetPropertyField(ref m_HazardData, value);
            }
        }

        public DataTable CoeffHazard
        {
            get
            {
                return m_CoeffHazard;
            }
            set
            {
                SetPropertyField(ref m_CoeffHazard, value);
            }
        }

        public float UK_n
        {
            get
            {
                return m_UK_n;
            }
            set
            {
                SetPropertyField(ref m_UK_n, value);
            }
        }

        public string LandUse
        {
            get
            {
                return m_LandUse;
            }
            set
            {
                SetPropertyField(ref m_LandUse, value);
            }
        }

        /// <summary>
        /// The getter hands out the array itself, so callers that write elements change the stored
        /// thresholds without the setter running.
        /// </summary>
        public float[,] Threshoalds
        {
            get
            {
                return m_Thresholds;
            }
            set
            {
                SetPropertyField(ref m_Thresholds, value);
            }
        }

        public float Fac
        {
            get
            {
                return m_Fac;
            }
            set
            {
                SetPropertyField(ref m_Fac, value);
            }
        }

        /// <summary>
        /// ReadSelection writes single flags through this getter, which changes the shared array in
        /// place and never calls the setter.
        /// </summary>
        public bool[,] SelectedAnalysis
        {
            get
            {
                return m_SelectedAnalysis;
            }
            set
            {
                SetPropertyField(ref m_SelectedAnalysis, value);
            }
        }

        public bool IsUKOne
        {
            get
            {
                return m_IsUKOne;
            }
            set
            {
                SetPropertyField(ref m_IsUKOne, value);
            }
        }
        /// <summary>
        /// The tool's identity is set first; the defaults are applied last, so every setting has a
        /// value before any read.
        /// </summary>
        public HazardMappingPfs(RootPfs controller)
            : base(controller)
        {
            TargetName = "FWE_HazardMapping";
            SectionName = "HazardMapping";
            HelpTopicId = 1027;
            SetToolTitle("Hazard Mapping");
            RestoreDefault();
        }

        /// <summary>
        /// The default tables hold only their labels. With no value columns, WriteData writes empty
        /// depth, speed, VxH and Hazard strings, and ReadData rebuilds the same label-only tables
        /// from them.
        /// </summary>
        private void RestoreDefault()
        {
            IsGridBasedResult = true;
            ResultFile = string.Empty;
            ResultItem = 0;
            UseTemplate = true;
            TemplateName = "Hazard (v ; h)";

            OutputMaxHazard = true;
            OutputPeakTime = true;
            OutputDepth = false;
            OutputVelocity = false;
            OutputFile = string.Empty;

            m_HazardData = new DataTable();
            m_HazardData.Columns.Add();
            DataRow dr = m_HazardData.NewRow();
            dr[0] = "Speed/depth";
            m_HazardData.Rows.Add(dr);

            m_CoeffHazard = new DataTable();
            m_CoeffHazard.Columns.Add();
            // Both rows are created before either is added; only column 0 gets a value, the row
            // label.
            DataRow newRow = m_CoeffHazard.NewRow();
            newRow[0] = "Coefficient (v * h)";

            DataRow nextRow = m_CoeffHazard.NewRow();
            nextRow[0] = "Hazard";

            m_CoeffHazard.Rows.Add(newRow);
            m_CoeffHazard.Rows.Add(nextRow);

            m_UK_n = 0.5f;
            m_Fac = 0.5f;
            m_LandUse = "Pasture/Arable";
        }
        /// <summary>
        /// Writes the base data first, then TwoD_Results, then a Data section that nests Tabular,
        /// TabularVxH, UK_Method, Italy_Method and Thresholds, and finally Output at the top level.
        /// ReadData looks each section up at the same level.
        /// </summary>
        protected override void WriteData(IntPtr pfsRoot)
        {
            base.WriteData(pfsRoot);
            PfsAddSection(pfsRoot, "TwoD_Results");
            PfsWriteFilename(pfsRoot, "TwoD_File_Name", ResultFile);
            PfsWriteKeyword(pfsRoot, "Item_Number", ResultItem);
            PfsEndSection(pfsRoot);
            PfsAddSection(pfsRoot, "Data");
            // Stores the section name, not the display name: for example, "Hazard (v ; h)" becomes
            // "Tabular".
            PfsWriteKeyword(pfsRoot, "Analysis_Name", TemplateNameMapping(TemplateName));
            PfsAddSection(pfsRoot, "Tabular");

            // Column 0 and row 0 hold labels, so each array is one shorter than its count and is
            // filled at i - 1.
            string[] depthStrs = new string[HazardData.Columns.Count - 1];
            for (int i = 1; i < HazardData.Columns.Count; i++)
            {
                // Each cell is turned into current-culture text and parsed back, then written in
                // invariant culture so commas can safely separate the values. For example, 0.5
                // shown as "0,5" is written as "0.5". double.Parse throws on an empty (DBNull) or
                // non-numeric cell, so every value cell must hold a number before writing.
                var val = double.Parse(HazardData.Rows[0][i].ToString());
                depthStrs[i - 1] = Convert.ToString(val, CultureInfo.InvariantCulture);
            }

            string[] speedStrs = new string[HazardData.Rows.Count - 1];
            for (int i = 1; i < HazardData.Rows.Count; i++)
            {
                var val = double.Parse(HazardData.Rows[i][0].ToString());
                speedStrs[i - 1] = Convert.ToString(val, CultureInfo.InvariantCulture);

            }

            // With a label-only table both arrays are empty, and both keywords are written as
            // empty strings.
            PfsWriteKeyword(pfsRoot, "depth", string.Join(",", depthStrs));
            PfsWriteKeyword(pfsRoot, "speed", string.Join(",", speedStrs));

            // Rows are numbered from 1, matching their index in the table. ReadData reads one row_
            // keyword per speed, so the speed count and the row count must agree.
            for (int i = 1; i < HazardData.Rows.Count; i++)
            {
                string[] rowStrs = new string[HazardData.Columns.Count - 1];
                for (int j = 1; j < HazardData.Columns.Count; j++)
                {
                    var val = double.Parse(HazardData.Rows[i][j].ToString());
                    rowStrs[j - 1] = Convert.ToString(val, CultureInfo.InvariantCulture);

                }

                PfsWriteKeyword(pfsRoot, string.Format("row_{0}", i), string.Join(",", rowStrs));
            }
            PfsEndSection(pfsRoot);

            PfsAddSection(pfsRoot, "TabularVxH");

            // Both arrays are sized from the column count, so VxH and Hazard always carry the same
            // number of values.
            string[] coefStrs = new string[m_CoeffHazard.Columns.Count - 1];
            for (int i = 1; i < m_CoeffHazard.Columns.Count; i++)
            {
                var val = double.Parse(m_CoeffHazard.Rows[0][i].ToString());
                coefStrs[i - 1] = Convert.ToString(val, CultureInfo.InvariantCulture);
            }

            string[] hazardStrs = new string[m_CoeffHazard.Columns.Count - 1];
            for (int i = 1; i < m_CoeffHazard.Columns.Count; i++)
            {
                var val = double.Parse(m_CoeffHazard.Rows[1][i].ToString());
                hazardStrs[i - 1] = Convert.ToString(val, CultureInfo.InvariantCulture);
            }

            PfsWriteKeyword(pfsRoot, "VxH", string.Join(",", coefStrs));
            PfsWriteKeyword(pfsRoot, "Hazard", string.Join(",", hazardStrs));

            PfsEndSection(pfsRoot);

            PfsAddSection(pfsRoot, "UK_Method");
            PfsWriteKeyword(pfsRoot, "Is_UK_One", IsUKOne);
            PfsWriteKeyword(pfsRoot, "n", m_UK_n);
            PfsWriteKeyword(pfsRoot, "LandUse", m_LandUse);
            PfsEndSection(pfsRoot);

            PfsAddSection(pfsRoot, "Italy_Method");
            PfsWriteKeyword(pfsRoot, "Fac", Fac);
            PfsEndSection(pfsRoot);

            PfsAddSection(pfsRoot, "Thresholds");
            // The first index selects the quantity (row) and the second selects start, peak or
            // duration (column).
            PfsWriteKeyword(pfsRoot, "Hazard_start", m_Thresholds[0, 0]);
            PfsWriteKeyword(pfsRoot, "Hazard_peak", m_Thresholds[0, 1]);
            PfsWriteKeyword(pfsRoot, "Hazard_duration", m_Thresholds[0, 2]);

            PfsWriteKeyword(pfsRoot, "Velocity_start", m_Thresholds[1, 0]);
            PfsWriteKeyword(pfsRoot, "Velocity_peak", m_Thresholds[1, 1]);
            PfsWriteKeyword(pfsRoot, "Velocity_duration", m_Thresholds[1, 2]);

            PfsWriteKeyword(pfsRoot, "Depth_start", m_Thresholds[2, 0]);
            PfsWriteKeyword(pfsRoot, "Depth_peak", m_Thresholds[2, 1]);
            PfsWriteKeyword(pfsRoot, "Depth_duration", m_Thresholds[2, 2]);

            PfsWriteKeyword(pfsRoot, "Surface_start", m_Thresholds[3, 0]);
            PfsWriteKeyword(pfsRoot, "Surface_peak", m_Thresholds[3, 1]);
            PfsWriteKeyword(pfsRoot, "Surface_duration", m_Thresholds[3, 2]);
            PfsEndSection(pfsRoot);

            // Closes the Data section opened before Tabular.
            PfsEndSection(pfsRoot);

            PfsAddSection(pfsRoot, "Output");
            // Each index matches what AnalysisIndex returns for the same keyword, so ReadSelection
            // restores the same row.
            PfsWriteKeyword(pfsRoot, "Output_Hazard", BuildSelectionString(0));
            PfsWriteKeyword(pfsRoot, "Output_Velocity", BuildSelectionString(1));
            PfsWriteKeyword(pfsRoot, "Output_Depth", BuildSelectionString(2));
            PfsWriteKeyword(pfsRoot, "Output_Surface", BuildSelectionString(3));
            PfsWriteFilename(pfsRoot, "File_Name", OutputFile);
            PfsEndSection(pfsRoot);
        }

        /// <summary>
        /// Walks the six flags of one row in column order and appends the name of each set flag
        /// followed by a comma. index must be 0 to 3.
        /// </summary>
        public string BuildSelectionString(int index)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 6; i++)
            {
                if (m_SelectedAnalysis[index, i])
                {
                    switch (i)
                    {
                        case 0:
                            sb.Append("Dynamic");
                            break;
                        case 1:
                            sb.Append("Max");
                            break;
                        case 2:
                            sb.Append("Min");
                            break;
                        case 3:
                            sb.Append("TimeToStart");
                            break;
                        case 4:
                            sb.Append("TimeToPeak");
                            break;
                        case 5:
                            sb.Append("Duration");
                            break;
                    }
                    sb.Append(",");
                }
            }

            // Every name is longer than one character, so the length test passes whenever a flag
            // was set, and TrimEnd drops the last comma. For example, the default depth row
            // {T,F,T,F,T,F} gives "Dynamic,Min,TimeToPeak". With no flags set, the result is
            // empty.
            string temp = sb.ToString();
            if (temp.Length > 1)
                return temp.TrimEnd(',');
            else
                return string.Empty;
        }

        protected override void ReadData(IntPtr pfsHandle)
        {
            base.ReadData(pfsHandle);
            IntPtr ptr = PfsGetSection(pfsHandle, "TwoD_Results", 1);
            ResultFile = PfsReadFilename(ptr, "TwoD_File_Name", 1, 1, ResultFile);
            ResultItem = PfsReadParam<int>(ptr, "Item_Number", 1, 1, ResultItem);

            // The result kind is inferred from the extension only, ignoring case. Any extension
            // other than ".dfs2" counts as not grid based. ValidateData relies on this flag.
            IsGridBasedResult = string.Equals(Path.GetExtension(ResultFile), ".dfs2", StringComparison.OrdinalIgnoreCase);

            IntPtr dataPtr = PfsGetSection(pfsHandle, "Data", 1);
            string template = string.Empty;
            template = PfsReadParam<string>(dataPtr, "Analysis_Name", 1, 1, template);
            // Turns the stored section name back into the display name: for example, "TabularVxH"
            // becomes "Hazard (v * h)".
            TemplateName = TemplateNameMapping(template);

            ptr = PfsGetSection(dataPtr, "Tabular", 1);
            string strDepth = string.Empty;
            strDepth = PfsReadParam<string>(ptr, "depth", 1, 1, strDepth);
            // Splitting an empty string yields one empty element, not an empty array.
            string[] depthStrs = strDepth.Split(',');

            string strSpeed = string.Empty;
            strSpeed = PfsReadParam<string>(ptr, "speed", 1, 1, strSpeed);
            string[] speedStrs = strSpeed.Split(',');

            // The number of speeds sets how many row_ keywords are read: for example, speed "1,2"
            // reads row_1 and row_2.
            int rows = speedStrs.Length;
            List<string[]> lstRows = new List<string[]>();
            // With an empty speed keyword, the default single-label table is used instead of
            // reading row_ keywords.
            if (strSpeed.Length > 0)
            {
                for (int i = 0; i < rows; i++)
                {
                    string row = string.Empty;
                    row = PfsReadParam(ptr, string.Format("row_{0}", i + 1), 1, 1, row);
                    lstRows.Add(row.Split(','));
                }

                //build a data table
                HazardData = BuildHazardData(depthStrs, speedStrs, lstRows);
            }
            else
            {
                // Builds the same label-only table as RestoreDefault, but through the HazardData
                // setter.
                HazardData = new DataTable();
                HazardData.Columns.Add();
                DataRow dr = HazardData.NewRow();
                dr[0] = "Speed/depth";
                HazardData.Rows.Add(dr);
            }

            //tabular
            ptr = PfsGetSection(dataPtr, "TabularVxH", 1);
            string strVxH = string.Empty;
            strVxH = PfsReadParam<string>(ptr, "VxH", 1, 1, strVxH);
            // An empty VxH string splits into one empty element, which BuildHxVHazardData treats
            // as the empty case.
            string[] vxHStrs = strVxH.Split(',');

            string strHazard = string.Empty;
            strHazard = PfsReadParam<string>(ptr, "Hazard", 1, 1, strHazard);
            string[] HazardStrs = strHazard.Split(',');

            // Assigned to the field directly, so SetPropertyField is not called for this table.
            m_CoeffHazard = BuildHxVHazardData(vxHStrs, HazardStrs);

            //uk
            ptr = PfsGetSection(dataPtr, "UK_Method", 1);
            IsUKOne = PfsReadParam<bool>(ptr, "Is_UK_One", 1, 1, IsUKOne);
            m_UK_n = PfsReadParam<float>(ptr, "n", 1, 1, m_UK_n);
            m_LandUse = PfsReadParam<string>(ptr, "LandUse", 1, 1, m_LandUse);

            //fac
            ptr = PfsGetSection(dataPtr, "Italy_Method", 1);
            m_Fac = PfsReadParam<float>(ptr, "Fac", 1, 1, m_Fac);


            //thresholds
            ptr = PfsGetSection(dataPtr, "Thresholds", 1);

            // Each name must match ThresholdsIndex exactly and also serves as the keyword prefix:
            // for example, "Depth" reads Depth_start, Depth_peak and Depth_duration.
            ReadThresholds(ptr, "Hazard");
            ReadThresholds(ptr, "Velocity");
            ReadThresholds(ptr, "Depth");
            ReadThresholds(ptr, "Surface");

            // Output is looked up under the top-level handle, not under Data, matching where
            // WriteData puts it.
            ptr = PfsGetSection(pfsHandle, "Output", 1 );
            ReadSelection(ptr, "Output_Hazard"); //analysis name must be same as PFS keyword name
            ReadSelection(ptr, "Output_Velocity");
            ReadSelection(ptr, "Output_Depth");
            ReadSelection(ptr, "Output_Surface");
            OutputFile = PfsReadFilename(ptr, "File_Name", 1, 1, OutputFile);
        }

        /// <summary>
        /// A two-way, case-insensitive map between three display names and their section names; any
        /// other string is returned unchanged. Because one method serves both directions, applying
        /// it twice gives back the input: "Italian Method" becomes "Italy_Method" and then "Italian
        /// Method" again.
        /// </summary>
        private string TemplateNameMapping(string template)
        {
            if (string.Compare(template, "Hazard (v ; h)", true) == 0)
            {
                return "Tabular";
            }
            if (string.Compare(template, "Hazard (v * h)", true) == 0)
            {
                return "TabularVxH";
            }
            if (string.Compare(template, "Italian Method", true) == 0)
            {
                return "Italy_Method";
            }

            if (string.Compare(template, "Tabular", true) == 0)
            {
                return "Hazard (v ; h)";
            }
            if (string.Compare(template, "TabularVxH", true) == 0)
            {
                return "Hazard (v * h)";
            }
            if (string.Compare(template, "Italy_Method", true) == 0)
            {
                return "Italian Method";
            }

            return template;
        }

        /// <summary>
        /// Matches exactly and case-sensitively and returns -1 for any other name. The values are
        /// the rows of m_SelectedAnalysis.
        /// </summary>
        private int AnalysisIndex(string analysisName)
        {

            if (string.Compare(analysisName, "Output_Hazard") == 0)
            {
                return 0;
            }
            if (string.Compare(analysisName, "Output_Velocity") == 0)
            {
                return 1;

            }
            if (string.Compare(analysisName, "Output_Depth") == 0)
            {
                return 2;
            }
            if (string.Compare(analysisName, "Output_Surface") == 0)
            {
                return 3;
            }
            return -1;
        }

        /// <summary>
        /// Matching is case-sensitive and exact. The indices are the row numbers of m_Thresholds.
        /// </summary>
        private int ThresholdsIndex(string analysisName)
        {
            if (string.Compare(analysisName, "Hazard") == 0)
            {
                return 0;
            }
            if (string.Compare(analysisName, "Velocity") == 0)
            {
                return 1;
            }
            if (string.Compare(analysisName, "Depth") == 0)
            {
                return 2;
            }
            if (string.Compare(analysisName, "Surface") == 0)
            {
                return 3;
            }
            return -1;
        }
        /// <summary>
        /// Fills one row of m_Thresholds from the three keywords named after analysisName.
        /// </summary>
        private void ReadThresholds(IntPtr pfsSection, string analysisName)
        {
            int index = ThresholdsIndex(analysisName);
            // 0.00001f is only the value passed with the start read.
            float thresholdVal = 0.00001f;
            thresholdVal = PfsReadParam<float>(pfsSection, string.Format("{0}_start", analysisName), 1, 1, thresholdVal);
            m_Thresholds[index, 0] = thresholdVal;

            // The start value just read, not the previous peak, is passed with the peak read.
            thresholdVal = PfsReadParam<float>(pfsSection, string.Format("{0}_peak", analysisName), 1, 1, thresholdVal);
            m_Thresholds[index, 1] = thresholdVal;

            // If reading the duration throws, the exception is dropped and column 2 keeps whatever
            // value it held before.
            try
            {
                thresholdVal = PfsReadParam<float>(pfsSection, string.Format("{0}_duration", analysisName), 1, 1, thresholdVal);
                m_Thresholds[index, 2] = thresholdVal;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears the whole row first, so any flag whose name is absent from the keyword ends up
        /// false instead of keeping its default.
        /// </summary>
        private void ReadSelection(IntPtr pfsSection, string analysisName)
        {
            string result = string.Empty;
            int index = AnalysisIndex(analysisName);

            for (int i = 0; i < 6; i++)
            {
                SelectedAnalysis[index, i] = false;
            }

            result = PfsReadParam<string>(pfsSection, analysisName, 1, 1, result);
            // Each test looks for a substring, so the order of names in the keyword does not
            // matter. None of the six names contains another, so each test can only match its own
            // name.
            if (result.IndexOf("Dynamic") >= 0)
            {
                SelectedAnalysis[index, 0] = true;
            }
            if (result.IndexOf("Max") >= 0)
            {
                SelectedAnalysis[index, 1] = true;
            }
            if (result.IndexOf("Min") >= 0)
            {
                SelectedAnalysis[index, 2] = true;
            }
            if (result.IndexOf("TimeToStart") >= 0)
            {
                SelectedAnalysis[index, 3] = true;
            }
            if (result.IndexOf("TimeToPeak") >= 0)
            {
                SelectedAnalysis[index, 4] = true;
            }
            if (result.IndexOf("Duration") >= 0)
            {
                SelectedAnalysis[index, 5] = true;
            }
        }

        /// <summary>
        /// Builds the two-row coefficient table; the number of coefficients sets the number of
        /// columns.
        /// </summary>
        private DataTable BuildHxVHazardData(string[] coef, string[] hazard)
        {
            DataTable tabCoeff = new DataTable();

            // This is the case where VxH was written from a label-only table; it rebuilds that
            // one-column table, and the labels are added after the if.
            if (coef.Length == 1 && coef[0] == string.Empty)
            {
                tabCoeff.Columns.Add();
                DataRow coefRow = tabCoeff.NewRow();
                tabCoeff.Rows.Add(coefRow);
                DataRow hazRow = tabCoeff.NewRow();

                tabCoeff.Rows.Add(hazRow);
            }
            else
            {

                // Using <= gives one label column plus one column per coefficient: for example,
                // "0.5,1,2" makes 4 columns.
                for (int i = 0; i <= coef.Length; i++)
                {
                    tabCoeff.Columns.Add();
                }

                DataRow dr = tabCoeff.NewRow();
                double hazardVal = 0;
                for (int i = 0; i < coef.Length; i++)
                {
                    // An entry that fails to parse leaves its cell as DBNull.
                    if (double.TryParse(coef[i], NumberStyles.Any, CultureInfo.InvariantCulture, out hazardVal))
                    {
                        dr[i + 1] = hazardVal;
                    }
                }

                tabCoeff.Rows.Add(dr);

                DataRow dr1 = tabCoeff.NewRow();
                // The columns are sized from coef alone, so hazard must not have more entries than
                // coef.
                for (int i = 0; i < hazard.Length; i++)
                {
                    if (double.TryParse(hazard[i], NumberStyles.Any, CultureInfo.InvariantCulture, out hazardVal))
                    {
                        dr1[i + 1] = hazardVal;
                    }
                }
                tabCoeff.Rows.Add(dr1);
            }
            // Both branches reach here with two rows, so the labels can be set in one place.
            tabCoeff.Rows[0][0] = "Coefficient (v * h)";
            tabCoeff.Rows[1][0] = "Hazard";
            return tabCoeff;
        }

        /// <summary>
        /// Example: depths "0.5,1", speeds "1,2" and rows "0.2,0.5" and "0.5,1.2" give 3 columns
        /// and 3 rows: [label,0.5,1], [1,0.2,0.5], [2,0.5,1.2].
        /// </summary>
        private DataTable BuildHazardData(string[] depth, string[] speed, List<string[]> lstRows)
        {
            DataTable data = new DataTable();
            double hVal = 0;

            // One label column plus one column per depth; an empty depth string still gives 2
            // columns, because splitting it yields one empty element.
            for (int i = 0; i <= depth.Length; i++)
            {
                data.Columns.Add();
            }

            DataRow dr = data.NewRow();
            for (int i = 0; i < depth.Length; i++)
            {
                if (double.TryParse(depth[i], NumberStyles.Any, CultureInfo.InvariantCulture, out hVal))
                {
                    dr[i + 1] = hVal;
                }
            }

            data.Rows.Add(dr);

            for (int i = 0; i < speed.Length; i++)
            {
                DataRow nextRow = data.NewRow();
                if (double.TryParse(speed[i], NumberStyles.Any, CultureInfo.InvariantCulture, out hVal))
                {
                    nextRow[0] = hVal;
                }
                // lstRows must hold one entry per speed, which ReadData ensures by reading one
                // row_ keyword per speed. Each entry may have no more values than there are
                // depths.
                string[] strOthers = lstRows[i];

                for (int j = 0; j < strOthers.Length; j++)
                {
                    if (double.TryParse(strOthers[j], NumberStyles.Any, CultureInfo.InvariantCulture, out hVal))
                    {
                        nextRow[j + 1] = hVal;
                    }
                }
                data.Rows.Add(nextRow);
            }

            // Set last because the depth loop leaves cell 0 of the header row empty.
            data.Rows[0][0] = "Speed/depth";

            return data;
        }

        /// <summary>
        /// Returns the same class name whatever nIDD is; the same holds for the property view
        /// below.
        /// </summary>
        public override string GetDlgRuntimeClassName(int nIDD)
        {
            return "HazardControl";
        }

        public override string GetPropertyViewRuntimeClassName(int nIDD)
        {
            return "HazardPropertyControl";
        }
        /// <summary>
        /// Requires an output file name, checks that its directory exists, and checks that its
        /// extension matches the grid flag. It returns false as soon as any of these checks fails.
        /// </summary>
        public override bool ValidateData(string head, List<string> errorMessages, int validationType)
        {
            bool result = true;
            if (string.IsNullOrEmpty(OutputFile))
            {
                AddError("Please input the output hazard mapping file name.");
                result = false;
            }
            else
            {
                // For a bare file name this gives an empty string, and Directory.Exists of an
                // empty string is false, so the output name needs a directory part.
                string outdir = System.IO.Path.GetDirectoryName(OutputFile);
                if (!System.IO.Directory.Exists(outdir))
                {
                    errorMessages.Add("The output file path or name is invalid.");
                    result = false;
                }

                // Lower-cased so that ".DFS2" also matches. For example, a ".dfsu" result (not
                // grid-based) with a ".dfs2" output fails. Any other output extension passes this
                // check.
                string outExtension = System.IO.Path.GetExtension(OutputFile).ToLowerInvariant();
                if ((".dfs2" == outExtension && !IsGridBasedResult) ||
                    (".dfsu" == outExtension && IsGridBasedResult))
                {

                    AddError("The format of the output file is invalid");
                    result = false;
                }
            }
            return result;
        }
        public override string[] GetSyncStringList()
        {
            return new string[] { SP_General };
        }
    }

}
