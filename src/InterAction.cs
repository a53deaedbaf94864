namespace SRM_belvevo_V2
{
    /// <summary>
    /// Hand-off between the windows: the dialogs store what was typed and set a flag that
    /// MainWindow waits on; Help and About keep their open flags here; the long steps leave the
    /// text that the wait window shows.
    /// </summary>
    public static class InterAction
    {
        /// <summary>
        /// All values are static, so they outlive any window and hold the last value set until they
        /// are set again.
        /// </summary>
        private static double filter; //filter parameter in %
        /// <summary>
        /// Reading a flag never clears it, so whoever acts on one must set it back to false itself,
        /// or the next check sees it still raised.
        /// </summary>
        private static bool filterSemaphore;
        private static double laserBw; //diode laser tuning range in nm
        private static bool laserSemaphore;
        private static double nanostep; //interpolation step in nm
        private static bool nanostepSemaphore;
        private static bool helpSemaphore;
        private static bool aboutSemaphore;
        /// <summary>
        /// Starts empty, so a read before the first SetWaitText call does not return null.
        /// </summary>
        private static string waitText = string.Empty;

        public static double GetFilter()
        {
            return filter;
        }
        public static void SetFilter(double value)
        {
            // No range check is made here, so zero, negative or NaN values are stored as given.
            filter = value;
        }

        public static bool GetFilterSemaphore()
        {
            return filterSemaphore;
        }
        public static void SetFilterSemaphore(bool value)
        {
            filterSemaphore = value;
        }

        public static double GetLaserBw()
        {
            return laserBw;
        }
        public static void SetLaserBw(double value)
        {
            laserBw = value;
        }

        public static bool GetLaserSemaphore()
        {
            return laserSemaphore;
        }
        public static void SetLaserSemaphore(bool value)
        {
            laserSemaphore = value;
        }

        public static double GetNanostep()
        {
            return nanostep;
        }
        public static void SetNanostep(double value)
        {
            nanostep = value;
        }

        public static bool GetNanostepSemaphore()
        {
            return nanostepSemaphore;
        }
        public static void SetNanostepSemaphore(bool value)
        {
            nanostepSemaphore = value;
        }

        public static bool GetHelpSemaphore()
        {
            return helpSemaphore;
        }
        public static void SetHelpSemaphore(bool value)
        {
            helpSemaphore = value;
        }

        public static bool GetAboutSemaphore()
        {
            return aboutSemaphore;
        }
        public static void SetAboutSemaphore(bool value)
        {
            aboutSemaphore = value;
        }

        public static string GetWaitText()
        {
            return waitText;
        }
        public static void SetWaitText(string value)
        {
            waitText = value;
        }
    }
}
