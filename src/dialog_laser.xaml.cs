/*
 * Collects a laser bandwidth. The text box value is parsed with British number formatting. On
 * success it goes to InterAction through SetLaserBw with a true laser flag, whether the user
 * presses Continue or closes the window. Unparsable text brings up a warning instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SRM_belvevo_V2
{
    /// <summary>
    /// Logique d'interaction pour dialog_laser.xaml
    /// </summary>
    public partial class DialogLaser : Window
    {
        private MessageBoxResult laserbandwidth_result;

        public DialogLaser()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on closing. If the text is bad, the warning appears and no bandwidth or flag is set
        /// here.
        /// </summary>
        private void DialogLaserClosing(object sender, EventArgs e)
        {
            double Laser;
            if (double.TryParse(tbLaserBandwidth.Text, System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"), out Laser))
            {    
                InterAction.SetLaserBw(Laser);
                InterAction.SetLaserSemaphore(true);
            }
            else laserbandwidth_result = MessageBox.Show("Incorrect format for decimal value.\nTry again!", "Spectral Range Manager", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void Continue_Button_Click(object sender, EventArgs e)
        {
            double Laser;
            // With en-GB, "1.5" parses to 1.5 whatever the machine's locale is.
            if (double.TryParse(tbLaserBandwidth.Text, System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"), out Laser)) 
            {  
                InterAction.SetLaserBw(Laser);
                InterAction.SetLaserSemaphore(true);
                // Reached only after a successful store, so a failed parse leaves the dialog open
                // for a retry.
                this.Close();
             }
            else laserbandwidth_result = MessageBox.Show("Incorrect format for decimal value.\nTry again!", "Spectral Range Manager", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
