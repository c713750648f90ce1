/*
 * Starts the app: loads its XAML, puts the shared yes/no answer list in VariablesGlobales, and
 * opens a navigation stack whose root is LoginPage.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SELDERIA.Helpers;
using SELDERIA.Views;

namespace SELDERIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            VariablesGlobales.ListRptAfirmacion = new List<string> { "Si", "No" };

            MainPage = new NavigationPage(new LoginPage());
        }
    }
}
