/*
 * Runs a Windows hosted-network Wi-Fi router from a WPF window and a tray icon. It drives netsh
 * through cmd, parses the text netsh prints, and uses the NETCON sharing manager to list
 * connections and set Internet Connection Sharing between a chosen LAN connection and the hosted
 * adapter. Static state is shared by all handlers: Lan_list, c_router, the one ProcessStartInfo,
 * the tray icon and the flags isVWRConfigured, isPinned, isMyChildAlive and show. A refresh runs
 * in a fixed order: getVirtual sets c_router, Lan_list is cleared, getDevices refills it, and
 * getLanDevices copies its names into the combo box. Network and session events are passed to the
 * window's thread through its Dispatcher.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Net;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Collections;
using System.Text;
using NETCONLib;
using Microsoft.Win32;
using System.Windows.Media;
using System.ServiceProcess;
using log4net;
using log4net.Appender;
using log4net.Repository;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace VirtualWiFiRouter
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Log file in the common application data folder. bindlog deletes it on every
        /// configuration, so the file only holds output since the last start or since newBind ran.
        /// </summary>
        private String m_logPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\VirtualRouterLog.txt";
        /// <summary>
        /// One COM sharing manager used by every static and instance method that enumerates
        /// connections. Window_Closing sets it to null.
        /// </summary>
        private static INetSharingManager NetSharingManager = new NetSharingManager();
        /// <summary>
        /// Sharing contexts for the candidate Internet-side connections. Refresh clears and refills
        /// it, but getDevices only appends, so btnRefresh_Click clears it before calling
        /// getDevices. connectToConnection and getLanDevices read it.
        /// </summary>
        private static List<ConnectionSharingContext> Lan_list = new List<ConnectionSharingContext>();
        /// <summary>
        /// Context for the hosted adapter: the connection whose device name contains "microsoft"
        /// and "hosted", ignoring case. It stays null until one of the enumerations finds such a
        /// connection, which is why btnRefresh_Click checks for null before reading its status.
        /// </summary>
        private static ConnectionSharingContext c_router;
        /// <summary>
        /// Set up once in the constructor (hidden window, redirected streams, output encoding).
        /// RunCommand then reuses this instance for every command and changes only Arguments.
        /// </summary>
        private static ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd");
        /// <summary>
        /// These four messages are compared for exact equality with netsh output in btnStart_Click.
        /// Window_Closing blanks all of them.
        /// </summary>
        public static string ssidSuccess = "The hosted network's SSID was changed successfully.";
        public static string passwordSuccess = "The hosted network's passphrase was changed successfully.";
        public static string ssidAndPasswordSuccess = "The hosted network's SSID and passphrase were changed successfully.";
        public static string StartedSuccessMessage = "The hosted network started.";
        public static string StoppedSuccessMessage = "The hosted network stopped.";
        /// <summary>
        /// Tray icon that shows balloons and carries the context menu. Menu item index 1 is the
        /// Start/Stop entry, which enable, disable and btnRefresh_Click relabel.
        /// </summary>
        private static System.Windows.Forms.NotifyIcon m_systray = new System.Windows.Forms.NotifyIcon();
        /// <summary>
        /// True while a message box or dialog opened by this window is showing. Window_Deactivated
        /// does not hide the window while it is true, so focus moving to that dialog leaves the
        /// main window in place.
        /// </summary>
        public static bool isMyChildAlive = false;
        /// <summary>
        /// btnRefresh_Click sets this from the netsh settings and the WLAN service state.
        /// btnStart_Click returns at once while it is false, and btnChange_Click sets it either way
        /// after a configuration.
        /// </summary>
        public static bool isVWRConfigured = false;
        /// <summary>
        /// Mirrors Topmost. It also stops Window_Deactivated from hiding the window, and makes
        /// ConfigureWindow topmost.
        /// </summary>
        public static bool isPinned = false;
        /// <summary>
        /// Records whether the window is shown, so a left tray click knows whether to show it or
        /// hide it.
        /// </summary>
        public static bool show = true;
        public static ILog log = LogManager.GetLogger(typeof(MainWindow));  //可以记录信息的日志类
        /// <summary>
        /// Counts the recursive retries of btnClients_Click made when the resolved clients don't
        /// match netsh's client count. It goes back to 0 when the retries stop, so one click makes
        /// at most 1 + 3 passes.
        /// </summary>
        private int clientRefreshAttempts = 0;
        private const int MaxClientRefreshAttempts = 3;

        #region
        /// <summary>
        /// Searches every appender of the default log4net repository for one named exactly
        /// appenderName (culture-aware CompareTo equal to 0) that is a FileAppender. It points that
        /// appender at newFileName and returns true on the first match, or false when none matches.
        /// bindlog ignores the result.
        /// </summary>
        static bool SetLogFileName(string appenderName, string newFileName)
        {
            ILoggerRepository repository = LogManager.GetRepository();
            foreach (IAppender acutalAppender in repository.GetAppenders())
            {
                if (acutalAppender.Name.CompareTo(appenderName) == 0 && acutalAppender is FileAppender)
                {
                    FileAppender fileAppender = (FileAppender)acutalAppender;
                    fileAppender.File = newFileName;
                    // In log4net a new File value takes effect only after ActivateOptions, which
                    // closes the old file and opens the new path.
                    fileAppender.ActivateOptions();

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes the previous log, configures log4net from the first embedded resource whose name
        /// ends in "Log4Net.xml", then redirects the file appender. When no such resource exists,
        /// configuration is skipped and only the redirect runs.
        /// </summary>
        void bindlog()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            var resourceName = assembly.GetManifestResourceNames().Where(name => name.EndsWith("Log4Net.xml"));

            // The file is deleted before configuring, so the appender opens a fresh, empty file
            // rather than appending to the last run.
            if (File.Exists(m_logPath))
                File.Delete(m_logPath);

            if (resourceName.Count() > 0)
            {
                string resource = resourceName.First();
                // The resource stream is disposed in the finally block even when Configure throws.
                // Such an exception then goes up to the caller's catch, which is the constructor's
                // or newBind's.
                Stream configStream = assembly.GetManifestResourceStream(resource);

                try
                {
                    log4net.Config.XmlConfigurator.Configure(configStream);
                }
                finally
                {
                    if (configStream != null)
                        configStream.Dispose();
                }
            }
            // The file path is set after configuring, which redirects the appender named
            // "FileAppender" to m_logPath.
            SetLogFileName("FileAppender", m_logPath);
        }

        /// <summary>
        /// Returns 32 when PROCESSOR_ARCHITECTURE is missing, empty or begins with "x86" (first
        /// three characters, case-insensitive), and 64 otherwise. For example, "AMD64" gives 64 and
        /// "x86" gives 32.
        /// </summary>
        int GetOSArchitecture()
        {
            string pa = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            return ((String.IsNullOrEmpty(pa) || String.Compare(pa, 0, "x86", 0, 3, true) == 0) ? 32 : 64);
        }

        /// <summary>
        /// Builds a name such as "Windows 7 Service Pack 1 64-bit" from Environment.OSVersion. An
        /// unrecognised platform or version gives an empty string, and the constructor then exits
        /// because empty text contains neither "Windows 7" nor "Windows 8".
        /// </summary>
        private string GetOperationSystem()
        {
            OperatingSystem os = Environment.OSVersion;
            Version vs = os.Version;

            String operatingSystem = String.Empty;

            // Win32Windows is the 9x family, which is told apart by minor version. The NT branch
            // below goes by major version.
            if (os.Platform == PlatformID.Win32Windows)
            {
                switch (vs.Minor)
                {
                    case 0:
                        operatingSystem = "95";
                        break;

                    case 10:
                        if (vs.Revision.ToString() == "2222A")
                            operatingSystem = "98Second Edition";
                        else
                            operatingSystem = "98";
                        break;

                    case 90:
                        operatingSystem = "Me";
                        break;
                    default:
                        break;
                }
            }
            else if (os.Platform == PlatformID.Win32NT)
            {
                // Any major version other than 3 to 6 falls to the default case and leaves the
                // name empty, so no service pack or architecture is added either.
                switch (vs.Major)
                {
                    case 3:
                        operatingSystem = "NT 3.51";
                        break;

                    case 4:
                        operatingSystem = "NT 4.0";
                        break;

                    case 5:
                        if (vs.Minor == 0)
                            operatingSystem = "2000";
                        else
                            operatingSystem = "XP";
                        break;

                    case 6:
                        // 6.0 is Vista and 6.1 is 7. Every later 6.x version is reported as "8".
                        if (vs.Minor == 0)
                            operatingSystem = "Vista";
                        else if (vs.Minor == 1)
                            operatingSystem = "7";
                        else
                            operatingSystem = "8";
                        break;

                    default:
                        break;
                }
            }
            //Make sure we actually got something in our OS check
            //We don't want to just return " Service Pack 2" or " 32-bit"
            //That information is useless without the OS version.
            if (operatingSystem != string.Empty)
            {
                //Got something.  Let's prepend "Windows" and get more info.
                operatingSystem = "Windows " + operatingSystem;
                //See if there's a service pack installed.
                if (os.ServicePack != string.Empty)
                {
                    //Append it to the OS name.  i.e. "Windows XP Service Pack 3"
                    operatingSystem = operatingSystem + " " + os.ServicePack;
                }
                //Append the OS architecture.  i.e. "Windows XP Service Pack 3 32-bit"

                operatingSystem = operatingSystem + " " + GetOSArchitecture().ToString() + "-bit";
            }
            //Return the information we've gathered.
            return operatingSystem;
        }
        #endregion
        /// <summary>
        /// Order matters here. Logging is bound first so every later step can log. The OS check
        /// exits before any UI exists. InitializeComponent must run before named elements are
        /// touched. processStartInfo must be configured before the refresh at the end runs netsh.
        /// The whole body is in one try, so an exception skips the remaining setup but the window
        /// is still built.
        /// </summary>
        public MainWindow()
        {
            try
            {
                bindlog();
                log.Info("App start");

                string operatingSystem = GetOperationSystem();
                log.Info("OS1: " + operatingSystem);
                // Both LastIndexOf calls return -1 only when the name holds neither "Windows 7"
                // nor "Windows 8". Every NT 6.2 or later version maps to "8" and so passes.
                if (operatingSystem.LastIndexOf("Windows 7") == -1
                    && operatingSystem.LastIndexOf("Windows 8") == -1)
                {
                    MessageBox.Show("This software works only with Windows 7/8!", "Virtual WiFi Router");
                    log.Error("This software works only with Windows 7/8!");
                    // Environment.Exit ends the process at once with exit code 0, before the
                    // window is shown.
                    Environment.Exit(0);
                }
                InitializeComponent();

                // The two MainWindow_Close overloads are chosen by delegate type.
                // SessionEndingEventHandler binds to the one taking SessionEndingEventArgs, which
                // stops the network. PowerModeChangedEventHandler binds to the one taking
                // PowerModeChangedEventArgs.
                SystemEvents.SessionEnding += new SessionEndingEventHandler(MainWindow_Close);
                SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(MainWindow_Close);
                // C# overload resolution binds this delegate to the addressChangedCallback
                // overload taking NetworkAvailabilityEventArgs, which is a better match than the
                // EventArgs overload.
                NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(addressChangedCallback);
                // NetworkChange raises its events on a thread other than the UI thread. This is
                // why addressChangedCallback2 sends all control updates through Dispatcher.Invoke.
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(addressChangedCallback2);
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                // Places the window's left edge 320 units in from the primary screen's right edge
                // and its top 383 units up from the bottom. systray_MouseClick uses the same
                // offsets when it shows the window again.
                this.Left = SystemParameters.PrimaryScreenWidth - 320;
                this.Top = SystemParameters.PrimaryScreenHeight - 383; // lower right corner
                StatusExpander.IsExpanded = true;

                processStartInfo.UseShellExecute = false;
                processStartInfo.ErrorDialog = false;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.RedirectStandardError = true;
                processStartInfo.RedirectStandardInput = true;
                processStartInfo.RedirectStandardOutput = true;
                // netsh and arp output is decoded with code page 437. The parsing in
                // getValueInStatus and btnClients_Click works on text decoded this way.
                processStartInfo.StandardOutputEncoding = Encoding.GetEncoding(437);

                //systray management//
                m_systray.Icon = Resources2.VWRC_Standard_Logo_64x64();
                m_systray.Visible = true;
                // Left clicks are handled by systray_MouseClick, which ignores other buttons. The
                // right-click menu comes from the ContextMenuStrip attached below.
                m_systray.MouseClick += new System.Windows.Forms.MouseEventHandler(systray_MouseClick);


                System.Windows.Forms.ContextMenuStrip contextMenu1 = new System.Windows.Forms.ContextMenuStrip();
                System.Windows.Forms.ToolStripMenuItem menuItem_Hide = new System.Windows.Forms.ToolStripMenuItem();
                System.Windows.Forms.ToolStripMenuItem menuItem_Start = new System.Windows.Forms.ToolStripMenuItem();
                System.Windows.Forms.ToolStripMenuItem menuItem_Exit = new System.Windows.Forms.ToolStripMenuItem();

                // The AddRange order fixes the item indices: Show/Hide is 0, Start/Stop is 1 and
                // Exit is 2. Other methods relabel Items[1] directly.
                contextMenu1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { menuItem_Hide, menuItem_Start, menuItem_Exit });
                contextMenu1.Name = "contextMenu1";
                contextMenu1.ShowCheckMargin = true;
                contextMenu1.Size = new System.Drawing.Size(183, 70);

                menuItem_Hide.Name = "menuItem_Hide";
                menuItem_Hide.ShowShortcutKeys = false;
                menuItem_Hide.Size = new System.Drawing.Size(182, 22);
                menuItem_Hide.Text = "Show/Hide";
                // Show/Hide builds a fake left-button click, so it goes through the same toggle as
                // clicking the icon.
                menuItem_Hide.Click += (sender, e) => systray_MouseClick(sender, new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 0, 0, 0));

                menuItem_Start.Name = "menuItem_Start";
                menuItem_Start.Size = new System.Drawing.Size(182, 22);
                menuItem_Start.Text = "Start...";
                // Start... calls btnStart_Click, which starts or stops the network depending on
                // its current status. btnRefresh_Click, enable and disable keep this label in step
                // with that.
                menuItem_Start.Click += new System.EventHandler(systray_Start);

                menuItem_Exit.Name = "menuItem_Exit";
                menuItem_Exit.Size = new System.Drawing.Size(182, 22);
                menuItem_Exit.Text = "Exit...";
                menuItem_Exit.Click += new System.EventHandler(systray_Exit);

                m_systray.ContextMenuStrip = contextMenu1; //attach our menu to it

                m_systray.ContextMenuStrip.TopLevel = true;

                //end systray management//

                btnRefresh_Click(new object(), new RoutedEventArgs());
                // The refresh on the line above has already set isVWRConfigured, the button labels
                // and the connection list when this balloon appears.
                displayToolTipMessage("Welcome!");
                log.Info("init successfull");
            }
            catch (Exception ex)
            {
                // A setup failure is only logged. The window stays up with whatever was set up
                // before the exception.
                log.Error(" error", ex);
            }
        }

        /// <summary>
        /// Runs the version check through btnUpdate_Click with a placeholder sender and empty event
        /// args.
        /// </summary>
        private void addressChangedCallback(object sender, EventArgs e)
        {
            try
            {
                log.Info(" Here VWR start");
                btnUpdate_Click(new object(), new RoutedEventArgs());
                log.Info(" Here VWR end");
            }
            catch (Exception ex)
            {
                log.Error(" error on addressChangedCallback", ex);
            }
        }


        void MainWindow_Close(object sender, SessionEndingEventArgs e)
        {
            try
            {
                log.Info(" Called MainWindow_Close");

                // Invoke runs Disable on the window's thread and waits for it. The hosted network
                // is therefore stopped and sharing cleared before this handler returns to the
                // session-ending notification.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Windows.Threading.DispatcherOperationCallback(Disable), null);

                log.Info(" Ended MainWindow_Close");
            }
            catch (Exception ex)
            {
                log.Error(" error on MainWindow_Close", ex);
            }
        }

        void MainWindow_Close(object sender, PowerModeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs when a network address changes. It finds the first hosted-adapter connection,
        /// rebuilds c_router, connects the adapter when no hosted wireless interface is visible,
        /// and then sets the controls from its status. The loop stops after the first hosted
        /// connection whatever its status. The cursor reset afterwards runs even when nothing
        /// matched.
        /// </summary>
        private void addressChangedCallback2(object sender, EventArgs e)
        {
            try
            {
                foreach (INetConnection NetCon in NetSharingManager.EnumEveryConnection)
                {
                    INetConnectionProps netConnectionProps = NetSharingManager.get_NetConnectionProps(NetCon);

                    if (netConnectionProps.DeviceName.ToLower().Contains("microsoft") &&
                        netConnectionProps.DeviceName.ToLower().Contains("hosted"))
                    {
                        c_router = new ConnectionSharingContext(NetCon, netConnectionProps, NetSharingManager.get_INetSharingConfigurationForINetConnection(NetCon));

                        // isVirtualUp only checks that a hosted wireless interface exists, not
                        // whether it is up. Connect is therefore called only when .NET sees no
                        // such interface.
                        if (!isVirtualUp())
                        {
                            NetCon.Connect();
                        }

                        // NCS_CONNECTED puts the controls in the running state (Stop) and
                        // NCS_MEDIA_DISCONNECTED puts them in the stopped state (Start). Any other
                        // status leaves them unchanged.
                        if (c_router.getCurrent() == tagNETCON_STATUS.NCS_CONNECTED)
                        {
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                new System.Windows.Threading.DispatcherOperationCallback(enable), null);
                            break;
                        }
                        else if (c_router.getCurrent() == tagNETCON_STATUS.NCS_MEDIA_DISCONNECTED)
                        {
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                new System.Windows.Threading.DispatcherOperationCallback(disable), null);
                            break;
                        }
                        break;
                    }
                }

                // Clears the wait cursor that a click handler may have set. It runs on the UI
                // thread because Mouse belongs to that thread.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new System.Windows.Threading.DispatcherOperationCallback(hide_progress), null);
            }
            catch (Exception ex)
            {
                log.Error(" error on addressChangedCallback2", ex);
            }
        }


        private void addressChangedCallback(object sender, NetworkAvailabilityEventArgs e)
        {
        }

        private void systray_Exit(object sender, EventArgs e)
        {
            try
            {
                log.Info(" systrayExit");
                // The icon is hidden before Environment.Exit ends the process.
                m_systray.Visible = false;
                Environment.Exit(0);
            }
            catch (Exception ex2)
            {
                log.Info(" failure to exit app", ex2);
            }
        }

        private void systray_Start(object sender, EventArgs e)
        {
            try
            {
                log.Info(" systray_Start");

                btnStart_Click(new object(), new RoutedEventArgs());
            }
            catch (Exception ex)
            {
                log.Error(" failure to exit app", ex);
            }
        }

        //systray clicked!
        private void systray_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Only the left button toggles. When showing, the window goes back to the
                // constructor's corner position, is shown and activated. When hiding,
                // OnDeactivated raises the window's Deactivated event instead of calling Hide
                // here.
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    if (!show)
                    {
                        this.WindowStartupLocation = WindowStartupLocation.Manual;
                        this.Left = SystemParameters.PrimaryScreenWidth - 320;
                        this.Top = SystemParameters.PrimaryScreenHeight - 383;
                        show = true;
                        this.Show();
                        this.Activate();
                    }
                    else
                    {
                        show = false;
                        OnDeactivated(new EventArgs());
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(" Thro", ex);
            }
        }

        private void imgBtnClose_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                log.Info(" imgBtnClose_Click");

                // Set while the message box is open, so that losing focus to it does not hide the
                // window. Yes exits the process, No minimises and hides the window with the tray
                // icon still visible, and Cancel changes nothing.
                isMyChildAlive = true;
                MessageBoxResult result = MessageBox.Show(Application.Current.MainWindow, "Do you want to close the Virtual WiFi Router or minimize to the tray?",
                        "Virtual WiFi Router", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes)
                {
                    m_systray.Visible = false;
                    Environment.Exit(0);
                }
                else if (result == MessageBoxResult.No)
                {
                    WindowState = WindowState.Minimized;
                    Hide();
                }
                isMyChildAlive = false;
            }
            catch (Exception ex)
            {
                log.Error(" error on closing the Virtual WiFi Router", ex);
            }
        }

        /// <summary>
        /// Start/stop toggle. It returns early when the router is not configured and makes sure the
        /// hosted adapter is connected. It then reads the netsh status and adapter state to choose
        /// a branch. Starting sets up sharing and runs netsh start. Stopping clears sharing and
        /// runs netsh stop. A third branch explains why neither was possible.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            log.Info(" btnStart_Click");

            if (!isVWRConfigured)
            {
                log.Info("isVWRConfigured:" + isVWRConfigured.ToString());
                displayToolTipMessage("Please configure the router first !");
                return;
            }

            try
            {
                // Both flags start as true. When the netsh status is none of the three known
                // values, neither the start nor the stop condition holds through the flags, and
                // only the adapter's operational status can choose a branch below.
                bool isV = false;
                bool b_start = true;
                bool b_stop = true;
                Mouse.OverrideCursor = Cursors.Wait;
                #region
                isV = isVirtualUp();
                log.Info("isVirtualUp:" + isV.ToString());
                if (!isV)
                {
                    isV = EnableVirtual();
                    log.Info("EnableVirtual:" + isV.ToString());
                }

                #endregion

                string status = getValueInStatus(NetshField.Status);
                string settings = getValueInStatus(NetshField.Settings);
                #region
                // The status is compared with the description texts "Started", "Not available" and
                // "Not started" from NetshField.
                if (status == description(NetshField.Started))
                {
                    b_stop = true;
                    b_start = false;
                }
                else if (status == description(NetshField.Notavailable) ||
                    status == description(NetshField.Notstarted))
                {
                    b_start = true;
                    b_stop = false;
                }
                #endregion
                log.Info("status:" + status + "  b_stop:" + b_stop.ToString() + "  b_start:" + b_start.ToString());

                NetworkInterface np = null;
                #region getdevice
                // np ends as the last Wireless80211 interface whose description contains
                // "microsoft" and "hosted", or null when there is none.
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        log.Info("NetID:" + nic.Name + "  nick name:" + nic.Description + "  status:" + nic.OperationalStatus.ToString());
                        if (nic.Description.ToLower().Contains("microsoft") && nic.Description.ToLower().Contains("microsoft") && nic.Description.ToLower().Contains("hosted"))
                        {
                            log.Info("!!!!!!!!!!!!!!!virtual Wfi exit status:" + nic.OperationalStatus.ToString());
                            np = nic;
                        }
                    }

                }
                #endregion

                // && binds tighter than ||, so this reads (isV && b_start && !b_stop) || (np !=
                // null && np is Down). For example, an adapter present with status "Not started"
                // starts the network, and so does any unrecognised status while the adapter is
                // Down.
                if (isV && b_start && !b_stop || np != null && np.OperationalStatus == OperationalStatus.Down)
                {
                    // Sharing is set up before netsh starts the network. The toggle stays disabled
                    // while the command runs, and the success paths call btnRefresh_Click, which
                    // enables and relabels it.
                    connectToConnection();
                    ToggleButton.IsEnabled = false;
                    string strStartCMD = RunCommand("netsh wlan start hostednetwork");
                    log.Info("command result:" + strStartCMD);

                    // Start counts as successful on an exact match with the netsh message or on
                    // any non-empty BSSID. The stop branch below uses an empty BSSID as its sign
                    // of success.
                    if (strStartCMD == StartedSuccessMessage
                        || getValueInStatus(NetshField.BSSID) != string.Empty)
                    {
                        log.Info("result:true");
                        displayToolTipMessage("Wifi router is Up");
                        btnRefresh_Click(new object(), new RoutedEventArgs());
                        Mouse.OverrideCursor = null;
                    }
                    else
                    {
                        #region
                        // A second look at the adapter's live state. First() throws
                        // InvalidOperationException when no hosted interface exists, and the outer
                        // catch then re-enables the toggle and clears the cursor.
                        np = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.Description.ToLower().Contains("microsoft") && nic.Description.ToLower().Contains("microsoft") && nic.Description.ToLower().Contains("hosted")).First();
                        #endregion
                        if (np.OperationalStatus == OperationalStatus.Up)
                        {
                            log.Info(" result:false value:" + strStartCMD);
                            displayToolTipMessage("Wifi router is Up");
                            btnRefresh_Click(new object(), new RoutedEventArgs());
                            Mouse.OverrideCursor = null;
                        }
                        else
                        {
                            log.Warn(" result:false value:" + strStartCMD);
                            displayToolTipMessage("Unable to start wfi router!\n Please try again.");
                            ToggleButton.IsEnabled = true;
                            Mouse.OverrideCursor = null;
                        }
                    }

                }
                else if (isV && !b_start && b_stop || np != null && np.OperationalStatus == OperationalStatus.Up) //if (virtualUp) stop
                {
                    // Refresh rebuilds Lan_list and c_router, and sharing is removed from every
                    // approved connection before netsh stops the network.
                    Refresh();
                    disableSharing();
                    ToggleButton.IsEnabled = false;
                    string strStopCMD = RunCommand("netsh wlan stop hostednetwork");
                    log.Info(" command stop result" + strStopCMD);
                    if (strStopCMD == StoppedSuccessMessage
                                 || getValueInStatus(NetshField.BSSID) == string.Empty)
                    {//shows the information only
                        log.Info(" shows the information only");
                        displayToolTipMessage("The hosted network stopped.");
                        Mouse.OverrideCursor = null;
                    }
                    else
                    {
                        np = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.Description.ToLower().Contains("microsoft") &&
                            nic.Description.ToLower().Contains("microsoft") &&
                            nic.Description.ToLower().Contains("hosted")).First();
                        if (np.OperationalStatus == OperationalStatus.Down)
                        {
                            log.Info(" result");
                            displayToolTipMessage("The hosted network stopped.");
                            btnRefresh_Click(new object(), new RoutedEventArgs());
                            Mouse.OverrideCursor = null;
                        }
                        else
                        {
                            log.Warn(" result:false value:" + strStopCMD);
                            displayToolTipMessage("Unable to stop wfi router!\n Please try again.");
                            ToggleButton.IsEnabled = true;
                            Mouse.OverrideCursor = null;
                        }
                    }
                }
                else
                {
                    // Neither branch applied. The log records the state, and the balloon says
                    // "configure" when the settings contain "Not configured", or reports a driver
                    // problem when the adapter could not be found or connected. Otherwise only the
                    // cursor is reset.
                    log.Info("isVirtualUp:" + isV.ToString() + " b_start:" + b_start.ToString() + b_stop.ToString());
                    if (np != null)
                        log.Info("status:" + np.OperationalStatus.ToString());
                    log.Info(settings + "  " + description(NetshField.Notconfigured));
                    if (settings.LastIndexOf(description(NetshField.Notconfigured)) != -1)
                    {
                        displayToolTipMessage("Please configure the router normally.");
                    }
                    else if (!isV)
                    {
                        displayToolTipMessage("Unable to start WiFi driver!");
                    }

                    Mouse.OverrideCursor = null;
                }
            }
            catch (Exception ex)
            {
                // Any exception re-enables the toggle and clears the wait cursor, so the UI is not
                // left locked.
                log.Error(" ", ex);
                ToggleButton.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
            log.Info(" ended");
        }



        //internet sharing and VWR configuring!
        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            // Opens ConfigureWindow as a modal dialog and acts on its result. IsApplying false
            // means it was cancelled. If ConfigurationApplied is set, the router is marked
            // configured and the toggle runs. Otherwise the hosted adapter's state decides whether
            // to start now or to tell the user to restart.
            try
            {
                log.Info(" btnChange_Clicked");

                ConfigureWindow configureWindow = new ConfigureWindow();
                isMyChildAlive = true;

                // A topmost main window would cover a normal dialog, so the dialog is made topmost
                // when the window is pinned.
                if (isPinned)
                {
                    log.Info(" here");
                    configureWindow.Topmost = true;
                }

                configureWindow.ShowDialog();

                if (configureWindow.IsApplying)
                {
                    if (configureWindow.ConfigurationApplied)
                    {
                        log.Info(" the Virtual adapter is down, and the app restart");

                        isVWRConfigured = true;
                        // btnStart_Click chooses start or stop from the current netsh status, so
                        // this call stops the network when it is already running.
                        btnStart_Click(new object(), new RoutedEventArgs());
                    }
                    else
                    {
                        #region
                        NetworkInterface np = null;
                        foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                        {
                            if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                            {
                                log.Info("NetID:" + nic.Name + "  nick name:" + nic.Description + "  status:" + nic.OperationalStatus.ToString());
                                if (nic.Description.ToLower().Contains("microsoft") && nic.Description.ToLower().Contains("microsoft") && nic.Description.ToLower().Contains("hosted"))
                                {
                                    log.Info("!!!!!!!!!!!!!!!virtual Wfi exit status:" + nic.OperationalStatus.ToString());
                                    np = nic;
                                    // Stops at the first matching interface, unlike the loop in
                                    // btnStart_Click, which keeps the last one.
                                    break;
                                }
                            }
                        }
                        #endregion
                        // A missing hosted adapter counts as stopped, so the start below tries to
                        // bring it up.
                        if (np == null || np.OperationalStatus == OperationalStatus.Down)//if wifi is stoped  then start it
                        {
                            log.Info(" virtual Wfi is currently stopped Irestart it");
                            isVWRConfigured = true;
                            btnStart_Click(new object(), new RoutedEventArgs());
                        }
                        else
                        {
                            displayToolTipMessage("New configurations will be applayed after your restart the app!");
                            log.Warn("configureWindow.text=" + configureWindow.CommandOutput + "   configureWindow.ssid=" + configureWindow.CommandRan.ToString() + "isVirtualUp:" + configureWindow.VirtualNetworkUp.ToString());
                            // With the flag false, btnStart_Click refuses to run until a later
                            // refresh finds the settings configured and the WLAN service running.
                            isVWRConfigured = false;
                        }
                    }
                }
                else
                {
                    log.Info(" cancel was pressed!! nothing happened");
                }

                isMyChildAlive = false;
            }
            catch (Exception ex)
            {
                log.Error(" errorr", ex);
            }
            log.Info("ended");
        }

        //userInterface!
        private void imgPin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                log.Info(" imgPin_MouseLeftButtonUp");

                // Flipping Topmost pins or unpins the window. isPinned follows it, and the pin
                // icon is moved and rotated to 316 degrees when pinned, or back to 0 when not.
                Topmost = !Topmost;

                if (Topmost)
                {
                    log.Info(" rotate to up");
                    isPinned = true;
                    PinIcon.Margin = new Thickness(223d, 15d, 0d, 0d);
                    PinIcon.RenderTransform = new RotateTransform(316);
                }
                else
                {
                    log.Info(" rotate to normal");
                    isPinned = false;
                    PinIcon.Margin = new Thickness(222d, 7d, 0d, 0d);
                    PinIcon.RenderTransform = new RotateTransform(0);
                }

                log.Info(" while on pin");
            }
            catch(Exception ex)
            {
                log.Error(" error ", ex);
            }
        }

        /// <summary>
        /// Shows a balloon from the tray icon with a fixed title. The icon is made visible first,
        /// so the balloon also appears after the icon was hidden. The ShowBalloonTip argument is a
        /// timeout in milliseconds.
        /// </summary>
        public static void displayToolTipMessage(string messageToDisplay)
        {
            try
            {
                m_systray.BalloonTipText = messageToDisplay;
                m_systray.BalloonTipTitle = "Virtual WiFi Router";
                m_systray.Visible = true;
                m_systray.ShowBalloonTip(3);
            }
            catch (Exception ex)
            {
                log.Error(" error while displaying systray message", ex);
            }
        }

        /// <summary>
        /// Checks the WLAN AutoConfig service "WlanSvc". A stopped service is started and waited
        /// for. Every status other than Stopped also returns true. The result is false when the
        /// handle is invalid or any exception occurs, such as the service being absent or starting
        /// it being denied.
        /// </summary>
        private Boolean ckvirtual()
        {
            Boolean isExist = false;
            try
            {
                using (ServiceController serviceVirtual = new ServiceController("WlanSvc"))
                {
                    if (!serviceVirtual.ServiceHandle.IsInvalid)
                    {
                        if (serviceVirtual.Status == ServiceControllerStatus.Stopped)
                        {
                            serviceVirtual.Start();
                            // WaitForStatus with no timeout blocks this thread until the service
                            // reports Running.
                            serviceVirtual.WaitForStatus(ServiceControllerStatus.Running);
                            isExist = true;
                        }
                        else if (serviceVirtual.Status == ServiceControllerStatus.StartPending ||
                            serviceVirtual.Status == ServiceControllerStatus.Running)
                        {
                            isExist = true;
                        }
                        else
                        {
                            isExist = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(" error l ", ex);
                isExist = false;
            }
            return isExist;
        }

        /// <summary>
        /// Clears Lan_list and rebuilds it from every approved-media connection that is connected.
        /// c_router is set to the hosted connection, which is connected when no hosted interface is
        /// visible. The hosted connection is kept out of Lan_list by the else-if. An exception part
        /// way through leaves the list partly filled.
        /// </summary>
        private void Refresh()
        {
            try
            {
                Lan_list.Clear();
                foreach (INetConnection NetCon in NetSharingManager.EnumEveryConnection)
                {
                    INetConnectionProps netConnectionProps = NetSharingManager.get_NetConnectionProps(NetCon);
                    if (netConnectionProps.DeviceName.ToLower().Contains("microsoft") &&
                        netConnectionProps.DeviceName.ToLower().Contains("hosted"))
                    {
                        // The loop does not break, so when several connections match, c_router
                        // ends as the last one.
                        c_router = new ConnectionSharingContext(NetCon, netConnectionProps, NetSharingManager.get_INetSharingConfigurationForINetConnection(NetCon));
                        if (!isVirtualUp())
                        {
                            NetCon.Connect();
                        }
                    }
                    else if (isApprovedMediaTypePublic(netConnectionProps) && netConnectionProps.Status == tagNETCON_STATUS.NCS_CONNECTED)//choose these type devices only
                    {
                        INetSharingConfiguration currentConfiguration = NetSharingManager.get_INetSharingConfigurationForINetConnection(NetCon);
                        Lan_list.Add(new ConnectionSharingContext(NetCon, netConnectionProps, currentConfiguration));//save each one
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(" error on Refresh", ex);
            }
        }

        private Boolean connectToConnection()
        {
            Boolean ret = false;

            // Refresh rebuilds Lan_list and c_router, and disableSharing() clears existing sharing.
            // Both must happen before the loop assigns the new sharing types.
            Refresh();
            // Sharing is removed from every connection before new roles are given, so at most the
            // selected connection and the hosted adapter end up sharing.
            disableSharing();
            try
            {
                foreach (ConnectionSharingContext mc in Lan_list)
                {
                    // Index 0 of the list is "none", which matches no connection name. Choosing it
                    // shares nothing, since disableSharing() already cleared sharing on every
                    // connection.
                    if (mc.getName() == ConnectionList.Items[ConnectionList.SelectedIndex].ToString())
                    {
                        // The selected connection becomes the public (Internet-side) end of ICS
                        // and the hosted adapter the private end.
                        mc.setNewType(tagSHARINGCONNECTIONTYPE.ICSSHARINGTYPE_PUBLIC);
                        c_router.setNewType(tagSHARINGCONNECTIONTYPE.ICSSHARINGTYPE_PRIVATE);
                    }
                }

                // True once the loop finishes, even when no name matched. An invalid SelectedIndex
                // of -1 or a null c_router throws inside the try and gives false.
                ret = true;
                System.Threading.Thread.Sleep(10);
            }
            catch (Exception e)
            {
                ret = false;
                log.Error(" ", e);
            }
            return ret;
        }

        private void disableSharing()
        {
            try
            {
                // An approved media type passes one of the two checks whatever its status, because
                // the public check only excludes NCS_DISCONNECTED and the private check then
                // accepts those. Sharing is therefore disabled on every connection of those seven
                // media types. The first exception stops the rest of the loop.
                foreach (INetConnection NetCon in NetSharingManager.EnumEveryConnection)
                {
                    INetConnectionProps netConnectionProps = NetSharingManager.get_NetConnectionProps(NetCon);
                    // Get the connection type
                    if (isApprovedMediaTypePublic(netConnectionProps))
                    {
                        NetSharingManager.get_INetSharingConfigurationForINetConnection(NetCon).DisableSharing();
                    }
                    else if (isApprovedMediaTypePrivate(netConnectionProps))
                    {
                        NetSharingManager.get_INetSharingConfigurationForINetConnection(NetCon).DisableSharing();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(" error on internet sharing disable", ex);
            }
        }

        /// <summary>
        /// Accepts the seven media types LAN, direct, ISDN, phone, PPPoE, tunnel and bridge,
        /// whatever the connection status.
        /// </summary>
        private Boolean isApprovedMediaTypePrivate(INetConnectionProps netConnectionProps)
        {
            return netConnectionProps.MediaType == tagNETCON_MEDIATYPE.NCM_LAN
                || netConnectionProps.MediaType == tagNETCON_MEDIATYPE.NCM_DIRECT
                || netConnectionProps.MediaType == tagNETCON_MEDIATYPE.NCM_ISDN
                || netConnectionProps.MediaType == tagNETCON_MEDIATYPE.NCM_PHONE
                || netConnectionProps.MediaType == tagNETCON_MEDIATYPE.NCM_PPPOE
                || netConnectionProps.MediaType == tagNETCON_MEDIATYPE.NCM_TUNNEL
                || netConnectionProps.MediaType == tagNETCON_MEDIATYPE.NCM_BRIDGE;
        }

        /// <summary>
        /// The same seven media types as the private check, but excludes connections whose status
        /// is NCS_DISCONNECTED. Statuses such as media-disconnected still pass.
        /// </summary>
        private Boolean isApprovedMediaTypePublic(INetConnectionProps netConnectionProps)
        {
            return (netConnectionProps.MediaType == tagNETCON_MEDIATYPE.NCM_LAN
                || netConnectionProps.MediaType == tagNETCON_MEDIATYPE.NCM_DIRECT
                || netConnectionProps.MediaType == tagNETCON_MEDIATYPE.NCM_ISDN
                || netConnectionProps.MediaType == tagNETCON_MEDIATYPE.NCM_PHONE
                || netConnectionProps.MediaType == tagNETCON_MEDIATYPE.NCM_PPPOE
                || netConnectionProps.MediaType == tagNETCON_MEDIATYPE.NCM_TUNNEL
                || netConnectionProps.MediaType == tagNETCON_MEDIATYPE.NCM_BRIDGE)
                && !(netConnectionProps.Status == tagNETCON_STATUS.NCS_DISCONNECTED);
        }

        /// <summary>
        /// Appends to Lan_list, without clearing it, every connected approved-media connection that
        /// is not the hosted adapter. It does nothing when the sharing manager reports that sharing
        /// is not installed. Unlike Refresh, it leaves c_router alone.
        /// </summary>
        private void getDevices()
        {
            try
            {
                if (NetSharingManager.SharingInstalled)
                {
                    foreach (INetConnection NetCon in NetSharingManager.EnumEveryConnection)
                    {
                        INetConnectionProps netConnectionProps = NetSharingManager.get_NetConnectionProps(NetCon);
                        // Get the connection type
                        if (isApprovedMediaTypePublic(netConnectionProps))
                        {
                            if (netConnectionProps.Status == tagNETCON_STATUS.NCS_CONNECTED)
                            {
                                if (!(netConnectionProps.DeviceName.ToLower().Contains("microsoft") &&
                                    netConnectionProps.DeviceName.ToLower().Contains("hosted")))
                                {
                                    INetSharingConfiguration currentNetConfig = NetSharingManager.get_INetSharingConfigurationForINetConnection(NetCon);
                                    Lan_list.Add(new ConnectionSharingContext(NetCon, netConnectionProps, currentNetConfig));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(" ", ex);
            }
        }

        /**
         * This method checks the combobox with LAN devices
         * @param refreshComboBox A boolean to check if we refresh the combobox or not
        
         **/

        private ArrayList getLanDevices(Boolean refreshComboBox)
        {
            // The names are always returned. The combo box is refilled only when refreshComboBox is
            // true.
            ArrayList m_list = new ArrayList();

            try
            {
                if (refreshComboBox)
                {
                    ConnectionList.Items.Clear();
                    // "none" sits at index 0 and the names follow in Lan_list order, so combo
                    // index n matches Lan_list[n - 1]. connectToConnection matches by name, and
                    // "none" matches no connection.
                    ConnectionList.Items.Add("none");
                }

                foreach (ConnectionSharingContext temp in Lan_list)
                {
                    m_list.Add(temp.getName());

                    if (refreshComboBox)
                        ConnectionList.Items.Add(temp.getName());
                }
            }
            catch (Exception ex)
            {
                log.Error(" can't refresh the combobox", ex);
            }

            return m_list;
        }

        /// <summary>
        /// Runs one command line through cmd and blocks until it exits, then returns all of
        /// standard output. Any failure to start or read, for example after Window_Closing has set
        /// processStartInfo to null, returns an empty string, which callers treat as no value.
        /// </summary>
        public static string RunCommand(string command)
        {
            string s = String.Empty;
            try
            {
                Process proc = new Process();
                // This single static start info is shared by every call. Each call overwrites
                // Arguments before starting. The command runs through cmd /c, since each is a whole
                // command line, often piped into find.
                processStartInfo.Arguments = "/c " + command;

                proc.StartInfo = processStartInfo;
                // Error output is redirected but this method returns only standard output.
                proc.Start();
                proc.WaitForExit();
                s = proc.StandardOutput.ReadToEnd();
            }
            catch (Exception ex)
            {
                log.Error(" ", ex);
            }
            return s;
        }

        /// <summary>
        /// Returns the enum member's DescriptionAttribute text, or its name when it has none. For
        /// example, NetshField.SSID_Name gives "SSID name" and NetshField.Status gives "Status".
        /// </summary>
        private static string description(Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(
            typeof(DescriptionAttribute), false);
            if (attributes.Length > 0)
            {
                return attributes[0].Description;
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Runs the netsh command that holds the field's label and filters its output with find on
        /// the quoted label. It then returns the value from the first line that holds both the
        /// label and a colon. The user security key and driver fields use their own commands, and
        /// every other field reads "netsh wlan show hostednetwork". On any failure the result is an
        /// empty string.
        /// </summary>
        public static string getValueInStatus(NetshField mode)
        {
            string tmp = string.Empty;
            string val = string.Empty;
            #region
            try
            {
                char[] trimChars = { '\r' };
                string str = description(mode);
                string text = string.Empty;
                if (mode != NetshField.Usersecuritykey
                    && mode != NetshField.netshwlanshowdrivers)
                {
                    text = FindInHostedNetworkStatus("\"" + str + "\"");
                }
                else if (mode == NetshField.netshwlanshowdrivers)
                {
                    // The label is searched for alone, since netsh pads it before the colon; the
                    // loop below takes the first line that holds the label and a colon.
                    text = RunCommand("netsh wlan show drivers" + " | find " + "\"" + str + "\"");
                }
                else if (mode == NetshField.Usersecuritykey)
                {
                    text = RunCommand("netsh wlan show hosted key" + " | find " + "\"" + str + "\"");
                }

                // Splitting on '\r' leaves a leading '\n' on every piece after the first. The
                // final Trim removes it from a returned value.
                string[] array = text.Split(trimChars);
                if (String.Compare(str, "BSSID") != 0)
                {
                    foreach (string item in array)
                    {
                        tmp = item;
                        tmp = tmp.Replace(Environment.NewLine, String.Empty);
                        // Length > 1 skips empty pieces and pieces holding only the leftover '\n'.
                        if (tmp.Length > 1
                            && tmp.LastIndexOf(':') != -1
                            && tmp.LastIndexOf(str.Replace(Environment.NewLine, String.Empty)) != -1)
                        {
                            // The value is everything after the first colon, without netsh's
                            // padding, so that callers can compare it exactly.
                            val = tmp.Substring(tmp.IndexOf(':') + 1).Trim();
                            // The first qualifying line wins. For example, the line '    SSID name
                            // : "Home"' gives '"Home"', and the caller removes the quotes.
                            break;
                        }
                    }
                }
                else
                {
                    foreach (string source in array)
                    {
                        tmp = source;
                        tmp = tmp.Replace(Environment.NewLine, String.Empty);
                        // The BSSID field takes the line that contains "Mac address" and returns
                        // its text from the second character up to just before that phrase. With
                        // no such line the value stays empty.
                        if (tmp.Length > 1 &&
                            tmp.LastIndexOf(':') != -1 &&
                            tmp.LastIndexOf("Mac address") != -1)
                        {
                            val = tmp.Substring(1, tmp.LastIndexOf("Mac address") - 1);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(" error on getting status ", e);
            }
            #endregion

            return val;
        }

        /// <summary>
        /// The argument is already quoted, and find filters the hostednetwork report down to lines
        /// holding that text. Without /i, find matches case-sensitively.
        /// </summary>
        private static string FindInHostedNetworkStatus(string command)
        {
            string s = String.Empty;
            try
            {
                s = RunCommand("netsh wlan show hostednetwork | find " + command);

            }
            catch (Exception e)
            {
                log.Error("command was" + command + " > ", e);
            }
            return s;
        }

        /// <summary>
        /// Reports the live state of the first hosted wireless interface found: true only when it
        /// is Up. The first match decides either way, and no match gives false.
        /// </summary>
        public static Boolean VirtualOperationalStatus()
        {
            Boolean ret = false;

            try
            {
                log.Info(" enter");
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        if (nic.Description.ToLower().Contains("microsoft") &&
                            nic.Description.ToLower().Contains("microsoft") &&
                            nic.Description.ToLower().Contains("hosted"))
                        {
                            log.Info(" is: " + nic.OperationalStatus.ToString());

                            if (nic.OperationalStatus == OperationalStatus.Up)
                            {
                                ret = true;
                                break;
                            }
                            else
                            {
                                ret = false;
                                break;
                            }
                        }
                    }
                }
                log.Info(" log:" + ret.ToString());
                log.Info(" exit");
            }
            catch (Exception ex)
            {
                log.Error(" error on", ex);
            }

            return ret;
        }

        /// <summary>
        /// True when any Wireless80211 interface with "microsoft" and "hosted" in its description
        /// exists, whether it is up or down. Callers use false as the cue to connect the adapter.
        /// </summary>
        public static Boolean isVirtualUp()
        {
            Boolean ret = false;
            try
            {
                log.Info(" enter");
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        if (nic.Description.ToLower().Contains("microsoft") &&
                            nic.Description.ToLower().Contains("microsoft") &&
                            nic.Description.ToLower().Contains("hosted"))
                        {
                            ret = true;
                            break;
                        }
                    }
                }
                log.Info(" log:" + ret.ToString());
                log.Info(" exit");
            }
            catch (Exception ex)
            {
                log.Error(" error is", ex);
            }
            return ret;
        }

        /// <summary>
        /// Calls Connect on the first hosted-adapter connection. True only means that the call
        /// returned without an exception, not that the adapter is up. It is false when no such
        /// connection exists or an exception is caught.
        /// </summary>
        public static Boolean EnableVirtual()
        {
            Boolean ret = false;

            try
            {
                log.Info(" enter");
                foreach (INetConnection NetCon in NetSharingManager.EnumEveryConnection)
                {
                    INetConnectionProps netConnectionProps = NetSharingManager.get_NetConnectionProps(NetCon);

                    if (netConnectionProps.DeviceName.ToLower().Contains("microsoft") &&
                        netConnectionProps.DeviceName.ToLower().Contains("hosted"))
                    {
                        NetCon.Connect();
                        ret = true;
                        break;
                    }
                }
                log.Info(" log:" + ret.ToString());
                log.Info(" exit");
            }
            catch (Exception ex)
            {
                log.Error(" error on endabling", ex);
            }
            return ret;
        }


        /// <summary>
        /// Sets c_router to the first hosted-adapter connection and connects it only when
        /// isVirtualUp sees no hosted interface. It stops after the first match either way, and
        /// leaves c_router unchanged when there is none.
        /// </summary>
        private void getVirtual()
        {
            try
            {
                foreach (INetConnection NetCon in NetSharingManager.EnumEveryConnection)
                {
                    INetConnectionProps netConnectionProps = NetSharingManager.get_NetConnectionProps(NetCon);

                    if (netConnectionProps.DeviceName.ToLower().Contains("microsoft") &&
                        netConnectionProps.DeviceName.ToLower().Contains("hosted"))
                    {
                        c_router = new ConnectionSharingContext(NetCon, netConnectionProps, NetSharingManager.get_INetSharingConfigurationForINetConnection(NetCon));

                        if (isVirtualUp())
                        {
                            break;
                        }
                        else
                        {
                            NetCon.Connect();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(" Virtual wifi error", ex);
            }
        }

        /// <summary>
        /// Releases the tray icon and clears the shared static state when the window closes. The
        /// close is never cancelled.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                m_systray.Dispose();

                NetSharingManager = null;

                Lan_list.Clear();
                Lan_list = null;
                c_router = null;

                processStartInfo = null;
                ssidSuccess = string.Empty;
                passwordSuccess = string.Empty;
                ssidAndPasswordSuccess = string.Empty;
                StartedSuccessMessage = string.Empty;
                StoppedSuccessMessage = string.Empty;
            }
            catch (Exception ex)
            {
                log.Error(" error while closing", ex);
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            try
            {
                // Hides on losing focus unless the window is pinned or one of its dialogs is open.
                // show is set to false so the next left tray click shows the window again.
                if (!isPinned && !isMyChildAlive)
                {
                    Hide();
                    show = false;
                }
            }
            catch (Exception ex)
            {
                log.Error(" error on deactivated", ex);
            }
        }

        /**
         * This method gets the client info from netsh and then
         * get the name and IP
         **/
        private void btnClients_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Fills the client list. The client count comes from netsh, each client MAC comes
                // from the hostednetwork report, and each MAC is looked up in the ARP table to get
                // an IP. Each IP is pinged and then resolved to a host name. The collection is
                // cleared on every pass, including the retry passes.
                Mouse.OverrideCursor = Cursors.Wait;
                varListViewItems.Clear();

                string noOfClients = getValueInStatus(NetshField.NumberOfClients);

                if (!String.IsNullOrEmpty(noOfClients))
                {
                    this.ClientCountLabel.Content = noOfClients;
                }
                else
                {
                    // "--" is shown when netsh gives no client count, for example when the network
                    // is stopped.
                    this.ClientCountLabel.Content = "--";
                }

                // find "-" keeps only lines that contain a hyphen. The loop below then keeps only
                // those that also contain "Mac".
                string listOfClientsMacs = RunCommand("netsh wlan show hostednetwork | find \"" + "-" + "\"");
                char[] trimChars = { '\n' };
                string[] array = listOfClientsMacs.Split(trimChars);

                foreach (string str in array)
                {
                    if (!String.IsNullOrEmpty(str) && str.LastIndexOf("Mac") != -1)
                    {
                        string tmp = string.Empty;
                        tmp = str.Replace(Environment.NewLine, string.Empty);
                        // Each client line holds a client MAC followed by the word "Mac"; lines
                        // without it, such as netsh's separators, are skipped above.
                        // The MAC is the text before that word.
                        int index = tmp.LastIndexOf("Mac");
                        // For example, "  aa:bb:cc:dd:ee:ff   Mac" becomes "  aa:bb:cc:dd:ee:ff
                        // ", and the next line turns it into "  aa-bb-cc-dd-ee-ff   ". The
                        // surrounding spaces stay in the text passed to find.
                        tmp = tmp.Substring(0, index);
                        // arp -a on Windows writes MAC addresses with hyphens, so the colons are
                        // swapped to match its lines.
                        tmp = tmp.Replace(':', '-');

                        string arpCommand = "arp -a | find " + "\"" + tmp;
                        string s = RunCommand(arpCommand);

                        // Removes find's no-match message, so that only real ARP lines are left to
                        // parse.
                        s = s.Replace("No match found for the specified search criteria.", string.Empty);

                        char[] trimChars1 = { '\r' };
                        string[] arpLines = s.Split(trimChars1);

                        foreach (string arpLine in arpLines)
                        {
                            if (!String.IsNullOrEmpty(arpLine))
                            {
                                // The IP is the text in the ARP line before the MAC.
                                string ipAddress = arpLine.Substring(0, arpLine.LastIndexOf(tmp));
                                ipAddress = ipAddress.Replace(Environment.NewLine, string.Empty);

                                Ping pingSender = new Ping();

                                PingOptions options = new PingOptions();
                                options.DontFragment = true;

                                string data = "a";
                                byte[] buffer = Encoding.ASCII.GetBytes(data);
                                // Each client gets one ping with a 1200 ms timeout, a single-byte
                                // payload and DontFragment set.
                                int timeout = 1200;

                                try
                                {
                                    PingReply reply = pingSender.Send(ipAddress, timeout, buffer, options);

                                    if (reply.Status == IPStatus.Success)
                                    {
                                        // GetHostEntry on an IP string does a reverse DNS lookup.
                                        // If it or the ping fails, the empty catch below drops
                                        // that client silently.
                                        IPHostEntry hostEntry = Dns.GetHostEntry(ipAddress);

                                        varListViewItems.Add(new DeviceEntry(hostEntry.HostName, ipAddress));
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }

                ClientList.DataContext = varListViewItems;

                // Retries when netsh reports a nonzero count that differs from the number
                // resolved. For example, with a count of "2" and 1 entry found, the attempts go 0
                // to 1 and the method recurses. Once attempts reach 3, the next pass resets to 0
                // and stops. A non-numeric count makes Convert.ToInt32 throw, which is logged.
                if (!string.IsNullOrEmpty(noOfClients) &&
                    Convert.ToInt32(noOfClients) != 0 &&
                    varListViewItems.Count != Convert.ToInt32(noOfClients) &&
                    clientRefreshAttempts < MaxClientRefreshAttempts)
                {
                    clientRefreshAttempts++;
                    btnClients_Click(new object(), new RoutedEventArgs());
                }
                else
                {
                    clientRefreshAttempts = 0;
                }
            }
            catch (Exception ex)
            {
                log.Error(" error on", ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Full refresh. It ensures the WLAN service is running, sets isVWRConfigured and the
            // SSID, finds the hosted adapter, rebuilds Lan_list, sets the toggle labels from the
            // adapter status, and refills the combo box.
            try
            {
                log.Info(" started");
                Mouse.OverrideCursor = Cursors.Wait;
                Boolean isRunning = false;

                isRunning = ckvirtual();

                //It check that if no SSID is set then it means there's no Internet sharing 
                string settings = getValueInStatus(NetshField.Settings);

                // If the WLAN service cannot be found or started, the router is treated as
                // unconfigured, whatever netsh reports. netsh writes <Not configured>, so the words
                // are searched for.
                if (settings.LastIndexOf(description(NetshField.Notconfigured)) != -1 || !isRunning)
                {
                    // The service result and the settings text are checked together, so a service
                    // that cannot be started also marks the router as not configured.
                    isVWRConfigured = false;
                }
                else
                {
                    isVWRConfigured = true;

                    // netsh quotes the SSID, and Trim('"') removes the quotes, so '"Home"' is
                    // shown as Home.
                    SsidLabel.Content = (getValueInStatus(NetshField.SSID_Name).Trim('"'));
                }

                // getVirtual must run first so c_router is current when its status is read below.
                // getDevices only appends, so the list is cleared before it.
                getVirtual();
                Lan_list.Clear();
                getDevices();

                // An adapter status other than connected or media-disconnected, or a null
                // c_router, leaves the toggle and menu labels as they were.
                if (c_router != null && (c_router.getCurrent() == tagNETCON_STATUS.NCS_CONNECTED))
                {
                    ConnectionList.IsEnabled = false;
                    ToggleButton.Content = "Stop...";
                    m_systray.ContextMenuStrip.Items[1].Text = "Stop...";
                    ToggleButton.IsEnabled = true;

                }
                else if (c_router != null && (c_router.getCurrent() == tagNETCON_STATUS.NCS_MEDIA_DISCONNECTED))
                {
                    ConnectionList.IsEnabled = true;

                    ToggleButton.Content = "Start";
                    m_systray.ContextMenuStrip.Items[1].Text = "Start...";
                    ToggleButton.IsEnabled = true;
                }

                ConnectionList.Items.Clear();
                getLanDevices(true);
                int i = ConnectionList.Items.Count;

                // With one item only "none" exists. With more, index 1, the first real connection,
                // is selected by default.
                if (i == 1) // only <none> is returned
                {
                    ConnectionList.SelectedIndex = 0;
                }
                else if (i > 1) // both <none> and an LAN adapter is there
                {
                    ConnectionList.SelectedIndex = 1;
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                log.Error(" error on", ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                log.Info(" exit");
            }
        }

        private void hlGHLog_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's URI with the shell. Setting Handled stops the Hyperlink from also
            // navigating by itself.
            System.Diagnostics.Process.Start(
                new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// Downloads a version text file to the common application data folder and parses its first
        /// line as a Version. It compares that with this assembly's version and offers to open the
        /// download page when the running version is older. The temporary file is deleted before
        /// and after. A download or parse failure is only logged.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                log.Info(" ");
                string data = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\VirtualRouterUpdate.txt";

                if (File.Exists(data))
                    File.Delete(data);

                Version newVersion;
                WebClient webClient = new WebClient();
                webClient.DownloadFile("https://updates.example/VirtualWiFiRouter/Version.txt", data);

                using (StreamReader streamReader = new StreamReader(data))
                {
                    // Version(string) needs two to four numeric parts. A null, empty or malformed
                    // first line throws, and the catch logs it.
                    newVersion = new Version(streamReader.ReadLine());
                }

                if (File.Exists(data))
                    File.Delete(data);


                if (newVersion != null)
                {
                    Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

                    if (currentVersion.CompareTo(newVersion) < 0)
                    {
                        log.Info(" Current installation version: " + currentVersion.ToString() + ". New installation version: " + newVersion.ToString());

                        MessageBoxResult result = MessageBox.Show(
                              "There is a new version of the Virtual WiFi Router recently released. Do you want to open the download page now?"
                            , "New Version Found"
                            , MessageBoxButton.YesNo
                            , MessageBoxImage.Question
                            );

                        if (result == MessageBoxResult.Yes)
                        {
                            System.Diagnostics.Process.Start("https://updates.example/VirtualWiFiRouter/releases");
                        }
                    }
                    else
                    {
                        displayToolTipMessage("You've the last version already :)");
                    }
                }
                log.Info(" ");
            }
            catch (Exception ex)
            {
                log.Error(" error while check internet", ex);
            }
        }

        private void showLogs_Click(object sender, RoutedEventArgs e)
        {
            // Opens the log file with its associated application. Any failure is ignored.
            try
            {                
                if (File.Exists(m_logPath))
                    System.Diagnostics.Process.Start(m_logPath);
            }
            catch (Exception)
            {
            }
        }

        private void btnReportProblem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The balloon appears only when newBind has reset logging successfully.
                if (newBind())
                    displayToolTipMessage("Now you can sending the log file.");
            }
            catch (Exception)
            {
            }
        }

        bool newBind()
        {
            bool retValue = false;
            try
            {
                // Shutdown closes every appender, which releases the log file so it can be
                // deleted. The logger is then fetched again and bindlog configures a fresh file.
                // Any failure returns false.
                LogManager.Shutdown();

                if (File.Exists(m_logPath))
                    File.Delete(m_logPath);
                
                log = LogManager.GetLogger(typeof(MainWindow));
                this.bindlog();

                retValue = true;
            }
            catch (Exception)
            {
                retValue = false;
            }
            return retValue;
        }

        private void btnDriversViewer_Click(object sender, RoutedEventArgs e)
        {
            string value = string.Empty;

            try
            {
                // Reads the "Hosted network supported" value from netsh wlan show drivers and
                // shows it in a balloon after removing any double quotes. An empty value gives the
                // warning balloon instead.
                string result = getValueInStatus(NetshField.netshwlanshowdrivers);

                char[] trimChars = { '"' };
                value = result.Trim(trimChars);

                if (!String.IsNullOrEmpty(value))
                {
                    displayToolTipMessage(value);
                }
                else
                {
                    log.Warn(" result null");
                    displayToolTipMessage("Can't detect your driver support. Please forward the log file to:\nhttps://support.example/VirtualWiFiRouter");
                }
            }
            catch (Exception ex)
            {
                log.Error(value + " -->> error while checking driver", ex);
            }
        }

        /// <summary>
        /// Called through the Dispatcher when the session ends. It stops the network, rebuilds the
        /// connection state and removes sharing. It differs from the lower-case disable, which only
        /// changes controls. Dispatcher callbacks must return an object, so it returns null.
        /// </summary>
        private object Disable(object state)
        {
            RunCommand("netsh wlan stop hostednetwork");
            Refresh();
            disableSharing();
            return null;
        }

        /// <summary>
        /// Puts the controls in the running state: the connection choice is locked, and the toggle
        /// and tray item 1 read "Stop...".
        /// </summary>
        private object enable(object state)
        {
            ConnectionList.IsEnabled = false;
            ToggleButton.Content = "Stop...";
            ToggleButton.IsEnabled = true;
            m_systray.ContextMenuStrip.Items[1].Text = "Stop...";
            return null;
        }

        /// <summary>
        /// Puts the controls in the stopped state: the connection choice is unlocked, the toggle
        /// reads "Start" and tray item 1 reads "Start...".
        /// </summary>
        private object disable(object state)
        {
            ConnectionList.IsEnabled = true;
            ToggleButton.Content = "Start";
            ToggleButton.IsEnabled = true;
            m_systray.ContextMenuStrip.Items[1].Text = "Start...";
            return null;
        }

        /// <summary>
        /// Only resets the wait cursor, so it needs no instance state.
        /// </summary>
        private static object hide_progress(object state)
        {
            Mouse.OverrideCursor = null;
            return null;
        }

        /// <summary>
        /// Backs the client list. btnClients_Click sets it as ClientList's DataContext and clears
        /// it at the start of every pass.
        /// </summary>
        private ObservableCollection<DeviceEntry> varListViewItems = new ObservableCollection<DeviceEntry>();

        /// <summary>
        /// One row of the client list: the reverse-DNS host name and the IP text as parsed from the
        /// ARP line.
        /// </summary>
        public sealed class DeviceEntry
        {
            private string _DeviceName;
            private string _DeviceIpAddress;

            public DeviceEntry(string DeviceName, string DeviceIpAddress)
            {
                this.DeviceName = DeviceName;
                this.DeviceIpAddress = DeviceIpAddress;
            }

            public string DeviceName
            {
                get { return this._DeviceName; }
                set { this._DeviceName = value; }
            }

            public string DeviceIpAddress
            {
                get { return this._DeviceIpAddress; }
                set { this._DeviceIpAddress = value; }
            }
        }

        /// <summary>
        /// Each member names a netsh output label through its Description, or through its name when
        /// there is none. Started, Notavailable, Notstarted and Notconfigured name netsh values in
        /// the same way, and are compared through description() against parsed values.
        /// </summary>
        public enum NetshField
        {
            Mode,
            Settings,
            [Description("SSID name")]
            SSID_Name,
            [Description("Max number of clients")]
            MaxNumberOfClients,
            Authentication,
            Cipher,
            Status,
            BSSID,
            [Description("Radio type")]
            RadioType,
            Channel,
            [Description("Number of clients")]
            NumberOfClients,
            /// <summary>
            /// Its description equals its name, and no netsh label is parsed for it in this class.
            /// </summary>
            [Description("GetClientsList")]
            GetClientsList,
            /// <summary>
            /// Has no Description, so description() returns "Started", the status text
            /// btnStart_Click compares against.
            /// </summary>
            Started,
            [Description("Not available")]
            Notavailable,
            [Description("Not started")]
            Notstarted,
            [Description("Not configured")]
            Notconfigured,
            /// <summary>
            /// Looked up in "netsh wlan show hosted key" output instead of the hostednetwork
            /// report.
            /// </summary>
            [Description("User security key")]
            Usersecuritykey,
            /// <summary>
            /// Looked up in "netsh wlan show drivers" output. The value behind this label is what
            /// the drivers button shows.
            /// </summary>
            [Description("Hosted network supported")]
            netshwlanshowdrivers
        }

    }
}
