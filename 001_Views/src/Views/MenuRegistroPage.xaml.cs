/*
 * A menu page whose buttons push the inscription, health and documents pages onto the current
 * navigation stack, or pop back to the page below.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SELDERIA.Common.Entities;
using SELDERIA.Helpers;
using SELDERIA.Views.FichaMatricula;
using SELDERIA.Views.FichaSalud;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuRegistroPage : ContentPage
    {
        public MenuRegistroPage()
        {
            InitializeComponent();
        }

        private async void BtnFichaInscripcion_Clicked(object sender, EventArgs e)
        {
            // A fresh Postulante replaces any earlier one in VariablesGlobales before
            // Matricula1Page is pushed, so each new inscription starts empty; the other two
            // buttons leave the stored applicant as it is.
            VariablesGlobales.gvPostulante = new Postulante();
            await Navigation.PushAsync(new Matricula1Page());
        }

        private async void BtnFichaSalud_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new FichaSalud1Page());
        }

        private async void BtnDocumentos_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MatriculaFile());
        }

        private async void BtnAtras_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
