/*
 * Asks for the spectral resolution and hands it to InterAction as the nanostep, ending with a true
 * nanostep flag whether or not the user entered a valid value.
 */
using System;
using System.Windows;

using System.Windows.Controls;

namespace SRM_belvevo_V2
{
    /// <summary>
    /// Logique d'interaction pour dialog_resolution.xaml
    /// </summary>
    public partial class DialogResolution : Window
    {
        private MessageBoxResult resolution_result;

        public DialogResolution()
        {
            InitializeComponent();
            // Stores 0.1 as soon as the dialog opens, so if it is closed without a valid Continue,
            // the nanostep is still 0.1.
            InterAction.SetNanostep(0.1);
        }

        private void Continue_Button_Click(object sender, EventArgs e)
        {
            double resolution;
            if (double.TryParse(tbSpectralResolution.Text, System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"), out resolution)) 
            {
                InterAction.SetNanostep(resolution);
                InterAction.SetNanostepSemaphore(true);
                this.Close();
            }
            else resolution_result = MessageBox.Show("Incorrect format for decimal value.\nTry again!", "Spectral Range Manager", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void DialogResolutionClosing(object sender, EventArgs e)
        {
            // Raises the flag on every close, valid entry or not, unlike the laser and filter
            // dialogs, which raise theirs only after a successful parse.
            InterAction.SetNanostepSemaphore(true);
        }
    }
}
