using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace H
{
    public class WPF
    {
        /// <summary>
        /// Walks up the item containers until the TreeView that holds the item. Returns null for
        /// an item that is in no TreeView.
        /// </summary>
        public static TreeView GetParentTreeView(TreeViewItem tvi)
        {
            ItemsControl ic = ItemsControl.ItemsControlFromItemContainer(tvi);
            while (ic != null && !(ic is TreeView))
            {
                ic = ItemsControl.ItemsControlFromItemContainer(ic);
            }
            return ic as TreeView;
        }
    }

    /// <summary>
    /// Shortens the bound text from its start, shown with a leading "...", until it fits Width in
    /// the system message font. Text that already fits is returned as it is.
    /// </summary>
    public class TruncateConverter : IValueConverter
    {
        public double Width { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string sText = value == null ? string.Empty : value.ToString();
            string sShown = sText;
            Typeface tf = new Typeface(SystemFonts.MessageFontFamily, SystemFonts.MessageFontStyle, SystemFonts.MessageFontWeight, FontStretches.Normal);
            int iCut = 0;
            while (iCut < sText.Length && new FormattedText(sShown, culture, FlowDirection.LeftToRight, tf, SystemFonts.MessageFontSize, Brushes.Black).Width > Width)
            {
                iCut++;
                sShown = "..." + sText.Substring(iCut);
            }
            return sShown;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
