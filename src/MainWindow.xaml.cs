/*
 * Runs a small always-on-top panel that is pinned to the bottom-right corner of the working area
 * and lives in the notification area. It reads an on/off status from a local INI file, or from a
 * suite INI when a registry work directory points to one, and mirrors that status on the toggle
 * button. Only one copy runs: a second launch broadcasts a registered window message, which the
 * first copy's window hook turns into a restore, and then exits. A named pipe listener on a
 * background thread accepts "GO2BIOS" requests and hands them to the UI thread to open the
 * GotoBios dialog. Two dispatcher timers drive the panel: one hides it 5.5 seconds after the
 * pointer leaves or focus is lost, and one polls the suite INI every 2.5 seconds while the panel
 * is shown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Pipes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Interop;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace FastBoot
{
    /// <summary>
    /// MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Full path of the local settings INI, set in the constructor and reused by FastBootEnable
        /// and FastBootDisable.
        /// </summary>
        private string setpath;
        /// <summary>
        /// Last status text read from an INI; only the exact string "1" counts as on, and anything
        /// else, including null, counts as off.
        /// </summary>
        private string sStatusOnOff;
        private int ScreenWidth;
        private int ScreenHeight;
        /// <summary>
        /// Screen and working-area values are re-read from SystemInformation at the start of each
        /// positioning pass. After the pass, RealBottom and RealRight hold DPI-scaled values, so
        /// reading them fresh each time keeps the scaling from compounding.
        /// </summary>
        private int RealLeft;
        private int RealRight;
        private int RealTop;
        private int RealBottom;
        private int TopShift;
        private NotifyIcon trayicon;
        private ContextMenuStrip m_menu;
        private BtnOnOff btn_OnOff;
        private Help help;
        private GotoBios gotobios;
        /// <summary>
        /// Cached copy of the "iOpenDialog" window resource; the handlers re-read the resource each
        /// time instead of trusting this field.
        /// </summary>
        private int iOpenDialog;
        /// <summary>
        /// AppliedDPI from the current user's registry, read once in the constructor; it stays 0 if
        /// the key is absent.
        /// </summary>
        private int iDPI;
        /// <summary>
        /// DPI scale factor derived from iDPI and used to turn physical working-area pixels into
        /// WPF units.
        /// </summary>
        private double NewDPI;
        private double tempBottom;
        private double tempRight;
        /// <summary>
        /// When true, pipe requests to open the GotoBios dialog are ignored.
        /// </summary>
        public bool bOpenGo2BIOS;
        private PipeServer _pipeServer;
        /// <summary>
        /// Set by Dispose(bool) so the clean-up body runs at most once.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Listens on a named pipe for one message per connection and raises PipeMessage with the
        /// decoded text, then starts a fresh server instance so later clients can connect.
        /// </summary>
        public class PipeServer
        {
            private NamedPipeServerStream pipeServer;
            private string _pipeName;

            /// <summary>
            /// Raised on the thread-pool thread that completed the read, not on the UI thread, so
            /// subscribers that touch WPF objects must marshal through a Dispatcher.
            /// </summary>
            public event DelegateMessage PipeMessage;

            /// <summary>
            /// Starts an asynchronous wait and returns at once. Any exception while creating the
            /// stream is caught, and Listen returns with no wait pending.
            /// </summary>
            public void Listen(string PipeName)
            {
                try
                {
                    _pipeName = PipeName;
                    // Inbound only, with at most one instance of this name at a time, so any
                    // earlier instance must be closed before another can be created.
                    pipeServer = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    // The stream is passed as the async state so the callback can end the wait on
                    // the exact instance that connected.
                    pipeServer.BeginWaitForConnection(new AsyncCallback(WaitForConnectionCallBack), pipeServer);
                }
                catch (Exception) { }
            }
            /// <summary>
            /// Closes and drops the instance stored in the field; the field holds only the instance
            /// created by Listen, while later ones are kept only as callback state.
            /// </summary>
            public void Relese()
            {
                if (pipeServer != null)
                {
                    pipeServer.Close();
                    pipeServer.Dispose();
                    pipeServer = null;
                }
            }
            /// <summary>
            /// Completes one connection: it ends the wait, reads a single message, raises
            /// PipeMessage, closes the instance and begins waiting on a new one, which chains the
            /// listener forever.
            /// </summary>
            private void WaitForConnectionCallBack(IAsyncResult iar)
            {
                try
                {
                    NamedPipeServerStream _pipeServer = (NamedPipeServerStream)iar.AsyncState;//get pipe
                    _pipeServer.EndWaitForConnection(iar);
                    // One read of at most 255 bytes, so a longer message is cut off. The buffer
                    // starts zero-filled, so unread bytes stay NUL.
                    byte[] txt = new byte[255];
                    _pipeServer.Read(txt, 0, 255);
                    // Decodes the whole 255-byte buffer as UTF-8 and then cuts at the first NUL.
                    // For example, "GO2BIOS" followed by 248 zero bytes becomes "GO2BIOS".
                    string Temp = Encoding.UTF8.GetString(txt, 0, txt.Length);
                    if (Temp.IndexOf("\0") > -1)
                    {
                        Temp = Temp.Remove(Temp.IndexOf("\0"));
                    }
                    // If no handler is attached, this call throws, and the catch below closes the
                    // instance and listens again.
                    PipeMessage(Temp);
                    // The old instance must be closed before the next one is created, because the
                    // pipe allows only one instance of this name.
                    _pipeServer.Close();
                    _pipeServer = null;
                    _pipeServer = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    _pipeServer.BeginWaitForConnection(new AsyncCallback(WaitForConnectionCallBack), _pipeServer);
                }
                catch (Exception)
                {
                    // A broken connection or a failed read closes this instance and listens again.
                    ((NamedPipeServerStream)iar.AsyncState).Close();
                    // Recovery creates a brand-new listener through Listen, which also stores the
                    // new instance in the field.
                    Listen(_pipeName);
                }
            }
        }


        /// <summary>
        /// Reads and writes UTF-16 strings on a caller-owned stream without closing it.
        /// </summary>
        public class StreamString
        {
            private Stream ioStream;
            private UnicodeEncoding streamEncoding;

            public StreamString(Stream ioStream)
            {
                this.ioStream = ioStream;
                streamEncoding = new UnicodeEncoding();
            }

            /// <summary>
            /// One read of up to 255 bytes; the whole buffer is decoded, so the unread tail becomes
            /// NUL characters, and an odd trailing byte does not make a full character.
            /// </summary>
            public string ReadString()
            {
                int len;
                len = 255;
                byte[] inBuffer = new byte[len];
                ioStream.Read(inBuffer, 0, len);
                return streamEncoding.GetString(inBuffer);
            }

            /// <summary>
            /// Writes at most 65535 bytes of the encoded text but returns the full encoded length,
            /// so a caller can compare the two to detect a cut-off write.
            /// </summary>
            public int WriteString(string outString)
            {
                byte[] outBuffer = streamEncoding.GetBytes(outString);
                int len = outBuffer.Length;
                if (len > UInt16.MaxValue)
                {
                    len = UInt16.MaxValue;
                }
                ioStream.Write(outBuffer, 0, len);
                ioStream.Flush();
                return outBuffer.Length;
            }
        }

        /// <summary>
        /// Signature of the PipeMessage event; the string is the decoded pipe text.
        /// </summary>
        public delegate void DelegateMessage(string Reply);

        /// <summary>
        /// Matches any message that contains "GO2BIOS" anywhere, so surrounding text is allowed.
        /// </summary>
        private void PipesMessageHandler(string message)
        {
            if (message.Contains("GO2BIOS"))
            {
               if(bOpenGo2BIOS==false)
               {
                  Show_GO2BIOS();
               }
            }
        }

        /// <summary>
        /// Opens the GotoBios dialog from any thread. When the panel is not active, it first pins
        /// the panel back into the corner and shows it, so the dialog has a position to rise from.
        /// </summary>
        private void Show_GO2BIOS()
        {
            try
            {
                // The pipe callback runs off the UI thread, so all window work is queued to the
                // dispatcher at Send priority. Exceptions inside the delegate are not caught by
                // the try around this call.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)delegate()
                {
                    // Stopping the hide timer keeps the panel from hiding under the dialog, and
                    // starting the INI poll keeps the toggle up to date while the panel is shown.
                    if (this.IsActive == true)
                    {
                        Timer.Stop();
                        Timer_detectINI.Start();
                        try
                        {
                            gotobios = new GotoBios(this);
                            gotobios.Top = this.Top;
                            gotobios.Left = this.Left;
                            // The dialog starts level with the panel and slides up over 2 seconds
                            // until its top is its own height, minus 10, above the panel's top, so
                            // it ends just above the panel.
                            DoubleAnimation animation1 = new DoubleAnimation(gotobios.Top - gotobios.Height + 10, new Duration(TimeSpan.FromMilliseconds(2000)));
                            gotobios.BeginAnimation(Window.TopProperty, animation1);
                            // ShowDialog blocks this dispatcher callback until the dialog closes.
                            gotobios.ShowDialog();
                        }
                        catch (System.Exception ex)
                        {
                        }
                    }
                    else if (this.IsActive == false)
                    {
                        // Same positioning pass as the constructor, repeated here because the
                        // panel may have been hidden or the working area may have changed since.
                        Timer.Stop();
                        Timer_detectINI.Start();
                        ScreenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
                        ScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                        RealLeft = System.Windows.Forms.SystemInformation.WorkingArea.Left;
                        RealRight = System.Windows.Forms.SystemInformation.WorkingArea.Right;
                        RealTop = System.Windows.Forms.SystemInformation.WorkingArea.Top;
                        RealBottom = System.Windows.Forms.SystemInformation.WorkingArea.Bottom;

                        // A taskbar at the top gives a positive working-area top; otherwise a
                        // working area shorter than the screen gives a negative shift.
                        if (RealTop > 0)
                            TopShift = RealTop;
                        else
                            if (ScreenHeight > RealBottom)
                                TopShift = RealBottom - ScreenHeight;

                        // See the constructor for a worked example of this scaling.
                        NewDPI = iDPI / 0.96 / 100;
                        tempBottom = RealBottom / NewDPI;
                        tempRight = RealRight / NewDPI;

                        RealBottom = (int)tempBottom;
                        RealRight = (int)tempRight;

                        this.Top = RealBottom - this.Height;
                        this.Left = RealRight - this.Width;
                        // The panel is shown before the dialog is created, so the dialog appears
                        // over a visible panel.
                        this.Show();
                        this.Topmost = true;
                        gotobios = new GotoBios(this);
                        gotobios.Top = this.Top;
                        gotobios.Left = this.Left;
                        DoubleAnimation animation = new DoubleAnimation(gotobios.Top - gotobios.Height + 10, new Duration(TimeSpan.FromMilliseconds(2000)));
                        gotobios.BeginAnimation(Window.TopProperty, animation);
                        gotobios.ShowDialog();
                    }
                });
            }
            catch (System.Exception ex)
            {
            }
        }
        /// <summary>
        /// Posts without waiting; used with HWND_BROADCAST to reach every top-level window.
        /// </summary>
        [DllImport("user32", EntryPoint = "PostMessage")]
        internal static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32", EntryPoint = "RegisterWindowMessage")]
        internal static extern int RegisterWindowMessage(string message);

        internal const int HWND_BROADCAST = 0xffff;
        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string in every process, so the
        /// copy that is already running recognises this value in WndProc.
        /// </summary>
        internal static readonly int WM_SHOWAPP = RegisterWindowMessage("WM_SHOWAPP_FAST_BOOT");

        /// <summary>
        /// Builds the whole panel in code. Unless the INI marks BIOS support, it shows a message
        /// and exits, and a second launch exits after waking the first.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Another process running the same executable path means a copy is already running; it
            // is asked to show itself, and this copy quits before any tray icon or pipe is
            // created.
            Process process = MainWindow.checkRunning();
            if (process != null)
            {
                PostMessage((IntPtr)HWND_BROADCAST, WM_SHOWAPP, IntPtr.Zero, IntPtr.Zero);
                System.Environment.Exit(0);
                return;
            }

            string sApplicationRoot = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            
            // Opened read-only; the AppliedDPI value is converted with Convert.ToInt16, so it must
            // be numeric text.
            RegistryKey key_WindowsMetric = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop\WindowMetrics", false);
            string sValue;
            if (key_WindowsMetric != null)
            {
                sValue = key_WindowsMetric.GetValue("AppliedDPI").ToString();
                iDPI = Convert.ToInt16(sValue);
            }

            ScreenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            ScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            RealLeft = System.Windows.Forms.SystemInformation.WorkingArea.Left;
            RealRight = System.Windows.Forms.SystemInformation.WorkingArea.Right;
            RealTop = System.Windows.Forms.SystemInformation.WorkingArea.Top;
            RealBottom = System.Windows.Forms.SystemInformation.WorkingArea.Bottom;

            if (RealTop > 0)
                TopShift = RealTop;
            else
                if (ScreenHeight > RealBottom)
                    TopShift = RealBottom - ScreenHeight;

            // The size is fixed before positioning, because Top and Left are computed from Height
            // and Width.
            this.Height = 237;
            this.Width = 440;

            // Example: AppliedDPI 120 gives 120 / 0.96 / 100 = 1.25. A working-area bottom of 1040
            // and right of 1920 become 832 and 1536, so Top = 832 - 237 = 595 and Left = 1536 -
            // 440 = 1096.
            NewDPI = iDPI / 0.96 / 100;
            tempBottom = RealBottom / NewDPI;
            tempRight = RealRight / NewDPI;

            RealBottom = (int)tempBottom;
            RealRight = (int)tempRight;

            this.Top = RealBottom - this.Height;
            this.Left = RealRight - this.Width;
            Topmost = true;
            // Blocks the UI thread for 1.3 seconds before the settings file is read.
            Thread.Sleep(1300);

            int iBiosSupport = 0;
            // The settings file sits on the root of the Windows drive. For example, "C:\" gives
            // C:\PELRAVEL\Fast Boot\FastBoot.ini.
            string sFastBootSetPath = System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            this.setpath = sFastBootSetPath + "PELRAVEL\\Fast Boot\\FastBoot.ini";
            INIFile setBios = new INIFile(this.setpath);
            string sBiosSupport = setBios.Read("SYNC", "BiosSupport");
            // Only the exact text "1" enables the panel; a missing key or any other value leads to
            // the exit branch below.
            if (sBiosSupport == "1")
            {
                iBiosSupport = 1;
            }
            else
            {
                iBiosSupport = 0;
            }

            if (iBiosSupport == 1)
            {
                // The exit icon is loaded from an Icons folder next to the executable, so a
                // missing file throws here during construction.
                string strExitPath = sApplicationRoot + "\\Icons\\Exit.png";
                m_menu = new ContextMenuStrip();
                string strExit;
                strExit = this.FindResource("StringExit") as string;
                ToolStripMenuItem m_itemA = new ToolStripMenuItem(strExit, new Bitmap(strExitPath), new EventHandler(ClickExit_Menu));
                this.m_menu.Items.Add(m_itemA);

                this.trayicon = new NotifyIcon();
                this.trayicon.Text = "PELRAVEL Fast Boot";
                string strIconPath = sApplicationRoot + "\\Fast Boot.ico";
                this.trayicon.Icon = new System.Drawing.Icon(strIconPath);
                this.trayicon.ContextMenuStrip = m_menu;
                this.trayicon.Visible = true;
                // Double-clicking the tray icon runs the same restore path as a WM_SHOWAPP
                // message, but it also refreshes the toggle from the suite INI.
                this.trayicon.DoubleClick += new System.EventHandler(this.ClickRestore_Menu);

                ImageBrush myBrush = new ImageBrush();
                myBrush.ImageSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\Background.png"));
                Switcher.Background = myBrush;

                // These three handlers drive the auto-hide timer: leaving the window or losing
                // focus starts it, and entering stops it.
                Deactivated += new System.EventHandler(this.Window_Deactivated_1);
                this.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Window_MouseLeave_1);
                this.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Window_MouseEnter_1);

                TextBlock txtBlock_Default = new TextBlock();
                txtBlock_Default.Text = this.FindResource("StringFASTBOOT") as string;
                txtBlock_Default.FontFamily = new System.Windows.Media.FontFamily("Arial");
                txtBlock_Default.Foreground = System.Windows.Media.Brushes.White;
                txtBlock_Default.FontSize = 24;
                txtBlock_Default.Width = 170;
                txtBlock_Default.TextAlignment = TextAlignment.Right;
                canvas1.Children.Add(txtBlock_Default);
                Canvas.SetLeft(txtBlock_Default, 0);
                Canvas.SetTop(txtBlock_Default, 80);

                btn_close.Tag = "close";
                // Loads the default image for the close button; its Tag must be set first, because
                // the mouse handlers dispatch on Tag.
                SetButtonStatus(3, 0);
                btn_close.Width = 25;
                btn_close.Height = 25;
                btn_close.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.ExtraFunction_MouseUp);
                btn_close.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ExtraFunction_MouseDown);
                btn_close.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ExtraFunction_MouseEnter);
                btn_close.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ExtraFunction_MouseLeave);
                Canvas.SetLeft(btn_close, 404);
                Canvas.SetTop(btn_close, 13);
                this.canvas1.Children.Add(btn_close);

                btn_mini.Tag = "mini";
                SetButtonStatus(4, 0);
                btn_mini.Width = 25;
                btn_mini.Height = 25;
                btn_mini.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.ExtraFunction_MouseUp);
                btn_mini.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ExtraFunction_MouseDown);
                btn_mini.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ExtraFunction_MouseEnter);
                btn_mini.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ExtraFunction_MouseLeave);
                Canvas.SetLeft(btn_mini, 374);
                Canvas.SetTop(btn_mini, 13);
                this.canvas1.Children.Add(btn_mini);

                var s = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                // The architecture variable is treated as 64-bit unless it is empty or starts with
                // "x86", ignoring case. For example, "AMD64" selects the Wow6432Node key.
                bool is64BitProcess = !string.IsNullOrEmpty(s) && !(string.Compare(s, 0, "x86", 0, 3, true) == 0);
                var key_PELRAVELSuite = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(is64BitProcess ? @"SOFTWARE\Wow6432Node\PELRAVEL\PELRAVEL SUITE" : @"SOFTWARE\PELRAVEL\PELRAVEL SUITE");
                string WorkDir = "";
                if (key_PELRAVELSuite != null)
                {
                    WorkDir = (string)key_PELRAVELSuite.GetValue("WorkDir", "");
                    key_PELRAVELSuite.Close();
                }

                // The status source is the suite INI when the registry gives a work directory and
                // the file exists there; otherwise it is the local INI's SYNC section.
                if (WorkDir == "")
                {
                    sStatusOnOff = setBios.Read("SYNC", "Status");
                }
                else
                {
                    string strPELRAVELSuitePath = WorkDir + "\\FastBoot\\SUITE_FastBoot.ini";
                    FileInfo detectPELRAVELSuiteINI = new FileInfo(strPELRAVELSuitePath);
                    if (detectPELRAVELSuiteINI.Exists)
                    {
                        INIFile read_PELRAVELSuitePath = new INIFile(strPELRAVELSuitePath);
                        sStatusOnOff = read_PELRAVELSuitePath.Read("FastBoot", "Status");
                    }
                    else
                        sStatusOnOff = setBios.Read("SYNC", "Status");
                }

                if (sStatusOnOff == "1")
                {
                    // The toggle's starting state comes from the status read just above; later
                    // updates come from Timer_detectINI and the restore path.
                    btn_OnOff = new BtnOnOff(true);
                }
                else
                {
                    btn_OnOff = new BtnOnOff(false);
                }
                canvas1.Children.Add(btn_OnOff);
                Canvas.SetLeft(btn_OnOff, 170);
                Canvas.SetTop(btn_OnOff, 48);

                // The Tag strings set on these images are the keys that ExtraFunction_MouseDown,
                // MouseUp, MouseEnter and MouseLeave compare against, so they must match exactly.
                Button1_Image.Tag = "GoToBios";
                this.canvas1.Children.Add(Button1_Image);
                Button1_Image.Cursor = System.Windows.Input.Cursors.Hand;
                SetButtonStatus(0, 0);
                Button1_Image.Width = 309;
                Button1_Image.Height = 61;
                Button1_Image.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.ExtraFunction_MouseUp);
                Button1_Image.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ExtraFunction_MouseDown);
                Button1_Image.MouseEnter  += new System.Windows.Input.MouseEventHandler(this.ExtraFunction_MouseEnter);
                Button1_Image.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ExtraFunction_MouseLeave);
                Canvas.SetLeft(Button1_Image, 55);
                Canvas.SetTop(Button1_Image, 133);

                Button2_Image.Tag = "Help_OnOff";
                SetButtonStatus(1, 0);
                Button2_Image.Width = 31;
                Button2_Image.Height = 31;
                Button2_Image.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.ExtraFunction_MouseUp);
                Button2_Image.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ExtraFunction_MouseDown);
                Button2_Image.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ExtraFunction_MouseEnter);
                Button2_Image.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ExtraFunction_MouseLeave);
                canvas1.Children.Add(Button2_Image);
                Canvas.SetLeft(Button2_Image, 387);
                Canvas.SetTop(Button2_Image, 80);

                Button3_Image.Tag = "Help_GoToBios";
                SetButtonStatus(2, 0);
                Button3_Image.Width = 31;
                Button3_Image.Height = 31;
                Button3_Image.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.ExtraFunction_MouseUp);
                Button3_Image.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ExtraFunction_MouseDown);
                Button3_Image.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ExtraFunction_MouseEnter);
                Button3_Image.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ExtraFunction_MouseLeave);
                canvas1.Children.Add(Button3_Image);
                Canvas.SetLeft(Button3_Image, 387);
                Canvas.SetTop(Button3_Image, 152);


                TextBlock txtBlock = new TextBlock();
                var s_TXT = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
                bool is64BitProcessTXT = !string.IsNullOrEmpty(s_TXT) && !(string.Compare(s_TXT, 0, "x86", 0, 3, true) == 0);
                // The version shown comes from the registry AppVersion value when the key exists;
                // otherwise it falls back to the assembly version.
                var key_Version = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(is64BitProcessTXT ? @"SOFTWARE\Wow6432Node\PELRAVEL\FastBoot" : @"SOFTWARE\PELRAVEL\FastBoot");
                string sAppVersion = "";
                if (key_Version != null)
                {
                    sAppVersion = (string)key_Version.GetValue("AppVersion");
                }
                else
                {
                    sAppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                txtBlock.Text = (this.FindResource("StringVersion") as string) + " : " + sAppVersion;
                txtBlock.FontFamily = new System.Windows.Media.FontFamily("Arial");
                txtBlock.FontSize = 12;
                System.Windows.Media.Brush color = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
                txtBlock.Foreground = color;

                canvas1.Children.Add(txtBlock);
                Canvas.SetRight(txtBlock, 25);
                Canvas.SetBottom(txtBlock, 10);

                Timer.Tick += new EventHandler(Timer_Tick);
                // The auto-hide delay is 5.5 seconds. The timer starts immediately, so the panel
                // hides on its own unless the pointer enters it first.
                Timer.Interval = new TimeSpan(0, 0, 0, 5, 500);
                Timer.Start();

                Timer_detectINI.Tick += new EventHandler(Timer_detectINI_Tick);
                // The suite INI is polled every 2.5 seconds until Timer_Tick stops it.
                Timer_detectINI.Interval = new TimeSpan(0, 0, 0, 2, 500);
                Timer_detectINI.Start();

                // The field is still 0 here, so the resource starts at 0. The handlers treat a
                // non-zero resource as "a dialog is open" and then skip auto-hide.
                this.Resources.Add("iOpenDialog", iOpenDialog);
                _pipeServer = new PipeServer();
                _pipeServer.PipeMessage += PipesMessageHandler;
                // Subscribing before Listen means the first message always has a handler.
                _pipeServer.Listen("fastboot_pipe");
            }
            else
            {
                // Without BIOS support, no tray icon, timers or pipe are set up before the process
                // exits.
                string strSupport;
                strSupport = this.FindResource("StringSupport") as string;
                System.Windows.MessageBox.Show(strSupport, "PELRAVEL Fast Boot");
                Environment.Exit(0);
            }
        }
        
        /// <summary>
        /// Finds another process with the same process name and the same main module path. It
        /// returns the first match, or null when this is the only copy.
        /// </summary>
        public static Process checkRunning()
        {
            Process currentProc = Process.GetCurrentProcess();
            var currentFilePath = currentProc.MainModule.FileName;
            var others = Process.GetProcessesByName(currentProc.ProcessName);
            foreach (var process in others)
            {
                // Comparing the full path as well as the name lets a copy of the executable in
                // another folder run on its own.
                if (process.MainModule.FileName == currentFilePath && process.Id != currentProc.Id)
                    return process;
            }
            return null;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these images and timers already
        /// exist when the constructor configures them.
        /// </summary>
        private System.Windows.Controls.Image btn_close = new System.Windows.Controls.Image();
        private System.Windows.Controls.Image btn_mini = new System.Windows.Controls.Image();
        private System.Windows.Controls.Image Button1_Image = new System.Windows.Controls.Image();
        private System.Windows.Controls.Image Button2_Image = new System.Windows.Controls.Image();
        private System.Windows.Controls.Image Button3_Image = new System.Windows.Controls.Image();
        /// <summary>
        /// DispatcherTimer ticks run on the UI thread, so their handlers may touch the window
        /// directly.
        /// </summary>
        private DispatcherTimer Timer_detectINI = new DispatcherTimer();
        private DispatcherTimer Timer = new DispatcherTimer();

        /// <summary>
        /// Hides the panel and stops both timers, so polling pauses while the panel is hidden. Open
        /// help or GotoBios windows are closed only when the resource says no dialog is open.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            Timer.Stop();
            Timer_detectINI.Stop();
            this.Visibility = Visibility.Hidden;
            // Reads the resource through the application's main window, which is this window in a
            // single-window run.
            iOpenDialog = (int)System.Windows.Application.Current.MainWindow.FindResource("iOpenDialog");
            if (iOpenDialog == 0)
            {
                if (help != null)
                    help.Close();
                if (gotobios != null)
                    gotobios.Close();
            }
        }

        /// <summary>
        /// One-shot timer: its handler stops it first, so each Start gives exactly one tick.
        /// </summary>
        private DispatcherTimer Timer_Readvalue = new DispatcherTimer();

        /// <summary>
        /// Reads the local INI, not the suite INI, and sets the toggle with SetOn_Off instead of
        /// the Switch methods.
        /// </summary>
        private void Timer_Readvalue_Tick(object sender, EventArgs e)
        {
            Timer_Readvalue.Stop();

            string sFastBootSetPath = System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            var strIni = sFastBootSetPath + "PELRAVEL\\Fast Boot\\FastBoot.ini";
            INIFile setIni = new INIFile(strIni);
            sStatusOnOff = setIni.Read("SYNC", "Status");

            if (sStatusOnOff == "1")
            {
                btn_OnOff.SetOn_Off(true);
            }
            else
            {
                btn_OnOff.SetOn_Off(false);
            }

        }

        private void Timer_detectINI_Tick(object sender, EventArgs e)
        {
            string s = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            // Same 64-bit test as in the constructor, written as a conditional: empty, null or an
            // "x86" prefix means 32-bit.
            bool is64BitProcess = (s == null || s == "" || string.Compare(s, 0, "x86", 0, 3, true) == 0) ? false : true;
            var key_PELRAVELSuite = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(!is64BitProcess ? @"SOFTWARE\PELRAVEL\PELRAVEL SUITE" : @"SOFTWARE\Wow6432Node\PELRAVEL\PELRAVEL SUITE");
            string WorkDir = "";
            if (key_PELRAVELSuite != null)
            {
                WorkDir = (string)key_PELRAVELSuite.GetValue("WorkDir", "");
                key_PELRAVELSuite.Close();
            }

            // With no suite work directory, or no suite INI in it, the tick leaves the toggle
            // unchanged.
            if (WorkDir != "")
            {
                string strIni = WorkDir + "\\FastBoot\\SUITE_FastBoot.ini";
                FileInfo detectIni = new FileInfo(strIni);
                if (detectIni.Exists)
                {
                    INIFile setIni = new INIFile(strIni);
                    sStatusOnOff = setIni.Read("FastBoot", "Status");
                    if (sStatusOnOff == "1")
                    {
                        btn_OnOff.SwitchToOn();
                    }
                    else
                    {
                        btn_OnOff.SwitchToOff();
                    }
                }
            }
        }


        /// <summary>
        /// Disposing the icon first removes it from the notification area before the process ends.
        /// </summary>
        private void ClickExit_Menu(object sender, EventArgs e)
        {
            trayicon.Dispose();
            Environment.Exit(0);
        }


        /// <summary>
        /// Restores the hidden panel: it stops auto-hide, resumes INI polling, re-pins the panel to
        /// the corner, refreshes the toggle from the suite INI and shows the panel on top.
        /// </summary>
        private void ClickRestore_Menu(object sender, EventArgs e)
        {
            Timer.Stop();
            Timer_detectINI.Start();
            ScreenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            ScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            RealLeft = System.Windows.Forms.SystemInformation.WorkingArea.Left;
            RealRight = System.Windows.Forms.SystemInformation.WorkingArea.Right;
            RealTop = System.Windows.Forms.SystemInformation.WorkingArea.Top;
            RealBottom = System.Windows.Forms.SystemInformation.WorkingArea.Bottom;

            if (RealTop > 0)
                TopShift = RealTop;
            else
                if (ScreenHeight > RealBottom)
                    TopShift = RealBottom - ScreenHeight;

            // Same DPI scaling as the constructor; the working-area values were re-read just
            // above, so the division applies to physical pixels once.
            NewDPI = iDPI / 0.96 / 100;
            tempBottom = RealBottom / NewDPI;
            tempRight = RealRight / NewDPI;

            RealBottom = (int)tempBottom;
            RealRight = (int)tempRight;

            this.Top = RealBottom - this.Height;
            this.Left = RealRight - this.Width;

            string s = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            bool is64BitProcess = (s == null || s == "" || string.Compare(s, 0, "x86", 0, 3, true) == 0) ? false : true;
            var key_PELRAVELSuite = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(!is64BitProcess ? @"SOFTWARE\PELRAVEL\PELRAVEL SUITE" : @"SOFTWARE\Wow6432Node\PELRAVEL\PELRAVEL SUITE");
            string WorkDir = "";
            if (key_PELRAVELSuite != null)
            {
                WorkDir = (string)key_PELRAVELSuite.GetValue("WorkDir", "");
                key_PELRAVELSuite.Close();
            }

            if (WorkDir != "")
            {
                string strIni = WorkDir + "\\FastBoot\\SUITE_FastBoot.ini";
                FileInfo detectIni = new FileInfo(strIni);
                if (detectIni.Exists)
                {
                    INIFile setIni = new INIFile(strIni);
                    sStatusOnOff = setIni.Read("FastBoot", "Status");
                    if (sStatusOnOff == "1")
                    {
                        btn_OnOff.SwitchToOn();
                    }
                    else
                    {
                        btn_OnOff.SwitchToOff();
                    }
                }
            }

            // WindowState is reset before Visibility, so a minimised window comes back at normal
            // size.
            this.WindowState = WindowState.Normal;
            this.Visibility = Visibility.Visible;
            Topmost = true;
        }

        //Fast Boot Enable
        private void FastBootEnable()
        {
            // Writes "1" to SYNC Status in the local INI and then blocks the calling thread for
            // half a second.
            INIFile FastBootIni = new INIFile(setpath);
            FastBootIni.Write("SYNC", "Status", "1");
            System.Threading.Thread.Sleep(500);
        }

        //Fast Boot Disable
        private void FastBootDisable()
        {
            // Writes "0" to SYNC Status in the local INI and then blocks the calling thread for
            // half a second.
            INIFile FastBootIni = new INIFile(setpath);
            FastBootIni.Write("SYNC", "Status", "0");
            System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// Losing focus starts the hide countdown, unless the resource shows an open dialog.
        /// </summary>
        private void Window_Deactivated_1(object sender, EventArgs e)
        {
            iOpenDialog = (int)System.Windows.Application.Current.MainWindow.FindResource("iOpenDialog");
            if (iOpenDialog == 0)
            {
                Timer.Start();
            }
        }

        private void Window_MouseLeave_1(object sender, System.Windows.Input.MouseEventArgs e)
        {

            // Leaving the panel starts the 5.5-second countdown; re-entering before it fires stops
            // it in Window_MouseEnter_1.
            iOpenDialog = (int)System.Windows.Application.Current.MainWindow.FindResource("iOpenDialog");
            if (iOpenDialog == 0)
            {
                Timer.Start();
            }
        }

        private void Window_MouseEnter_1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Entering cancels a pending hide; when a dialog is open, the timer is left as it is.
            iOpenDialog = (int)System.Windows.Application.Current.MainWindow.FindResource("iOpenDialog");
            if (iOpenDialog == 0)
            {
                Timer.Stop();
            }
        }

        /// <summary>
        /// Shows the pressed image (status 2) for the image the mouse went down on; images with
        /// other Tags are ignored.
        /// </summary>
        private void ExtraFunction_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var img = sender as System.Windows.Controls.Image;
            if (img.Tag as string == "GoToBios")
            {
                SetButtonStatus(0, 2);
            }
            else if (img.Tag as string == "Help_OnOff")
            {
                SetButtonStatus(1, 2);
            }
            else if (img.Tag as string == "Help_GoToBios")
            {
                SetButtonStatus(2, 2);
            }
            else if (img.Tag as string == "close")
            {
                SetButtonStatus(3, 2);
            }
            else if (img.Tag as string == "mini")
            {
                SetButtonStatus(4, 2);
            }
            
        }

        /// <summary>
        /// Acts on the released image. It re-pins the panel first, so that dialogs opened here
        /// start from the panel's current corner position.
        /// </summary>
        private void ExtraFunction_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var img = sender as System.Windows.Controls.Image;
            // Same positioning pass as the constructor, including the DPI scaling of RealBottom
            // and RealRight.
            ScreenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            ScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            RealLeft = System.Windows.Forms.SystemInformation.WorkingArea.Left;
            RealRight = System.Windows.Forms.SystemInformation.WorkingArea.Right;
            RealTop = System.Windows.Forms.SystemInformation.WorkingArea.Top;
            RealBottom = System.Windows.Forms.SystemInformation.WorkingArea.Bottom;

            if (RealTop > 0)
                TopShift = RealTop;
            else
                if (ScreenHeight > RealBottom)
                    TopShift = RealBottom - ScreenHeight;

            NewDPI = iDPI / 0.96 / 100;
            tempBottom = RealBottom / NewDPI;
            tempRight = RealRight / NewDPI;

            RealBottom = (int)tempBottom;
            RealRight = (int)tempRight;

            this.Top = RealBottom - this.Height;
            this.Left = RealRight - this.Width;

            if (img.Tag as string == "GoToBios")
            {
                // The image is reset to default before the modal dialog opens, because ShowDialog
                // blocks and the MouseLeave handler would not run until it closes.
                SetButtonStatus(0, 0);
                gotobios = new GotoBios(this);
                gotobios.Top = this.Top;
                gotobios.Left = this.Left;
                DoubleAnimation animation = new DoubleAnimation(gotobios.Top - gotobios.Height + 10, new Duration(TimeSpan.FromMilliseconds(2000)));
                gotobios.BeginAnimation(Window.TopProperty, animation);
                gotobios.ShowDialog();
            }
            else if (img.Tag as string == "Help_OnOff")
            {
                SetButtonStatus(1, 0);
                // The number passed to Help selects which help content it shows: 1 for the on/off
                // help and 2 for the GotoBios help.
                help = new Help(1);
                help.Top = this.Top;
                help.Left = this.Left;
                help.Visibility = Visibility.Visible;
                DoubleAnimation animation2 = new DoubleAnimation(help.Top - help.Height + 10, new Duration(TimeSpan.FromMilliseconds(2000)));
                help.BeginAnimation(Window.TopProperty, animation2);
                help.ShowDialog();
            }
            else if (img.Tag as string == "Help_GoToBios")
            {
                SetButtonStatus(2, 0);
                help = new Help(2);
                help.Top = this.Top;
                help.Left = this.Left;
                help.Visibility = Visibility.Visible;
                // This help window rises more slowly, over 5 seconds instead of 2.
                DoubleAnimation animation2 = new DoubleAnimation(help.Top - help.Height + 10, new Duration(TimeSpan.FromMilliseconds(5000)));
                help.BeginAnimation(Window.TopProperty, animation2);
                help.ShowDialog();
            }
            else if (img.Tag as string == "close")
            {
                // Menu and tray icon are disposed before exit, so the icon does not stay in the
                // notification area.
                this.m_menu.Dispose();
                this.trayicon.Dispose();
                SetButtonStatus(3, 0);
                Environment.Exit(0);
            }
            else if (img.Tag as string == "mini")
            {
                SetButtonStatus(4, 0);
                // Hiding leaves the tray icon and timers in place; the panel comes back through a
                // tray double-click or WM_SHOWAPP.
                this.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Switches the hovered image to its "over" image (status 1).
        /// </summary>
        private void ExtraFunction_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var img = sender as System.Windows.Controls.Image;
            if (img.Tag as string == "GoToBios")
            {
                SetButtonStatus(0, 1);
            }
            else if (img.Tag as string == "Help_OnOff")
            {
                SetButtonStatus(1, 1);
            }
            else if (img.Tag as string == "Help_GoToBios")
            {
                SetButtonStatus(2, 1);
            }
            else if (img.Tag as string == "close")
            {
                SetButtonStatus(3, 1);
            }
            else if (img.Tag as string == "mini")
            {
                SetButtonStatus(4, 1);
            }
        }

        /// <summary>
        /// Returns the image to its default image (status 0) when the pointer leaves.
        /// </summary>
        private void ExtraFunction_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var img = sender as System.Windows.Controls.Image;
            if (img.Tag as string == "GoToBios")
            {
                SetButtonStatus(0, 0);
            }
            else if (img.Tag as string == "Help_OnOff")
            {
                SetButtonStatus(1, 0);
            }
            else if (img.Tag as string == "Help_GoToBios")
            {
                SetButtonStatus(2, 0);
            }
            else if (img.Tag as string == "close")
            {
                SetButtonStatus(3, 0);
            }
            else if (img.Tag as string == "mini")
            {
                SetButtonStatus(4, 0);
            }
           
            
        }

        // status: 0 (default)  1 (mouse over)  2 (mouse down)  3 (disable)
        public void SetButtonStatus(int iButton, int iStatus)
        {
            // Builds the image name from button and state. An iButton outside 0 to 4 leaves
            // target_image null, so the next access throws. An unknown iStatus leaves img_status
            // empty.
            string img_name = "";
            string img_status = "";
            string img_extension = ".png";
            System.Windows.Controls.Image target_image = null;

            switch (iButton)
            {
                case 0:
                    img_name = "GoToBios";
                    target_image = Button1_Image;
                    break;
                case 1:
                    img_name = "Help";
                    target_image = Button2_Image;
                    break;
                case 2:
                    img_name = "Help";
                    target_image = Button3_Image;
                    break;
                case 3:
                    img_name = "close";
                    target_image = btn_close;
                    break;
                case 4:
                    img_name = "mini";
                    target_image = btn_mini;
                    break;
            }

            // Only status 3 disables the image; every other listed state enables it, so a disabled
            // image is re-enabled by any later call.
            switch (iStatus)
            {
                case 0:
                    img_status = "default";
                    target_image.IsEnabled = true;
                    break;
                case 1:
                    img_status = "over";
                    target_image.IsEnabled = true;
                    break;
                case 2:
                    img_status = "down";
                    target_image.IsEnabled = true;
                    break;
                case 3:
                    img_status = "disable";
                    target_image.IsEnabled = false;
                    break;
                     
            }

            // Example: iButton 1 with iStatus 1 loads "Image\Help_over.png" from the application
            // resources. Buttons 1 and 2 share the same Help images.
            target_image.Source = new BitmapImage(new Uri("Pack://application:,,,/Image\\" + img_name + "_" + img_status + img_extension));


        }

        /// <summary>
        /// The finalizer passes false, so it only marks the object as disposed and touches no other
        /// objects.
        /// </summary>
        ~MainWindow()
        {
            Dispose(false);
        }

        /// <summary>
        /// With true, it drops references to timers, images, dialogs and tray objects without
        /// disposing them, then forces a generation-1 collection and waits for finalizers. In
        /// either case, isDisposed is set.
        /// </summary>
        protected void Dispose(bool Diposing)
        {
            if (this.isDisposed == false)
            {
                if (Diposing == true)
                {
                    this.setpath = null;
                    this.sStatusOnOff = null;
                    this.trayicon = null;
                    this.help = null;
                    this.gotobios = null;
                    this.Timer = null;
                    this.Timer_detectINI = null;
                    this.Button1_Image = null;
                    this.Button2_Image = null;
                    this.Button3_Image = null;
                    this.m_menu = null;
                    GC.Collect(1);
                    GC.WaitForPendingFinalizers();
                }
            }
            this.isDisposed = true;
        }

        /// <summary>
        /// Suppressing finalization after the explicit call keeps the finalizer from running
        /// Dispose(false) later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Hiding the tray icon before disposing it removes it from the notification area when the
        /// window closes.
        /// </summary>
        private void MainWindow_Closing_1(object sender, CancelEventArgs e)
        {
            this.m_menu.Dispose();
            this.trayicon.Visible = false;
            this.trayicon.Dispose();
        }

        private void Window_SourceInitialized_1(object sender, EventArgs e)
        {
            // The window handle exists once SourceInitialized fires, which is the earliest point
            // where a hook can be added to its HwndSource.
            HwndSource Source = PresentationSource.FromVisual((Visual)sender) as HwndSource;
            Source.AddHook(this.WndProc);

        }

        /// <summary>
        /// Keeps the low 16 bits; for example, 0x0001F060 becomes 0xF060.
        /// </summary>
        private static int LOWORD(int n)
        {
            return n & unchecked((int)0xffff);
        }
        

        /// <summary>
        /// Handles two messages and always returns zero without setting handled, so every message
        /// still goes on to default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Sent by a second launch. It restores and shows the panel and starts the hide timer,
            // so the panel hides again after 5.5 seconds unless the pointer enters it.
            if (msg == WM_SHOWAPP)
            {
                this.WindowState = WindowState.Normal;
                this.Visibility = Visibility.Visible;
                Timer.Start();
            }

            if (msg == 0x112)
            {
                // The low four bits of the command word are masked off before comparing; a match
                // disposes the tray icon and ends the process.
                if ((LOWORD((int)wParam) & 0xfff0) == 0xf060)
                {
                    trayicon.Visible = false;
                    trayicon.Dispose();
                    Environment.Exit(0);
                }
            }

            return IntPtr.Zero;
        }
    }
}
