using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;

namespace Bysync
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Key and IV for the stored FTP password (Rijndael, 16-byte block, PaddingMode.None).
        /// </summary>
        public static byte[] abKey = new byte[] { 0x42, 0x79, 0x73, 0x79, 0x6E, 0x63, 0x2D, 0x53, 0x69, 0x74, 0x65, 0x2D, 0x4B, 0x65, 0x79, 0x31 };
        public static byte[] abIV = new byte[] { 0x42, 0x79, 0x73, 0x79, 0x6E, 0x63, 0x2D, 0x53, 0x69, 0x74, 0x65, 0x2D, 0x49, 0x56, 0x30, 0x31 };

        /// <summary>
        /// One line of an FTP LIST reply. Unix-style lines give "d" (or "-", "l") in dir, DOS/IIS
        /// style lines give "&lt;DIR&gt;" in dir, or an empty dir and the size for a file.
        /// </summary>
        public static string sParseRegexPattern =
            @"^(?:(?<dir>[-dl])[-rwxsStT]{9}\S*\s+\d+\s+\S+\s+\S+\s+(?<size>\d+)\s+(?<timestamp>\w{3}\s+\d{1,2}\s+(?:\d{1,2}:\d{2}|\d{4}))\s+(?<name>.+?)"
            + @"|(?<timestamp>\d{2}-\d{2}-\d{2,4}\s+\d{1,2}:\d{2}(?:[AP]M)?)\s+(?:(?<dir><DIR>)|(?<size>\d+))\s+(?<name>.+?))\s*$";

        public class FileItem
        {
            public string File { get; set; }
            public bool Selected { get; set; }
            public string Local_Last_Modified { get; set; }
            public long? Local_Size { get; set; }
            public string Remote_Time_Stamp { get; set; }
            public long? Remote_Size { get; set; }

            public FileItem(string sFile, bool bSelected, string sLocalLastModified, long? lLocalSize, string sRemoteTimeStamp, long? lRemoteSize)
            {
                File = sFile;
                Selected = bSelected;
                Local_Last_Modified = sLocalLastModified;
                Local_Size = lLocalSize;
                Remote_Time_Stamp = sRemoteTimeStamp;
                Remote_Size = lRemoteSize;
            }

            public string Path
            {
                get { return File; }
            }

            /// <summary>
            /// Size in KB, rounded up: the local file's, or the remote one's when there is no local
            /// file.
            /// </summary>
            public string Size
            {
                get
                {
                    long? lSize = Local_Size ?? Remote_Size;
                    return lSize == null ? string.Empty : ((lSize.Value + 1023) / 1024).ToString();
                }
            }

            public string LastMod
            {
                get { return Local_Last_Modified ?? Remote_Time_Stamp; }
            }
        }

        /// <summary>
        /// Reads the Settings table (Parameter, Value) that SiteSettings writes.
        /// </summary>
        public static Dictionary<string, string> GetSettings(string sPath)
        {
            Dictionary<string, string> dictSettings = new Dictionary<string, string>();
            using (DataSet ds = new DataSet())
            {
                ds.ReadXml(sPath);
                foreach (DataRow dr in ds.Tables["Settings"].Rows)
                {
                    dictSettings[dr["Parameter"].ToString()] = dr["Value"].ToString();
                }
            }
            return dictSettings;
        }

        /// <summary>
        /// The filters of the current site, kept beside its SiteSettings.xml.
        /// </summary>
        private static string GetFiltersPath()
        {
            return Bysync.Properties.Settings.Default.LastFileLocation + "\\_vti_pvt\\Filters.xml";
        }

        /// <summary>
        /// The DirFilters and FileFilters tables of the current site; empty tables when none were
        /// saved yet.
        /// </summary>
        public static DataSet GetFilters()
        {
            DataSet ds = new DataSet("Filters");
            string sPath = GetFiltersPath();
            if (File.Exists(sPath))
            {
                ds.ReadXml(sPath, XmlReadMode.ReadSchema);
            }
            foreach (string sTable in new string[] { "DirFilters", "FileFilters" })
            {
                if (!ds.Tables.Contains(sTable))
                {
                    DataTable dt = new DataTable(sTable);
                    dt.Columns.Add(new DataColumn("Operator", typeof(string)));
                    dt.Columns.Add(new DataColumn("Operand", typeof(string)));
                    dt.Columns.Add(new DataColumn("RegularExpression", typeof(string)));
                    ds.Tables.Add(dt);
                }
            }
            return ds;
        }

        public static void SaveFilter(DataSet ds)
        {
            string sPath = GetFiltersPath();
            Directory.CreateDirectory(Path.GetDirectoryName(sPath));
            ds.WriteXml(sPath, XmlWriteMode.WriteSchema);
        }
    }
}
