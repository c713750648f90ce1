/*
 * Closing page whose Finalizar button pops the navigation stack back to its root page.
 */
using System;
using Xamarin.Forms;

namespace SELDERIA.Views.FichaMatricula
{
    public partial class MatriculaFileEndPage : ContentPage
    {
        public MatriculaFileEndPage()
        {
            InitializeComponent();
        }

        private async void BtnFinalizar_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopToRootAsync();
        }
    }
}
