/*
 * Lets the user add directory and file filters, each stored as a row holding the operator text,
 * the raw operand and a regular expression built from them, in the DataSet returned by
 * App.GetFilters. Both grids are bound to the tables' default views, so a row added by either add
 * handler shows at once. OK passes the whole DataSet to App.SaveFilter and closes the window.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using System.Text.RegularExpressions;

namespace Bysync
{
    /// <summary>
    /// Interaction logic for Filters.xaml
    /// </summary>
    public partial class Filters : Window
    {
        DataSet ds;
        
        public Filters()
        {
            ds = App.GetFilters();

            InitializeComponent();

            // Binding to DefaultView lets rows added to the table appear in the grid without
            // rebinding.
            dgDirFilter.ItemsSource = ds.Tables["DirFilters"].DefaultView;
            dgFileFilter.ItemsSource = ds.Tables["FileFilters"].DefaultView;
        }

        private void btAddDirFilter_Click(object sender, RoutedEventArgs e)
        {
            // An operand that is empty after trimming is ignored and no row is added.
            string sOperand = tbDirOperand.Text.Trim();

            if (!string.IsNullOrEmpty(sOperand))
            {
                string sRegEx = string.Empty;
                // Puts a backslash before each regex metacharacter in the list ($& is the whole
                // match), so "a.b" becomes "a\.b" and matches a literal dot.
                string sEscapedOperand = Regex.Replace(sOperand, @"\\|\.|\$|\^|\{|\[|\(|\||\)|\*|\+|\?", @"\$&");

                switch (((ComboBoxItem)cbDirOperator.SelectedItem).Content.ToString().Trim().ToLower())
                {
                    case "begins with":
                        // Matches the operand right after a path separator or at the start of the
                        // string, so "bin" builds (\\bin)|(^bin) and matches both "src\bin" and
                        // "bin".
                        sRegEx = @"(\\" + sEscapedOperand + @")|(^" + sEscapedOperand + @")";
                        break;
                    case "ends with":
                        // Matches the operand right before a separator or at the end of the
                        // string, so "obj" matches both "obj\x" and "src\obj".
                        sRegEx = @"(" + sEscapedOperand + @"\\)|(" + sEscapedOperand + @"$)";
                        break;
                    case "contains":
                        sRegEx = sEscapedOperand;
                        break;
                    default:
                        // sRegEx stays empty here, so the check below skips adding a row.
                        MessageBox.Show("Unrecognized operator");
                        break;
                }

                if (!string.IsNullOrEmpty(sRegEx))
                {
                    DataRow dr = ds.Tables["DirFilters"].NewRow();

                    // Stores the operator with its displayed case, while the switch compares it in
                    // lower case.
                    dr["Operator"] = ((ComboBoxItem)cbDirOperator.SelectedItem).Content.ToString().Trim();
                    dr["Operand"] = sOperand;
                    dr["RegularExpression"] = sRegEx;

                    ds.Tables["DirFilters"].Rows.Add(dr);
                }
            }
        }

        private void btAddFileFilter_Click(object sender, RoutedEventArgs e)
        {
            string sOperand = tbFileOperand.Text.Trim();

            if (!string.IsNullOrEmpty(sOperand))
            {
                string sRegEx = string.Empty;
                string sEscapedOperand = Regex.Replace(sOperand, @"\\|\.|\$|\^|\{|\[|\(|\||\)|\*|\+|\?", @"\$&");

                switch (((ComboBoxItem)cbFileOperator.SelectedItem).Content.ToString().Trim().ToLower())
                {
                    case "begins with":
                        sRegEx = @"(\\" + sEscapedOperand + @")|(^" + sEscapedOperand + @")";
                        break;
                    case "ends with":
                        // Unlike the directory version, file names are only anchored at the end of
                        // the string, so "txt" builds txt$.
                        sRegEx = sEscapedOperand + @"$";
                        break;
                    case "contains":
                        sRegEx = sEscapedOperand;
                        break;
                    default:
                        MessageBox.Show("Unrecognized operator");
                        break;
                }

                if (!string.IsNullOrEmpty(sRegEx))
                {
                    DataRow dr = ds.Tables["FileFilters"].NewRow();

                    dr["Operator"] = ((ComboBoxItem)cbFileOperator.SelectedItem).Content.ToString().Trim();
                    dr["Operand"] = sOperand;
                    dr["RegularExpression"] = sRegEx;

                    ds.Tables["FileFilters"].Rows.Add(dr);
                }
            }
        }

        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            App.SaveFilter(ds);
            // Setting DialogResult closes the modal window and reports success to the caller.
            DialogResult = true;
        }
    }
}
