/*
 * Second step of a registration form: it loads location, road-type and zone-type lists from a web
 * service into pickers, makes the department, province and district pickers cascade, and validates
 * the choices. On success it writes the address into the shared VariablesGlobales.gvPostulante
 * record and opens Matricula3Page. The pickers hold only description strings, so every id is found
 * again by matching the selected text against the rows kept in _listUbigeo. The lists load once,
 * when the page first appears, and are then reused by the selection handlers, the Siguiente
 * handler and the next page.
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
    public partial class Matricula2Page : ContentPage
    {
        // Lista de Entidades en memoria
        private List<Ubigeo> _listUbigeo;
        private List<Via> _listVia;
        private List<Zona> _listZona;
        private APIServices _client = new APIServices();
        private string _Titulo = "Registrar";
        public Matricula2Page()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.iOS)
            {
                Padding = new Thickness(0, 40, 0, 0);
            }
        }
        /// <summary>
        /// This runs on every appearance, including the return from Matricula3Page.
        /// InitializePickers returns early once all three lists are loaded, but the progress bar
        /// animation replays every time.
        /// </summary>
        protected override void OnAppearing()
        {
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
                // The button is turned off so repeated taps cannot push the next page twice. The
                // finally block turns it back on, even when an exception occurs.
                btnSiguiente.IsEnabled = false;
                OcultarValidaciones();
                // Each failed check adds one to errores. Any nonzero total shows lbAdvertencia
                // instead of moving to the next page.
                int errores = 0;

                if (cmbDirDepartamento.SelectedItem is null)
                { ltError_cmbDirDepartamento.IsVisible = true; ltError_cmbDirDepartamento.Play(); errores++; }
                
                if (cmbDirProvincia.SelectedItem  is null)
                { ltError_cmbDirProvincia.IsVisible = true; ltError_cmbDirProvincia.Play(); errores++; }

                if (cmbDirDistrito.SelectedItem is null)
                { ltError_cmbDirDistrito.IsVisible = true; ltError_cmbDirDistrito.Play(); errores++; }

                // A name in txtVia is required unless "(ninguno)" is chosen. The same rule applies
                // to zona below.
                if (cmbVia.SelectedItem is null)
                { ltError_cmbVia.IsVisible = true; ltError_cmbVia.Play(); errores++; }
                else if (string.IsNullOrWhiteSpace(txtVia.Text) && cmbVia.SelectedItem.ToString() != "(ninguno)")
                { ltError_txtVia.IsVisible = true; ltError_txtVia.Play(); errores++; }

                if (cmbZona.SelectedItem is null)
                { ltError_cmbZona.IsVisible = true; ltError_cmbZona.Play(); errores++; }
                else if (string.IsNullOrWhiteSpace(txtZona.Text) && cmbZona.SelectedItem.ToString() != "(ninguno)")
                { ltError_txtZona.IsVisible = true; ltError_txtZona.Play(); errores++; }
                // Via and zona cannot both be "(ninguno)": at least one real address part is
                // needed. This case marks both pickers and adds 2 to errores.
                if (cmbVia.SelectedItem != null && cmbZona.SelectedItem != null && cmbVia.SelectedItem.ToString() == "(ninguno)" && cmbZona.SelectedItem.ToString() == "(ninguno)")
                { ltError_cmbVia.IsVisible = true; ltError_cmbVia.Play(); errores++; ltError_cmbZona.IsVisible = true; ltError_cmbZona.Play(); errores++; }

                if (errores == 0)
                {
                    // Ids are found from the chosen descriptions. Department rows have nParentId
                    // == 0. Province rows have nIdDistrito == 0 and a nonzero nIdProvincia under
                    // that department. District rows have a nonzero nIdDistrito, and their nId
                    // becomes the ubigeo id. First throws when nothing matches, and the catch then
                    // shows a generic alert. When two rows share a name, the first one wins.
                    int nIdDepartamento = _listUbigeo.First(x => x.cDesUbigeo ==  cmbDirDepartamento.SelectedItem.ToString() && x.nParentId == 0).nIdDepartamento;
                    int nIdProvincia = _listUbigeo.First(x => x.cDesUbigeo == cmbDirProvincia.SelectedItem.ToString() && x.nIdDistrito == 0 && x.nIdProvincia != 0 && x.nIdDepartamento == nIdDepartamento).nIdProvincia;
                    int nIdUbigeo = _listUbigeo.First(x => x.nIdDepartamento == nIdDepartamento && x.nIdProvincia == nIdProvincia && x.nIdDistrito != 0 && x.cDesUbigeo == cmbDirDistrito.SelectedItem.ToString()).nId;

                    VariablesGlobales.gvPostulante.nIdDirUbigeo = nIdUbigeo;
                    VariablesGlobales.gvPostulante.cDirDesVia = cmbVia.SelectedItem.ToString();
                    VariablesGlobales.gvPostulante.cDirDesZona = cmbZona.SelectedItem.ToString();
                    // An empty entry leaves Text null, so it is stored as "" instead.
                    VariablesGlobales.gvPostulante.cDirNomVia = txtVia.Text ?? "";
                    VariablesGlobales.gvPostulante.cDirNomZona = txtZona.Text ?? "";

                    // The list loaded on this page is handed to the next page.
                    await Navigation.PushAsync(new Matricula3Page(_listUbigeo));

                    // This runs after the push finishes, so the form is clean when the user comes
                    // back.
                    lbAdvertencia.IsVisible = false;
                    OcultarValidaciones();
                }
                else
                    lbAdvertencia.IsVisible = true;
            }
            catch (Exception)
            {
                await DisplayAlert("Error", $"Ocurrió un error.", "Aceptar");
            }
            finally
            {
                btnSiguiente.IsEnabled = true;
            }
        }

        /// <summary>
        /// A new department rebuilds the province list and empties the district list. The null
        /// check returns early whenever the selection is cleared, so no lookup runs without a
        /// selected value.
        /// </summary>
        private async void cmbDirDepartamento_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cmbDirDepartamento.SelectedItem is null)
                    return;

                int nIdDepartamento = _listUbigeo.First(x => x.cDesUbigeo == cmbDirDepartamento.SelectedItem.ToString() && x.nParentId == 0).nIdDepartamento;
                cmbDirProvincia.ItemsSource = _listUbigeo.Where(x => x.nIdDistrito == 0 && x.nIdProvincia != 0 && x.nIdDepartamento == nIdDepartamento).Select(x => x.cDesUbigeo).ToList();
                cmbDirDistrito.ItemsSource = null;
            }
            catch (Exception)
            {
                await DisplayAlert("Error", $"Ocurrió un error.", "Aceptar");
            }
        }

        /// <summary>
        /// The department id is looked up again from the current department selection. Districts
        /// are then filtered on both the department id and the province id.
        /// </summary>
        private async void cmbDirProvincia_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cmbDirProvincia.SelectedItem is null)
                    return;

                int nIdDepartamento = _listUbigeo.First(x => x.cDesUbigeo == cmbDirDepartamento.SelectedItem.ToString() && x.nParentId == 0).nIdDepartamento;
                int nIdProvincia = _listUbigeo.First(x => x.cDesUbigeo == cmbDirProvincia.SelectedItem.ToString() && x.nIdDistrito == 0 && x.nIdProvincia != 0 && x.nIdDepartamento == nIdDepartamento).nIdProvincia;

                cmbDirDistrito.ItemsSource = _listUbigeo.Where(x => x.nIdDistrito != 0 && x.nIdProvincia == nIdProvincia && x.nIdDepartamento == nIdDepartamento).Select(x => x.cDesUbigeo).ToList();
            }
            catch (Exception)
            {
                await DisplayAlert("Error", $"Ocurrió un error.", "Aceptar");
            }
        }
        /// <summary>
        /// This is async void and is not awaited by OnAppearing. The three lists load one after
        /// another. If a call fails, the lists after it stay null, so the guard lets the next
        /// appearance load everything again.
        /// </summary>
        private async void InitializePickers()
        {
            try
            {
                // Once all three lists are loaded, this guard skips the network calls.
                if (_listUbigeo != null && _listVia != null && _listZona != null) return;

                // Load Distritos
                _listUbigeo = await _client.GetListAsync<List<Ubigeo>>(Constantes.UrlBase, Constantes.ServicePrefix, "/Ubigeo");
                cmbDirDepartamento.ItemsSource = _listUbigeo.Where(x => x.nParentId == 0).Select(x => x.cDesUbigeo).ToList();

                // Load Vias
                _listVia = await _client.GetListAsync<List<Via>>(Constantes.UrlBase, Constantes.ServicePrefix, "/Via");
                cmbVia.ItemsSource = _listVia.Select(x => x.cDesVia).ToList();

                // Load zonas
                _listZona = await _client.GetListAsync<List<Zona>>(Constantes.UrlBase, Constantes.ServicePrefix, "/Zona");
                cmbZona.ItemsSource = _listZona.Select(x => x.cDesZona).ToList();
            }
            catch (APIException e)
            {
                // A service error shows its status code and the response content.
                await DisplayAlert("Error", "Código : " + e.StatusCode + "\nMensaje: " + e.Content, "Aceptar");
            }
            catch (Exception)
            {
                await DisplayAlert("Error", $"Ocurrio un error al guardar.", "Aceptar");
            }
            finally
            {
                // The finally block hides the loader and shows the form even when loading fails,
                // so the form may appear with empty pickers.
                ltLoad.IsVisible = false;
                slRegistrar.IsVisible = true;
            }
        }
        /// <summary>
        /// Hides all seven error indicators, so that only the failures from the current check are
        /// shown.
        /// </summary>
        private void OcultarValidaciones()
        {
            ltError_cmbDirDepartamento.IsVisible = false; ltError_cmbDirProvincia.IsVisible = false; ltError_cmbDirDistrito.IsVisible = false;
            ltError_cmbVia.IsVisible = false; ltError_txtVia.IsVisible = false;
            ltError_cmbZona.IsVisible = false; ltError_txtZona.IsVisible = false;
            
        }

        /// <summary>
        /// Shows all seven error indicators at once.
        /// </summary>
        private void MostrarValidaciones()
        {
            ltError_cmbDirDepartamento.IsVisible = true; ltError_cmbDirProvincia.IsVisible = true; ltError_cmbDirDistrito.IsVisible = true;
            ltError_cmbVia.IsVisible = true; ltError_txtVia.IsVisible = true;
            ltError_cmbZona.IsVisible = true; ltError_txtZona.IsVisible = true;
        }

        /// <summary>
        /// Moves the progress bar to half over 1500 ms at a constant speed. The task is started
        /// from OnAppearing without being awaited.
        /// </summary>
        private async void StartAnimation()
        {
            await pbRegistro.ProgressTo(0.50, 1500, Easing.Linear);
        }
    }
}
