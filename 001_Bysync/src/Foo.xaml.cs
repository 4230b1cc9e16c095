/*
 * A window whose only behaviour is that clicking button1 toggles whether button2 is enabled.
 */
using System.Windows;

namespace Bysync
{
    /// <summary>
    /// Interaction logic for Foo.xaml
    /// </summary>
    public partial class Foo : Window
    {
        public Foo()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            button2.IsEnabled = !button2.IsEnabled;
        }
    }
}
