/*
 * Fills three text elements with the contents of INFO.txt, GPL.txt and LGPL.txt while the window
 * is constructed, and shows a fixed message in place of any file that cannot be read. Separate try
 * blocks keep one failure from affecting the others. The OK button shuts down the application, and
 * a left-button press lets the user drag the window.
 */
using System.Windows;

namespace ShowLicense2
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // This runs first so that InfoText, GPLText and LGPLText exist before they are
            // assigned.
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            try
            {
                // The relative path resolves against the process's current directory, which is not
                // necessarily the executable's folder.
                using (var sr = new System.IO.StreamReader("INFO.txt"))
                {
                    var content = sr.ReadToEnd();
                    InfoText.Text = content;
                }
            }
            catch (System.Exception)
            {
                InfoText.Text = "Could not read the file";
            }

            try
            {
                using (var sr = new System.IO.StreamReader("GPL.txt"))
                {
                    var content = sr.ReadToEnd();
                    GPLText.Text = content;
                }
            }
            catch (System.Exception)
            {
                GPLText.Text = "Could not read the file";
            }

            try
            {
                using (var sr = new System.IO.StreamReader("LGPL.txt"))
                {
                    var content = sr.ReadToEnd();
                    LGPLText.Text = content;
                }
            }
            catch (System.Exception)
            {
                LGPLText.Text = "Could not read the file";
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
