/*
 * Dialog that lets the user set the SSID and password of the Windows hosted network. It pre-fills
 * both from the current netsh status, validates the input on Start, then turns the hosted network
 * off, ensures the virtual adapter is up and reconfigures the network with the new values. Its
 * public fields record the results of the last attempt.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace VirtualWiFiRouter
{
    /// <summary>
    /// Interaction logic for ConfigureWindow.xaml
    /// </summary>
    public sealed partial class ConfigureWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Set by btn_Start_Virtual_Wifi: whether the new SSID and key took effect, judged by the
        /// command output or a reported BSSID.
        /// </summary>
        public bool ConfigurationApplied;
        /// <summary>
        /// Set to true when Start is clicked and not reset afterwards, even if validation fails.
        /// </summary>
        public bool IsApplying;
        public bool CommandRan;
        public bool VirtualNetworkUp;
        public string CommandOutput = string.Empty;

        public ConfigureWindow()
        {
            this.InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.Manual;

            // Puts the window 330 pixels in from the right and bottom edges of the primary screen,
            // e.g. a 1920x1080 screen gives Left 1590 and Top 750.
            Left = SystemParameters.PrimaryScreenWidth - 330;
            Top = SystemParameters.PrimaryScreenHeight - 330;
            try
            {
                // Surrounding quotes are stripped from the status values; if the lookup throws,
                // the boxes stay blank or only partly filled.
                this.SsidTextBox.Text = MainWindow.getValueInStatus(MainWindow.NetshField.SSID_Name).Trim('\"');
                this.PasswordBox.Password = MainWindow.getValueInStatus(MainWindow.NetshField.Usersecuritykey).Trim('\"');
                this.ConfirmPasswordBox.Password = this.PasswordBox.Password;
            }
            catch (Exception)
            {

            }
        }

        private void btn_Start_Virtual_Wifi(object sender, RoutedEventArgs e)
        {
            try
            {
                IsApplying = true;
                Mouse.OverrideCursor = Cursors.Wait;
                if (configureWindowInputOK())
                {
                    CommandOutput = MainWindow.RunCommand("netsh wlan set hostednetwork mode=disallow");
                    MainWindow.log.Info("Delete Virtual SSID Result: " + CommandOutput);
                    CommandRan = true;
                    // The adapter is enabled only when it is not already up, but the next command
                    // runs whatever VirtualNetworkUp ends up being.
                    VirtualNetworkUp = MainWindow.isVirtualUp();
                    if (!VirtualNetworkUp)
                    {
                        VirtualNetworkUp = MainWindow.EnableVirtual();
                    }

                    // Uses the confirm box, which matches Password after validation; each value is
                    // placed in double quotes, which is why configureWindowInputOK rejects quote
                    // characters.
                    CommandOutput = MainWindow.RunCommand($"netsh wlan set hostednetwork mode=allow " +
                        $"ssid=\"{this.SsidTextBox.Text}\" key=\"{this.ConfirmPasswordBox.Password}\"");
                    MainWindow.log.Info("Create Virtual SSID and Passwork Result: " + CommandOutput);


                    // if configure virtual wifi fail, 
                    if(MainWindow.ssidAndPasswordSuccess == CommandOutput ||
                        MainWindow.getValueInStatus(MainWindow.NetshField.BSSID) != String.Empty)
                    {
                        ConfigurationApplied = true;
                    }
                    else
                    {
                        ConfigurationApplied = false;
                    }
                    // The window closes only after valid input; on invalid input it stays open so
                    // the user can correct it.
                    this.Close();
                    Mouse.OverrideCursor = null;
                }
                else
                {
                    Mouse.OverrideCursor = null;
                    return;
                }
            }
            catch (Exception ex)
            {
                MainWindow.log.Error("Exception - btn_Save_Password", ex);
            }
            finally
            {
                // Clears the wait cursor on every path; on an exception the error is logged and
                // the window stays open.
                Mouse.OverrideCursor = null;
            }
        }

        private bool configureWindowInputOK()
        {
            if (String.IsNullOrEmpty(SsidTextBox.Text))
            {
                MessageBox.Show("SSID name is empty.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            // Only Password is checked for length; the confirm box must then match it through
            // String.Compare, a culture-sensitive comparison.
            if (this.PasswordBox.Password.Length < 8)
            {
                MessageBox.Show("Password must be at least 8 ASCII characters.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            if (String.Compare(this.PasswordBox.Password, this.ConfirmPasswordBox.Password) != 0)
            {
                MessageBox.Show("Passwords do not match. Please double-check.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            if (SsidTextBox.Text.Contains("\"") || this.ConfirmPasswordBox.Password.Contains("\""))
            {
                MessageBox.Show("SSID and password must not contain double quotes.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the password in plain text through MainWindow's tooltip message.
        /// </summary>
        private void Button_MouseDown(object sender, RoutedEventArgs e)
        {
            MainWindow.displayToolTipMessage("Password is: " + PasswordBox.Password);
        }
    }
}
