/*
 * Edits the FTP settings of one local folder, kept in the _vti_pvt subfolder as SiteSettings.xml,
 * a DataSet file of Parameter/Value rows with the password encrypted through Encryption with
 * App.abKey and App.abIV. The constructor and Browse fill the fields from that file through
 * PopulateParameters, and OK normalizes the server and directory, writes the file and moves the
 * folder to the front of the comma-separated RecentSites setting. Test FTP lists the remote
 * directory with the current field values, Remove drops the folder from RecentSites and makes the
 * next entry the last location, and Filters opens the filter window modally.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.IO;
using System.Windows.Input;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using H;
using System.Security.Cryptography;

using System.Windows.Media;
using System.Windows.Forms;

namespace Bysync
{
    /// <summary>
    /// Interaction logic for SiteSettings.xaml
    /// </summary>
    public partial class SiteSettings : Window
    {
        public SiteSettings()
        {
            InitializeComponent();
            tbFileLocation.Text = Properties.Settings.Default.LastFileLocation;
            if (tbFileLocation.Text != string.Empty)
            {
                // Fields are filled only when a last location is stored.
                PopulateParameters(Properties.Settings.Default.LastFileLocation);
            }
        }

        private void PopulateParameters(string sFileLocation)
        {
            try
            {
                // Populate parameters
                //
                string sPath = sFileLocation + "\\_vti_pvt\\SiteSettings.xml";

                // A folder without a settings file leaves the fields as they are.
                if (File.Exists(sPath))
                {
                    Dictionary<string, string> dicSiteSettings = App.GetSettings(sPath);

                    // A missing key or a Passive value that bool.Parse rejects throws, and the
                    // catch below shows it; fields set before the failing one keep their new
                    // values.
                    tbFTPServer.Text = dicSiteSettings["FTPServer"];
                    tbFTPDirectory.Text = dicSiteSettings["FTPDirectory"];
                    tbFTPUserName.Text = dicSiteSettings["FTPUserName"];
                    // Must use the same key, IV and PaddingMode.None as the encryption in
                    // OKButton_Click, or the stored password will not read back.
                    pbFTPUPassword.Password = Encryption.Decrypt(dicSiteSettings["FTPPassword"], App.abKey, App.abIV, PaddingMode.None);
                    cbPassive.IsChecked = bool.Parse(dicSiteSettings["Passive"]);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Settings reading error:" + ex.Message);
            }
        }

        private void btBrowse_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();

            // Set default path
            //
            if (!string.IsNullOrEmpty(Properties.Settings.Default.LastPath))
            {
                // LastPath is changed only by browsing and is separate from LastFileLocation.
                fbd.SelectedPath = Properties.Settings.Default.LastPath;
            }
            else
            {
                fbd.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tbFileLocation.Text = fbd.SelectedPath;
                PopulateParameters(fbd.SelectedPath);

                Properties.Settings.Default.LastPath = fbd.SelectedPath;
                Properties.Settings.Default.Save();                
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {                
                if (!Directory.Exists(tbFileLocation.Text.Trim()))
                {
                    System.Windows.MessageBox.Show("The following directory does not exist: " + tbFileLocation.Text);
                    return;
                }
                
                string sDirPath = tbFileLocation.Text + "\\_vti_pvt";

                // Create _vti directory if not already present
                //
                if (!Directory.Exists(sDirPath))
                {
                    Directory.CreateDirectory(sDirPath);
                }

                // Normalize server and directory path
                //
                if (tbFTPServer.Text.EndsWith("/"))
                {
                    tbFTPServer.Text = tbFTPServer.Text.Remove(tbFTPServer.Text.Length - 1);
                }

                if (tbFTPDirectory.Text.StartsWith("/"))
                {
                    // Drops one leading slash because the test joins server and directory with its
                    // own "/".
                    tbFTPDirectory.Text = tbFTPDirectory.Text.Remove(0, 1);
                }

                // Create table
                //
                DataTable dt = new DataTable("Settings");
                dt.Columns.Add(new DataColumn("Parameter", typeof(string)));
                dt.Columns.Add(new DataColumn("Value", typeof(string)));
                AddParameter(dt, "FTPServer", tbFTPServer.Text);
                AddParameter(dt, "FTPDirectory", tbFTPDirectory.Text);
                AddParameter(dt, "FTPUserName", tbFTPUserName.Text);
                AddParameter(dt, "FTPPassword", Encryption.RijndaelEncryptStringToString(pbFTPUPassword.Password, App.abKey, App.abIV , PaddingMode.None));
                // IsChecked is a nullable bool, so this gives "True" or "False", which
                // PopulateParameters reads back with bool.Parse.
                AddParameter(dt, "Passive", cbPassive.IsChecked.ToString());

                DataSet ds = new DataSet();
                ds.Tables.Add(dt);

                // WriteSchema stores the column definitions in the file itself.
                ds.WriteXml (sDirPath + "\\SiteSettings.xml", XmlWriteMode.WriteSchema);

                // Record last defined site
                //
                Properties.Settings.Default.LastFileLocation = tbFileLocation.Text;

                // Update recently accessed sites list
                //
                string[] saSites = Properties.Settings.Default.RecentSites.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                List<string> lstSites = new List<string>(saSites);
                // Removing before inserting keeps each folder once; with "C:\a,C:\b," saving C:\b
                // gives "C:\b,C:\a,".
                lstSites.Remove(tbFileLocation.Text.Trim());
                lstSites.Insert(0, tbFileLocation.Text.Trim());

                string sSites = string.Empty;

                foreach (string s in lstSites)
                {
                    sSites += s + ",";
                }
                Properties.Settings.Default.RecentSites = sSites;
                Properties.Settings.Default.Save();
                
                // The window stays open if any step above throws; the catch only shows the
                // message.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show (ex.Message);
            }
        }

        private void AddParameter(DataTable dt, string sParam, string sValue)
        {
            DataRow dr = dt.NewRow();

            dr["Parameter"] = sParam;
            dr["Value"] = sValue;

            dt.Rows.Add(dr);
        }

        private void btTestFTP_Click(object sender, RoutedEventArgs e)
        {
            // The cursor is reset after the try, so it returns to an arrow whether the test passes
            // or fails.
            Cursor = System.Windows.Input.Cursors.Wait;

            // Normalize URL
            //
            if (tbFTPServer.Text.EndsWith("/"))
            {
                tbFTPServer.Text = tbFTPServer.Text.Remove(tbFTPServer.Text.Length - 1);
            }

            if (!tbFTPServer.Text.ToUpper().StartsWith("FTP://"))
            {
                tbFTPServer.Text = @"ftp://" + tbFTPServer.Text;
            }

            if (tbFTPDirectory.Text.StartsWith("/"))
            {
                tbFTPDirectory.Text = tbFTPDirectory.Text.Remove(0, 1);
            }

            FtpWebRequest request;

            try
            {
                // An empty directory gives a URL that ends in "/", which lists the server's
                // starting directory.
                request = (FtpWebRequest)WebRequest.Create(new Uri(tbFTPServer.Text + "/" + tbFTPDirectory.Text));

                // The timeout is in milliseconds, so an unreachable server fails after three
                // seconds.
                request.Timeout = 3000;

                // Uses the password as typed, not the stored encrypted value, so unsaved edits can
                // be tested.
                request.Credentials = new NetworkCredential(tbFTPUserName.Text, pbFTPUPassword.Password);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.UsePassive = cbPassive.IsChecked.Value;

                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                using (StreamReader sreader = new StreamReader(response.GetResponseStream()))
                {
                    string str;
                    // The listing is read to the end and discarded; the test passes only if the
                    // whole response could be read.
                    do
                    {
                        str = sreader.ReadLine();
                    } while (str != null);
                }

                lblFTPTestResult.Foreground = new SolidColorBrush(Colors.Green);
                lblFTPTestResult.Content = "Test succeeded.";
            }
            catch (Exception ex)
            {
                lblFTPTestResult.Foreground = new SolidColorBrush(Colors.Red);
                lblFTPTestResult.Content = "Test failed. Error: " + ex.Message;
            }

            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            string[] saSites = Properties.Settings.Default.RecentSites.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
            List<string> lstSites = new List<string>(saSites);
            // Trimmed as in OKButton_Click, which stores the trimmed path.
            lstSites.Remove(tbFileLocation.Text.Trim());

            // The first remaining entry is the most recent one, so it becomes the folder shown
            // next time.
            if (lstSites.Count() > 0)
            {
                Properties.Settings.Default.LastFileLocation = lstSites[0];

                string sTemp = string.Empty;
                foreach (string s in lstSites)
                {
                    sTemp += s + ",";
                }
                Properties.Settings.Default.RecentSites = sTemp;
            }
            else
            {
                // Clearing LastFileLocation makes the constructor skip loading settings on the
                // next open.
                Properties.Settings.Default.LastFileLocation = string.Empty;
                Properties.Settings.Default.RecentSites = string.Empty;
            }
            Properties.Settings.Default.Save();

            // Reports true as OK does, although no site settings file is written.
            DialogResult = true;
            Close();
        }

        // Open the filter settings window
        //
        private void btFilters_Click(object sender, RoutedEventArgs e)
        {
            // Filters loads and saves its own data, so nothing is passed in or read back.
            Filters window = new Filters();
            window.ShowDialog();
        }
    }
}
