/*
 * Points a web view at the address in Constantes.UrlVideos and, once navigation ends, hides ltLoad
 * and shows the web view in its place.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SELDERIA.Helpers;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoPage : ContentPage
    {
        public VideoPage()
        {
            InitializeComponent();
            Webview.Source = Constantes.UrlVideos;
        }

        private void Webview_Navigated(object sender, WebNavigatedEventArgs e)
        {
            ltLoad.IsVisible = false;
            Webview.IsVisible = true;
        }
    }
}
