using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FastBoot
{
    /// <summary>
    /// Interaction logic for Help.xaml
    /// </summary>
    public partial class Help : Window
    {
        /// <summary>
        /// iTopic 1 shows the help on the Fast Boot switch, 2 the help on Go to BIOS.
        /// </summary>
        public Help(int iTopic)
        {
            this.InitializeComponent();
            this.ShowInTaskbar = false;

            this.Height = 146;
            this.Width = 440;

            ImageBrush imageBrush = new ImageBrush(new BitmapImage(new Uri("Pack://application:,,,/Image\\popup_bg.png")));
            canvas_Help.Background = imageBrush;

            helptext.Text = this.FindResource(iTopic == 1 ? "StringHelpOnOff" : "StringHelpGo2Bios") as string;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
