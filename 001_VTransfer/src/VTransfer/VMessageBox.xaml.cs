/*
 * Provides a modal dialog used in place of the standard message box. Show builds the dialog, sets
 * its title, text and owner, hides Cancel for OK-only use, and maps the dialog's outcome to a
 * MessageBoxResult.
 */
using System.Windows;
using System.Windows.Controls;

namespace VTransfer
{
    /// <summary>
    /// Interaction logic for VMessageBox.xaml
    /// </summary>
    public partial class VMessageBox : Window
    {
        public VMessageBox()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and becomes the value that ShowDialog
            // returns.
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        public static MessageBoxResult Show(string sMessageBoxText, string sTitle, MessageBoxButton button)
        {
            MessageBoxResult response = MessageBoxResult.Cancel;

            VMessageBox messageBox = new VMessageBox();
            messageBox.Title = sTitle;
            messageBox.MessageText.Text = sMessageBoxText;
            // Requires Application.Current.MainWindow to be set, because it becomes the owner of
            // the dialog.
            messageBox.Owner = Application.Current.MainWindow;
            if (button == MessageBoxButton.OK)
                messageBox.CancelButton.Visibility = Visibility.Collapsed;

            bool? result = messageBox.ShowDialog();

            // An outcome of true gives OK or Yes. False, or null when the window is closed without
            // a button, gives Cancel or No. For YesNoCancel, a result of Cancel is never returned.
            if (result == true)
            {
                if ((button == MessageBoxButton.OK) || (button == MessageBoxButton.OKCancel))
                {
                    response = MessageBoxResult.OK;
                }
                else
                {
                    response = MessageBoxResult.Yes;                     
                }
            }
            else
            {
                if ((button == MessageBoxButton.OK) || (button == MessageBoxButton.OKCancel))
                {
                    response = MessageBoxResult.Cancel;
                }
                else
                {
                    response = MessageBoxResult.No;
                }   
            }

            return response;
        }
    }
}
