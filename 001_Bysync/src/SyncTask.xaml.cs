/*
 * Shows a grid of App.FileItem entries under a title and lets the user select or deselect all of
 * them. The list passed in is the caller's own collection, so changes to Selected are visible to
 * the caller. Both accept buttons close the dialog with true, and bSetInSync tells which one was
 * pressed.
 */
using System.Windows;

using System.Collections.ObjectModel;

namespace Bysync
{
    /// <summary>
    /// Interaction logic for SyncTask.xaml
    /// </summary>
    ///
    public partial class SyncTask : Window
    {
        public ObservableCollection<App.FileItem> listFileItem { get; set; }
        public bool bSetInSync { get; set; }
        
        public SyncTask()
        {

            InitializeComponent();
        }

        public SyncTask(ObservableCollection<App.FileItem> list, string sTitle)
        {
            bSetInSync = false;
            listFileItem = list;

            InitializeComponent();

            dg.ItemsSource = listFileItem;

            lblTitle.Content = sTitle;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void SetSyncButton_Click(object sender, RoutedEventArgs e)
        {
            bSetInSync = true;
            DialogResult = true;
        }

        private void btSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (App.FileItem fi in listFileItem)
            {
                fi.Selected = true;
            }

            // Refresh re-reads the items so the grid shows the Selected values changed in the
            // loop.
            dg.Items.Refresh();
        }

        private void btDeselectall_Click(object sender, RoutedEventArgs e)
        {
            foreach (App.FileItem fi in listFileItem)
            {
                fi.Selected = false;
            }

            dg.Items.Refresh();
        }
    }
}
