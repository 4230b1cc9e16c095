/*
 * Mirrors a local site folder against an FTP site in a WPF window. Two trees show the local and
 * remote contents, and actions compare, upload, download and delete files. Refresh loads the
 * site's settings and filters, and every FTP request and local listing depends on them. Remote
 * listings come through GetRemoteDirDetails, a short-lived cache used by tree expansion,
 * comparison and download workers. Comparison reads per-folder _notes\Sync.xml records, which
 * uploads and the set-in-sync choice write, then shows each category in a modal dialog whose
 * answer starts an upload or delete worker. Long FTP work runs on BackgroundWorker threads, and
 * every UI change is posted back through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using H;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Threading;

namespace Bysync
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Minutes. CreateFtpWebRequest and the upload stream multiply it by 60000, giving 600000
        /// ms, ten minutes, for each request and each write.
        /// </summary>
        private const Int32 iUploadTimeout = 10;
        /// <summary>
        /// Holds whichever publish, upload, delete or download worker was started most recently;
        /// each start assigns a new worker here.
        /// </summary>
        private BackgroundWorker bw = null;
        /// <summary>
        /// Kept apart from bw so PopulateRemoteFileItems can refuse to start a second remote
        /// listing while this one is busy.
        /// </summary>
        private BackgroundWorker bwPopulateRemoteFileItem = null;
        /// <summary>
        /// Static because the static CreateFtpWebRequest reads it. Refresh replaces it with the
        /// contents of the site's SiteSettings.xml, so an FTP request can only be built after a
        /// site has been loaded. Keys read: FTPServer, FTPDirectory, FTPUserName, FTPPassword and
        /// Passive.
        /// </summary>
        private static Dictionary<string, string> dictSettings = new Dictionary<string, string>();
        /// <summary>
        /// Patterns from App.GetFilters, rebuilt on every Refresh. Any path that matches one of
        /// them is left out of local listings and out of the file sets for publish and upload.
        /// </summary>
        private List<Regex> listDirFilters = new List<Regex>();
        private List<Regex> listFileFilters = new List<Regex>();
        /// <summary>
        /// Set on the UI thread by btPublishChanges_Click and read later, together with icSelected,
        /// by bw_PublishChanges to decide whether to look for remote-only files.
        /// </summary>
        private string sSelectedPath = null;
        private ItemsControl icSelected = null;
        /// <summary>
        /// Copies of the selected remote item's Tag and DataContext, taken on the UI thread so
        /// bw_DownloadFile reads plain strings instead of touching the TreeViewItem from the worker
        /// thread.
        /// </summary>
        private string sSelectedRemoteNodeTag = null;
        private string sSelectedRemoteNodeDataContext = null;
        /// <summary>
        /// Listing cache keyed by the remote path string passed to GetRemoteDirDetails, and touched
        /// only inside that synchronized method. Entries not read for more than three seconds are
        /// dropped on the next call.
        /// </summary>
        public static Dictionary<string, RemoteDirDetails> dictRemoteDirDetails = new Dictionary<string, RemoteDirDetails>();

        /// <summary>
        /// One cached FTP listing: the parsed lines plus the time the entry was last created or
        /// read, which the expiry sweep compares against.
        /// </summary>
        public class RemoteDirDetails
        {
            public List<Match> listDirContents { get; set; }
            public DateTime dtTimeStamp { get; set; }
        }
        

        /// <summary>
        /// Argument bundle for remote population: the remote relative path ("" for the configured
        /// base) and the tree item collection that receives its children.
        /// </summary>
        private class RemoteTreeViewNode
        {
            public string sPath { get; set; }
            public ItemCollection ic { get; set; }
        }

        /// <summary>
        /// When there are no recent sites, the settings button's Click is raised so the site dialog
        /// opens at startup. Otherwise the combo box is filled, which selects the last site.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            if (Bysync.Properties.Settings.Default.RecentSites.Trim() == string.Empty)
            {
                this.btSiteSettings.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
            }
            else
            {
                RefreshRecentSitesComboBox();
            }

            // handledEventsToo is true, so TreeItemExpanded runs for every TreeViewItem expansion
            // in the window, even if a control already marked the event handled. It repopulates
            // the expanded node each time.
            this.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(TreeItemExpanded), true);

            this.WindowState = System.Windows.WindowState.Maximized;
        }

        /// <summary>
        /// Rebuilds both trees from scratch for the site in LastFileLocation. The order matters:
        /// settings go into dictSettings first because FTP requests need them, then the filters
        /// because local listing needs them, then the roots. A missing LastFileLocation or
        /// SiteSettings.xml leaves both trees empty and returns.
        /// </summary>
        private void Refresh()
        {
            tvLocalFileDir.Items.Clear();
            tvRemotelFileDir.Items.Clear();

            if (String.IsNullOrWhiteSpace(Bysync.Properties.Settings.Default.LastFileLocation))//App not configured yet
                return;
                
            // The settings file lives under the site folder itself, so each site folder carries
            // its own FTP configuration.
            string sLastFileSettings = Bysync.Properties.Settings.Default.LastFileLocation + "\\_vti_pvt\\SiteSettings.xml";
            if (!File.Exists(sLastFileSettings))
            {
                return;
            }

            // Replaces the static dictionary that every later FTP request reads.
            dictSettings = App.GetSettings(sLastFileSettings);

            tvLocalFileDir.Items.Clear();

            listDirFilters.Clear();
            listFileFilters.Clear();

            if (!String.IsNullOrEmpty(Bysync.Properties.Settings.Default.LastFileLocation))
            {
                using (DataSet dsFilters = App.GetFilters())
                {
                    // Each row's RegularExpression column becomes a Regex; an invalid pattern
                    // throws here and aborts the refresh.
                    foreach (DataRow dr in dsFilters.Tables["DirFilters"].Rows)
                    {
                        listDirFilters.Add(new Regex(dr["RegularExpression"].ToString()));
                    }

                    foreach (DataRow dr in dsFilters.Tables["FileFilters"].Rows)
                    {
                        listFileFilters.Add(new Regex(dr["RegularExpression"].ToString()));
                    }
                }

                // The root item is created with its label passed as the path, so its DataContext
                // starts as "Local Root".
                AddDirTreeViewItem(tvLocalFileDir.Items, "Local Root");
                TreeViewItem tviLocalRoot = tvLocalFileDir.Items[0] as TreeViewItem;
                // IsExpanded is set before DataContext is replaced, so any expansion handling that
                // runs at this point still sees the "Local Root" label. TreeItemExpanded maps that
                // label back to LastFileLocation.
                tviLocalRoot.IsExpanded = true;
                tviLocalRoot.DataContext = Bysync.Properties.Settings.Default.LastFileLocation;
                // Fills the root directly so the tree shows content without relying on the
                // expansion handler.
                PopulateLocalFileItems(Bysync.Properties.Settings.Default.LastFileLocation, tviLocalRoot.Items);

                // With an empty sPath, AddRemoteDirTreeViewItem uses the label itself as
                // DataContext. The next lines reset it to "", which means the configured remote
                // base.
                AddRemoteDirTreeViewItem(new RemoteTreeViewNode() { ic = tvRemotelFileDir.Items, sPath = "" }, "Remote Root");
                TreeViewItem tviRemoteRoot = tvRemotelFileDir.Items[0] as TreeViewItem;
                tviRemoteRoot.DataContext = "";
                tviRemoteRoot.IsExpanded = true;
                // Starts the background listing of the remote base; the results arrive later
                // through the Dispatcher.
                PopulateRemoteFileItems("", tviRemoteRoot.Items);
            }

            // A width of 0 hides the download and upload images until a tree selection sets them
            // back to 32.
            imageDownload.Width = 0;
            imageUpload.Width = 0;
            btPublishChanges.IsEnabled = false;
        }

        /// <summary>
        /// Reads a comma-separated list with empty entries dropped, so ",a,,b," yields two items.
        /// </summary>
        private void RefreshRecentSitesComboBox()
        {
            // Clearing the items can change the selection and raise cbSite_SelectionChanged, which
            // runs Refresh.
            cbSite.Items.Clear();
            
            string[] sRecentSites = Bysync.Properties.Settings.Default.RecentSites.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
            if ( sRecentSites.Count() > 0 )
            {
                foreach (string sSite in sRecentSites)
                {
                    cbSite.Items.Add(sSite);
                }

                // When this changes the selection, cbSite_SelectionChanged fires and performs the
                // Refresh. If the saved location is not in the list, no item is selected.
                cbSite.SelectedValue = Bysync.Properties.Settings.Default.LastFileLocation;
            }
        }

        /// <summary>
        /// Saves the chosen site as LastFileLocation before calling Refresh, because Refresh and
        /// every path helper read that setting. A null selection, for example while the items are
        /// being cleared, skips the save but still refreshes.
        /// </summary>
        private void cbSite_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ( cbSite.SelectedValue != null)
            {
                Bysync.Properties.Settings.Default.LastFileLocation = cbSite.SelectedValue.ToString();
                Bysync.Properties.Settings.Default.Save();
            }

            Refresh();
        }

        /// <summary>
        /// Replaces ic's contents with the filtered subdirectories first, then the filtered files.
        /// Directories get a placeholder child and are filled lazily on expansion; files get the
        /// file's shell icon. Throws if sPath cannot be listed.
        /// </summary>
        private void PopulateLocalFileItems(string sPath, ItemCollection ic)
        {
            List<string> listDirs = FilterDir(Directory.GetDirectories(sPath));
            ic.Clear();

            foreach (string sDir in listDirs)
            {
                AddDirTreeViewItem(ic, sDir);
            }

            List<string> listFiles = FilterFile(Directory.GetFiles(sPath));
            foreach (string sFile in listFiles)
            {
                TreeViewItem tvItem = new TreeViewItem();
                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Horizontal;
                // ExtractAssociatedIcon yields a GDI icon. It is converted to a WPF ImageSource
                // from its handle and disposed right after that conversion.
                System.Drawing.Icon ic2 = System.Drawing.Icon.ExtractAssociatedIcon(sFile);              
                
                ImageSource icTemp = Imaging.CreateBitmapSourceFromHIcon(ic2.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                ic2.Dispose();
                Image imHeader = new Image();
                imHeader.Source = icTemp;
                imHeader.Width = 16;
                imHeader.Height = 16;
                sp.Children.Add(imHeader);

                TextBlock tb = new TextBlock();
                // The header shows only the last path segment, while DataContext keeps the full
                // local path that the publish, upload and delete handlers read.
                tb.Text = sFile.Substring(sFile.LastIndexOf("\\") + 1);
                sp.Children.Add(tb);

                tvItem.Header = sp;
                tvItem.DataContext = sFile;
                tvItem.PreviewMouseRightButtonUp += new MouseButtonEventHandler(tvi_PreviewMouseRightButtonUp);
                // A local Tag is only the kind prefix, with no name; handlers test it with
                // StartsWith("Directory.").
                tvItem.Tag = "File.";
                ic.Add(tvItem);
            }
        }

        /// <summary>
        /// DataContext holds the full path (for the root, the label passed in). The header shows
        /// the text after the last backslash, so "C:\site\img" shows "img".
        /// </summary>
        private void AddDirTreeViewItem(ItemCollection ic, string sDir)
        {
            TreeViewItem tvItem = new TreeViewItem();
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;

            Image im = new Image();
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri("pack://application:,,,/Folder_16x16.png");
            bi.EndInit();
            im.Source = bi;
            sp.Children.Add(im);

            TextBlock tb = new TextBlock();
            tb.Text = sDir.Substring(sDir.LastIndexOf("\\") + 1);
            sp.Children.Add(tb);

            tvItem.Header = sp;
            tvItem.DataContext = sDir;

            // Placeholder child that gives the item an expander; TreeItemExpanded clears it before
            // filling the real children. It also makes the directory's Items.Count non-zero, which
            // btPublishChanges_Click uses to tell directories from files.
            tvItem.Items.Add("Retrieving...");

            // Right-click selects the item, so the context-menu handlers, which act on
            // SelectedItem, work on the item under the mouse.
            tvItem.PreviewMouseRightButtonUp += new MouseButtonEventHandler(tvi_PreviewMouseRightButtonUp);

            tvItem.Tag = "Directory.";
            ic.Add(tvItem);
        }


        /// <summary>
        /// Keeps each path that no file filter matches; the first matching filter excludes it.
        /// Regex.Match searches anywhere in the full path, so an unanchored pattern such as "\.bak"
        /// drops "C:\site\a.bak" and any other path containing ".bak". With no filters, every file
        /// is kept.
        /// </summary>
        private List<string> FilterFile(string[] asFile)
        {
            List<string> listSelectedFiles = new List<string>();
            Boolean bFileIsExcluded = false;

            foreach (string sFile in asFile)
            {
                bFileIsExcluded = false;

                foreach (Regex regFileFilter in listFileFilters)
                {
                    if (regFileFilter.Match(sFile).Success)
                    {
                        bFileIsExcluded = true;
                        break;
                    }
                }

                if (!bFileIsExcluded)
                {
                    listSelectedFiles.Add(sFile);
                }
            }

            return listSelectedFiles;
        }

        /// <summary>
        /// Applies the same rule as FilterFile, using the directory filters; the patterns see the
        /// full directory path, not just its name.
        /// </summary>
        private List<string> FilterDir(string[] asDir)
        {
            List<string> listSelectedDirs = new List<string>();
            Boolean bDirIsExcluded = false;
            foreach (string sDir in asDir)
            {
                bDirIsExcluded = false;

                foreach (Regex regDirFilter in listDirFilters)
                {
                    if (regDirFilter.Match(sDir).Success)
                    {
                        bDirIsExcluded = true;
                        break;
                    }
                }

                if (!bDirIsExcluded)
                {
                    listSelectedDirs.Add(sDir);
                }
            }

            return listSelectedDirs;
        }


        /// <summary>
        /// Sorting by Tag puts remote "Directory.&lt;name&gt;" items before "File.&lt;name&gt;"
        /// items, each group in alphabetical order, whatever order the worker adds them in.
        /// </summary>
        private void PopulateRemoteFileItems(string _sPath, ItemCollection _ic)
        {
            _ic.SortDescriptions.Clear();
            _ic.SortDescriptions.Add(new SortDescription("Tag", ListSortDirection.Ascending));
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // Only one remote listing runs at a time, and a request made while one is busy is
            // dropped. The sort and Wait cursor set above still apply, and the cursor stays Wait
            // until the running worker's final callback clears it.
            if (bwPopulateRemoteFileItem != null && bwPopulateRemoteFileItem.IsBusy)
                return;

            bwPopulateRemoteFileItem = new BackgroundWorker();
            bwPopulateRemoteFileItem.DoWork += new DoWorkEventHandler(bw_PopulateRemoteFileItems);
            // The work runs on a worker thread, which must not touch the tree directly, so
            // bw_PopulateRemoteFileItems posts every change back through the Dispatcher.
            bwPopulateRemoteFileItem.RunWorkerAsync(new RemoteTreeViewNode { sPath = _sPath, ic = _ic });
        }

        /// <summary>
        /// Lists one remote directory on the worker thread and queues the UI work: a clear, one add
        /// per directory, one add per file, then a final refresh. BeginInvoke calls at the same
        /// priority run in the order queued, so the clear lands before the adds and the cursor
        /// reset comes last. On an FTP failure a message is shown and the final refresh still runs.
        /// </summary>
        private void bw_PopulateRemoteFileItems(object sender, DoWorkEventArgs e)
        {
            RemoteTreeViewNode rtv = e.Argument as RemoteTreeViewNode;

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                rtv.ic.Clear();
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            }));

            try
            {
                // rtv.sPath is already in remote form, such as "img/icons"; GetRemotePath returns
                // it unchanged because it has no backslashes and no root prefix.
                List<Match> listRemoteDirContents = GetRemoteDirDetails(GetRemotePath(rtv.sPath));

                List<Match> listFiles = new List<Match>();

                foreach (Match m in listRemoteDirContents)
                {
                    // "d" is the type letter of Unix-style listings and "<DIR>" the marker of
                    // Windows-style listings; every other entry is treated as a file.
                    if (m.Groups["dir"].Value == "d" || m.Groups["dir"].Value == "<DIR>")//directory
                    {
                        // Copied into a local so each queued lambda keeps its own name.
                        string sDir = m.Groups["name"].Value;
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            AddRemoteDirTreeViewItem(rtv, sDir);
                        }));
                    }
                    else
                    {
                        // Files are collected here and queued only after all directories have been
                        // queued.
                        listFiles.Add(m);
                    }
                }

                foreach (Match m in listFiles)//file
                {
                    string sFileName = m.Groups["name"].Value;
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        TreeViewItem tvItem = new TreeViewItem();
                        StackPanel sp = new StackPanel();
                        sp.Orientation = Orientation.Horizontal;

                        Image imHeader = new Image();

                        // Builds the remote relative path: "img" + "/" + "a.png" gives
                        // "img/a.png", and at the base it is just "a.png". The same value becomes
                        // the item's DataContext below, which download and remote delete read.
                        string sRemoteFilePath;
                        if (!string.IsNullOrEmpty(rtv.sPath))
                        {
                            sRemoteFilePath = rtv.sPath + "/" + sFileName;
                        }
                        else
                        {
                            sRemoteFilePath = sFileName;
                        }

                        string sLocalFilePath = GetLocalFilePath(sRemoteFilePath);

                        // A file with a local counterpart shows that file's shell icon. A remote
                        // file with no local counterpart gets the delete image, marking it as
                        // remote-only.
                        if (File.Exists(sLocalFilePath))
                        {
                            System.Drawing.Icon ic1 = System.Drawing.Icon.ExtractAssociatedIcon(sLocalFilePath);
                            ImageSource icTemp = Imaging.CreateBitmapSourceFromHIcon(ic1.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                            ic1.Dispose();
                            imHeader.Source = icTemp;
                            imHeader.Width = 16;
                            imHeader.Height = 16;
                        }
                        else
                        {
                            BitmapImage bi = new BitmapImage();
                            bi.BeginInit();
                            bi.UriSource = new Uri("pack://application:,,,/delete16x16.png");
                            bi.EndInit();
                            imHeader.Source = bi;
                        }

                        sp.Children.Add(imHeader);

                        TextBlock tb = new TextBlock();
                        tb.Text = sFileName;
                        sp.Children.Add(tb);

                        tvItem.Header = sp;

                        if (string.IsNullOrEmpty(rtv.sPath))
                        {
                            tvItem.DataContext = sFileName;
                        }
                        else
                        {
                            tvItem.DataContext = rtv.sPath + "/" + sFileName;
                        }


                        // The Tag includes the name so the Tag sort orders files alphabetically
                        // after the directories.
                        tvItem.Tag = "File." + sFileName;
                        tvItem.PreviewMouseRightButtonUp += new MouseButtonEventHandler(tvi_PreviewMouseRightButtonUp);

                        rtv.ic.Add(tvItem);
                    }));
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("FTP  failed. Error: " + ex.Message);
            }


            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Refresh reapplies the Tag sort to the items added by the queued calls.
                rtv.ic.Refresh();
                Mouse.OverrideCursor = null;
            }));
        }

        /// <summary>
        /// Builds a remote directory item whose DataContext is the child's remote path: "img" under
        /// the base, "img/icons" under "img". Its Tag "Directory.&lt;name&gt;" serves the sort and
        /// the delete and download handlers, and the placeholder child makes it expandable.
        /// </summary>
        private void AddRemoteDirTreeViewItem(RemoteTreeViewNode rtv, string sDir)
        {
            TreeViewItem tvItemDir = new TreeViewItem();
            StackPanel spDir = new StackPanel();
            spDir.Orientation = Orientation.Horizontal;

            Image imDir = new Image();
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri("pack://application:,,,/Folder_16x16.png");
            bi.EndInit();
            imDir.Source = bi;
            spDir.Children.Add(imDir);

            TextBlock tbDir = new TextBlock();
            tbDir.Text = sDir;
            spDir.Children.Add(tbDir);

            tvItemDir.Header = spDir;

            if (string.IsNullOrEmpty(rtv.sPath))
            {
                tvItemDir.DataContext = sDir;
            }
            else
            {
                tvItemDir.DataContext = rtv.sPath + "/" + sDir;
            }

            tvItemDir.Tag = "Directory." + sDir;

            tvItemDir.Items.Add("Retrieving...");
            tvItemDir.PreviewMouseRightButtonUp += new MouseButtonEventHandler(tvi_PreviewMouseRightButtonUp);

            rtv.ic.Add(tvItemDir);
        }

        /// <summary>
        /// Selecting on right-button-up makes SelectedItem the clicked item before its context menu
        /// acts on it.
        /// </summary>
        private void tvi_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            (sender as TreeViewItem).IsSelected = true;
        }

        /// <summary>
        /// Builds the URL as FTPServer + "/" + optional FTPDirectory + "/" + sPath. With
        /// FTPDirectory D and sPath "img/a.png" this gives &lt;server&gt;/D/img/a.png, and an empty
        /// sPath targets the configured base. The password is stored encrypted in the settings and
        /// decrypted with App.abKey and App.abIV. A missing key or a bad URI shows a message and
        /// rethrows, so callers still see the failure.
        /// </summary>
        private static FtpWebRequest CreateFtpWebRequest(string sPath)
        {
            FtpWebRequest ftpWebRequest = null;
            try
            {
                string sFTPPath = dictSettings["FTPServer"] + "/";

                if (!String.IsNullOrEmpty(dictSettings["FTPDirectory"]))
                {
                    sFTPPath = sFTPPath + dictSettings["FTPDirectory"] + "/";
                }

                if (!String.IsNullOrEmpty(sPath))
                {
                    sFTPPath += sPath;
                }

                ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri(sFTPPath));
                ftpWebRequest.Credentials = new NetworkCredential(dictSettings["FTPUserName"], Encryption.Decrypt(dictSettings["FTPPassword"], App.abKey, App.abIV, PaddingMode.None));
                ftpWebRequest.UsePassive = bool.Parse(dictSettings["Passive"]);
                // 10 × 60000 = 600000 ms for each request.
                ftpWebRequest.Timeout = iUploadTimeout * 60000;
            }
            catch (Exception e)
            {
                MessageBox.Show("Error in CreateFtpWebRequest(): " + e.Message);
                throw;
            }

            return ftpWebRequest;
        }

        /// <summary>
        /// Runs for each expansion in either tree. It clears the item, which removes the
        /// placeholder, then refills it from the item's DataContext; the tree that owns the item
        /// picks local or remote listing.
        /// </summary>
        private void TreeItemExpanded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // OriginalSource is the item actually expanded; the handler is registered on the
            // window, so sender is the window.
            TreeViewItem tvItem = e.OriginalSource as TreeViewItem;
            TreeView tv = H.WPF.GetParentTreeView(tvItem);

            tvItem.Items.Clear();

            switch (tv.Name)
            {
                case "tvLocalFileDir":
                    string sLocalPath = tvItem.DataContext as string;
                    // A root item that still carries its label as DataContext is mapped back to a
                    // real path here.
                    if (sLocalPath == "Local Root")
                        sLocalPath = Bysync.Properties.Settings.Default.LastFileLocation;
                    PopulateLocalFileItems(sLocalPath, tvItem.Items);
                    break;
                // The remote root's label maps to "", the configured base directory.
                case "tvRemotelFileDir":
                    string sRemotePath = tvItem.DataContext as string;
                    if (sRemotePath == "Remote Root")
                        sRemotePath = "";
                    PopulateRemoteFileItems(sRemotePath, tvItem.Items);
                    break;
            }

            // Clears the cursor in the remote case as well; the worker sets it back to Wait until
            // its listing finishes.
            Mouse.OverrideCursor = null;
        }

        #region click event handlers

        /// <summary>
        /// Opens a modal dialog. On OK only the combo box is refilled, which reaches Refresh
        /// through its selection change; on cancel or close the trees are refreshed directly.
        /// </summary>
        private void btSiteSettings_Click(object sender, RoutedEventArgs e)
        {
            SiteSettings ss = new SiteSettings();
            Boolean? bResult = ss.ShowDialog();
            if (bResult.GetValueOrDefault() && bResult.HasValue)
            {
                RefreshRecentSitesComboBox();
            }
            else
            {
                Refresh();
            }
        }

        /// <summary>
        /// Gathers the local files to compare: everything filtered under the selected directory,
        /// the selected file alone, or the whole site when nothing is selected. The comparison
        /// itself runs in bw_PublishChanges on a worker thread.
        /// </summary>
        private void btPublishChanges_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until a new local selection re-enables it, so the same
            // click cannot start a second comparison.
            btPublishChanges.IsEnabled = false;

            // Stored in fields because bw_PublishChanges reads icSelected and sSelectedPath after
            // this handler returns.
            icSelected = tvLocalFileDir.SelectedItem as ItemsControl;
            if (icSelected == null)
            {
                icSelected = tvLocalFileDir;
                sSelectedPath = Bysync.Properties.Settings.Default.LastFileLocation;
            }
            else
            {
                sSelectedPath = icSelected.DataContext.ToString();
            }

            List<string> sAllFiles = new List<string>();

            //If it's directory then process file items
            if (icSelected.Items.Count > 0)
            {
                // A directory has at least the placeholder child, so a non-zero count selects the
                // recursive listing; a file item has no children.
                sAllFiles = GetAllfilteredFiles(sSelectedPath);
            }
            else //it's a file
            {
                sAllFiles.Add(sSelectedPath);
            }


            bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bw_PublishChanges);
            bw.RunWorkerAsync(sAllFiles);

        }

        #endregion

        /// <summary>
        /// Sorts each local file into one category: missing remotely, never synced, changed
        /// locally, changed remotely, or changed on both sides; InSync files are dropped. Each file
        /// that exists remotely costs a directory check plus separate size and timestamp requests.
        /// For a directory selection, remote files without local counterparts are collected next.
        /// The dialogs are shown on the UI thread afterwards, one after another.
        /// </summary>
        private void bw_PublishChanges(object sender, DoWorkEventArgs e)
        {
            List<string> listLocalFilePath = e.Argument as List<string>;

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            }));

            #region create file data collections

            // Plain collections filled on the worker thread and handed to the UI only after the
            // loop.
            ObservableCollection<App.FileItem> listMissingFiles = new ObservableCollection<App.FileItem>();
            ObservableCollection<App.FileItem> listNoSyncFiles = new ObservableCollection<App.FileItem>();
            ObservableCollection<App.FileItem> listBothChangedFiles = new ObservableCollection<App.FileItem>();
            ObservableCollection<App.FileItem> listLocalChangedFiles = new ObservableCollection<App.FileItem>();
            ObservableCollection<App.FileItem> listRemoteChangedFiles = new ObservableCollection<App.FileItem>();

            #endregion

            try
            {
                foreach (string sFile in listLocalFilePath)
                {
                    FileInfo fi = new FileInfo(sFile);
                    lblStatus.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            lblStatus.Content = "Checking file: " + sFile;
                    }));


                    // A per-file try, so one file's FTP failure shows a message and the loop moves
                    // on to the next file.
                    try
                    {
                        // RemoteFileExists takes the local path and maps it to remote form itself.
                        if (this.RemoteFileExists(sFile))
                        {
                            #region get file size

                            FtpWebRequest fwr = CreateFtpWebRequest(GetRemotePath(sFile));
                            fwr.Method = WebRequestMethods.Ftp.GetFileSize;

                            Int64 iContentLength = 0;

                            using (FtpWebResponse fwresponse = (FtpWebResponse)fwr.GetResponse())//This code does not work if it's in use status, it only works if it's completed
                            {
                                iContentLength = fwresponse.ContentLength;
                            }

                            #endregion

                            #region get time stamp

                            fwr = CreateFtpWebRequest(GetRemotePath(sFile));
                            fwr.Method = WebRequestMethods.Ftp.GetDateTimestamp;
                    
                            DateTime dtRemoteFileLastModified;
                            using (FtpWebResponse fwresponse = (FtpWebResponse)fwr.GetResponse())
                            {
                                dtRemoteFileLastModified = fwresponse.LastModified;
                            }

                            #endregion

                            // The timestamp is round-tripped through its string form before taking
                            // Ticks, the same way RecordSyncData stores it from Remote_Time_Stamp.
                            // Both values therefore carry only the precision of that string and
                            // compare equal when the remote file is unchanged.
                            switch (this.CheckSyncStatus(sFile, iContentLength, DateTime.Parse(dtRemoteFileLastModified.ToString()).Ticks))
                            {
                                case "InSync":
                                    break;
                                case "NoSync":
                                    listNoSyncFiles.Add(new App.FileItem(sFile, true, fi.LastWriteTime.ToString(), fi.Length, dtRemoteFileLastModified.ToString(), iContentLength));
                                    break;
                                case "BothChanged":
                                    listBothChangedFiles.Add(new App.FileItem(sFile, true, fi.LastWriteTime.ToString(), fi.Length, dtRemoteFileLastModified.ToString(), iContentLength));
                                    break;
                                case "LocalChanged":
                                    listLocalChangedFiles.Add(new App.FileItem(sFile, true, fi.LastWriteTime.ToString(), fi.Length, dtRemoteFileLastModified.ToString(), iContentLength));
                                    break;
                                case "RemoteChanged":
                                    listRemoteChangedFiles.Add(new App.FileItem(sFile, true, fi.LastWriteTime.ToString(), fi.Length, dtRemoteFileLastModified.ToString(), iContentLength));
                                    break;
                            }
                        }
                        else
                        {
                            // No remote timestamp or size exists, so these items get nulls; that
                            // is why the missing-files dialog is shown without the set-in-sync
                            // option.
                            listMissingFiles.Add(new App.FileItem(sFile, true, fi.LastWriteTime.ToString(), fi.Length, null, null));
                        }

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error for file " + sFile + ": " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " in  bw_PublishChanges().  Please contact the developer");
            }

            ObservableCollection<App.FileItem> listNonLocalFiles = new ObservableCollection<App.FileItem>();

            // Only a directory selection that exists remotely is scanned for remote-only files;
            // sSelectedPath and icSelected are the fields set by the click handler.
            if (icSelected.Items.Count > 0 && RemoteDirExists(sSelectedPath))
            {
                string sRemotePath = GetRemotePath(sSelectedPath);
                ObservableCollection<App.FileItem> listFI = GetAllRemoteFiles(sRemotePath);
                foreach (App.FileItem fiRemote in listFI)
                {
                    // GetAllRemoteFiles returns remote relative paths, mapped here to local ones:
                    // "img/a.png" becomes <site>\img\a.png.
                    if (!File.Exists(GetLocalFilePath(fiRemote.File)))
                    {
                        listNonLocalFiles.Add(fiRemote);
                    }
                }
            }


            // All dialogs run inside this single UI callback. Each ShowDialog blocks until it is
            // closed, so the user answers them in order: missing, both changed, local, remote,
            // never synced, then remote-only.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                Mouse.OverrideCursor = null;
                ProcessFiles(listMissingFiles, "These files are missing on the remote site", false);
                ProcessFiles(listBothChangedFiles, "These files have changed on both the local site and the remote site", true);
                ProcessFiles(listLocalChangedFiles, "These files have changed on the local site", true);
                ProcessFiles(listRemoteChangedFiles, "These files have changed on the remote site", true);
                ProcessFiles(listNoSyncFiles, "These files have not been synchronized", true);

                if (listNonLocalFiles.Count() > 0)
                {
                    // The same dialog type is reused with its OK button relabelled. On OK,
                    // bw_DeleteFiles deletes only the items still Selected.
                    SyncTask st = new SyncTask(listNonLocalFiles, "These files do not have local counterparts");
                    st.OKButton.Content = "Delete";
                    Boolean? bResult = st.ShowDialog();
                    if (bResult.GetValueOrDefault() && bResult.HasValue)
                    {
                        bw = new BackgroundWorker();
                        bw.DoWork += new DoWorkEventHandler(bw_DeleteFiles);
                        bw.RunWorkerAsync(listNonLocalFiles);
                    }
                }

                // The all-in-sync message appears only when every category, including the
                // remote-only files, is empty.
                if (listMissingFiles.Count() == 0 &&
                    listBothChangedFiles.Count() == 0 &&
                    listLocalChangedFiles.Count() == 0 &&
                    listRemoteChangedFiles.Count() == 0 &&
                    listNoSyncFiles.Count() == 0 &&
                    listNonLocalFiles.Count() == 0)
                {
                    MessageBox.Show("All files are in sync");
                }

                lblStatus.Content = "Upating changes finished";
                // Rebuilds both trees; upload or delete workers started from the dialogs above may
                // still be running, and they refresh again when they finish.
                this.Refresh();
            }));
        }

        /// <summary>
        /// Takes a local path. It confirms the parent directory exists remotely, then looks for the
        /// file name among that listing's non-directory entries, so "C:\site\img\a.png" checks for
        /// "a.png" in remote "img". List.Contains compares the names case-sensitively.
        /// </summary>
        private Boolean RemoteFileExists(string sFile)
        {
            Boolean bResult = false;

            string sFileDir = Path.GetDirectoryName(sFile);
            if (this.RemoteDirExists(sFileDir))
            {
                List<Match> files = GetRemoteDirDetails(GetRemotePath(sFileDir));
                List<string> names = new List<string>();

                foreach (Match m in files)
                {
                    if (string.IsNullOrEmpty(m.Groups["dir"].Value) || (m.Groups["dir"].Value != @"<DIR>" && m.Groups["dir"].Value != @"d"))
                        names.Add(m.Groups["name"].Value);
                }

                if (names.Contains(Path.GetFileName(sFile)))
                {
                    bResult = true;
                }
            }
            else
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Takes a local path and walks upward recursively until it reaches LastFileLocation, which
        /// counts as existing. Each level checks that its name appears among the parent's remote
        /// subdirectories, so "C:\site\a\b" lists the base to find "a", then "a" to find "b". The
        /// three-second listing cache lets repeated checks in one folder reuse these listings.
        /// </summary>
        private Boolean RemoteDirExists(string sDir)
        {
            Boolean bResult = false;

            if (sDir == Bysync.Properties.Settings.Default.LastFileLocation)
            {
                bResult = true;
            }
            else
            {
                string sParentDir = Path.GetDirectoryName(sDir);
                if (this.RemoteDirExists(sParentDir))
                {
                    List<string> listDirs = GetRemoteDirectoryDirList(sParentDir);
                    if (listDirs.Contains(Path.GetFileName(sDir)))
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }
                else
                {
                    bResult = false;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Returns the remote subdirectory names of a directory given as a local path, or as a
        /// remote path, which GetRemotePath leaves unchanged.
        /// </summary>
        private static List<string> GetRemoteDirectoryDirList(string sDir)
        {
            List<Match> files = GetRemoteDirDetails(GetRemotePath(sDir));
            List<string> listDirs = new List<string>();

            foreach (Match m in files)
            {
                if ((m.Groups["dir"].Value == @"d") || (m.Groups["dir"].Value == @"<DIR>"))
                    listDirs.Add(m.Groups["name"].Value);
            }

            return listDirs;
        }

        /// <summary>
        /// Returns the complement of GetRemoteDirectoryDirList: every entry not marked "d" or
        /// "&lt;DIR&gt;".
        /// </summary>
        private static List<string> GetRemoteDirectoryFileList(string sDir)
        {
            List<Match> files = GetRemoteDirDetails(GetRemotePath(sDir));
            List<string> listFiles = new List<string>();

            foreach (Match m in files)
            {
                if (!(m.Groups["dir"].Value == @"d") && !(m.Groups["dir"].Value == @"<DIR>"))
                    listFiles.Add(m.Groups["name"].Value);
            }

            return listFiles;
        }

        // Workers for listing, publishing and downloading call this at once; the cache is a
        // plain Dictionary, so one call runs at a time.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static List<Match> GetRemoteDirDetails(string sDir)
        {
            #region clean outdate items  

            // The sweep runs on every call, before the lookup, and removes any entry last created
            // or read more than three seconds ago. The keys are copied to a list first because
            // removing entries while enumerating the dictionary's key collection would throw.
            List<string> listDirKeys = dictRemoteDirDetails.Keys.ToList<string>();
            foreach (string sKey in listDirKeys)
            {
                TimeSpan tsDirContentsAge = DateTime.Now - dictRemoteDirDetails[sKey].dtTimeStamp;
                if ( tsDirContentsAge > new TimeSpan(0,0,3))
                {
                    dictRemoteDirDetails.Remove(sKey);
                }
            }

            #endregion

            List<Match> listDirContents;

            // A hit returns the cached list and renews its timestamp, so a directory read at least
            // every three seconds stays cached. Read at 0 s, 2 s and 4 s, it is fetched once; read
            // at 0 s and 4 s, it is fetched twice.
            if (!dictRemoteDirDetails.ContainsKey(sDir))
            {
                #region request dir detailes from remote site

                // The trailing slash makes the request target the directory itself; an sDir of ""
                // lists the configured base.
                FtpWebRequest request = MainWindow.CreateFtpWebRequest(sDir + "/");
                // The listing text is requested in ASCII mode.
                request.UseBinary = false;
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

                listDirContents = new List<Match>();

                try
                {
                    using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                    {
                        using (Stream responseStream = response.GetResponseStream())
                        using (StreamReader sr = new StreamReader(responseStream))
                        {
                            string sDirList = sr.ReadToEnd();

                            // Splits on CRLF or LF and drops empty lines. Lines that
                            // App.sParseRegexPattern does not match are skipped, and callers read
                            // the matches' named groups dir, name, size and timestamp.
                            string[] sDirItems = sDirList.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

                            foreach (string sDirItem in sDirItems)
                            {
                                Match m = Regex.Match(sDirItem, App.sParseRegexPattern);
                                if (m.Success)
                                {
                                    listDirContents.Add(m);
                                }
                            }

                            response.Close();

                            // Only a successful listing is cached. On failure the empty list is
                            // returned without caching, and the next call asks the server again.
                            dictRemoteDirDetails[sDir] = new RemoteDirDetails { listDirContents = listDirContents, dtTimeStamp = DateTime.Now };

                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure whose message contains "not found" returns an empty list silently,
                    // so a missing remote directory looks the same as an empty one; other failures
                    // are shown.
                    if (!ex.Message.Contains("not found"))
                        MessageBox.Show(ex.Message);
                }

                #endregion
 
            }
            else
            {
                listDirContents = dictRemoteDirDetails[sDir].listDirContents;
                dictRemoteDirDetails[sDir].dtTimeStamp = DateTime.Now;
            }

            return listDirContents;
        }

        /// <summary>
        /// Deletes the remote files still marked Selected after the remote-only dialog; the first
        /// failure shows a message and ends the loop.
        /// </summary>
        private void bw_DeleteFiles(object sender, DoWorkEventArgs e)
        {
            try
            {
                ObservableCollection<App.FileItem> listFiles = e.Argument as ObservableCollection<App.FileItem>;
                foreach (App.FileItem fi in listFiles)
                {
                    if (fi.Selected)
                    {
                        DeleteRemoteFile(fi);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in deleting files: " + ex.Message);
            }

            this.lblStatus.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    lblStatus.Content = "Finished";
                }));
        }

        private void DeleteRemoteFile(App.FileItem fi)
        {
            this.lblStatus.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                lblStatus.Content = "Deleting file: " + fi.File;
            }));

            // fi.File is already a remote relative path here, which GetRemotePath returns
            // unchanged.
            DeleteRemoteFile(GetRemotePath(GetRemotePath(fi.File)));

        }

        /// <summary>
        /// Sends one FTP DELE for a path relative to the configured base; a server error surfaces
        /// as a WebException from GetResponse.
        /// </summary>
        private static void DeleteRemoteFile(string sRemotePath)
        {
            FtpWebRequest request = CreateFtpWebRequest(sRemotePath);
            request.Method = WebRequestMethods.Ftp.DeleteFile;

            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                response.Close();
            }
        }

        /// <summary>
        /// Works depth-first: subdirectories are removed first, then the remaining files, and
        /// RemoveDirectory is sent last so the directory is empty when it is removed. sRemotePath
        /// is relative to the configured base, for example "img/old".
        /// </summary>
        private void DeleteRemoteDir(string sRemotePath)
        {
            List<string> listDirs = GetRemoteDirectoryDirList(sRemotePath + "/");
            foreach (string sDir in listDirs)
            {
                DeleteRemoteDir(sRemotePath + "/" + sDir);
            }

            ObservableCollection<App.FileItem> listFiles = GetAllRemoteFiles(sRemotePath);
            foreach (App.FileItem fi in listFiles)
            {
                DeleteRemoteFile(fi.File);
            }

            FtpWebRequest request = CreateFtpWebRequest(sRemotePath);
            request.Method = WebRequestMethods.Ftp.RemoveDirectory;

            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                response.Close();
            }
        }

        /// <summary>
        /// Maps a remote relative path into the local site: "img/a.png" becomes
        /// &lt;LastFileLocation&gt;\img\a.png.
        /// </summary>
        private string GetLocalFilePath(string sRemoteFilePath)
        {
            return Bysync.Properties.Settings.Default.LastFileLocation + @"\" + sRemoteFilePath.Replace("/", @"\");
        }

        /// <summary>
        /// GetFullPath resolves "." and ".." before the comparison. The root gets exactly one
        /// trailing backslash, so a sibling such as C:\site2\x does not match root C:\site. Only
        /// paths strictly below the root pass, not the root itself, and case is ignored as in
        /// Windows paths.
        /// </summary>
        private static bool IsWithinLocalRoot(string sLocalPath)
        {
            string sRoot = Path.GetFullPath(Bysync.Properties.Settings.Default.LastFileLocation).TrimEnd('\\') + @"\";
            string sFullPath = Path.GetFullPath(sLocalPath);
            return sFullPath.StartsWith(sRoot, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Recursively collects every remote file below sPath (a remote relative path, "" for the
        /// base) as FileItems. Each has a remote-relative File, the listing's timestamp text and
        /// the parsed size, with the local fields null. Subdirectories are read after the current
        /// level's files. A failure at any level shows a message, and that level returns what it
        /// has gathered so far.
        /// </summary>
        private ObservableCollection<App.FileItem> GetAllRemoteFiles(string sPath)
        {

            ObservableCollection<App.FileItem> listFileItem = new ObservableCollection<App.FileItem>();

            this.lblStatus.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                lblStatus.Content = "Searching remote directory: " + sPath;
            }));

            try
            {
                List<Match> files = GetRemoteDirDetails(sPath);

                List<string> dirs = new List<string>();

                foreach (Match m in files)
                {
                    if (m.Success)
                    {
                        if ((m.Groups["dir"].Value == @"d") || (m.Groups["dir"].Value == @"<DIR>"))//if directory
                        {
                            if (string.IsNullOrEmpty(sPath))
                            {
                                dirs.Add(m.Groups["name"].Value);
                            }
                            else
                            {
                                dirs.Add(sPath + "/" + m.Groups["name"].Value);
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(sPath))
                            {
                                // Int64.Parse throws on a size group that is not a number, which
                                // ends this level through the catch below.
                                listFileItem.Add(new App.FileItem(sPath + "/" + m.Groups["name"].Value, true, null, null, m.Groups["timestamp"].Value, Int64.Parse(m.Groups["size"].Value)));
                            }
                            else
                            {
                                listFileItem.Add(new App.FileItem(m.Groups["name"].Value, true, null, null, m.Groups["timestamp"].Value, Int64.Parse(m.Groups["size"].Value)));
                            }
                        }
                    }
                }

                foreach (string sDir in dirs)
                {
                    foreach (App.FileItem fi in GetAllRemoteFiles(sDir))
                    {
                        listFileItem.Add(fi);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("FTP  failed. Error: " + ex.Message);
            }
            return listFileItem;
        }

        /// <summary>
        /// Shows one category in a modal SyncTask dialog; an empty collection shows nothing. On OK,
        /// the chosen items are either only recorded as synced or handed to a new upload worker.
        /// bSetInSync controls whether the record-only button is offered. Recording needs a remote
        /// timestamp, so callers pass false for files that have none.
        /// </summary>
        private void ProcessFiles(ObservableCollection<App.FileItem> listFiles, string sCaption, bool bSetInSync)
        {
            if (listFiles.Count() > 0)
            {
                SyncTask st = new SyncTask(listFiles, sCaption);
                if (bSetInSync)
                {
                    st.SetSyncButton.Visibility = System.Windows.Visibility.Visible;
                }

                Boolean? bResult = st.ShowDialog();
                if (bResult.GetValueOrDefault() && bResult.HasValue)
                {
                    if (st.bSetInSync)
                    {
                        // Runs on the UI thread and writes Sync.xml directly without any FTP
                        // transfer. The current local size and time, plus the timestamp captured
                        // during comparison, become the new baseline.
                        foreach (App.FileItem fi in listFiles)
                        {
                            if (fi.Selected)
                            {
                                RecordSyncData(fi);
                            }
                        }
                    }
                    else
                    {
                        bw = new BackgroundWorker();
                        bw.DoWork += new DoWorkEventHandler(bw_UploadFiles);
                        // The whole collection is passed on; bw_UploadFiles skips items that are
                        // not Selected.
                        bw.RunWorkerAsync(listFiles);
                    }
                }
            }
        }

        /// <summary>
        /// Uploads each selected item in turn; a failing file shows a message and the loop
        /// continues. The trees are refreshed once all are done.
        /// </summary>
        private void bw_UploadFiles(object sender, DoWorkEventArgs e)
        {
            try
            {
                ObservableCollection<App.FileItem> listFiles = e.Argument as ObservableCollection<App.FileItem>;

                foreach (App.FileItem fi in listFiles)
                {
                    if (fi.Selected)
                    {
                        try
                        {
                            UploadFile(fi);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Error in uploading file: " + fi.File + ".  Message: " + ex.Message + "  One possible reason is that a file upload file has exceeded the timeout limit (min):" + iUploadTimeout.ToString());
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in uploading files: " + ex.Message);
            }

            lblStatus.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                lblStatus.Content = "Uploading finished";
            }));

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                Refresh();
            }));

        }

        /// <summary>
        /// fi.File is a local path. First the remote directory is made to exist, then the whole
        /// file is read into memory and uploaded. Finally the remote timestamp and size are read
        /// back and recorded in Sync.xml, so a later comparison finds the file InSync.
        /// </summary>
        private void UploadFile(App.FileItem fi)
        {
            lblStatus.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                lblStatus.Content = "Uploading file: " + fi.File;
                Mouse.OverrideCursor = Cursors.Wait;
            }));

            // "C:\site\img\a.png" gives the directory "img/", and a file at the site root gives
            // "/".
            string sDir = GetRemotePath(Path.GetDirectoryName(fi.File)) + "/";

            EnsureRemoteDir(sDir);

            FtpWebRequest request = CreateFtpWebRequest(GetRemotePath(GetRemotePath(fi.File)));
            request.Method = WebRequestMethods.Ftp.UploadFile;

            Byte[] bytes = File.ReadAllBytes(fi.File);

            // ContentLength is set from the byte count before the request stream is opened.
            request.ContentLength = bytes.Length;
            using (Stream r = request.GetRequestStream())
            {
                r.WriteTimeout = iUploadTimeout * 60000;
                r.Write(bytes, 0, bytes.Length);
                r.Close();
            }

            // GetResponse after the stream closes completes the transfer; the timestamp and size
            // queries come after it so they see the finished file.
            FtpWebResponse response = (FtpWebResponse)request.GetResponse();
            response.Close();

            #region get time stamp

            request = CreateFtpWebRequest(GetRemotePath(GetRemotePath(fi.File)));
            request.Method = WebRequestMethods.Ftp.GetDateTimestamp;

            response = (FtpWebResponse)request.GetResponse();
            // Stored as text. RecordSyncData parses it back to ticks, matching how
            // bw_PublishChanges derives the tick value it compares.
            fi.Remote_Time_Stamp = response.LastModified.ToString();
            response.Close();

            #endregion

            #region get file length

            request = CreateFtpWebRequest(GetRemotePath(GetRemotePath(fi.File)));//This method does not work until the file has been uploaded
            request.Method = WebRequestMethods.Ftp.GetFileSize;

            response = (FtpWebResponse)request.GetResponse();
            fi.Remote_Size = response.ContentLength;
            response.Close();
            #endregion

            RecordSyncData(fi);

            lblStatus.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                lblStatus.Content = "Finished uploading file: " + fi.File;
                Mouse.OverrideCursor = null;
            }));
        }

        /// <summary>
        /// Expects a remote directory path ending in "/". If listing it fails, the parent is
        /// ensured first and then this directory is created, so missing ancestors are made
        /// top-down. For "a/b/", the parent is "a/", and the parent of "a/" is "" (the base).
        /// MakeDirectory targets GetRemotePath(Path.GetDirectoryName("a/b/")), which is "a/b". If
        /// even "" fails to list, Remove(-1) throws and the upload fails.
        /// </summary>
        private void EnsureRemoteDir(string sRemoteDir)
        {
            FtpWebRequest request = CreateFtpWebRequest(sRemoteDir);
            request.Method = WebRequestMethods.Ftp.ListDirectory;

            FtpWebResponse response;

            try
            {
                response = (FtpWebResponse)request.GetResponse();
                response.Close();
            }
            catch (Exception)
            {
                string sParent = sRemoteDir.Remove(sRemoteDir.LastIndexOf('/'));
                sParent = sParent.Remove(sParent.LastIndexOf('/') + 1);
                EnsureRemoteDir(sParent);

                request = CreateFtpWebRequest(GetRemotePath(Path.GetDirectoryName(sRemoteDir)));
                request.Method = WebRequestMethods.Ftp.MakeDirectory;
                response = (FtpWebResponse)request.GetResponse();
                response.Close();
            }


        }

        // Upload workers started from several dialogs write the same Sync.xml, so one write runs at
        // a time.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private static void RecordSyncData(App.FileItem fi)
        {
            // Keeps one Sync.xml per local directory, in a _notes folder beside the file, keyed by
            // full local path. Local stores length plus LastWriteTime ticks as a single
            // fingerprint: a 1024-byte file written at tick T stores T + 1024, so a change in
            // either size or time changes it. Remote stores the ticks of the parsed remote
            // timestamp.
            DataSet ds = new DataSet();
            string sNotesDir = Path.GetDirectoryName(fi.File) + "\\_notes";
            string sSyncFilePath = sNotesDir + "\\Sync.xml";
            DataTable dt;

            if (File.Exists(sSyncFilePath))
            {
                ds.ReadXml(sSyncFilePath);
            }
            else
            {
                if (!Directory.Exists(sNotesDir))
                {
                    Directory.CreateDirectory(sNotesDir);
                }

                dt = new DataTable("Sync");
                dt.Columns.Add(new DataColumn("File", typeof(string)));
                dt.Columns.Add(new DataColumn("Local", typeof(Int64)));
                dt.Columns.Add(new DataColumn("Remote", typeof(Int64)));
                
                // The primary key lets Rows.Find look up rows by path; WriteSchema saves it with
                // the data, so a reloaded file keeps it.
                dt.PrimaryKey = new DataColumn[] { dt.Columns["File"] };
                ds.Tables.Add(dt);
            }

            DataTable dtSync = ds.Tables["Sync"];
            // Any previous entry for the same path is deleted before the new row is added, so each
            // file keeps one current entry.
            if (dtSync.Rows.Find(fi.File) != null)
            {
                dtSync.Rows.Find(fi.File).Delete();
            }

            FileInfo fiLocal = new FileInfo(fi.File);
            DataRow drSyncEntry = dtSync.NewRow();
            drSyncEntry["File"] = fi.File;
            drSyncEntry["Local"] = fiLocal.Length + fiLocal.LastWriteTime.Ticks;
            drSyncEntry["Remote"] = DateTime.Parse(fi.Remote_Time_Stamp).Ticks;
            dtSync.Rows.Add(drSyncEntry);

            ds.WriteXml(sSyncFilePath, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Compares the file against its Sync.xml entry; a missing Sync.xml or a missing entry
        /// gives NoSync. Otherwise the local fingerprint (length + write ticks) and the remote tick
        /// value are each compared with the stored ones. Example: with stored Local 1000 and Remote
        /// 5000, a current local 1000 and remote 6000 gives RemoteChanged. Both values differing
        /// gives BothChanged, and neither gives InSync.
        /// </summary>
        private string CheckSyncStatus(string sLocalFilePath, long lRemoteFileSize, long lRemoteFileLastModifiedTick)
        {
            string sResult = string.Empty;

            FileInfo fi = new FileInfo(sLocalFilePath);
            string sSyncFilePath = Path.GetDirectoryName(sLocalFilePath) + "\\_notes\\Sync.xml";

            if (File.Exists(sSyncFilePath))
            {
                DataSet ds = new DataSet();
                try
                {
                    ds.ReadXml(sSyncFilePath);
                }
                catch
                {
                    // An unreadable Sync.xml is deleted, which drops the baselines of every file
                    // in that directory, and this file is reported as NoSync.
                    File.Delete(sSyncFilePath);
                    MessageBox.Show("A synchronization data file may be corrupt so it is recreated and resynchronization will be needed.");
                    return "NoSync";
                }
                
                DataTable dtSync = ds.Tables["Sync"];

                // The lookup uses the exact path string, so the same file reached through a
                // differently spelt path finds no entry.
                DataRow dr = dtSync.Rows.Find(sLocalFilePath);

                if (dr == null)
                {
                    sResult = "NoSync";
                }
                else
                {
                    long lLocalFileSize = fi.Length + fi.LastWriteTime.Ticks;
                    long lLocalFileLastSyncedSize = Convert.ToInt64(dr["Local"]);
                    long lRemoteFileLastSyncedTimeStamp = Convert.ToInt64(dr["Remote"]);

                    if ((lLocalFileSize != lLocalFileLastSyncedSize) && (lRemoteFileLastModifiedTick != lRemoteFileLastSyncedTimeStamp))
                    {
                        sResult = "BothChanged";
                    }
                    else if (lLocalFileSize != lLocalFileLastSyncedSize)
                    {
                        sResult = "LocalChanged";
                    }
                    else if (lRemoteFileLastModifiedTick != lRemoteFileLastSyncedTimeStamp)
                    {
                        sResult = "RemoteChanged";
                    }
                    else
                    {
                        sResult = "InSync";
                    }

                }
            }
            else
            {
                sResult = "NoSync";
            }

            return sResult;
        }


        /// <summary>
        /// Maps a local path under LastFileLocation to remote relative form: with root C:\site,
        /// "C:\site\img\a.png" gives "img/a.png", and the root itself gives "". A string already in
        /// remote form, such as "img/a.png", comes back unchanged, so callers can apply it to
        /// either form.
        /// </summary>
        public static string GetRemotePath(string sFile)
        {
            if (sFile == Bysync.Properties.Settings.Default.LastFileLocation)
            {
                return "";
            }
            else
            {
                return sFile.Replace(Bysync.Properties.Settings.Default.LastFileLocation + "\\", "").Replace("\\", "/");
            }
        }

        /// <summary>
        /// Builds a recursive file list of a directory with both filter lists applied at every
        /// level; an excluded directory is not descended into.
        /// </summary>
        private List<string> GetAllfilteredFiles(string sSelectedPath)
        {
            List<string> listFiles = new List<string>();
            listFiles.AddRange(FilterFile(Directory.GetFiles(sSelectedPath)));
            List<string> dirs = FilterDir(Directory.GetDirectories(sSelectedPath));

            foreach (string sDir in dirs)
            {
                listFiles.AddRange(GetAllfilteredFiles(sDir));
            }

            return listFiles;
        }

        /// <summary>
        /// Performs the same recursive walk without applying any filters.
        /// </summary>
        private List<string> GetAllFiles(string sSelectedPath)
        {
            List<string> listFiles = new List<string>();
            listFiles.AddRange(Directory.GetFiles(sSelectedPath));
            string[] dirs = Directory.GetDirectories(sSelectedPath);

            foreach (string sDir in dirs)
            {
                listFiles.AddRange(GetAllFiles(sDir));
            }

            return listFiles;
        }

        private void imageRefresh_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Refresh();
        }


        /// <summary>
        /// Acts on the remote tree's selected item, which the right-click has already selected. The
        /// Tag prefix chooses between recursive directory removal and single-file deletion, and
        /// DataContext supplies the remote relative path. On success the item is removed from its
        /// parent in the tree without re-listing; on failure the message is shown and the tree is
        /// left as it was.
        /// </summary>
        private void miRemoteDelete_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = (sender as MenuItem).Parent as ContextMenu;
            string sMessage;
            string sPath;

            // Runs only when the menu was opened on a TreeView.
            if (cm.PlacementTarget.GetType() == typeof(TreeView))
            {
                TreeView tv = cm.PlacementTarget as TreeView;
                TreeViewItem tvi = tv.SelectedItem as TreeViewItem;

                sPath = tvi.DataContext as string;

                if (tvi.Tag.ToString().StartsWith("Directory."))
                {
                    sMessage = "Are you sure you want to delete remote directory \"" + sPath + "\"?";
                }
                else
                {
                    sMessage = "Are you sure you want to delete remote file \"" + sPath + "\"?";
                }

                if (MessageBox.Show(sMessage, "Deletion confirmation", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                    try
                    {
                        if (tvi.Tag.ToString().StartsWith("Directory."))
                        {
                            DeleteRemoteDir(sPath);
                        }
                        else
                        {
                            DeleteRemoteFile(sPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Mouse.OverrideCursor = null;
                        MessageBox.Show("Remote item deletion failed: " + ex.Message);
                        return;
                    }

                    lblStatus.Content = "Remote item deletion completed";

                    ItemsControl icParent = tvi.Parent as ItemsControl;
                    icParent.Items.Remove(tvi);
                    icParent.Items.Refresh();

                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Follows the same flow for the local tree, and a directory is deleted together with
        /// everything under it.
        /// </summary>
        private void miLocalDelete_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = (sender as MenuItem).Parent as ContextMenu;

            string sMessage;
            string sPath;

            if (cm.PlacementTarget.GetType() == typeof(TreeView))
            {
                TreeView tv = cm.PlacementTarget as TreeView;
                TreeViewItem tvi = tv.SelectedItem as TreeViewItem;

                sPath = tvi.DataContext as string;

                if (tvi.Tag.ToString().StartsWith("Directory."))
                {
                    sMessage = "Are you sure you want to delete local directory \"" + sPath + "\"?";
                }
                else
                {
                    sMessage = "Are you sure you want to delete local file \"" + sPath + "\"?";
                }

                if (MessageBox.Show(sMessage, "Deletion confirmation", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                    if (tvi.Tag.ToString().StartsWith("Directory."))
                    {
                        DeleteLocalDir(sPath);
                    }
                    else
                    {
                        DeleteLocalFile(sPath);
                    }

                    lblStatus.Content = "Local item deletion completed";

                    ItemsControl icParent = tvi.Parent as ItemsControl;
                    icParent.Items.Remove(tvi);
                    icParent.Items.Refresh();

                    Mouse.OverrideCursor = null;
                }
            }
        }

        private void DeleteLocalFile(string sLocalPath)
        {
            File.Delete(sLocalPath);
        }

        private void DeleteLocalDir(string sLocalPath)
        {
            Directory.Delete(sLocalPath, true);
        }

        /// <summary>
        /// Any local selection re-enables publishing and shows the upload image that Refresh hid.
        /// </summary>
        private void tvLocalFileDir_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            btPublishChanges.IsEnabled = true;
            imageUpload.Width = 32;
        }

        private void tvRemotelFileDir_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            imageDownload.Width = 32;
        }

        /// <summary>
        /// Uploads without any comparison: every filtered file under the selected directory, or the
        /// single selected file, goes through ProcessFiles with no set-in-sync option. The items
        /// carry no remote data until UploadFile fills it in.
        /// </summary>
        private void imageUpload_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ItemsControl ic = tvLocalFileDir.SelectedItem as ItemsControl;
            

            // Needs a selection, since both DataContext and Tag come from the selected local item.
            sSelectedPath = ic.DataContext.ToString();

            List<string> listFiles = new List<string>();

            if (ic.Tag.ToString().StartsWith("Directory."))
            {
                listFiles = GetAllfilteredFiles(sSelectedPath);
            }
            else
            {
                listFiles.Add(sSelectedPath);
            }

            ObservableCollection<App.FileItem> listSelectedFiles = new ObservableCollection<App.FileItem>();

            foreach (string sFile in listFiles)
            {
                FileInfo fi = new FileInfo(sFile);
                listSelectedFiles.Add(new App.FileItem(sFile, true, fi.LastWriteTime.ToString(), fi.Length, null, null));
            }

            this.ProcessFiles(listSelectedFiles, "These files will be uploaded", false);
        }

        /// <summary>
        /// Asks first because the download overwrites local files with File.Create.
        /// </summary>
        private void imageDownload_MouseUp(object sender, MouseButtonEventArgs e)
        {
            MessageBoxResult mbr = MessageBox.Show("If the corresponding local items exist, downloading will overwrite them.  Are you sure you want to proceed?", "Downloading", MessageBoxButton.OKCancel);
            if (mbr == MessageBoxResult.OK)
            {
                ItemsControl ic = tvRemotelFileDir.SelectedItem as ItemsControl;
                sSelectedRemoteNodeTag = ic.Tag.ToString();
                sSelectedRemoteNodeDataContext = ic.DataContext.ToString();

                bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(bw_DownloadFile);
                bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the worker thread, using the strings captured in the click handler. A directory
        /// expands to every remote file below it, while a file yields a single item. Each file's
        /// local target must lie inside the site folder before any directory is created or any byte
        /// written; a failure for one file shows a message and the rest continue.
        /// </summary>
        private void bw_DownloadFile(object sender, DoWorkEventArgs e)
        {

            ObservableCollection<App.FileItem> listFileItems = new ObservableCollection<App.FileItem>();

            if (sSelectedRemoteNodeTag.StartsWith("Directory."))//a directory is selected
            {
                listFileItems = GetAllRemoteFiles(sSelectedRemoteNodeDataContext);
            }
            else//a file is selected
            {
                listFileItems.Add(new App.FileItem(sSelectedRemoteNodeDataContext, true, null ,null ,null, null));
            }

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            }));

            foreach (App.FileItem fi in listFileItems)
            {
                try
                {
                    string sLocalFilePath = GetLocalFilePath(fi.File);
                    // Rejects remote names whose mapping leaves the site folder, such as a name
                    // with ".." segments: "../x" maps to <site>\..\x, which resolves outside it.
                    if (!IsWithinLocalRoot(sLocalFilePath))
                    {
                        throw new IOException("The remote file " + fi.File + " does not map to a location inside the local site folder.");
                    }
                    string sLocalDirPath = Path.GetDirectoryName(sLocalFilePath);

                    if (!Directory.Exists(sLocalDirPath))
                    {
                        Directory.CreateDirectory(sLocalDirPath);
                    }

                    // fi.File is the remote relative path, so the request uses it directly.
                    FtpWebRequest request = CreateFtpWebRequest(fi.File);
                    request.Method = WebRequestMethods.Ftp.DownloadFile;

                    using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                    using (Stream responseStream = response.GetResponseStream())
                    using (Stream fileStream = File.Create(sLocalFilePath))
                    {
                        this.lblStatus.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                            {
                                lblStatus.Content = "Downloading file: " + fi.File;
                            }));

                        int iByte;
                        // Copies one byte at a time until ReadByte returns -1 at the end of the
                        // stream.
                        while ((iByte = responseStream.ReadByte()) >= 0)
                        {
                            fileStream.WriteByte((byte)iByte);
                        }

                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("File downloading error: " + ex.Message);
                }
            }

            // The trees are rebuilt so downloaded files show up locally and their remote items
            // lose the delete marker.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.lblStatus.Content = "Downloading completed";
                Mouse.OverrideCursor = null;
                this.Refresh();
            }));
        }

    }
}
