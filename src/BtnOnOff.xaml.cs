/*
 * Shows a clickable on/off switch picture whose state lives in bOnOffStatus and is copied into
 * configuration files. A mouse click, SwitchToOn or SwitchToOff changes the flag, swaps the
 * picture, and then calls FastBootEnable or FastBootDisable. Those write Status 1 or 0 to the
 * tool's INI file and, when the registry names a suite work folder holding its own INI file, to
 * that file as well. SetOn_Off changes only the flag and the picture, with no writes. The hover
 * handlers choose the _over or _default picture from the same flag, so the flag must be set before
 * any picture change.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.Threading;

namespace FastBoot
{
    /// <summary>
    /// Interaction logic for BtnOnOff.xaml
    /// </summary>
    public partial class BtnOnOff : UserControl
    {
        /// <summary>
        /// Path of the tool's own INI file, built in the constructor as the root of the Windows
        /// drive plus a fixed folder, e.g. "C:\" + "PELRAVEL\Fast Boot\FastBoot.ini".
        /// </summary>
        private string setpath;
        /// <summary>
        /// Current switch state, where true means on. Every picture choice and the value written to
        /// the INI files follow this flag.
        /// </summary>
        private bool bOnOffStatus;

        public BtnOnOff(bool bOnOff)
        {
            InitializeComponent();
            this.bOnOffStatus = bOnOff;
            // Takes the drive root of the Windows folder, so setpath sits at the top of that
            // drive. For example, Windows in C:\Windows gives "C:\".
            String strRootDir = System.IO.Path.GetPathRoot(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows));
            setpath = strRootDir + "PELRAVEL\\Fast Boot\\FastBoot.ini";

            // Size, cursor and mouse handlers are set once here. The Off picture is loaded first
            // and then replaced below by the one matching bOnOff.
            ImageSource imgSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\Off_default.png"));
            YesNo_BG.Width = 210;
            YesNo_BG.Height = 89;
            YesNo_BG.Source = imgSource;
            YesNo_BG.Cursor = System.Windows.Input.Cursors.Hand;
            YesNo_BG.MouseLeftButtonUp += YesNo_BG_MouseLeftButtonUp;
            YesNo_BG.MouseEnter += YesNo_BG_MouseEnter;
            YesNo_BG.MouseLeave += YesNo_BG_MouseLeave;

            if (bOnOff)
            {
                imgSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\On_default.png"));
                YesNo_BG.Source = imgSource;
            }
            else
            {
                imgSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\Off_default.png"));
                YesNo_BG.Source = imgSource;
            }

        }

        /// <summary>
        /// Flips the state when the left button is released, then writes the new state through
        /// FastBootEnable or FastBootDisable. The default picture is shown even though the pointer
        /// is still over the control, and the over picture returns only on the next MouseEnter.
        /// </summary>
        private void YesNo_BG_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bOnOffStatus = !bOnOffStatus;
            if (bOnOffStatus)
            {
                ImageSource imgSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\On_default.png"));
                YesNo_BG.Source = imgSource;
                FastBootEnable();
            }
            else
            {
                ImageSource imgSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\Off_default.png"));
                YesNo_BG.Source = imgSource;
                FastBootDisable();
            }

        }

        private void YesNo_BG_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }  

        /// <summary>
        /// Hover shows the _over variant of the current state, and MouseLeave puts back _default.
        /// Both read bOnOffStatus, not the picture on screen.
        /// </summary>
        private void YesNo_BG_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (bOnOffStatus)
            {
                ImageSource imgSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\On_over.png"));
                YesNo_BG.Source = imgSource;
            }
            else
            {
                ImageSource imgSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\Off_over.png"));
                YesNo_BG.Source = imgSource;
            }
        }

        private void YesNo_BG_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (bOnOffStatus)
            {
                ImageSource imgSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\On_default.png"));
                YesNo_BG.Source = imgSource;
            }
            else
            {
                ImageSource imgSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\Off_default.png"));
                YesNo_BG.Source = imgSource;
            }
        }

        /// <summary>
        /// Sets the state to on, shows the On image and writes the enabled setting.
        /// </summary>
        public void SwitchToOn()
        {
            bOnOffStatus = true;
            if (bOnOffStatus)
            {
                ImageSource imgSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\On_default.png"));
                YesNo_BG.Source = imgSource;
            }
            else
            {
                ImageSource imgSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\Off_default.png"));
                YesNo_BG.Source = imgSource;
            }
            FastBootEnable();
        }

        /// <summary>
        /// Sets the state and the picture to match a stored value; no file is written.
        /// </summary>
        public void SetOn_Off(bool bOnOff)
        {
            bOnOffStatus = bOnOff;
            if (bOnOff)
            {
                ImageSource imgSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\On_default.png"));
                YesNo_BG.Source = imgSource;
            }
            else
            {
                ImageSource imgSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\Off_default.png"));
                YesNo_BG.Source = imgSource;
            }
        }

        /// <summary>
        /// Like SwitchToOn, this sets the state, to off, and writes the disabled setting.
        /// </summary>
        public void SwitchToOff()
        {
            bOnOffStatus = false;
            if (bOnOffStatus)
            {
                ImageSource imgSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\On_default.png"));
                YesNo_BG.Source = imgSource;
            }
            else
            {
                ImageSource imgSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\Off_default.png"));
                YesNo_BG.Source = imgSource;
            }
            FastBootDisable();
        }

        /// <summary>
        /// Writes Status=1 to section SYNC of setpath. It then writes Status=1 under section
        /// FastBoot in the suite's INI file, but only when the suite's registry key gives a work
        /// folder that holds that file. Last, it blocks the calling thread for 500 ms, which is the
        /// UI thread when called from a click.
        /// </summary>
        private void FastBootEnable()
        {
            INIFile ini = new INIFile(setpath);
            ini.Write("SYNC", "Status", "1");
            int nCPU_bits;
            string str_proc_arch = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            // An unset or empty variable, or any value starting with x86 in any case, counts as
            // 32-bit. For example, "x86" gives 32 and "AMD64" gives 64.
            if (string.IsNullOrEmpty(str_proc_arch) || String.Compare(str_proc_arch, 0, "x86", 0, 3, true) == 0)
            {
                nCPU_bits = 32;
            }
            else
            {
                nCPU_bits = 64;
            }

			// On 64-bit the key is read under Wow6432Node, the registry view used by 32-bit
			// programs. OpenSubKey returns null when the key is absent, which leaves Suite_Path
			// empty.
			Microsoft.Win32.RegistryKey RSubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(nCPU_bits == 32 ? "SOFTWARE\\PELRAVEL\\PELRAVEL SUITE" : "SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL SUITE");
            string Suite_Path = "";

			if (RSubKey != null)
			{
				// A missing WorkDir gives "", so the suite file is skipped.
				Suite_Path = (string)RSubKey.GetValue("WorkDir", "");
				RSubKey.Close();
			}


            if (Suite_Path != "")
            {
                // For example, a WorkDir of "D:\Suite" gives
                // "D:\Suite\FastBoot\SUITE_FastBoot.ini". The write below happens only if that
                // file already exists.
                string tempPath = Suite_Path + "\\FastBoot\\SUITE_FastBoot.ini";
                FileInfo t = new FileInfo(tempPath);

                if (t.Exists)
                {
                    INIFile iniWBIntelligent = new INIFile(tempPath);
                    iniWBIntelligent.Write("FastBoot", "Status", "1");
                }

            } 
            System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// Matches FastBootEnable but writes 0 instead of 1 to both files, with the same
        /// architecture check, registry lookup and 500 ms pause. Keep the two methods in step when
        /// changing either one.
        /// </summary>
        private void FastBootDisable()
        {
            INIFile ini = new INIFile(setpath);
            ini.Write("SYNC", "Status", "0");
            int nCPU_bits;
            string str_proc_arch = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            if (string.IsNullOrEmpty(str_proc_arch) || String.Compare(str_proc_arch, 0, "x86", 0, 3, true) == 0)
            {
                nCPU_bits = 32;
            }
            else
            {
                nCPU_bits = 64;
            }

			Microsoft.Win32.RegistryKey RSubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(nCPU_bits == 32 ? "SOFTWARE\\PELRAVEL\\PELRAVEL SUITE" : "SOFTWARE\\Wow6432Node\\PELRAVEL\\PELRAVEL SUITE");
            string Suite_Path = "";

			if (RSubKey != null)
			{
				Suite_Path = (string)RSubKey.GetValue("WorkDir", "");
				RSubKey.Close();
			}


            if (Suite_Path != "")
            {
                string tempPath = Suite_Path + "\\FastBoot\\SUITE_FastBoot.ini";
                FileInfo t = new FileInfo(tempPath);

                if (t.Exists)
                {
                    INIFile iniWBIntelligent = new INIFile(tempPath);
                    iniWBIntelligent.Write("FastBoot", "Status", "0");
                }

            }
            System.Threading.Thread.Sleep(500);
        }
    }
}
