/*
 * Shows the given address in a WebView under the given title, and swaps ltLoad for the WebView
 * once a navigation finishes. The constructor keeps the address so the download button can pass it
 * to the platform launcher.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        string _url = "";
        
        public WebViewPage(string Titulo, string url)
        {
            InitializeComponent();
            _url = url;
           
            Title = Titulo;
            // The string becomes a URL source through the Xamarin.Forms implicit conversion.
            Webview.Source = url;
            
        }

        protected override void OnAppearing()
        {
        }
        private void Webview_Navigating(object sender, WebNavigatingEventArgs e)
        {
            
        }
        private async void Webview_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // This runs after every finished navigation, whatever its result.
            ltLoad.IsVisible = false;
            Webview.IsVisible = true;
        }
        async void BtnDescargar_Clicked(object sender, EventArgs e)
        {
            // Passes the address stored at construction, not the WebView's current page.
            await Launcher.OpenAsync(new OpenFileRequest
            {
                File = new ReadOnlyFile(_url),
            });
        }
    }
}
