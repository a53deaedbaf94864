/*
 * Runs a stepwise workflow on .sdt spectra from a spectra folder. Select converts wavenumber data
 * to nm, normalizes it and finds the common spectral range. Interpolate resamples every spectrum
 * onto one grid and integrates each pairwise difference. Tuning range turns the differences into
 * windowed Q-functions and searches a filter percentage, and Center or Manual thresholds and
 * multiplies these to locate a centre wavelength. The stages share state through the window's
 * fields and the static InterAction class, and each handler enables the next button, so they must
 * run in that order.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Globalization;
using System.Diagnostics;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace SRM_belvevo_V2
{

    public partial class MainWindow : Window
    {

        /// <summary>
        /// Bound as DataContext of both progress controls in the constructor; the stage handlers
        /// set Announcement and Percentage to 25, 50, 75 and 100 as each stage finishes.
        /// </summary>
        private Announcer announcer = new();

        //First selected spectra in ListBox:
        private List<string> selectedSpectra = [];

        //Basic data in a list:
        private readonly List<Spectrum> spectra = [];
        /// <summary>
        /// Set by SRM_application to the spectra folder under the working directory; every handler
        /// joins it with the file name cut from a list entry to get the full .sdt path.
        /// </summary>
        private string specpath = "";
        /// <summary>
        /// Hold each selected spectrum's smallest and largest x. The largest minimum and the
        /// smallest maximum bound the common range, and INT_Button_Click reads them again so each
        /// new step size snaps from the measured limits rather than from an already snapped range.
        /// </summary>
        private readonly List<double> minxs = [];
        private readonly List<double> maxxs = [];

        //Paths:
        private string currdir = "";
        /// <summary>
        /// Folder holding the session log SRM.prj; SRM_application creates it when it is missing.
        /// </summary>
        private string projpath = "";

        //Integratet spectra:
        private readonly List<string> spectraDifferences = [];
        /// <summary>
        /// Display labels "rank) name - name" in the same order as spectraDifferences and
        /// differences, so Laser_Button_Click can parse the rank and read differences[rank - 1].
        /// </summary>
        private readonly List<string> txtDifferences = [];
        /// <summary>
        /// Point-by-point sum of all interpolated spectra on the common grid; index i lies at
        /// common_lower_x + i * step, which every plot routine assumes.
        /// </summary>
        private double[]? sumspectrum = [];

        //Differences:
        private readonly List<Difference> differences = [];

        //Q-functions:
        private readonly List<QFunction> qfunctions = [];

        //Program variables:
        private int selected;
        /// <summary>
        /// Lower end of the common range: first the largest measured minimum, then the snapped grid
        /// start set in INT_Button_Click. Every grid wavelength is computed as this value plus an
        /// index times the step.
        /// </summary>
        private double common_lower_x; //Common spectral range.
        private double common_upper_x;

        //Variables to reduce the spectral range according to diode laser tuning range:
        private int index_reduced_lower;
        /// <summary>
        /// index_reduced_lower is u, half the tuning range rounded up to whole grid steps.
        /// Q-functions start u grid points in and Pint_y starts 2u points in, which is why
        /// wavelengths of Pint_y indices add 2 * u.
        /// </summary>
        private int index_reduced_upper;

        //Viewpoint on the screen:
        private string viewpoint = "N";

        //Some pulse variables after integration:
        private double[]? Pint_y = [];
        /// <summary>
        /// Index into Pint_y where the running sum first reaches half the total; adding 2 *
        /// index_reduced_lower gives the grid index.
        /// </summary>
        private int center_index;
        /// <summary>
        /// Zoom window ends in Pint_y index space: center_index minus and plus half the tuning
        /// range in whole steps.
        /// </summary>
        private int left_index;
        private int right_index;
        private int arraysize;
        /// <summary>
        /// Set by integrate_P to the point-wise absolute product of all SmalQth functions; try_P
        /// builds its own local product and leaves this field unchanged.
        /// </summary>
        private double[] product = [];
        /// <summary>
        /// Filter percentage handed to try_P through InterAction; Laser_Button_Click lowers it from
        /// 100 to find the largest value that still gives a nonzero product.
        /// </summary>
        private double filterpercent = 100; //maximum filter percentage

        /// <summary>
        /// Set after a completed automatic search; later Center clicks then only redraw through
        /// autocenter without searching again.
        /// </summary>
        private bool recenter;
        /// <summary>
        /// True until Select is clicked; while true, list selection changes only toggle the Select
        /// button.
        /// </summary>
        private bool firstrun = true;
        /// <summary>
        /// Centre wavelength in nm from the last center or autocenter run; redraws in view "A"
        /// place the red line with it.
        /// </summary>
        private double centerwave;

        /// <summary>
        /// Binds the progress text and bar to announcer, then runs SRM_application, which needs the
        /// initialized controls to write monitor messages and fill the spectra list.
        /// </summary>
        public MainWindow()
        {

            InitializeComponent();

            ProgressBarText.DataContext = announcer;

            pbStatus.DataContext = announcer;

            // Must follow InitializeComponent, because it writes to txtMonitor, txtInstructions
            // and txtSpectra.
            SRM_application();

        }

        /// <summary>
        /// Allows every bound command at all times.
        /// </summary>
        private void CommonCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        //Simulate working:
        private void Simulate_Button_Click(object sender, RoutedEventArgs e)
        {
            // The returned task is discarded, so the click handler returns at once and the window
            // keeps responding while the simulation runs.
            _ = StartProcess();
        }

        /// <summary>
        /// Progress&lt;int&gt; is created on the UI thread and posts its callback there, so the bar
        /// and text can be updated from DoWork's pool thread; the text shown is whatever DoWork
        /// last stored in InterAction.
        /// </summary>
        protected async Task StartProcess()
        {
           var progress = new Progress<int>(percent =>
           {
               pbStatus.Value = percent;

               var text = InterAction.GetWaitText();
               ProgressBarText.Text = text;

           });

           // Task.Run moves the blocking loop off the UI thread; awaiting it resumes StartProcess
           // once DoWork returns.
           await Task.Run(() => DoWork(progress));

        }

        /// <summary>
        /// Simulated job: reports 0, 5, ..., 100 with 250 ms pauses, 21 reports over about five
        /// seconds, then stores "Finished!" and reports 100 once more.
        /// </summary>
        public void DoWork(IProgress<int> progress)
        {

            //This method will be called from the thread pool.

            //While the method is running the researves Main thread to do other work.

            for (var i = 0; i <= 100; i += 5)
            {

                Thread.Sleep(250);   //Simulation of working.

                 //Sending progrss result back to the main thread:
                 progress?.Report(i);

                 //Sending progress result back to InterAction (necessary for progress bar!) - surprisngly fast:
                 InterAction.SetWaitText(i.ToString() + " %");


            }

            Thread.Sleep(250);  //Simulation of working.

            // The text is stored before the final report, so the callback triggered by that report
            // reads "Finished!".
            InterAction.SetWaitText("Finished!");
            progress?.Report(100);

        }

        //Help:
        private void Help_Button_Click(object sender, RoutedEventArgs e)
        {

            // Opens Help only while the flag is false and sets it after showing, so further clicks
            // do nothing while the flag stays true.
            if (InterAction.GetHelpSemaphore() == false)
            {

                // As owner, the main window keeps the help window above it, and closing the main
                // window closes the help window too.
                Help help = new()
                {
                    Owner = this
                };
                help.Show();
                InterAction.SetHelpSemaphore(true);
            }
        }

        //About:
        private void About_Button_Click(object sender, RoutedEventArgs e)
        {

            // Same guard as Help, with a separate flag for the About window.
            if (InterAction.GetAboutSemaphore() == false)
            {

                About about = new()
                {
                    Owner = this
                };
                about.Show();
                InterAction.SetAboutSemaphore(true);
            }
        }

        //Common spectral range:
        private void SpectraSelection(object sender, SelectionChangedEventArgs args)
        {

            // Before the first Select, enables the Select button only when at least two spectra
            // are selected, since a common range needs two. Afterwards a selection change clears
            // the selection in the 'Selected spectra' list instead.
            if (firstrun == true)
            {
                if (txtSpectra.SelectedItems.Count < 2)
                {

                    CSR_Button.IsEnabled = false;
                }
                else
                {

                    CSR_Button.IsEnabled = true;
                }
            }
            else
            {
                //Unselect everything:
                txtSelected.UnselectAll();
            }
        }

        /// <summary>
        /// Select stage: records the chosen entries, rewrites files stored in 1/cm to nm,
        /// normalizes files whose y unit is not 1, loads the data, then reports the common range
        /// and each spectrum's average resolution. Both rewrites change the .sdt files on disk, so
        /// a later run finds them already in nm and normalized. A missing or invalid unit stops the
        /// stage with a message.
        /// </summary>
        private void CSR_Button_Click(object sender, RoutedEventArgs e)
        {

            // Set first, so later clicks in the list stop toggling the button even when this stage
            // stops early.
            firstrun = false;

            InterAction.SetWaitText(" Generating dynamic objects ... ");
            // Modeless wait window; each early return below closes it and resets the cursor.
            Waiter waiter = new();
            waiter.Show();
            Mouse.OverrideCursor = Cursors.Wait;

            //Toggle button state:
            INT_Button.IsEnabled = false;

            // Rebuilt from the current selection; selected counts the spectra and later drives the
            // pair enumeration in INT_Button_Click.
            selectedSpectra.Clear();
            WriteLog("Selected spectra:");
            selected = 0;
            foreach (string item in txtSpectra.SelectedItems)
            {
                selected++;

                //Spectra were all scanned from file as .sdt

                //Selected spectra has to be stored (selectedspectra):
                WriteLog(item);
                selectedSpectra.Add(item);

                //Monitoring on screen:
                MonitorMessage(item);
            }


            //Wavenumbers of old spectra were not suitable for dual channnel spectra.
            //Here the section "@xunit" "1/cm" is converted to "nm":

            int position;
            string realname;
            string fullpath;
            string[] x;
            int newlen;
            List<string> datastrings;

            foreach (string file in selectedSpectra)
            {
                // Entries are the 40-character substance field, " (", the file name and ")" as
                // built in SRM_application, so the name starts at 42 and is length - 43 long. An
                // entry for a.sdt has 48 characters and gives Substring(42, 5) = "a.sdt".
                position = file.Length - 43;
                realname = file.Substring(42, position);
                fullpath = specpath + "\\" + realname;
                // ReadSDTSection returns the lines after "@xunit:" up to the next "@end"; only the
                // first of them, the unit itself, is used.
                x = ReadSDTSection("@xunit:", fullpath);
                // Empty when the keyword is absent or is directly followed by "@end" or the end of
                // the file.
                if (x.Length == 0)
                {
                    _ = MessageBox.Show("Keyword '@xunit:' entry missing in " + fullpath, "Spectral Range Manager",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                    Instruction("Keyword '@xunit:' entry missing!\nClose application and fix .sdt - file:\n '" + fullpath
                        + "'\nThen restart application.");
                    // Error exits restore the cursor and close the wait window; Interpolate stays
                    // disabled from the start of this handler.
                    Mouse.OverrideCursor = null;
                    waiter.Close();
                    return;
                }
                // Wavenumbers become wavelengths by nm = 10^7 / wavenumber, rounded to 6 decimals:
                // 20000 1/cm gives 500 nm.
                if (x[0] == "1/cm")
                {
                    MonitorMessage("Wavenumbers of data table " + realname + " were converted to wavelengths.");
                    int i = 0;
                    datastrings = [];
                    // Reads the whole file into datastrings, counting i lines, so it can be edited
                    // in memory and written back.
                    using (StreamReader sr = new(fullpath))
                    {
                        while (sr.Peek() >= 0)
                        {
                            Trace.WriteLine(i);
                            datastrings.Add(sr.ReadLine());
                            i++;
                        }
                        // Replaces the value line after the first "@xunit:" with "nm", which marks
                        // the file as converted for later runs.
                        int a = 0;
                        for (; a <= i - 1; a++)
                            if (datastrings[a] == "@xunit:")
                            {
                                // Steps from the keyword to its value line before replacing it.
                                a++;
                                datastrings[a] = "nm";
                                break;
                            }
                        sr.Close();

                        for (a = 0; a <= i - 1; a++)
                            if (datastrings[a] == "@data:")
                            {
                                // a now points at the first data line below "@data:".
                                a++;
                                break;
                            }
                        // Rewrites each data line up to "@end" as the converted x, one space and
                        // the unchanged second field; Split() with no argument splits on
                        // whitespace.
                        while (a <= i - 1)
                        {
                            if (datastrings[a] == "@end")
                            {
                                break;
                            }
                            string[] xy = datastrings[a].Split();
                            // Parsed with the invariant culture, so the file must use a decimal
                            // point.
                            double xvalue = double.Parse(xy[0], CultureInfo.InvariantCulture);
                            double exchanged = Math.Round(10000000.0 / xvalue, 6);
                            string x_ = exchanged.ToString(CultureInfo.InvariantCulture);
                            datastrings[a] = x_ + " " + xy[1];
                            a++;
                        }
                        //Reverse direction:
                        int k = 0;
                        // Because 1/x reverses the order, the data block is reversed in place, so
                        // data stored with ascending wavenumbers ends up with ascending
                        // wavelengths; k ends on the first data line and j on the last one before
                        // "@end".
                        int j = 0;
                        for (; k <= i - 1; k++)
                            if (datastrings[k] == "@data:")
                            {
                                k++;
                                break;
                            }
                        j = k;
                        for (; j <= i - 1; j++)
                            if (datastrings[j] == "@end")
                            {
                                j--;
                                break;
                            }
                        MonitorMessage("Amount of data pairs: " + (j - k + 1).ToString());
                        for (newlen = (j - k) / 2; newlen >= 0; newlen--)
                        {
                            string temp = datastrings[j];
                            datastrings[j] = datastrings[k];
                            datastrings[k] = temp;
                            k++;
                            j--;
                        }
                        using StreamWriter sw = new(fullpath);
                        {
                            // Overwrites the original .sdt file with all i edited lines.
                            for (k = 0; k <= i - 1; k++)
                                sw.WriteLine(datastrings[k]);
                        }
                    }
                }
                else if (x[0] == "nm")
                {

                    //Nothing to do, everything is O.K:
                }
                else
                {
                    // Any unit other than "1/cm" and "nm" stops the stage.
                    _ = MessageBox.Show("Keyword '@xunit:' entry invalid in " + fullpath, "Spectral Range Manager",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                    Instruction("Keyword '@xunit' entry invalid!\nClose application and fix .sdt - file:\n '" + fullpath
                        + "'\nThen restart application.");
                    Mouse.OverrideCursor = null;
                    waiter.Close();
                    return;
                }
            }

            // Second pass over the same files, after any unit conversion has been written.
            foreach (string file in selectedSpectra)
            {
                position = file.Length - 43;
                realname = file.Substring(42, position);
                fullpath = specpath + "\\" + realname;
                string[] y = ReadSDTSection("@yunit:", fullpath);
                if (y.Length == 0)
                {
                    _ = MessageBox.Show("Keyword '@yunit:' entry missing in " + fullpath, "Spectral Range Manager",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                    Instruction("Keyword '@yunit:' entry missing!\nClose application and fix .sdt - file:\n '" + fullpath
                        + "'\nThen restart application.");
                    Mouse.OverrideCursor = null;
                    waiter.Close();
                    return;
                }
                // Divides every y by the file's largest y, rounded to 4 decimals: with a largest
                // value of 250, a value of 125 becomes 0.5.
                if (y[0] != "1")
                {
                    // Normalize to 1:
                    MonitorMessage("Data table " + realname + " will be normalized.");

                    int i = 0;
                    datastrings = [];
                    using (StreamReader sr = new(fullpath))
                    {
                        while (sr.Peek() >= 0)
                        {
                            Trace.WriteLine(i);
                            datastrings.Add(sr.ReadLine());
                            i++;
                        }
                        sr.Close();
                        int a = 0;
                        // Read yvalues in loop to find maximum:
                        for (; a <= i - 1; a++)
                            if (datastrings[a] == "@data:")
                            {
                                a++;

                                break;
                            }
                        // Collects the y values of the data block only to find their maximum.
                        double[] yvalues = [];
                        while (a <= i - 1)
                        {
                            if (datastrings[a] == "@end")
                            {
                                break;
                            }
                            string[] xy = datastrings[a].Split();

                            yvalues = new List<double>(yvalues)
                            {
                                double.Parse(xy[1], CultureInfo.InvariantCulture)
                            }.ToArray();

                            a++;
                        }
                        // With no data lines between "@data:" and "@end", Max throws
                        // InvalidOperationException.
                        double max_yvalue = yvalues.Max();
                        MonitorMessage("Data table was normalized to 1 / "
                            + max_yvalue.ToString(CultureInfo.CreateSpecificCulture("en-GB")));
                        // Read again yvalues in loop, to exchange y-values (x-values have to be saved):
                        for (a = 0; a <= i - 1; a++)
                            if (datastrings[a] == "@data:")
                            {
                                a++;
                                break;
                            }
                        while (a <= i - 1)
                        {
                            if (datastrings[a] == "@end")
                            {
                                break;
                            }
                            string[] xy = datastrings[a].Split();
                            // The x text is kept exactly as stored; only the second field is
                            // replaced.
                            double exchanged = Math.Round(double.Parse(xy[1], CultureInfo.InvariantCulture) / max_yvalue, 4);
                            string y_ = exchanged.ToString(CultureInfo.InvariantCulture);
                            datastrings[a] = xy[0] + " " + y_;
                            a++;
                        }

                        // Set yunit to 1
                        for (a = 0; a <= i - 1; a++)
                            if (datastrings[a] == "@yunit:")
                            {
                                // The value line after "@yunit:" becomes "1", so later runs skip
                                // this file.
                                a++;
                                datastrings[a] = "1";
                                break;
                            }
                        using StreamWriter sw = new(fullpath);
                        {
                            // Writes all i lines back over the file.
                            for (a = 0; a <= i - 1; a++)
                                sw.WriteLine(datastrings[a]);
                        }
                    }
                }
            }


            //Read each spectrum from disk into list:
            spectra.Clear();
            // zaehler becomes SpectrumId, equal to the spectrum's position in spectra; the pair
            // strings built in INT_Button_Click index spectra with it.
            int zaehler = 0;
            //Read each spectrum into list:
            foreach (string file in selectedSpectra)
            {
                position = file.Length - 43;
                realname = file.Substring(42, position);
                fullpath = specpath + "\\" + realname;


                // Each data line holds x and y separated by whitespace; the interpolation search
                // needs x in ascending order.
                string[] data = ReadSDTSection("@data:", fullpath);

                // Both arrays grow by one element per data line, so x and y stay paired by
                // position.
                double[] xpoints = System.Array.Empty<double>();
                double[] ypoints = System.Array.Empty<double>();
                foreach (string s in data)
                {
                    string[] temp = s.Split();

                    xpoints = new List<double>(xpoints)
                    {
                        double.Parse(temp[0], CultureInfo.InvariantCulture)
                    }.ToArray();
                    ypoints = new List<double>(ypoints)
                    {
                        double.Parse(temp[1], CultureInfo.InvariantCulture)
                    }.ToArray();
                }

                // Min and Max rather than the first and last entries, so the limits do not depend
                // on the stored order.
                double minx = xpoints.Min();
                double maxx = xpoints.Max();

                // Interpol_y starts empty and is filled by INT_Button_Click.
                spectra.Add(new()
                {

                    FileName = realname,
                    SpectrumId = zaehler,
                    SpectrumPath = fullpath,
                    Original_x = xpoints,
                    Original_y = ypoints,
                    Original_x_min = minx,
                    Original_x_max = maxx,
                    Interpol_y = Array.Empty<double>()
                });

                zaehler++;
            }


            // Rebuilt from the loaded spectra so the limits match this selection.
            minxs.Clear();
            maxxs.Clear();
            foreach (Spectrum spec in spectra)
            {

                minxs.Add(spec.GetMinx());
                maxxs.Add(spec.GetMaxx());
            }

            // The common range is the overlap of all spectra: ranges of 400–700 and 450–800 nm
            // give 450 to 700 nm.
            common_lower_x = minxs.Max();
            common_upper_x = maxxs.Min();

            //Test if common range exists:
            if (common_lower_x >= common_upper_x)
            {

                // No overlap, for example 400–500 and 600–700 nm, ends the stage; Interpolate
                // stays disabled and the instruction asks for a restart.
                MonitorError("No common spectral range for selected spectra.");

                switch (MessageBox.Show("No common spectral range\nfor selected spectra!",
                    "Spectral Range Manager", MessageBoxButton.OKCancel, MessageBoxImage.Error))
                {
                    case MessageBoxResult.OK:
                        Instruction("Please close application and restart with a new selection of spectra!");
                        
                        break;

                    case MessageBoxResult.Cancel:
                        Instruction("Please close application and restart with a new selection of spectra!");
                      
                        break;
                }

                Mouse.OverrideCursor = null;
                waiter.Close();
                return;
            }

            // en-GB formatting prints a decimal point whatever the machine's culture is.
            MonitorMessage("Common spectral range (CSR) according to .sdt-Files: "

                + common_lower_x.ToString(CultureInfo.CreateSpecificCulture("en-GB"))
                + " to "
                + common_upper_x.ToString(CultureInfo.CreateSpecificCulture("en-GB"))
                + " nm.");

            WriteLog("Common spectral range(CSR): "
                + common_lower_x.ToString(CultureInfo.CreateSpecificCulture("en-GB"))
                + " to "
                + common_upper_x.ToString(CultureInfo.CreateSpecificCulture("en-GB"))
                + " nm.");

            MonitorMessage("Average spectral resolutions:");
            foreach (Spectrum spec in spectra)
            {
                var str = spec.GetFileName();
                // Average step is span over intervals: 301 points across 400–700 nm give 1 nm, a
                // guide for the step asked for next.
                var res = (spec.GetMaxx() - spec.GetMinx()) / (spec.GetOriginal_x().Length - 1);
                MonitorMessage(str + ": " + Math.Round(res, 4).ToString(CultureInfo.CreateSpecificCulture("en-GB")) + " nm.");
            }

            //Toggle button state:
            CSR_Button.IsEnabled = false;
            // Only now can Interpolate run; Select has just been disabled.
            INT_Button.IsEnabled = true;

            announcer.Announcement = "Total progress: 25 %";
            announcer.Percentage = 25;

            Mouse.OverrideCursor = null;
            waiter.Close();

        }


        //Interpolation:
        private void INT_Button_Click(object sender, RoutedEventArgs e)
        {

            // Interpolate stage: asks for a step, snaps the common range to it, resamples every
            // spectrum with a fourth-order polynomial through five neighbouring points, sums them
            // and integrates every pairwise difference. The Interpolate button stays enabled, so
            // it can run again with another step, rebuilding all of these arrays.
            CSR_Button.Background = new SolidColorBrush(Colors.MistyRose);
            CSR_Button.IsEnabled = false;

            //Change spectral resolution:
            DialogResolution win = new();
            Instruction("Enter a wavelength-step-size in nm in the dialog box. The step-size should not be very much less than the lowest average \nspectral resolution-value of the selected spectra.\n" +
                "A list of the average spectral resolutions is displayed in the 'Monitoring:'-window below.");

            // Places the step dialog at the plot canvas's top-left corner on screen.
            var point = gCanvasPlot0.PointToScreen(new Point(0, 0));

            win.Top = point.Y;
            win.Left = point.X;

            // Modal, so the step and its flag are read from InterAction only after the dialog
            // closes.
            win.ShowDialog();


            while (InterAction.GetNanostepSemaphore() == false) { };
            InterAction.SetWaitText(" Interpolating ... ");
            Waiter waiter = new();
            Mouse.OverrideCursor = Cursors.Wait;
            waiter.Show();

            Instruction("Proceed by clicking the 'Interpolate' - button below the 'Available spectra'-list.");

            INT_Button.IsEnabled = true;
            // The step used for the whole grid; later stages read the same value from InterAction.
            double nanostep = InterAction.GetNanostep();

            MonitorMessage("Spectral Resolution for interpolation is set to " + nanostep.ToString(CultureInfo.CreateSpecificCulture("en-GB")) + " nm.");

            // Snaps both ends of the CSR found by 'Select' onto multiples of the step, so a new
            // step starts again from the measured limits. The lower end goes to the nearest
            // multiple. The upper end goes to the nearest multiple minus one step, so it never
            // lies above the measured upper limit. With step 0.5, 450.3 becomes 450.5 and 699.8
            // becomes 699.5.
            double gridsteps = Math.Round(minxs.Max() / nanostep);

            common_lower_x = gridsteps * nanostep;

            gridsteps = Math.Round(maxxs.Min() / nanostep);

            common_upper_x = (gridsteps - 1) * nanostep;

            MonitorMessage("Common spectral range (CSR) for interpolation: "
                + Math.Round(common_lower_x, 4).ToString(CultureInfo.CreateSpecificCulture("en-GB")) + " to "
                + Math.Round(common_upper_x, 4).ToString(CultureInfo.CreateSpecificCulture("en-GB")) + " nm.");

            arraysize = (int)((common_upper_x - common_lower_x) / nanostep + 1);

            firstrun = false;
            WriteLog("Chosen spectral resolution for interpolation: " + nanostep.ToString(CultureInfo.CreateSpecificCulture("en-GB")) + " nm");

            // Resolution change:
            txtSelected.Items.Clear();
            // Cleared so a repeated run does not add to the previous sum.
            sumspectrum = [];
            foreach (Spectrum spec in spectra)
            {
                // xlow walks the snapped grid from the lower to the upper end; m1 to m4 are Newton
                // divided differences of orders 1 to 4 over the original points j - 2 to j + 2.
                double xlow = common_lower_x; double xhigh = common_upper_x; double m1 = 0; double m2 = 0; double m3 = 0; double m4 = 0; double m = 0;
                double[] interpol_y = [];
                // Original data as loaded from the file.
                double[] xspecpoints = spec.GetOriginal_x();
                double[] yspecpoints = spec.GetOriginal_y();
                // Starts at an index the search cannot return, so the first grid point always
                // computes the coefficients.
                int position_ = xspecpoints.Length + 10;
                while (xlow <= xhigh)
                {
                    // Find specpoint for wavelength point:
                    int j = 0; while (xspecpoints[j] < xlow) { j++; }
                    // j is the first original point at or above xlow; clamping it to 2 .. Length -
                    // 3 keeps all five points inside the arrays, so near either end the same outer
                    // five points serve, and a spectrum needs at least five points.
                    if (j < 2) { j = 2; };
                    if (j > xspecpoints.Length - 3) { j = xspecpoints.Length - 3; };
                    // Neighbouring grid points often share the same j, so the coefficients are
                    // recomputed only when the five-point window moves.
                    if (position_ != j)
                    {

                        // Each order divides the difference of two lower-order values by the x
                        // distance they span; the primed values are the same orders shifted one
                        // point to the right.
                        m1 = (yspecpoints[j - 2] - yspecpoints[j - 1]) / (xspecpoints[j - 2] - xspecpoints[j - 1]);
                        var m1p = (yspecpoints[j - 1] - yspecpoints[j]) / (xspecpoints[j - 1] - xspecpoints[j]);
                        var m1pp = (yspecpoints[j] - yspecpoints[j + 1]) / (xspecpoints[j] - xspecpoints[j + 1]);
                        var m1ppp = (yspecpoints[j + 1] - yspecpoints[j + 2]) / (xspecpoints[j + 1] - xspecpoints[j + 2]);
                        m2 = (m1 - m1p) / (xspecpoints[j - 2] - xspecpoints[j]);
                        var m2p = (m1p - m1pp) / (xspecpoints[j - 1] - xspecpoints[j + 1]);
                        var m2pp = (m1pp - m1ppp) / (xspecpoints[j] - xspecpoints[j + 2]);
                        m3 = (m2 - m2p) / (xspecpoints[j - 2] - xspecpoints[j + 1]);
                        var m3p = (m2p - m2pp) / (xspecpoints[j - 1] - xspecpoints[j + 2]);
                        m4 = (m3 - m3p) / (xspecpoints[j - 2] - xspecpoints[j + 2]);
                        position_ = j;
                    }
                    double origin = yspecpoints[j - 2];
                    double dx1 = xlow - xspecpoints[j - 2];
                    double dx2 = xlow - xspecpoints[j - 1];
                    double dx3 = xlow - xspecpoints[j];
                    double dx4 = xlow - xspecpoints[j + 1];
                    // Newton form of the polynomial through the five points. For x = 0..4 and y =
                    // x², m1 = 1, m2 = 1 and m3 = m4 = 0, so at 2.5 the value is 0 + 2.5 + 2.5 ·
                    // 1.5 = 6.25.
                    m = origin + m1 * dx1 + m2 * dx1 * dx2 + m3 * dx1 * dx2 * dx3 + m4 * dx1 * dx2 * dx3 * dx4;
                    // Polynomial overshoot below zero is clipped to 0.
                    if (m < 0)
                    {
                        m = 0;
                    }
                    // One value per grid point, in grid order.
                    interpol_y = new List<double>(interpol_y) { m }.ToArray();
                    xlow = xlow + nanostep;
                }
                // Every spectrum runs the same xlow loop, so all interpolated arrays have the same
                // length and index i means the same wavelength in each.
                spec.SetInterpol_y(interpol_y);
                // The 'Selected spectra' list holds file names, which ShowSpectrum matches against
                // each spectrum's FileName.
                txtSelected.Items.Add(spec.GetFileName());

            }

            Instruction("The spectra can be displayed by selecting a spectrum from the 'Selected spectra:'-list." +
                "\nThe yellow line represents the original spectral data." +
                "The green line represents the interpolated data." +
                " \nThe sum-spectrum of all selected spectra can be displayed by clicking the 'Show sum'-button. " +
                "\nProceed by clicking the 'Tuning range'-button, or recourse with the 'Interpolate'-button, to refine the resolution.");

            // Zero-filled array sized from the first spectrum; all interpolated arrays share this
            // length.
            var y0 = spectra[0].GetInterpol_y();
            for (int i = 0; i < y0.Length; i++)
            {
                sumspectrum = new List<double>(sumspectrum) { 0 }.ToArray();
            }

            foreach (Spectrum spec in spectra)
            {
                double[] interpol_y = spec.GetInterpol_y();
                for (int i = 0; i < interpol_y.Length; i++)
                {
                    sumspectrum[i] = sumspectrum[i] + interpol_y[i];
                }
            }


            // Integration between all pulses:
            spectraDifferences.Clear();
            // Enumerates every unordered pair of spectrum indices once, lower index first: three
            // spectra give "0-1", "0-2" and "1-2", n(n - 1)/2 pairs in all.
            int z = 1;
            int w = 1;
            while (z < selected)
            {
                while (w < selected)
                {
                    w++;
                    // Pair strings use 0-based positions in spectra, which equal SpectrumId.
                    string dif = (z - 1).ToString() + "-" + (w - 1).ToString();
                    spectraDifferences.Add(dif);
                }
                w = 1 + z;
                z++;
            }


            // Special list for counting differences:
            int rank = 1;
            // The rank is 1-based and follows spectraDifferences, so label k) belongs to
            // differences[k - 1].
            txtDifferences.Clear();
            foreach (string s in spectraDifferences)
            {
                string[] splitted = s.Split("-");
                int before = int.Parse(splitted[0]);
                int after = int.Parse(splitted[1]);
                string beforename = spectra[before].GetFileName();
                string aftername = spectra[after].GetFileName();
                txtDifferences.Add(rank.ToString() + ") " + beforename + " - " + aftername);
                rank++;
            }

            // i1 becomes DifferenceId, equal to the position in differences; try_P uses that id as
            // a list index.
            int i1 = 0;
            differences.Clear();    // Initialize list differences.
            double diffvalue;//Points for draw-methode
            double difpoint;//Differenz values
            // For one pair: signed point differences before minus after, their absolute values,
            // and the integral of the absolute difference over the common range.
            foreach (string s in spectraDifferences)
            {
                double[] difs = [];
                double[] absdiffs = [];
                string[] splitted = s.Split("-");
                int before = int.Parse(splitted[0]);
                int after = int.Parse(splitted[1]);
                // Both arrays lie on the same grid, so point i of each is the same wavelength.
                double[] y_before = spectra[before].GetInterpol_y();
                double[] y_after = spectra[after].GetInterpol_y();
                double integral = 0;
                for (int i = 0; i < y_before.Length; i++)
                {
                    diffvalue = y_before[i] - y_after[i];
                    difpoint = Math.Abs(diffvalue);
                    // The signed values are stored for try_P; only the absolute values enter the
                    // integral.
                    difs = new List<double>(difs) { diffvalue }.ToArray();
                    absdiffs = new List<double>(absdiffs) { difpoint }.ToArray();
                }
                for (int i = 0; i < absdiffs.Length - 1; i++)
                {
                    // Each term equals (a[i] + a[i + 1]) / 2, the trapezoid rule; absolute
                    // differences 0, 2, 4 with step 0.5 give (1 + 3) · 0.5 = 2.
                    integral = integral + absdiffs[i] + (absdiffs[i + 1] - absdiffs[i]) / 2;//trapez
                }
                // The step comes from InterAction, the same value read into nanostep earlier.
                integral = integral * InterAction.GetNanostep();
                differences.Add(new()
                {

                    DifferenceId = i1,
                    WhatDifference = s,
                    Difference_y = difs,
                    Integral = integral
                });


                i1++;

            }

            //Toggle button state:
            Laser_Button.IsEnabled = true;

            // Sum spectrum on screen:
            ShowSumSpectrum();

            //Update progressbar:
            announcer.Announcement = "Total progress: 50 %";
            announcer.Percentage = 50;

            Mouse.OverrideCursor = null;
            waiter.Close();
        }

        /// <summary>
        /// Tuning-range stage: caps the entered range, converts half of it into u grid steps and
        /// turns each pairwise difference into a Q-function, the trapezoid integral of its absolute
        /// value over 2u steps centred on each grid point of the reduced range. It then searches
        /// the largest filter percentage for which try_P succeeds and enables Center. qfunctions is
        /// not cleared here, and the button is disabled after a run.
        /// </summary>
        private void Laser_Button_Click(object sender, EventArgs e)
        {

            //Toggle button state:
            INT_Button.IsEnabled = false;

            // Laser tuning range.
            Instruction("Enter a laser tuning range in nanometers!");
            DialogLaser win = new();

            // Places the dialog at the top-left corner of the available spectra list.
            var point = txtSpectra.PointToScreen(new Point(0, 0));

            win.Top = point.Y;
            win.Left = point.X;

            // Modal; the range and its flag come from InterAction after it closes.
            win.ShowDialog();


            // Closed without a valid tuning range: nothing to calculate, the button stays enabled.
            if (InterAction.GetLaserSemaphore() == false)
            {
                return;
            }

            InterAction.SetWaitText(" Calculating Q-functions ... ");
            Waiter waiter = new();
            Mouse.OverrideCursor = Cursors.Wait;
            waiter.Show();

            double laserbw = InterAction.GetLaserBw();
            // The range is capped at the common width / 2.5: for 450.5–699.5 nm the cap is 99.6
            // nm. The capped value is written back because integrate_P and the zoom read it from
            // InterAction.
            double lasermax = common_upper_x - common_lower_x;

            //"LaserBw-byte" can't be larger than common_upper_x-common_lower_x"
            if (laserbw >= lasermax / 2.5)
            {
                laserbw = lasermax / 2.5;
                InterAction.SetLaserBw(laserbw);
                MonitorMessage("Diode laser tuning range was reduced to the maximum possible value according to CSR.");
            }

            // Same step as the grid built by INT_Button_Click.
            double nanostep = InterAction.GetNanostep();

            //Prepare a list with one index to one wavelength (for later plotting).
            double[] y0 = spectra[0].GetInterpol_y();

            // Calculation of reduced common spectral range (CSR):
            string result = (Math.Round(laserbw, 2)).ToString(CultureInfo.CreateSpecificCulture("en-GB"));
            MonitorMessage("'Diode laser tuning range': " + result + " nm");
            WriteLog("Chosen diode laser tuning range: " + result + " nm");
            // u is halfsteps rounded up to a whole number: 10 nm at 0.5 nm gives 10, while 10.3 nm
            // gives 10.3 and then 11; the extra check also lifts 2.5, which Math.Round sends to 2,
            // up to 3.
            double halfsteps = laserbw / (2 * nanostep);
            double uvalue = Math.Round(halfsteps);
            double uindextest = halfsteps - uvalue;
            if (uindextest > 0) { uvalue = uvalue + 1; }
            // Stored as the index offset that try_P, integrate_P and the plots use.
            index_reduced_lower = System.Convert.ToInt32(uvalue);
            // xlow and xhigh are only reported; they lie u steps in from each end of the common
            // range.
            double xlow = uvalue * nanostep + common_lower_x;
            // Grid indices u .. Length - u - 1 keep every window of ±u steps inside the
            // interpolated arrays.
            index_reduced_upper = y0.Length - index_reduced_lower;
            double xhigh = common_upper_x - uvalue * nanostep;
            var xlm1 = Math.Round(xlow, 4).ToString(CultureInfo.CreateSpecificCulture("en-GB"));
            var xup1 = Math.Round(xhigh, 4).ToString(CultureInfo.CreateSpecificCulture("en-GB"));
            MonitorMessage("Reduced common spectral range (RCSR) according to laser tuning range: " + xlm1 + " to " + xup1 + " nm.");
            WriteLog("Reduced common spectral range (RCSR) according to laser tuning range: " + xlm1 + " to " + xup1 + " nm.");

            // Integration within laser tuning range:
            int k = 0;
            foreach (string s in txtDifferences)
            {
                // The rank is the number before ")" in a txtDifferences label.
                int rank = int.Parse(s.Split(")")[0]);
                // Signed differences; the Q-function integrates their absolute value.
                double[] q = differences[rank - 1].GetDifference_y();
                double[] q_laser = [];
                // One value per grid index j of the reduced range, with 2u trapezoids from j - u
                // to j + u. With 499 grid points and u = 10, j runs from 10 to 488, giving 479
                // values whose index 0 is grid index u.
                for (int j = index_reduced_lower; j < index_reduced_upper; j++)
                {
                    double integral = 0;
                    for (int i = (int)(j - uvalue); i < (int)(j + uvalue); i++)
                    {
                        integral = integral + Math.Abs(q[i]) + ((Math.Abs(q[i + 1]) - Math.Abs(q[i])) / 2);
                    }
                    // Multiplying the summed mean heights by the step turns them into an area.
                    integral = integral * nanostep;
                    q_laser = new List<double>(q_laser) { integral }.ToArray();
                }
                //Storing qfunction data in list:
                qfunctions.Add(new()
                {

                    QFunctionId = k,
                    WhatQFunction = s,
                    QFunction_y = q_laser
                });
                k++;
            }

            //Toggle button state:
            Laser_Button.IsEnabled = false;

            //*********************************************
            // shaping and integration of noisy data  

            //Reduction in laser tuning range:
            //Calculate threshold-function for each qt-function:
            //Calculate sum-function from q-threshold-functions:
            //Create list with values = 1 zur Akkumulation:
            //Multiply values of sum-function with values of small q-th - function:
            //Integration of products within laser tuning range: 
            //*********************************************

            Instruction("In most cases, a center wavelength can be calculated with an iterative process by clicking the 'Center'-button." +
                "\nIf the process fails, alternatively, a manual approach may be performed by clicking the 'Manual'-button.");

            // Three passes locate the highest filter percentage at which try_P returns "ok":
            // downward in 10 % steps, back up one step, then 1 % steps, back up, then 0.1 % steps.
            // If 37.4 % and below succeed, the passes stop at 30, 37 and about 37.4. The value is
            // kept in InterAction as the maximum for the manual and automatic runs.
            filterpercent = 100;
            InterAction.SetFilter(100);

            while (filterpercent > 0)
            {
                if (try_P() == "ok") { break; };
                filterpercent = filterpercent - 10;
                InterAction.SetFilter(filterpercent);
            }
            // Back to the last failing value, which the finer pass tests first.
            filterpercent = filterpercent + 10;
            InterAction.SetFilter(filterpercent);
            while (filterpercent > 0)
            {
                if (try_P() == "ok") { break; };
                filterpercent = filterpercent - 1;
                InterAction.SetFilter(filterpercent);
            }
            filterpercent = filterpercent + 1;
            InterAction.SetFilter(filterpercent);
            while (filterpercent > 0)
            {

                if (try_P() == "ok") { break; };
                filterpercent = filterpercent - 0.1;
                InterAction.SetFilter(filterpercent);
            }


            //Toggle button state:
            Auto_Button.IsEnabled = true;

            //Update progressbar:
            announcer.Announcement = "Total progress: 75 %";
            announcer.Percentage = 75;

            Mouse.OverrideCursor = null;
            waiter.Close();
        }


        /// <summary>
        /// Manual stage: the instruction asks for a filter percentage up to the one found; if try_P
        /// succeeds with the entered value, center() computes and draws the centre.
        /// </summary>
        private void Filter_Button_Click(object sender, EventArgs e)
        {

            Instruction("The given filter parameter is the maximum valid value. It can be used or lowered.\nEnter a parameter 'p' in %!");
            WriteLog("Manual filtering...");
            DialogFilter win = new();

            // Places the dialog at the top-left corner of the available spectra list.
            var point = txtSpectra.PointToScreen(new Point(0, 0));

            win.Top = point.Y;
            win.Left = point.X;

            win.ShowDialog();

            //Toggle button state:
            Filter_Button.IsEnabled = true;

            // Closed without a valid filter parameter: nothing to calculate.
            if (InterAction.GetFilterSemaphore() == false)
            {
                return;
            }
            // Read only for the log; try_P reads the filter from InterAction itself.
            double percentage = InterAction.GetFilter();

            percentage = Math.Round(percentage, 4);
            WriteLog("Filter parameter: " + percentage.ToString(CultureInfo.CreateSpecificCulture("en-GB")) + "%");


            // "numb" means a thresholded Q-function, or the product of all of them, is zero
            // everywhere, so no centre can be computed at this percentage.
            if (try_P() == "numb")
            {
                MessageBox.Show(" No result.\nDecrease filter parameter!", "Spectral Range Manager", MessageBoxButton.OKCancel,
                      MessageBoxImage.Error);
                return;
            }

            // center() runs integrate_P with the threshold arrays this try_P call has just stored.
            center();

        }

        /// <summary>
        /// Integrates the product for the current filter, takes the median index of Pint_y and
        /// draws the sum spectrum with the Pint_y curve. It needs a successful try_P at the same
        /// filter, whose stored arrays integrate_P reads.
        /// </summary>
        private void center()
        {

            //Integrate data within laser tuning range and display in canvas:
            integrate_P();

            //Center wavelength of integrated data:
            double totals = 0;
            for (int i = 0; i < Pint_y.Length; i++)
            {
                totals = totals + Pint_y[i];
            }

            // The median is the first index where the running sum reaches half the total: for 1,
            // 2, 3, 2, 1 the total is 9, and the running sums 1, 3, 6 stop at j = 2.
            double sums = 0;
            int j = 0;
            for (; j < Pint_y.Length; j++)
            {
                sums = sums + Pint_y[j];
                if (sums >= totals / 2)
                {
                    break;
                }
            }
            double stepnano = InterAction.GetNanostep();

            // Pint_y index j sits 2u grid points beyond it: with 450.5 nm, step 0.5, u = 10 and j
            // = 100, the centre is 450.5 + 120 · 0.5 = 510.5 nm.
            centerwave = common_lower_x + (j + 2 * index_reduced_lower) * stepnano;

            var centerpulsewave = Math.Round(centerwave, 4);

            // Zoom_Button_Click builds its window around this Pint_y index.
            center_index = j;

            //Unselect in listbox to avoid overwriting:
            txtSelected.UnselectAll();

            //Show sum-spectrum:
            ShowSumSpectrum();

            // Draws the Pint_y curve on top of the sum spectrum.
            ShowCenter();

            // "C" makes later redraws of the sum or of a single spectrum add the Pint_y curve
            // again.
            viewpoint = "C";

            // Zoom needs center_index, which is now set.
            Zoom_Button.IsEnabled = true;


            Instruction("Center wavelength = " + centerpulsewave.ToString(CultureInfo.CreateSpecificCulture("en-GB")) +
                " nm\nProceed by clicking the 'Zoom'-button or change the filter parameter by clicking the 'Manual'-button.");

            WriteLog("Center wavelength = " + (centerpulsewave.ToString(CultureInfo.CreateSpecificCulture("en-GB"))) + " nm.");


        }

        /// <summary>
        /// Same median calculation as center(), but marks the result with a red line only, shows it
        /// in large text and completes the progress bar; viewpoint "A" makes redraws repeat the
        /// line.
        /// </summary>
        private void autocenter()
        {


            //Integrate data within laser tuning range and display in canvas:
            integrate_P();

            //Center wavelength of integrated data:
            double totals = 0;
            for (int i = 0; i < Pint_y.Length; i++)
            {
                totals = totals + Pint_y[i];
            }

            double sums = 0;
            int j = 0;
            for (; j < Pint_y.Length; j++)
            {
                sums = sums + Pint_y[j];
                if (sums >= totals / 2)
                {
                    break;
                }
            }
            double stepnano = InterAction.GetNanostep();

            centerwave = common_lower_x + (j + 2 * index_reduced_lower) * stepnano;

            var centerpulsewave = Math.Round(centerwave, 4);

            center_index = j;

            //Unselect in listbox to avoid overwriting:
            txtSelected.UnselectAll();

            //Show sum-spectrum:
            ShowSumSpectrum();
            ShowCenterLine(centerwave);

            viewpoint = "A";

            Zoom_Button.IsEnabled = true;

            FatInstruction("Center wavelength = " + centerpulsewave.ToString(CultureInfo.CreateSpecificCulture("en-GB")) + " nm");

            WriteLog("Center wavelength = " + (centerpulsewave.ToString(CultureInfo.CreateSpecificCulture("en-GB"))) + " nm.");

            //Update progressbar:
            announcer.Announcement = "Total progress: 100 %";
            announcer.Percentage = 100;

        }



        /// <summary>
        /// Multiplies the absolute SmalQth functions of all Q-functions point by point, then
        /// integrates the product over the tuning range the way Laser_Button_Click integrated the
        /// differences, filling Pint_y. It uses the SmalQth arrays from the last try_P, so both
        /// must run with the same filter.
        /// </summary>
        private void integrate_P()
        {

            // The product starts as ones with the length of the first SmalQth array; every SmalQth
            // array has the Q-function length.
            product = [];
            double[] Qth = qfunctions[0].GetSmalQthFunction();
            double marker = 1;
            for (int i = 0; i < Qth.Length; i++)
            {
                product = new List<double>(product) { marker }.ToArray();
            }

            foreach (QFunction q in qfunctions)
            {

                Qth = q.GetSmalQthFunction();
                for (int i = 0; i < Qth.Length; i++)
                {
                    // Abs keeps the product non-negative although the SmalQth values are signed.
                    product[i] = Math.Abs(product[i] * Qth[i]);
                }
            }

            //Integration over laser tuning range:
            double laserbw = InterAction.GetLaserBw();
            double nanostep = InterAction.GetNanostep();
            double halfsteps = laserbw / (2 * nanostep);
            double uvalue = Math.Round(halfsteps);
            double uindextest = halfsteps - uvalue;
            // Reset to the product length minus u, so j runs from u to product length - u - 1 and
            // Pint_y gets product length - 2u values: 479 product values with u = 10 give 459.
            index_reduced_upper = product.Length - index_reduced_lower;
            // u is rounded up exactly as in Laser_Button_Click, from the same range and step.
            if (uindextest > 0) { uvalue = uvalue + 1; }
            Pint_y = [];
            for (int j = index_reduced_lower; j < index_reduced_upper; j++)
            {
                double integral = 0;
                for (int i = (int)(j - uvalue); i < (int)(j + uvalue); i++)
                {
                    // Same trapezoid step as the difference integrals.
                    integral = integral + product[i] + ((product[i + 1] - product[i]) / 2);
                }
                integral = integral * nanostep;
                Pint_y = new List<double>(Pint_y) { integral }.ToArray();
            }

        }

        /// <summary>
        /// The first click runs the automatic search and, unless it fails, sets recenter; later
        /// clicks only redraw the result with autocenter().
        /// </summary>
        private void Auto_Button_Click(object sender, EventArgs e)
        {

            if (recenter == false)
            {

                InterAction.SetWaitText(" Iterating ... ");
                Waiter waiter = new();
                Mouse.OverrideCursor = Cursors.Wait;
                waiter.Show();

                WriteLog("Automatic iteration.");

                // Starts at the filter left in InterAction, the maximum found by the tuning stage
                // unless the manual dialog changed it.
                double perc = InterAction.GetFilter();
                double base_perc = perc;
                double perc_rounded = Math.Round(perc, 4);

                MonitorMessage("Maximum filter parameter: " + perc_rounded.ToString(CultureInfo.CreateSpecificCulture("en-GB"))
                    + "%");

                WriteLog("Start parameter: " + perc_rounded.ToString(CultureInfo.CreateSpecificCulture("en-GB")) + "%");

                // Coarse pass: lowers the filter by 1 % until the integrated product has a single
                // highest value; a failing try_P ends the search with center() at the current
                // filter and enables manual filtering.
                while (perc > 1)
                {
                    if (try_P() == "ok")
                    {
                        integrate_P();
                        if (howmanymax() <= 1) break;
                        perc = perc - 1;
                        InterAction.SetFilter(perc);
                    }
                    else
                    //Auto-Iteration fehlgeschlagen, manuelle Iteration bei "Center"-Markierung angezeigt"
                    {
                        _ = MessageBox.Show("Iterative process failed!\nThe calculated center wavelength is questionable.", "Spectral Range Manager", MessageBoxButton.OK, MessageBoxImage.Error);
                        Filter_Button.IsEnabled = true;
                        center();
                        Mouse.OverrideCursor = null;
                        waiter.Close();
                        return;
                    }
                }

                // With a single peak, steps back up one percent, never above the starting maximum,
                // so the 0.1 % pass searches between the last two values. A start at or below 1 %
                // skips the 1 % pass, so Pint_y may still be empty and perc stays the maximum.
                if (Pint_y.Length > 0 && howmanymax() == 1)
                {
                    perc = perc + 1;
                    if (perc >= base_perc)
                    {
                        perc = base_perc;
                    }
                }
                InterAction.SetFilter(perc);
                //Second order iteration:
                while (perc >= 0)
                {
                    // Fine pass in 0.1 % steps from that value, ending on the same single-maximum
                    // test.
                    if (try_P() == "ok")
                    {
                        integrate_P();
                        if (howmanymax() <= 1) break;
                        perc = perc - 0.1;
                        InterAction.SetFilter(perc);
                    }
                    else
                    //Auto-Iteration fehlgeschlagen, manuelle Iteration bei "Center"-Markierung angezeigt"
                    {
                        _ = MessageBox.Show("Iterative process failed!\nThe calculated center wavelength is questionable.", "Spectral Range Manager", MessageBoxButton.OK, MessageBoxImage.Error);
                        Filter_Button.IsEnabled = true;
                        center();
                        Mouse.OverrideCursor = null;
                        waiter.Close();
                        return;
                    }
                }

                // Recomputes Pint_y at the final filter before autocenter works with it.
                integrate_P();

                autocenter();


                double auto_rounded = Math.Round(perc, 4);

                MonitorMessage("Filter parameter after iteration: " + auto_rounded.ToString(CultureInfo.CreateSpecificCulture("en-GB")) + "%");

                WriteLog("End parameter: " + auto_rounded.ToString(CultureInfo.CreateSpecificCulture("en-GB")) + "%");

                // From now on, clicks only redraw through autocenter.
                recenter = true;

                Mouse.OverrideCursor = null;
                waiter.Close();
            }
            else if (recenter == true)
            {
                autocenter();
            }
        }

        /// <summary>
        /// Counts the entries of Pint_y equal to its maximum: 1, 3, 3, 2 gives 2, and the automatic
        /// search stops once the count is 1. Pint_y must not be empty, because Max then throws
        /// InvalidOperationException.
        /// </summary>
        private int howmanymax()
        {
            //To find iterational endpoint:
            int x = 0;
            int sizearr = Pint_y.Length;
            var maxp_y = Pint_y.Max();
            for (int i = 0; i < sizearr; i++)
            {
                if (Pint_y[i] == maxp_y)
                {
                    x++;
                }

            }

            return x;

        }

        /// <summary>
        /// Zoom view: a window of half the tuning range on each side of center_index. lasercount
        /// uses integer division, so 10 nm at 0.5 nm gives 20 / 2 = 10.
        /// </summary>
        private void Zoom_Button_Click(object sender, EventArgs e)
        {

            viewpoint = "Z";

            double laserbw = InterAction.GetLaserBw();
            double nanostep = InterAction.GetNanostep();
            int lasercount = (int)(laserbw / nanostep) / 2;//half of laser-tuning-range
            left_index = center_index - lasercount;
            right_index = center_index + lasercount;

            // The grid wavelength of a Pint_y index is lower end + (index + 2u) · step.
            var lower = Math.Round(common_lower_x + (left_index + 2 * index_reduced_lower) * nanostep, 4);
            var center = Math.Round(common_lower_x + (center_index + 2 * index_reduced_lower) * nanostep, 4);
            var upper = Math.Round(common_lower_x + (right_index + 2 * index_reduced_lower) * nanostep, 4);

            Instruction("Center: " + center.ToString(CultureInfo.CreateSpecificCulture("en-GB")) + " nm." +
                "\nSpan: " + lower.ToString(CultureInfo.CreateSpecificCulture("en-GB")) + " - " + upper.ToString(CultureInfo.CreateSpecificCulture("en-GB")) +
                " nm." + "\nShow zoomed spectra by selecting a spectrum fom the 'Selected spectra'-list.");
            txtSelected.UnselectAll();
            // With the selection cleared, ShowZoomSpectrum draws only the sum spectrum and the
            // centre line.
            ShowZoomSpectrum();
            // Disabled after drawing; the next center or autocenter run enables it again.
            Zoom_Button.IsEnabled = false;
        }

        /// <summary>
        /// In zoom view a list selection redraws the zoom window; otherwise it draws the full
        /// spectrum with the overlay of the current view.
        /// </summary>
        private void SelectedSelection(object sender, RoutedEventArgs e)
        {
            if (viewpoint == "Z")
            {
                ShowZoomSpectrum();
                // The sum button is off while the zoom view is shown.
                ShowSumSpectrum_Button.IsEnabled = false;

            }
            else
            {
                ShowSpectrum();
                ShowSumSpectrum_Button.IsEnabled = true;
            }


        }

        private void ShowSumSpectrum_Button_Click(object sender, EventArgs e)
        {

            //Unselect in listbox to avoid overwriting:
            txtSelected.UnselectAll();

            ShowSumSpectrum();

        }

        /// <summary>
        /// Draws each selected spectrum whose file name matches: gold for the original data sampled
        /// along the grid, green for the interpolated data, both across the common range.
        /// </summary>
        private void ShowSpectrum()
        {
            gCanvasPlot0.Children.Clear();

            string s;

            foreach (string item in txtSelected.SelectedItems)
            {
                foreach (Spectrum spec in spectra)
                {
                    s = spec.GetFileName();
                    if (s == item)
                    {
                        Display("Spectrum of " + s + ". Yellow: original data; green: interpolated data.");
                        Polyline polyline = new()
                        {
                            Stroke = Brushes.Gold
                        };

                        polyline.StrokeThickness = 2;

                        // The gold line uses, for each grid wavelength, the first original point
                        // at or above it, plotted at that point's own x.
                        double[] x = spec.GetOriginal_x();
                        double[] y = spec.GetOriginal_y();
                        double steps = InterAction.GetNanostep();
                        double x_ = common_lower_x;
                        double xmax = common_upper_x;
                        double xmin = common_lower_x;
                        double ymax = 0;
                        double ymin = 0;
                        while (x_ <= xmax)
                        {

                            int j = 0;
                            for (; j <= x.Length; j++)
                                if (x[j] >= x_)
                                    break;

                            double xp = ((x[j] - xmin) * gCanvasPlot0.Width) / (xmax - xmin);

                            double yp_ = y[j];
                            ymax = y.Max();
                            ymin = y.Min();
                            // Canvas y grows downward, so values are subtracted from the height;
                            // ymin maps to the bottom and the scale is set by ymax.
                            double yp = ((gCanvasPlot0.Height) - ((yp_ - ymin) * gCanvasPlot0.Height) / ymax);

                            polyline.Points.Add(new(xp, yp));

                            x_ = x_ + steps;
                        }
                        gCanvasPlot0.Children.Add(polyline);

                        Polyline polyline2 = new()
                        {
                            Stroke = Brushes.Green
                        };

                        // The green line reuses ymin and ymax of the original data, so both lines
                        // share one scale.
                        y = spec.GetInterpol_y();

                        x_ = common_lower_x;
                        for (int j = 0; j < y.Length; j++)
                        {
                            double xp = ((x_ - xmin) * gCanvasPlot0.Width) / (xmax - xmin);
                            double yp_ = y[j];
                            double yp = ((gCanvasPlot0.Height) - ((yp_ - ymin) * gCanvasPlot0.Height) / ymax);
                            polyline2.Points.Add(new(xp, yp));
                            x_ = x_ + steps;
                        }

                        gCanvasPlot0.Children.Add(polyline2);
                        // Stops after the first spectrum with this name.
                        break;
                    }
                }
            }

            //Kompatibilitaet:
            if (viewpoint == "C")
            {
                // Adds the overlay of the current view, as ShowSumSpectrum does.
                ShowCenter();
            }
            else if (viewpoint == "A")
            {
                ShowCenterLine(centerwave);

            }

        }

        /// <summary>
        /// After OK, restart() starts a new instance whose startup recreates SRM.prj, replacing
        /// this session's log; Cancel leaves everything as it is.
        /// </summary>
        private void Restart_Button_Click(object sender, EventArgs e)
        {

            //Starte Anwendung neu mit dem strikten Hinweis auf die Vernichtung von SRM.prj!

            switch (MessageBox.Show("Are you shure?\nThe file SRM.prj will be overwritten!", "Spectral Range Manager", MessageBoxButton.OKCancel,
                  MessageBoxImage.Warning))
            {
                case MessageBoxResult.OK:
                    restart();
                    break;

                case MessageBoxResult.Cancel:
                    return;

            }
        }

        /// <summary>
        /// Appends to the monitor list and scrolls to the new last entry.
        /// </summary>
        private void MonitorMessage(string message)
        {
            //Updates monitoring txtbox:
            txtMonitor.Items.Add(message);
            int last = txtMonitor.Items.Count - 1;
            txtMonitor.ScrollIntoView(txtMonitor.Items.GetItemAt(last));
        }

        /// <summary>
        /// Also writes the message to SRM.prj, without the "Error!" prefix.
        /// </summary>
        private void MonitorError(string message)
        {

            txtMonitor.Items.Add("Error! " + message);
            int last = txtMonitor.Items.Count - 1;
            txtMonitor.ScrollIntoView(txtMonitor.Items.GetItemAt(last));
            WriteLog(message);
        }

        /// <summary>
        /// Normal instruction text at size 14; FatInstruction uses size 48 for the final result.
        /// </summary>
        private void Instruction(string message)
        {

            txtInstructions.FontSize = 14;
            txtInstructions.Text = message;
        }
        private void FatInstruction(string message)
        {

            txtInstructions.FontSize = 48;
            txtInstructions.Text = message;
        }

        /// <summary>
        /// Clears the canvas and plots sumspectrum across the common range, index i at
        /// common_lower_x + i · step, then adds the overlay of the current view.
        /// </summary>
        private void ShowSumSpectrum()
        {


            gCanvasPlot0.Children.Clear();

            Display("Sum spectrum");

            Polyline polyline = new()
            {
                Stroke = Brushes.CornflowerBlue
            };

            double steps = InterAction.GetNanostep();
            double x = common_lower_x;
            double xmax = common_upper_x;
            double xmin = common_lower_x;
            // Scaled as in ShowSpectrum: ymin at the bottom, divided by ymax.
            double ymax = sumspectrum.Max();
            double ymin = sumspectrum.Min();

            for (int i = 0; i < sumspectrum.Length; i++)
            {

                double xp = ((x - xmin) * gCanvasPlot0.Width) / (xmax - xmin);

                double yp_ = sumspectrum[i];
                double yp = ((gCanvasPlot0.Height) - ((yp_ - ymin) * gCanvasPlot0.Height) / ymax);

                polyline.Points.Add(new(xp, yp));

                x = x + steps;
            }

            gCanvasPlot0.Children.Add(polyline);

            if (viewpoint == "C")
            {
                ShowCenter();
            }
            else if (viewpoint == "A")
            {
                ShowCenterLine(centerwave);
            }
        }

        /// <summary>
        /// Plots Pint_y across the canvas width; its first and last values lie 2u grid steps in
        /// from each end of the common range, so xmin and xmax are shifted by that amount. Unlike
        /// the other plots it scales by ymax - ymin and fills the full height.
        /// </summary>
        private void ShowCenter()
        {

            double nanostep = InterAction.GetNanostep();

            Polyline polyline = new()
            {
                Stroke = Brushes.BlueViolet
            };

            double xmin = common_lower_x + nanostep * index_reduced_lower * 2;
            double xmax = common_upper_x - nanostep * index_reduced_lower * 2;

            double x = xmin;
            double ymax = Pint_y.Max();
            double ymin = Pint_y.Min();

            // An all-zero Pint_y makes the scale zero; the message is shown and drawing continues.
            if (ymax == 0)
            {
                MessageBox.Show("Division by zero error.\nDecrease filter parameter!", "Spectral Range Manager", MessageBoxButton.OKCancel,
                      MessageBoxImage.Error);
            }


            for (int i = 0; i < Pint_y.Length; i++)
            {

                double xp = ((x - xmin) * gCanvasPlot0.Width) / (xmax - xmin);

                double yp_ = Pint_y[i];
                double yp = ((gCanvasPlot0.Height) - ((yp_ - ymin) * gCanvasPlot0.Height) / (ymax - ymin));

                polyline.Points.Add(new(xp, yp));

                x = x + nanostep;
            }

            gCanvasPlot0.Children.Add(polyline);

        }

        /// <summary>
        /// Draws a full-height red line at centerwave.
        /// </summary>
        private void ShowCenterLine(double centerwave)
        {
            double nanostep = InterAction.GetNanostep();
            // xmin and xmax are the edges of the range shortened by 2u points at each end; the
            // centre line is placed proportionally between them.
            double xmin = common_lower_x + nanostep * index_reduced_lower * 2;
            double xmax = common_upper_x - nanostep * index_reduced_lower * 2;

            Polyline polyline = new()
            {
                Stroke = Brushes.Red,
                StrokeThickness = 2
            };

            double xp2 = (centerwave - xmin) * gCanvasPlot0.Width / (xmax - xmin);
            polyline.Points.Add(new(xp2, 0));
            polyline.Points.Add(new(xp2, gCanvasPlot0.Height));

            gCanvasPlot0.Children.Add(polyline);

        }

        private void ShowZoomSpectrum()
        {
            // Clears the canvas, plots the sum spectrum inside the zoom window, then each selected
            // spectrum in green, and reports that spectrum's largest value in the window with its
            // wavelength.
            gCanvasPlot0.Children.Clear();

            Polyline polyline = new()
            {
                Stroke = Brushes.CornflowerBlue
            };

            int l = left_index;
            int r = right_index;


            double laserbw = InterAction.GetLaserBw();
            double nanostep = InterAction.GetNanostep();
            // Same integer halving as Zoom_Button_Click, so the window matches left_index and
            // right_index.
            int lasercount = (int)(laserbw / nanostep) / 2;//half of laser-tuning-range

            // The plot spans grid indices l + 2u .. r + 2u, which is 2 * lasercount + 1 points.
            // xmin and xmax are the edges of that window, so xp runs from 0 to the canvas width.
            double x = common_lower_x + (l + 2 * index_reduced_lower) * nanostep;
            double xmax = common_lower_x + (r + 2 * index_reduced_lower) * nanostep;
            double xmin = common_lower_x + (left_index + 2 * index_reduced_lower) * nanostep;
            // The sum and the green lines share the sum spectrum's scale, so a single spectrum
            // lies below the sum.
            double ymax = sumspectrum.Max();
            double ymin = sumspectrum.Min();

            //Sum-spectrum:
            for (int i = l + 2 * index_reduced_lower; i <= r + 2 * index_reduced_lower; i++)
            {

                double xp = ((x - xmin) * gCanvasPlot0.Width) / (xmax - xmin);

                double yp_ = sumspectrum[i];
                double yp = ((gCanvasPlot0.Height) - ((yp_ - ymin) * gCanvasPlot0.Height) / ymax);

                polyline.Points.Add(new(xp, yp));

                x = x + nanostep;
            }

            gCanvasPlot0.Children.Add(polyline);


            //Selected spectra;
            x = common_lower_x + (l + 2 * index_reduced_lower) * nanostep;
            string s;
            foreach (string item in txtSelected.SelectedItems)
            {
                foreach (Spectrum spec in spectra)
                {
                    s = spec.GetFileName();
                    if (s == item)
                    {
                        Display("Green: spectrum of " + s + "; blue: sum spectrum");

                        Polyline polyline2 = new()
                        {
                            Stroke = Brushes.Green
                        };
                        double[] y = spec.GetInterpol_y();

                        ymax = sumspectrum.Max();
                        ymin = sumspectrum.Min();

                        // The interpolated spectrum is indexed by grid index, like the sum
                        // spectrum.
                        for (int i = l + 2 * index_reduced_lower; i <= r + 2 * index_reduced_lower; i++)
                        {
                            double xp = ((x - xmin) * gCanvasPlot0.Width) / (xmax - xmin);
                            double yp_ = y[i];
                            double yp = ((gCanvasPlot0.Height) - ((yp_ - ymin) * gCanvasPlot0.Height) / ymax);
                            polyline2.Points.Add(new(xp, yp));
                            x = x + nanostep;
                        }

                        gCanvasPlot0.Children.Add(polyline2);
                        // Copies this spectrum's values inside the window for the maximum search.
                        double[] yvals = [];
                        for (int i = l + 2 * index_reduced_lower; i <= r + 2 * index_reduced_lower; i++)
                        {
                            yvals = new List<double>(yvals) { y[i] }.ToArray();
                        }


                        var maxval = yvals.Max();
                        var roundval = Math.Round(maxval, 4);
                        string strval = roundval.ToString(CultureInfo.CreateSpecificCulture("en-GB"));

                        // First position of the maximum in the window; since center_index -
                        // lasercount equals left_index, the wavelength is the window start plus
                        // that many steps: start 505.5 nm, step 0.5 and position 4 give 507.5 nm.
                        int position1 = Array.IndexOf(yvals, maxval);
                        var pulsewave = Math.Round(common_lower_x + (center_index + 2 * index_reduced_lower - lasercount + position1) * nanostep, 4);
                        string pulsestr = pulsewave.ToString(CultureInfo.CreateSpecificCulture("en-GB"));

                        // Each selected spectrum overwrites the instruction, so the last one stays
                        // visible.
                        Instruction(s + ":\nMaximum is " + strval + " at " + pulsestr + " nm");
                    }
                }
            }
            Polyline polyline3 = new()
            {
                Stroke = Brushes.Red,
                StrokeThickness = 2
            };


            // The window is symmetric about the centre index, so the centre wavelength sits at
            // half the canvas width; the line runs the full canvas height.
            polyline3.Points.Add(new((gCanvasPlot0.Width / 2), 0));
            polyline3.Points.Add(new((gCanvasPlot0.Width / 2), gCanvasPlot0.Height));
            gCanvasPlot0.Children.Add(polyline3);

        }

        private void Display(string message)
        {
            //Updates infoline:
            txtDisplay.Text = message;
        }

        //To compare results with previous results:
        private void WriteLog(string message)
        {
            using StreamWriter file = new(System.IO.Path.Combine(currdir, "./projects/SRM.prj"), append: true);
            // Opens SRM.prj in append mode for each message and closes it when the method ends;
            // SRM_application creates the file at startup.
            file.WriteLine(message);
        }

        //Methode to read the entries:
        private string[] ReadSDTSection(string secname, string fullpath)
        {
            // Returns the lines after the first line exactly equal to secname, up to but not
            // including the next "@end" or the end of the file. "@data:", "1 2", "3 4", "@end"
            // yields the two data lines; without the keyword the result is empty.
            string line = string.Empty;
            int i = 0;
            using StreamReader sr = new(fullpath);
            List<string> temp = [];
            while (sr.Peek() >= 0)
            {
                line = sr.ReadLine();
                // Exact comparison, so a keyword line with extra spaces is not found.
                if (line == secname)
                {
                    while (sr.Peek() >= 0)
                    {
                        line = sr.ReadLine();
                        if (line == "@end")
                        {
                            Trace.WriteLine(i);
                            return [.. temp];
                        }
                        if (line == null)
                        {
                            return [.. temp];
                        }

                        temp.Add(line);
                        i++;
                    }
                }
            }
            return [.. temp];
        }

        /// <summary>
        /// Startup: reports environment data, makes sure the projects and spectra folders exist
        /// under the working directory, starts a new SRM.prj and lists every .sdt file prefixed by
        /// its substance. Fewer than two files leave only an instruction to add spectra.
        /// </summary>
        private void SRM_application()
        {

            //Diverse Informationen:
            OperatingSystem? os = Environment.OSVersion;
            string framework = RuntimeInformation.FrameworkDescription;

            string version = "N2.0 (belvevo edition)";

            MonitorMessage("Spectral Range Manager (SRM) " + version + ", August 2024. © Alex Sample, running on " + (os + "."));


            // Current local date and time.
            DateTime now = DateTime.Now.Date.AddMilliseconds(DateTime.Now.TimeOfDay.TotalMilliseconds);
            MonitorMessage("Application started at: " + now.ToString());

            MonitorMessage("Used framework: " + framework);

            // All folders are taken relative to the working directory, not the executable's
            // folder.
            currdir = Environment.CurrentDirectory;

            MonitorMessage("Current working directory: " + currdir);

            //Searching for projects directory:
            MonitorMessage("Searching for project directory...");
            projpath = currdir + "\\projects";
            if (Directory.Exists(projpath))
            {
                MonitorMessage("Directory exists: " + projpath);

            }
            else
            {
                MonitorMessage("Genereating directory: " + projpath + "...");
                Directory.CreateDirectory(projpath);
            }

            //Starting text:
            using (FileStream fs = File.Create(projpath + "/SRM.prj"))
            {
                // File.Create replaces any existing SRM.prj, so each session starts a new log;
                // GetBytes writes no byte-order mark even though UTF8Encoding(true) is used.
                byte[] txt = new UTF8Encoding(true).GetBytes("Spectral Range Monitor (SRM) Project File" + "\n");
                fs.Write(txt, 0, txt.Length);
            }
            // The first log line after the header is the start time.
            WriteLog(now.ToString());
            Instruction("Welcome to the Spectral Range Manager, version " + version + "!"
                + "\nSome information about this session can be found in text-file:\n" + projpath + "\\SRM.prj." +
                "\nIt can be opened with the Editor.");

            //Searching for sdt-files:
            specpath = currdir + "\\spectra";

            MonitorMessage("Searching for spectra directory...");
            if (Directory.Exists(specpath))
            {
                MonitorMessage("Directory exists: " + specpath);
            }
            else
            {
                MonitorMessage("Genereating directory: " + specpath + "...");
                Directory.CreateDirectory(specpath);
            }

            MonitorMessage("Searching for '.sdt'  files in 'spectra' directory...");

            // Only files with the .sdt extension directly inside the spectra folder.
            string[] dir_list = Directory.GetFiles(specpath, "*.sdt");

            int i = 0;
            foreach (string f in dir_list)
            {
                i++;

                //Show file names:
                txtSpectra.Items.Add(System.IO.Path.GetFileName(f));

                //Show Substance info:
                string[] data = ReadSDTSection("@substance:", f);

                // A file without "@substance:" gets a placeholder name.
                if (data.Length < 1)
                {
                    data = new List<string>(data) { "Undeclared substance" }.ToArray();
                }

                // 40-character template of dot-space pairs; the substance overwrites its start, so
                // every entry has exactly 40 characters before " (" and the file name, the layout
                // CSR_Button_Click cuts with offsets 42 and 43.
                char[] padded = ['.', ' ', '.', ' ', '.', ' ', '.', ' ', '.', ' ', '.', ' ', '.', ' ', '.', ' ', '.', ' ', '.', ' ',
                    '.', ' ', '.', ' ', '.', ' ', '.', ' ', '.', ' ', '.', ' ', '.', ' ', '.', ' ', '.', ' ', '.', ' '];

                // Names up to 40 characters are copied whole.
                if (data[0].Length <= 40)
                {
                    data[0].CopyTo(0, padded, 0, data[0].Length);
                }
                else
                {
                    // Longer names are cut to 39 characters, leaving the template's last
                    // character, a space, in place.
                    data[0].CopyTo(0, padded, 0, 39);
                }

                string paddedname = "";
                for (int j = 0; j < padded.Length; j++)
                {
                    paddedname = paddedname + padded[j].ToString();
                }
                // Replaces the entry just added with its padded form "substance (file)".
                int count = txtSpectra.Items.Count - 1;
                if (count >= 0)
                {
                    txtSpectra.Items[count] = paddedname + " (" + txtSpectra.Items[count] + ")";
                }

            }

            // i counts the .sdt files found.
            if (i < 2)
            {
                _ = MessageBox.Show("There must be at least two valid '.sdt' files\nin the 'spectra'-directory", "Spectral Range Manager", MessageBoxButton.OK, MessageBoxImage.Error);
                Instruction("Close application and add spectra (.sdt) - files) to the 'spectra'-directory.\nThen restart application.");

                return;
            }
            else
            {
                Instruction("Select (or deselect) spectra (.sdt - files) from 'Available spectra'-list below with a mouse-click. If at least 2 spectra are selected," +
                    "\nthe common spectral range (CSR) can be calculated by clicking the 'Select' - button below the 'Available spectra' - list .\nProceed by clicking the 'Interpolate'-button.");
            }


        }

        //***********************  Algorithm *************************

        private string try_P()
        {

            // Applies the current filter: each Q-function keeps only values above its pair's
            // difference integral times percent / 100, so 30 % of an integral of 20 keeps values
            // above 6. Returns "numb" if any thresholded function, or the product of all, is zero
            // everywhere, else "ok". The threshold and SmalQth arrays stay stored for integrate_P.
            double percent = InterAction.GetFilter();

            foreach (Difference d in differences)
            {
                double threshold = d.GetIntegral() * percent / 100;
                // GetHashCode returns DifferenceId, the list position, which also indexes the
                // matching Q-function.
                int position = d.GetHashCode();
                double[] q = qfunctions[position].GetQFunction();
                double[] q_th = [];
                for (int j = 0; j < q.Length; j++)
                {
                    // Strictly greater, so values equal to the threshold become 0.
                    if (q[j] > threshold)
                    {
                        q_th = new List<double>(q_th) { q[j] }.ToArray();
                    }
                    else
                    {
                        q_th = new List<double>(q_th) { 0 }.ToArray();
                    }
                }

                qfunctions[position].SetThresholdFunction(q_th);

                // A pair with nothing above its threshold would make the whole product zero, so
                // the check stops early.
                if (q_th.Max() == 0)
                {
                    return "numb";
                }


            }

            foreach (QFunction q in qfunctions)
            {

                // QFunctionId, again a list position, picks the matching difference.
                int positionqfunctioninlist_ = q.GetHashCode();

                double[] q_delta = differences[positionqfunctioninlist_].GetDifference_y();
                double[] q_th = qfunctions[positionqfunctioninlist_].GetThresholdFunction();
                double[] q_Sth = [];
                for (int j = 0; j < q_th.Length; j++)
                {
                    // Threshold index j belongs to grid index j + u, so the signed difference at
                    // that grid point is weighted by the thresholded Q value.
                    q_Sth = new List<double>(q_Sth) { q_delta[j + index_reduced_lower] * q_th[j] }.ToArray();
                }

                //results in whole spectral range!
                //restriction to laser tuning range only at building sum-function
                qfunctions[positionqfunctioninlist_].SetSmalQthFunction(q_Sth);

            }

            //Uses reduced CSR!
            double[] product = [];
            // Local product used only for the zero test; the field of the same name is set by
            // integrate_P.
            double[] qth = qfunctions[0].GetSmalQthFunction();
            double marker_ = 1;
            for (int i = 0; i < qth.Length; i++)
            {
                product = new List<double>(product) { marker_ }.ToArray();
            }

            foreach (QFunction q in qfunctions)
            {
                qth = q.GetSmalQthFunction();
                for (int i = 0; i < qth.Length; i++)
                {
                    product[i] = Math.Abs(product[i] * qth[i]);

                }
            }

            if (product.Max() == 0)
            {
                return "numb";
            }
            return "ok";

        }

        //***************  restart  ********************

        private void restart()
        {
            // Starts the running executable again, then shuts this instance down.
            Process.Start(Process.GetCurrentProcess().MainModule.FileName);
            Application.Current.Shutdown();
        }

        //Data: Spectra:
        public class Spectrum
        {
            /// <summary>
            /// SpectrumId is the position in spectra; GetHashCode returns it and Equals compares
            /// only it.
            /// </summary>
            public int SpectrumId { get; set; }
            public double Original_x_min { get; set; }
            public double Original_x_max { get; set; }
            /// <summary>
            /// x values from the file's data block in stored order; Original_x_min and
            /// Original_x_max hold their extremes.
            /// </summary>
            public double[] Original_x { get; set; }
            public double[] Original_y { get; set; }
            /// <summary>
            /// Empty until Interpolate stores the values resampled on the common grid.
            /// </summary>
            public double[] Interpol_y { get; set; }
            public string FileName { get; set; } = string.Empty;
            public string SpectrumPath { get; set; } = string.Empty;

            //returning values as string:
            public override string ToString()
            {
                // Formats numbers with the current culture; GetInformation uses en-GB.
                return "Index: " + SpectrumId.ToString() + ", File-name: " + FileName + ", Spectral range: " + Original_x_min.ToString()
                    + " to " + Original_x_max.ToString() + " nm";
            }
            public string GetInformation()
            {
                return "Index: " + SpectrumId.ToString() + ", File-name: " + FileName + ", Spectral range: "
                    + Original_x_min.ToString(CultureInfo.CreateSpecificCulture("en-GB")) + " to "
                    + Original_x_max.ToString(CultureInfo.CreateSpecificCulture("en-GB")) + " nm";
            }

            public override int GetHashCode()
            {
                return SpectrumId;
            }
            /// <summary>
            /// An overload taking a Spectrum, not an override of object.Equals, so calls through
            /// object keep reference equality.
            /// </summary>
            public bool Equals(Spectrum? other)
            {
                if (other == null)
                {
                    return false;
                }
                else
                {
                    return this.SpectrumId.Equals(other.SpectrumId);
                }

            }
            public string GetPath()
            {
                return SpectrumPath;
            }

            public double GetMinx()
            {
                return Original_x_min;
            }
            public double GetMaxx()
            {
                return Original_x_max;
            }
            public double[] GetOriginal_x()
            {
                return Original_x;
            }
            public double[] GetOriginal_y()
            {
                return Original_y;
            }

            public string GetFileName()
            {
                return FileName;
            }

            public void SetInterpol_y(double[] values)
            {
                this.Interpol_y = values;
            }

            public double[] GetInterpol_y()
            {
                return Interpol_y;

            }

        }

        /// <summary>
        /// One Difference per spectrum pair: DifferenceId is its list position, WhatDifference the
        /// "i-j" index string, Difference_y the signed interpolated difference on the grid and
        /// Integral the trapezoid integral of its absolute value.
        /// </summary>
        public class Difference
        {
            public int DifferenceId { get; set; }
            public string WhatDifference { get; set; }
            public double[] Difference_y { get; set; }
            public double Integral { get; set; }

            //Returning values as string:
            public override string ToString()
            {
                return "Index: " + DifferenceId.ToString() + ", What difference?: " + WhatDifference;
            }

            /// <summary>
            /// Returns DifferenceId, which try_P uses as a list index.
            /// </summary>
            public override int GetHashCode()
            {
                return DifferenceId;
            }

            public double[] GetDifference_y()
            {
                return Difference_y;

            }

            public double GetIntegral()
            {
                return Integral;

            }
            public string GetWhatDifference()
            {
                return WhatDifference;

            }

        }

        /// <summary>
        /// One QFunction per difference, in the same order. QFunction_y is the windowed integral
        /// over the reduced range, the threshold array keeps its values above the filter level, and
        /// SmalQth_y multiplies those by the signed difference; all three have grid length - 2u
        /// values.
        /// </summary>
        public class QFunction
        {

            public int QFunctionId { get; set; }
            public string WhatQFunction { get; set; }
            public double[] QFunction_y { get; set; }
            public double[] QFunction_threshold_y { get; set; }
            public double[] SmalQth_y { get; set; }

            /// <summary>
            /// Returns QFunctionId, which try_P uses as a list index.
            /// </summary>
            public override int GetHashCode()
            {
                return QFunctionId;
            }

            public string GetName()
            {
                return WhatQFunction;

            }

            public double[] GetQFunction()
            {
                return QFunction_y;

            }

            public void SetThresholdFunction(double[] values)
            {
                this.QFunction_threshold_y = values;
            }

            public double[] GetThresholdFunction()
            {
                return QFunction_threshold_y;

            }
            public void SetSmalQthFunction(double[] values)
            {
                this.SmalQth_y = values;
            }

            public double[] GetSmalQthFunction()
            {
                return SmalQth_y;

            }


        }
    }
}
