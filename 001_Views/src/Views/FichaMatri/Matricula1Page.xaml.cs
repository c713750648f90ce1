/*
 * Runs the first step of the enrollment form: each appearance loads five API catalogs into pickers
 * and moves the progress bar, and Next checks every required field at once, showing and playing an
 * error indicator for each failure. With no failures the values are copied into the shared
 * VariablesGlobales.gvPostulante, with pickers stored as their description text, and
 * Matricula2Page is pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SELDERIA.Common.Entities;
using SELDERIA.Common.Services;
using SELDERIA.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Matricula1Page : ContentPage
    {
        /// <summary>
        /// Pickers are bound to description strings projected from these lists, so the form keeps
        /// the selected text, not ids.
        /// </summary>
        private List<PaisEmisorDocumento> _listPaisEmisor;
        private List<TipoDocumento> _listTipoDocumento;
        private List<Constante> _listSexo;
        private List<EstadoCivil> _listEstadoCivil;
        /// <summary>
        /// Filled last, so it marks a complete load; while it is null, each appearance retries
        /// every fetch.
        /// </summary>
        private List<Sucursal> _listSucursal;
        private APIServices _client = new APIServices();

        public Matricula1Page()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.iOS)
            {
                Padding = new Thickness(0, 40, 0, 0);
            }
        }

        /// <summary>
        /// Also runs when coming back from Matricula2Page; the catalogs are then kept, but the
        /// progress animation runs again.
        /// </summary>
        protected override void OnAppearing()
        {
            // Async void: this returns before the catalogs arrive.
            InitializePickers();
            StartAnimation();
        }

        private async void BtnAtras_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void BtnSiguiente_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Disabled so a second tap cannot push a second Matricula2Page; finally re-enables
                // it on every path.
                btnSiguiente.IsEnabled = false;
                OcultarValidaciones();
                // Checks do not stop at the first failure; errores counts them all.
                int errores = 0;

                if (cmbPaisEmisor.SelectedItem is null)
                { ltError_cmbPaisEmisor.IsVisible = true; ltError_cmbPaisEmisor.Play(); errores++; }

                if (cmbTipoDocumento.SelectedItem is null)
                { ltError_cmbTipoDocumento.IsVisible = true; ltError_cmbTipoDocumento.Play(); errores++; }

                // Document number: non-blank, at least 8 characters, no '.', and exactly 8 for
                // DNI. "123456789" passes for other types but fails for DNI. Letters are allowed.
                if (string.IsNullOrWhiteSpace(txtNrDoc.Text) || txtNrDoc.Text.Length < 8 || txtNrDoc.Text.Contains(".") ||
                    (cmbTipoDocumento.SelectedItem?.ToString() == "DNI" && txtNrDoc.Text.Length != 8))
                { ltError_txtNrDoc.IsVisible = true; ltError_txtNrDoc.Play(); errores++; }

                if (string.IsNullOrWhiteSpace(txtApePaterno.Text))
                { ltError_txtApePaterno.IsVisible = true; ltError_txtApePaterno.Play(); errores++; }

                if (string.IsNullOrWhiteSpace(txtApeMaterno.Text))
                { ltError_txtApeMaterno.IsVisible = true; ltError_txtApeMaterno.Play(); errores++; }

                if (string.IsNullOrWhiteSpace(txtNombres.Text))
                { ltError_txtNombres.IsVisible = true; ltError_txtNombres.Play(); errores++; }

                if (cmbSexo.SelectedItem is null)
                { ltError_cmbSexo.IsVisible = true; ltError_cmbSexo.Play(); errores++; }

                if (cmbEstadoCivil.SelectedItem is null)
                { ltError_cmbEstadoCivil.IsVisible = true; ltError_cmbEstadoCivil.Play(); errores++; }

                // Exactly 9 digits: "987654321" passes and "98765432a" fails. The blank check runs
                // first, so Length is never read on null.
                if (string.IsNullOrWhiteSpace(txtTelefono.Text) || txtTelefono.Text.Length != 9 || !txtTelefono.Text.All(char.IsDigit))
                { ltError_txtTelefono.IsVisible = true; ltError_txtTelefono.Play(); errores++; }

                if (cmbSucursal.SelectedItem is null)
                { ltError_cmbSucursal.IsVisible = true; ltError_cmbSucursal.Play(); errores++; }

                // Every required picker is non-null here, so the SelectedItem.ToString() calls
                // below cannot throw.
                if (errores == 0)
                {
                    VariablesGlobales.gvPostulante.cDesPaisEmiDoc = cmbPaisEmisor.SelectedItem.ToString();
                    VariablesGlobales.gvPostulante.cDesTipDoc = cmbTipoDocumento.SelectedItem.ToString();
                    VariablesGlobales.gvPostulante.cNumTipDocumento = txtNrDoc.Text;
                    VariablesGlobales.gvPostulante.cApellidoPaterno = txtApePaterno.Text;
                    VariablesGlobales.gvPostulante.cApellidoMaterno = txtApeMaterno.Text;
                    VariablesGlobales.gvPostulante.cNombres = txtNombres.Text;
                    VariablesGlobales.gvPostulante.cDesSexo = cmbSexo.SelectedItem.ToString();
                    VariablesGlobales.gvPostulante.cDesEstCivil = cmbEstadoCivil.SelectedItem.ToString();
                    VariablesGlobales.gvPostulante.cTelefono = txtTelefono.Text;
                    // Optional, unchecked fields; null is stored as an empty string.
                    VariablesGlobales.gvPostulante.cCorreoElec = txtCorreo.Text ?? "";
                    VariablesGlobales.gvPostulante.cNombresFam = txtNombresFam.Text ?? "";
                    VariablesGlobales.gvPostulante.cTelefonoFam = txtTelefonoFam.Text ?? "";
                    VariablesGlobales.gvPostulante.cDireccionFam = txtDireccionFam.Text ?? "";
                    VariablesGlobales.gvPostulante.cDesSucursal = cmbSucursal.SelectedItem.ToString();

                    await Navigation.PushAsync(new Matricula2Page());

                    // Runs after the push completes, so a return to this page finds the previous
                    // attempt's marks cleared.
                    lbAdvertencia.IsVisible = false;
                    OcultarValidaciones();
                }
                else
                    lbAdvertencia.IsVisible = true;
            }
            catch (Exception)
            {
                // Any failure, navigation included, ends here with its detail dropped.
                await DisplayAlert("Error", "Ocurrió un error.", "Aceptar");
            }
            finally
            {
                btnSiguiente.IsEnabled = true;
            }
        }

        /// <summary>
        /// Keeps name fields to letters, accented letters and whitespace by restoring the old text
        /// on a bad edit: typing "Ana1" leaves "Ana". Empty text is allowed so a field can be
        /// cleared.
        /// </summary>
        void TxtLetras_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool isValid = Regex.IsMatch(e.NewTextValue ?? "", "^[a-zA-ZÀ-ú\\s]+$");
            if (e.NewTextValue?.Length > 0)
            {
                ((Entry)sender).Text = isValid ? e.NewTextValue : e.OldTextValue;
            }
        }

        /// <summary>
        /// Fetches the catalogs in sequence; a failure skips the rest, leaves _listSucursal null
        /// for a retry, and shows an alert. finally swaps the loader for the form on every path,
        /// the early return included.
        /// </summary>
        private async void InitializePickers()
        {
            try
            {
                if (_listSucursal != null) return;

                _listPaisEmisor = await _client.GetListAsync<List<PaisEmisorDocumento>>(Constantes.UrlBase, Constantes.ServicePrefix, "/PaisEmisorDocumento");
                cmbPaisEmisor.ItemsSource = _listPaisEmisor.Select(x => x.cDesPaisEmiDoc).ToList();
                // Preselects by text, relying on the catalog holding that exact description; "DNI"
                // below works the same way.
                cmbPaisEmisor.SelectedItem = "Perú";

                _listTipoDocumento = await _client.GetListAsync<List<TipoDocumento>>(Constantes.UrlBase, Constantes.ServicePrefix, "/TipoDocumento");
                cmbTipoDocumento.ItemsSource = _listTipoDocumento.Select(x => x.cDesAbrTipDoc).ToList();
                cmbTipoDocumento.SelectedItem = "DNI";

                _listSexo = await _client.GetListAsync<List<Constante>>(Constantes.UrlBase, Constantes.ServicePrefix, "/Constante/Constantes?pSubCodConstante=" + 100.ToString());
                cmbSexo.ItemsSource = _listSexo.Select(x => x.cDesSubCodConstante).ToList();

                _listEstadoCivil = await _client.GetListAsync<List<EstadoCivil>>(Constantes.UrlBase, Constantes.ServicePrefix, "/EstadoCivil");
                cmbEstadoCivil.ItemsSource = _listEstadoCivil.Select(x => x.cDesEstCivil).ToList();

                _listSucursal = await _client.GetListAsync<List<Sucursal>>(Constantes.UrlBase, Constantes.ServicePrefix, "/Sucursal");
                cmbSucursal.ItemsSource = _listSucursal.Select(x => x.cDesSucursal).ToList();
            }
            catch (APIException e)
            {
                // API errors show the status code and response content; anything else gets a
                // generic message.
                await DisplayAlert("Error", "Código : " + e.StatusCode + "\nMensaje: " + e.Content, "Aceptar");
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Ocurrió un error al cargar los datos.", "Aceptar");
            }
            finally
            {
                ltLoad.IsVisible = false;
                slRegistrar.IsVisible = true;
            }
        }

        /// <summary>
        /// Must list every indicator BtnSiguiente can show.
        /// </summary>
        private void OcultarValidaciones()
        {
            ltError_cmbPaisEmisor.IsVisible = false; ltError_cmbTipoDocumento.IsVisible = false; ltError_txtNrDoc.IsVisible = false;
            ltError_txtApePaterno.IsVisible = false; ltError_txtApeMaterno.IsVisible = false; ltError_txtNombres.IsVisible = false;
            ltError_cmbSexo.IsVisible = false; ltError_cmbEstadoCivil.IsVisible = false; ltError_txtTelefono.IsVisible = false;
            ltError_cmbSucursal.IsVisible = false;
        }

        private async void StartAnimation()
        {
            // Animates from the current value to 0.25 over 1.5 s, so a repeat appearance moves
            // nothing while the bar stays at 0.25.
            await pbRegistro.ProgressTo(0.25, 1500, Easing.Linear);
        }
    }
}
