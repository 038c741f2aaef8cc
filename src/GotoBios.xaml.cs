/*
 * Shows a dialog with a background image and a wrapped description text taken from resources.
 * While it is open, it marks itself through MainWindow.bOpenGo2BIOS and the main window's
 * iOpenDialog resource. Cancel clears both marks and closes the dialog. OK writes Go2Bios=1 to the
 * tool's INI file.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Resources;
using System.Threading;

namespace FastBoot
{
    /// <summary>
    /// Interaction logic for GoToBios.xaml
    /// </summary>
    public partial class GotoBios : Window
    {
        private MainWindow win;
        private Image Button1_Image = new Image();
        private Image Button2_Image = new Image();
        private TextBlock helptext1 = new TextBlock();
        /// <summary>
        /// Sets both open marks before any layout work. Of the handlers here, only Cancel_Click
        /// resets them.
        /// </summary>
        public GotoBios(MainWindow _win)
        {
            this.InitializeComponent();
            this.win = _win;
            win.bOpenGo2BIOS = true;
            this.ShowInTaskbar = false;
            System.Windows.Application.Current.MainWindow.Resources["iOpenDialog"] = 1;

            this.Height = 146;
            this.Width = 440;

            ImageBrush imageBrush = new ImageBrush(new BitmapImage(new Uri("Pack://application:,,,/Image\\popup_bg.png")));
            canvas_GotoBios.Background = imageBrush;

            // A left offset of 40 plus a width of 400 spans the whole 440-pixel window, and
            // wrapping keeps longer text inside it. FindResource throws if the key is missing.
            helptext1.Width = 400;
            helptext1.Foreground = Brushes.White;
            helptext1.FontFamily = new FontFamily("Arial");
            helptext1.TextWrapping = TextWrapping.Wrap;
            helptext1.FontSize = 12;
            helptext1.Text = this.FindResource("StringGo2BiosDescription") as string;
            canvas_GotoBios.Children.Add(helptext1);
            Canvas.SetLeft(helptext1, 40);
            Canvas.SetTop(helptext1, 45);
        }

        /// <summary>
        /// Maps a button index and a state to an image named Exit_&lt;state&gt;.png. For example,
        /// (1, 1) loads Exit_over.png into Button2_Image. State 3 loads Exit_disable.png and
        /// disables the image, while states 0 to 2 enable it.
        /// </summary>
        private void SetButtonStatus(int iButton, int iStatus)
        {
            String BtnStr = "";
            String StatusStr = "";

            System.Windows.Controls.Image buttonImage = null;

            switch (iButton)
            {
                case 0:
                    BtnStr = "Exit";
                    buttonImage = Button1_Image;

                    break;
                case 1:
                    BtnStr = "Exit";
                    buttonImage = Button2_Image;

                    break;
                default:
                    break;
            }

            switch (iStatus)
            {
                case 0:
                    StatusStr = "default";
                    buttonImage.IsEnabled = true;
                    break;
                case 1:
                    StatusStr = "over";
                    buttonImage.IsEnabled = true;
                    break;
                case 2:
                    StatusStr = "down";
                    buttonImage.IsEnabled = true;
                    break;
                case 3:
                    StatusStr = "disable";
                    buttonImage.IsEnabled = false;
                    break;
                default:
                    break;
            }

            ImageSource imgSource = new BitmapImage(new Uri("Pack://application:,,,/Image\\"+ BtnStr +"_" + StatusStr + ".png"));
            buttonImage.Source = imgSource;

        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.MainWindow.Resources["iOpenDialog"] = 0;
            SetButtonStatus(1, 0);
            win.bOpenGo2BIOS = false;
            this.Close();
        }

        /// <summary>
        /// Writes Go2Bios=1 only when the INI file already exists, then blocks the UI thread for
        /// one second. Unlike Cancel, it neither closes the window nor clears the open marks.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            SetButtonStatus(0, 0);
            // Builds the same path as BtnOnOff's setpath, so keep the two in step.
            String strRootDir = System.IO.Path.GetPathRoot(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows));
            String strIniPath = strRootDir + "PELRAVEL\\Fast Boot\\FastBoot.ini";
            System.IO.FileInfo fiIni = new System.IO.FileInfo(strIniPath);
            INIFile iniIni = new INIFile(strIniPath);
            if (fiIni.Exists)
            {
                iniIni.Write("SYNC", "Go2Bios", "1");
                Thread.Sleep(1000);
            }
        }
    }
}
