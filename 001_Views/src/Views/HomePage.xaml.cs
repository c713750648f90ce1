/*
 * Copies the user, company and planilla values from VariablesGlobales into labels once, in the
 * constructor, so these values must be set first and later changes are not shown.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SELDERIA.Helpers;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        public HomePage()
        {
            InitializeComponent();

            lbNomUsuario.Text = VariablesGlobales.NomUsuario;
            lbDesEmpresa.Text = VariablesGlobales.DesEmpresa;
            lbDesPlanilla.Text = "Planilla: " + VariablesGlobales.cDesPlanilla;
        }

        private void BtnMenu_Clicked(object sender, EventArgs e)
        {
            // The page opens nothing itself; showing a menu is left to whatever subscribes to
            // OpenMenu.
            MessagingCenter.Send<EventArgs>(EventArgs.Empty, "OpenMenu");
        }
    }
}
