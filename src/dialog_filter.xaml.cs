/*
 * Edits the filter percentage. The box starts with InterAction's current value. On Continue or on
 * closing, the text is parsed with British number formatting and stored back with a true filter
 * flag. Text that fails to parse only brings up a warning.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SRM_belvevo_V2
{
    /// <summary>
    /// Logique d'interaction pour dialog_filter.xaml
    /// </summary>
    public partial class DialogFilter : Window
    {
        private MessageBoxResult percent_result;

        public DialogFilter()
        {
            InitializeComponent();

            double filter = InterAction.GetFilter();
            // Formatting with en-GB, the same culture used for parsing, means a value such as 2.5
            // round-trips as "2.5" whatever the machine's regional settings are.
            tbFilter.Text = filter.ToString(System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"));
        }

        /// <summary>
        /// Runs as the window closes, so a valid value is stored even if Continue was never
        /// pressed.
        /// </summary>
        private void DialogFilterClosing(object sender, EventArgs e)
        {
            double Percent;
            if (double.TryParse(tbFilter.Text, System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"), out Percent))
            {
                InterAction.SetFilter(Percent);
                InterAction.SetFilterSemaphore(true);
            }
            else percent_result = MessageBox.Show("Incorrect format for decimal value.\nTry again!", "Spectral Range Manager", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Closes the window only after a successful parse and store, so bad text keeps the dialog
        /// open for another try.
        /// </summary>
        private void Filter_Continue_Button_Click(object sender, EventArgs e)
        {
            double Percent;
            if (double.TryParse(tbFilter.Text, System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"), out Percent))
            {
                InterAction.SetFilter(Percent);
                InterAction.SetFilterSemaphore(true);
                this.Close();
            }
            else percent_result = MessageBox.Show("Incorrect format for decimal value.\nTry again!", "Spectral Range Manager", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

    }
}
