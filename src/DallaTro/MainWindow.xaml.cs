/*
 * Code-behind for the main window; the constructor only loads its XAML layout.
 */
using System.Windows;

namespace DallaTro
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
