/*
 * Shows the about window, reports its closing to InterAction, and opens clicked hyperlinks in the
 * system's default program, showing a warning box if that launch fails.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.Diagnostics;

namespace SRM_belvevo_V2
{
    /// <summary>
    /// Logique d'interaction pour About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
        }

        private void AboutClosing(object sender, EventArgs e)
        {
            InterAction.SetAboutSemaphore(false);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Marks the navigation as handled so the hyperlink does not also try to navigate
            // inside this window.
            e.Handled = true;
            try
            {
                // UseShellExecute lets the operating system choose the program for the URI, such
                // as a browser for a web address.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"A handled exception just occured: {ex.Message}", "Internet access failed!", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

    }
}
