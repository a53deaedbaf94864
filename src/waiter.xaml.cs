using System.Windows;

namespace SRM_belvevo_V2
{
    /// <summary>
    /// Logique d'interaction pour waiter.xaml
    /// </summary>
    public partial class Waiter : Window
    {
        public Waiter()
        {
            InitializeComponent();
            tbWait.Text = InterAction.GetWaitText();
        }
    }
}
