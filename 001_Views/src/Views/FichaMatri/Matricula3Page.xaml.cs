/*
 * Collects an applicant's nationality, birthplace (department, province, district) and birth date,
 * then writes them to the shared applicant object and opens the next enrollment page. The
 * constructor receives the full location list, and OnAppearing fetches the nationalities once and
 * fills the department picker. Each picker holds only description strings, so the change handlers
 * and the Next handler look each choice back up in the location list to get its numeric IDs.
 * Choosing a department fills the province picker, and choosing a province fills the district
 * picker. The Next handler checks every field and the 18-year age limit, then asks the user to
 * confirm the date before moving on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELDERIA.Common.Entities;
using SELDERIA.Common.Services;
using SELDERIA.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Matricula3Page : ContentPage
    {
        APIServices _client = new APIServices();
        /// <summary>
        /// One flat list serves all three levels: department rows have nParentId 0, province rows
        /// have a nonzero nIdProvincia and nIdDistrito 0, and district rows have a nonzero
        /// nIdDistrito.
        /// </summary>
        private List<Ubigeo> _listUbigeo;
        /// <summary>
        /// Stays null until the first successful fetch, and InitializePickers uses this to load the
        /// pickers only once.
        /// </summary>
        private List<Nacionalidad> _listNacionalidad;
        string _Titulo = "Registrar";

        public Matricula3Page(List<Ubigeo> pListUbigeo)
        {
            InitializeComponent();
            _listUbigeo = pListUbigeo;
            // The picker cannot go past 18 years before the current moment, and the Next handler
            // checks the age again against DateTime.Today.
            dtpFecNacimiento.MaximumDate = DateTime.Now.AddYears(-18);
            if (Device.RuntimePlatform == "iOS")
                Padding = new Thickness(0, 40, 0, 0);
        }

        protected override void OnAppearing()
        {
            // OnAppearing also runs when the user comes back from the next page, but
            // InitializePickers returns early after its first load, so earlier selections are
            // kept. Neither call is awaited, so the progress animation runs while the data loads.
            InitializePickers();
            StartAnimation();
        }

        #region Controles

        private async void BtnAtras_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void BtnSiguiente_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Disabling the button blocks double taps during the awaits, and the finally block
                // turns it back on every path, including the early return after "No".
                btnSiguiente.IsEnabled = false;
                OcultarValidaciones();

                // Each empty field shows and plays its own error animation and adds one to the
                // count, so every problem is shown at once.
                var nValidacion = 0;
                if (cmbNacionalidad.SelectedItem == null)
                { ltError_cmbNacionalidad.IsVisible = true; ltError_cmbNacionalidad.Play(); nValidacion += 1; }
                if (cmbNacDepartamento.SelectedItem == null)
                { ltError_cmbNacDepartamento.IsVisible = true; ltError_cmbNacDepartamento.Play(); nValidacion += 1; }
                if (cmbNacProvincia.SelectedItem == null)
                { ltError_cmbNacProvincia.IsVisible = true; ltError_cmbNacProvincia.Play(); nValidacion += 1; }
                if (cmbNacDistrito.SelectedItem == null)
                { ltError_cmbNacDistrito.IsVisible = true; ltError_cmbNacDistrito.Play(); nValidacion += 1; }

                // For example, a birth date even one day later than today minus 18 years fails
                // this check.
                DateTime lvFecha = DateTime.Today.AddYears(-18);
                if (dtpFecNacimiento.Date > lvFecha)
                { ltError_dtpFecNacimiento.IsVisible = true; ltError_dtpFecNacimiento.Play(); nValidacion += 1; }


                if (nValidacion == 0)
                {
                    var fecha = await DisplayAlert("¿Usted nacio en esta fecha?", dtpFecNacimiento.Date.ToString("yyyy MMMM dd"), "Si", "No");

                    if (fecha)
                    {
                        // The IDs are resolved from the chosen text in order: the department
                        // first, then the province inside it, then the district inside both. This
                        // keeps repeated names in other branches from matching. First throws if
                        // nothing matches, and the catch below handles it.
                        int lvIdDepartamento = _listUbigeo.First(x => x.cDesUbigeo == cmbNacDepartamento.SelectedItem.ToString() && x.nParentId == 0).nIdDepartamento;
                        int lvIdProvincia = _listUbigeo.First(x => x.cDesUbigeo == cmbNacProvincia.SelectedItem.ToString() && x.nIdDistrito == 0 && x.nIdProvincia != 0 && x.nIdDepartamento == lvIdDepartamento).nIdProvincia;
                        // The stored value is the district row's nId, not its nIdDistrito.
                        int lvIdDistrito = _listUbigeo.First(x => x.nIdDepartamento == lvIdDepartamento && x.nIdProvincia == lvIdProvincia && x.nIdDistrito != 0 && x.cDesUbigeo == cmbNacDistrito.SelectedItem.ToString()).nId;
                        VariablesGlobales.gvPostulante.nIdNacUbigeo = lvIdDistrito;
                        VariablesGlobales.gvPostulante.cDesNacionalidad = cmbNacionalidad.SelectedItem.ToString();
                        VariablesGlobales.gvPostulante.dFechaNacimiento = dtpFecNacimiento.Date;
                        await Navigation.PushAsync(new Matricula4Page());

                        // This runs after the push completes, so the warnings are already cleared
                        // if the user navigates back.
                        lbAdvertencia.IsVisible = false;
                        OcultarValidaciones();
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    lbAdvertencia.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure ends here, including a lookup that finds no match.
                await DisplayAlert("Error", "Ocurrió un error.", "Aceptar");
            }
            finally
            {
                btnSiguiente.IsEnabled = true;
            }
        }

        /// <summary>
        /// When the department changes, the province list is rebuilt and the district list is
        /// cleared, so no district from the old department can stay selected.
        /// </summary>
        private async void cmbNacDepartamento_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cmbNacDepartamento.SelectedItem == null)
                {
                    return;
                }

                int lvIdDepartamento = _listUbigeo.First(x => x.cDesUbigeo == cmbNacDepartamento.SelectedItem.ToString() && x.nParentId == 0).nIdDepartamento;

                cmbNacProvincia.ItemsSource = _listUbigeo.Where(x => x.nIdDistrito == 0 && x.nIdProvincia != 0 && x.nIdDepartamento == lvIdDepartamento).Select(x => x.cDesUbigeo).ToList();
                cmbNacDistrito.ItemsSource = null;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Ocurrió un error.", "Aceptar");
            }
        }

        private async void cmbNacProvincia_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cmbNacProvincia.SelectedItem == null)
                {
                    return;
                }

                // The department ID is looked up again because districts are filtered by both the
                // department and the province IDs.
                int lvIdDepartamento = _listUbigeo.First(x => x.cDesUbigeo == cmbNacDepartamento.SelectedItem.ToString() && x.nParentId == 0).nIdDepartamento;

                int lvIdProvincia = _listUbigeo.First(x => x.cDesUbigeo == cmbNacProvincia.SelectedItem.ToString() && x.nIdDistrito == 0 && x.nIdProvincia != 0 && x.nIdDepartamento == lvIdDepartamento).nIdProvincia;
                cmbNacDistrito.ItemsSource = _listUbigeo.Where(x => x.nIdDistrito != 0 && x.nIdProvincia == lvIdProvincia && x.nIdDepartamento == lvIdDepartamento).Select(x => x.cDesUbigeo).ToList();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Ocurrió un error.", "Aceptar");
            }
        }

        private async void InitializePickers()
        {
            try
            {
                if (_listNacionalidad != null) return;

                _listNacionalidad = await _client.GetListAsync<List<Nacionalidad>>(Constantes.UrlBase, Constantes.ServicePrefix, "/Nacionalidad");

                cmbNacionalidad.ItemsSource = _listNacionalidad.Select(x => x.cDesNacionalidad).ToList();
                // Setting the default by its text raises cmbNacionalidad_SelectedIndexChanged,
                // which enables the location pickers and clears them.
                cmbNacionalidad.SelectedItem = "Perú";

                cmbNacDepartamento.ItemsSource = _listUbigeo.Where(x => x.nParentId == 0).Select(x => x.cDesUbigeo).ToList();
            }
            catch (APIException apiEx)
            {
                // An API failure shows its status code and response content.
                await DisplayAlert("Error", $"Código : {apiEx.StatusCode}\nMensaje: {apiEx.Content}", "Aceptar");
                return;
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Ocurrio un error al guardar.", "Aceptar");
                return;
            }
            finally
            {
                // This runs even after a failure, so the loader is always replaced by the form.
                ltLoad.IsVisible = false;
                slRegistrar.IsVisible = true;
            }
        }

        private void OcultarValidaciones()
        {
            ltError_cmbNacionalidad.IsVisible = false;
            ltError_cmbNacDepartamento.IsVisible = false;
            ltError_cmbNacProvincia.IsVisible = false;
            ltError_cmbNacDistrito.IsVisible = false;
            ltError_dtpFecNacimiento.IsVisible = false;
        }

        /// <summary>
        /// Shows all five error indicators at once, the opposite of OcultarValidaciones.
        /// </summary>
        private void MostrarValidaciones()
        {
            ltError_cmbNacionalidad.IsVisible = true;
            ltError_cmbNacDepartamento.IsVisible = true;
            ltError_cmbNacProvincia.IsVisible = true;
            ltError_cmbNacDistrito.IsVisible = true;
            ltError_dtpFecNacimiento.IsVisible = true;
        }

        private async void StartAnimation()
        {
            // Moves the progress bar to 75% over 1500 ms.
            await pbRegistro.ProgressTo(0.75, 1500, Easing.Linear);
        }
        #endregion

        private async void cmbNacionalidad_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cmbNacionalidad.SelectedItem == null)
                {
                    return;
                }

                // For "Perú", the location pickers are enabled and reset, so the user must choose
                // each level.
                if (cmbNacionalidad.SelectedItem.ToString() == "Perú")
                {
                    cmbNacDepartamento.IsEnabled = true;
                    cmbNacProvincia.IsEnabled = true;
                    cmbNacDistrito.IsEnabled = true;
                    cmbNacDepartamento.SelectedIndex = -1;
                    cmbNacProvincia.ItemsSource = null;
                    cmbNacDistrito.ItemsSource = null;
                }
                else
                {
                    // For any other nationality, the pickers are locked and "Ica" is set at every
                    // level. Each assignment raises that picker's change handler, which fills the
                    // next picker before the following line selects from it, so all three end up
                    // set and validation passes.
                    cmbNacDepartamento.IsEnabled = false;
                    cmbNacProvincia.IsEnabled = false;
                    cmbNacDistrito.IsEnabled = false;

                    cmbNacDepartamento.SelectedItem = "Ica";
                    cmbNacProvincia.SelectedItem = "Ica";
                    cmbNacDistrito.SelectedItem = "Ica";
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Ocurrió un error.", "Aceptar");
            }
        }
    }
}
