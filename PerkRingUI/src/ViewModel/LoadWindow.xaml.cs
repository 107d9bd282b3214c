/*
 * Code-behind for a window that only loads its XAML-defined content.
 */
using System.Windows;

namespace PerkRingUI.ViewModel
{
    public partial class LoadWindow : Window
    {
        public LoadWindow()
        {
            InitializeComponent();
        }
    }
}
