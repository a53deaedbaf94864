using System.ComponentModel;

namespace SRM_belvevo_V2
{
    /// <summary>
    /// DataContext of the progress bar and its label: each change of Percentage or Announcement
    /// is announced, so both follow the steps.
    /// </summary>
    public class Announcer : INotifyPropertyChanged
    {
        private int percentage;
        private string announcement = string.Empty;

        public event PropertyChangedEventHandler? PropertyChanged;

        public int Percentage
        {
            get { return percentage; }
            set
            {
                percentage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Percentage)));
            }
        }

        public string Announcement
        {
            get { return announcement; }
            set
            {
                announcement = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Announcement)));
            }
        }
    }
}
