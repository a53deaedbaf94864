/*
 * Shows the help window and, when it closes, passes false to InterAction's help flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SRM_belvevo_V2
{
    /// <summary>
    /// Logique d'interaction pour Help.xaml
    /// </summary>
    public partial class Help : Window
    {
        public Help()
        {
            InitializeComponent();
        }

        private void HelpClosing(object sender, EventArgs e)
        {
            InterAction.SetHelpSemaphore(false);
        }
    }
}
