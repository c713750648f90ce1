/*
 * Shows the signed-in worker's pay slips for one year at a time and lets the user open or save
 * each slip's file, asking for a drawn signature first when the server has none. Each time the
 * page appears it reloads the full list from the API, keeps the newest year, and filters the list
 * to that year. Tapping a row stores it in _entidad and checks its signature. ProcesoDocumento,
 * the signature popup's accept button and the file-access log all rely on that stored row. Loading
 * panels are swapped on and off around every network step.
 */
using SELDERIA.Common.Entities;
using SELDERIA.Common.Services;
using SELDERIA.Helpers;
using SELDERIA.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoletaPage : ContentPage
    {
        /// <summary>
        /// Every slip returned for the user, across all years; year filtering and the year button
        /// both work from this copy without calling the API again.
        /// </summary>
        private List<Boleta> _lista;
        /// <summary>
        /// The slip last tapped in the list; ProcesoDocumento and BtnFirmaAceptar_Clicked read it,
        /// so it must be set by ListDatos_ItemSelected before either runs.
        /// </summary>
        private Boleta _entidad;
        /// <summary>
        /// _Anio is the year now shown, and _AnioMax is the newest year found in _lista, where the
        /// year cycle wraps back to.
        /// </summary>
        private int _Anio;
        private int _AnioMax;

        /// <summary>
        /// Shared API wrapper for the list, signature, download and log calls; each call passes the
        /// token type and the global session token.
        /// </summary>
        private readonly APIServices _client = new APIServices();
        private static readonly HttpClient _clientHTTP = new HttpClient();

        public BoletaPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reloads on every appearance, so returning from WebViewPage refreshes the list and resets
        /// the loading panels through CargarRegistros' finally block.
        /// </summary>
        protected override void OnAppearing()
        {
            CargarRegistros();
        }

        private async void CargarRegistros()
        {
            try
            {
                // The user, worker, payroll entry and payroll ids come from VariablesGlobales, so
                // they must be filled in before this page opens; the company id is fixed at 1.
                string apiController = "/Planilla/Boleta?pIdSysUsuario=" + VariablesGlobales.IdUsuario.ToString() + "&pIdTrabajador=" + VariablesGlobales.nIdTrabajador + "&pIdTrabPlanilla=" + VariablesGlobales.nIdTrabPlanilla + "&pIdPlanilla=" + VariablesGlobales.nIdPlanilla + "&pIdEmpresa=1";

                _lista = await _client.GetListAsync<List<Boleta>>(Constantes.UrlBase, Constantes.ServicePrefix, apiController, Constantes.TokenType, VariablesGlobales.Token);
                // DefaultIfEmpty makes an empty list pick the current calendar year instead of
                // letting Max throw on no elements.
                _AnioMax = _lista.Select(t => t.nAnio).DefaultIfEmpty(DateTime.Now.Year).Max();
                _Anio = _AnioMax;
                this.Title = "Boletas " + _Anio.ToString();
                // Only the selected year's slips are bound; for example, with slips in 2022 and
                // 2023 the first view shows just the 2023 ones.
                ObservableCollection<Boleta> boletas = new ObservableCollection<Boleta>(_lista.Where(x => x.nAnio == _Anio).ToList());
                listDatos.ItemsSource = boletas;
            }
            catch (APIException ex)
            {
                await DisplayAlert("Error", "Código : " + ex.StatusCode.ToString() + "\nMensaje: " + ex.Content, "Aceptar");
            }
            catch (Exception exc)
            {
                await DisplayAlert("Error", "Ocurrió un error", "Aceptar");
            }
            finally
            {
                // Runs after success and after either error alert, so the spinner never stays up
                // once loading ends.
                slLoad.IsVisible = false;
                slBoleta.IsVisible = true;
            }

        }
        private async void ListDatos_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with no selection; this guard
            // ends that second call.
            if (listDatos.SelectedItem == null)
                return;

            // Keeps the tapped slip and then clears the selection so the same row can be tapped
            // again later.
            _entidad = (Boleta)e.SelectedItem;
            ((ListView)sender).SelectedItem = null;

            // Only the id is sent to the signature check; the other fields are left at their
            // defaults.
            Boleta entidad = new Boleta()
            {
                nId = _entidad.nId,
            };

            int nResult = 0;
            try
            {
                nResult = await _client.PostAsync<int>(Constantes.UrlBase, Constantes.ServicePrefix, "/Boleta/FirmaVerificar", entidad, Constantes.TokenType, VariablesGlobales.Token);
            }
            catch (APIException ex)
            {
                await DisplayAlert("Error", "Código : " + ex.StatusCode.ToString() + "\nMensaje: " + ex.Content, "Aceptar");
                return;
            }

            // A result of exactly 1 goes straight to the document. Any other value opens the
            // signature popup, and its accept button continues the flow.
            if (nResult == 1)
            {
                ProcesoDocumento();
            }
            else
            {
                popupFirmaView.IsVisible = true;
                listDatos.SelectedItem = null;
            }
        }

        /// <summary>
        /// Downloads the slip stored in _entidad, writes it to the documents folder, then opens it
        /// (iOS) or lets the user open or save it (Android). After that it posts a log entry that
        /// records which action happened. Any exception restores the list view and shows the
        /// exception message.
        /// </summary>
        private async void ProcesoDocumento()
        {
            try
            {
#region M O S T R A R  D O C U M E N T O S

                // Sent in the access log; it stays 0 when the platform is neither iOS nor Android.
                var nTipoAccion = 0; // 0 = no realizó la acción, 1 = abrir, 2 = descarga

                slLoad.IsVisible = true;
                slBoleta.IsVisible = false;

                // Blob path built as year/folder/file name, for example
                // 2023/<cCarpeta>/<cNomArchBolExt>; it is reused as the logged form name.
                string Directorio = _entidad.nAnio.ToString() + "/" + _entidad.cCarpeta + "/" + _entidad.cNomArchBolExt;

                string clave2 = "<SAS_KEY>";
                string DirectorioProp = "/Contenedor/iqfapp-usuario-boleta/" + Directorio + "?Clave1=" + VariablesGlobales.TokenBlob + "&Clave2=" + clave2;

                // A null result means the file could not be fetched, so the loading panel is
                // undone before the alert and the method stops.
                var archivo = await _client.DownloadImageAsync(Constantes.UrlBase, Constantes.ServicePrefix, DirectorioProp, Constantes.TokenType, VariablesGlobales.Token);

                if (archivo == null)
                {
                    slLoad.IsVisible = false;
                    slBoleta.IsVisible = true;

                    await DisplayAlert("Error", "El documento no está disponible.", "Aceptar");
                    return;
                }

                string temporal = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                string filenameTemp = Path.Combine(temporal, _entidad.cNomArchBolExt);
                // The bytes are written under the slip's file name, so a later download of the
                // same slip overwrites this copy.
                File.WriteAllBytes(filenameTemp, archivo);

                // On iOS the loading panel stays visible here; it is reset when the page reappears
                // after the viewer closes.
                if (Device.RuntimePlatform == "iOS")
                {
                    nTipoAccion = 1;
                    await Navigation.PushAsync(new WebViewPage(_entidad.cAnioPeriodo, filenameTemp));
                }

                if (Device.RuntimePlatform == "Android")
                {
                    slLoad.IsVisible = false;
                    slBoleta.IsVisible = true;

                    // Asks for write permission only when it is not already granted. The request's
                    // result is not checked, because the save step below reports a null path on
                    // failure.
                    if (await Permissions.CheckStatusAsync<Permissions.StorageWrite>() != PermissionStatus.Granted)
                    {
                        await Permissions.RequestAsync<Permissions.StorageWrite>();
                    }

                    var action = await DisplayActionSheet("¿Que acción desea realizar con el documento?", "Cancelar", null, "Abrir", "Descargar");

                    if (action == "Abrir")
                    {
                        var uri = new Uri(filenameTemp);
                        // The scheme taken from the absolute file path is what gets checked, so
                        // this tests for any handler of local files rather than for a PDF viewer
                        // in particular.
                        if (await Launcher.CanOpenAsync(uri.Scheme + "://"))
                        {
                            nTipoAccion = 1;
                            await Launcher.OpenAsync(new OpenFileRequest()
                            {
                                File = new ReadOnlyFile(filenameTemp)
                            });
                        }
                        else
                        {
                            await DisplayAlert("Error", "No se encontró ningún visor disponible.\nIntente descargar el documento.\nSe recomienda instalar un visor de PDF.", "Aceptar");
                            // Returning here and in the other early exits skips the access log, so
                            // only completed opens or saves are recorded.
                            return;
                        }
                    }

                    else if (action == "Descargar")
                    {
                        // The platform saver gets the raw bytes, the name without extension and
                        // ".pdf", and returns the saved path, or null on failure.
                        string filePath = DependencyService.Get<ISaveFile>().saveFile(archivo, _entidad.cNomArchBol, ".pdf");

                        if (filePath == null)
                        {
                            await DisplayAlert("Error", "No se puede guardar el documento.\nVerificar los permisos.", "Aceptar");
                            return;
                        }
                        else
                        {
                            nTipoAccion = 2;
                            await DisplayAlert(this.Title, "Se guardó con éxito en su almacenamiento con el nombre: " + _entidad.cNomArchBolExt, "Aceptar");
                        }
                    }
                    else
                    {
                        // Reached when the sheet is cancelled or dismissed; nothing is logged.
                        return;
                    }
                }

                // Access log entry for this slip: table id 1, the slip id as the form id, the blob
                // path as the name and the period text as its description.
                SysLogFormulario entidadSysLogFormulario = new SysLogFormulario()
                {
                    nIdSysUsuario = VariablesGlobales.IdUsuario,
                    nIdSysLogAcceso = VariablesGlobales.IdSysLog,
                    nIdSysTabla = 1,
                    nIdSysFormulario = _entidad.nId,
                    cNomSysFormulario = Directorio,
                    cDesSysFormulario = _entidad.cAnioPeriodo,
                    nTipoAccion = nTipoAccion,
                    cCodAcceso = "1",
                    nIdRelacion = 0,
                    nIdEmpresa = 1,
                    cUsuarioCreacion = VariablesGlobales.CodUsuario,
                };

                // The returned log id is not checked; a failed post lands in the catch below.
                int nIdSysLogFormulario = await _client.PostAsync<int>(Constantes.UrlBase, Constantes.ServicePrefix, "/SysUsuario/SysLogFormulario", entidadSysLogFormulario, Constantes.TokenType, VariablesGlobales.Token);
#endregion


            }
            catch (Exception exc)
            {
                slLoad.IsVisible = false;
                slBoleta.IsVisible = true;
                await DisplayAlert("Excepcion", exc.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Alternate selection handler that first sends a plain GET to the blob URL with its own
        /// HttpClient. Only a 200 reply leads to the log post, and only a positive log id leads to
        /// the download and open, so each failure point gets its own alert. It uses ltLoad rather
        /// than slLoad as its loading indicator.
        /// </summary>
        private async void ListDatos_ItemSelectedvAnterior(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (listDatos.SelectedItem == null)
                    return;

                Boleta item = (Boleta)e.SelectedItem;
                ((ListView)sender).SelectedItem = null;

                ltLoad.IsVisible = true;
                slBoleta.IsVisible = false;

                string Directorio = item.nAnio.ToString() + "/" + item.cCarpeta + "/" + item.cNomArchBolExt;

                string clave2 = "<SAS_KEY>";
                string urlBase = "/Contenedor/iqfapp-usuario-boleta/" + Directorio + "?Clave1=" + VariablesGlobales.TokenBlob + "&Clave2=" + clave2;

                // This request carries no authorization header; it only tests that the file
                // answers with status OK.
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(Constantes.UrlBase);
                    using (var response = await client.GetAsync(Constantes.ServicePrefix + urlBase))
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {


                            SysLogFormulario entidad = new SysLogFormulario()
                            {
                                nIdSysUsuario = VariablesGlobales.IdUsuario,
                                nIdSysLogAcceso = VariablesGlobales.IdSysLog,
                                nIdSysFormulario = item.nId,
                                cNomSysFormulario = Directorio,
                                cDesSysFormulario = item.cAnioPeriodo,
                                cCodAcceso = "1",
                                nIdRelacion = 0,
                                nIdEmpresa = 1,
                                cUsuarioCreacion = VariablesGlobales.CodUsuario,
                            };

                            int nIdSysLogFormulario = await _client.PostAsync<int>(Constantes.UrlBase, Constantes.ServicePrefix, "/SysUsuario/SysLogFormulario", entidad, Constantes.TokenType, VariablesGlobales.Token);

                            if (nIdSysLogFormulario > 0)
                            {
                                // Called without the token arguments, unlike the download in
                                // ProcesoDocumento.
                                var archivo = await _client.DownloadImageAsync(Constantes.UrlBase, Constantes.ServicePrefix, urlBase);

                                if (archivo == null)
                                {
                                    await DisplayAlert("Error - " + this.Title, "No esta disponible.", "Aceptar");
                                    return;
                                }

                                // Saves through the platform saver and opens the returned path
                                // directly.
                                string filenameTemp = DependencyService.Get<ISaveFile>().saveFile(archivo, item.cNomArchBol, ".pdf");

                                await Launcher.OpenAsync(new OpenFileRequest()
                                {
                                    File = new ReadOnlyFile(filenameTemp),
                                });

                                ltLoad.IsVisible = false;
                                slBoleta.IsVisible = true;
                            }
                            else
                            {
                                ltLoad.IsVisible = false;
                                slBoleta.IsVisible = true;
                                await DisplayAlert("Error - " + this.Title, "Ocurrio un error.", "Aceptar");
                            }
                        }
                        else
                        {
                            ltLoad.IsVisible = false;
                            slBoleta.IsVisible = true;
                            await DisplayAlert("Error - " + this.Title, "No esta disponible.", "Aceptar");
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ltLoad.IsVisible = false;
                slBoleta.IsVisible = true;
                await DisplayAlert("Excepcion", exc.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Steps back one year per click and wraps to the newest year after 2021. For example, with
        /// _AnioMax 2023 the sequence is 2023, 2022, 2021, 2023. A year below 2021 stays unchanged.
        /// </summary>
        private async void CambiarAnio_Clicked(object sender, EventArgs e)
        {
            // The list is null until the first load succeeds, so clicks before then do nothing.
            if (_lista == null)
                return;

            if (_Anio >= 2022)
                _Anio--;

            else if (_Anio == 2021)
                _Anio = _AnioMax;

            ObservableCollection<Boleta> boletas = new ObservableCollection<Boleta>(_lista.Where(x => x.nAnio == _Anio).ToList());
            listDatos.ItemsSource = boletas;

            this.Title = "Boletas " + _Anio.ToString();
        }

        /// <summary>
        /// Reads the drawn signature as PNG and sends it Base64-encoded, with the current user as
        /// modifier, for the slip in _entidad. A positive reply continues to ProcesoDocumento.
        /// </summary>
        private async void BtnFirmaAceptar_Clicked(object sender, EventArgs e)
        {
            int nResult = 0;

            var stream = await signatureFirma.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png);

            // A null stream shows the warning and leaves the popup open for another try.
            if (stream == null)
            {
                lbAdvertencia.IsVisible = true;
                return;
            }

            lbAdvertencia.IsVisible = false;
            popupFirmaView.IsVisible = false;

            // The image stream has already been captured, so clearing the pad here does not affect
            // the bytes sent.
            signatureFirma.Clear();

            // The cast assumes the pad returns a MemoryStream.
            byte[] bytes = ((MemoryStream)stream).ToArray();


            Boleta entidad = new Boleta()
            {
                nId = _entidad.nId,
                cFirma = Convert.ToBase64String(bytes),
                cUsuarioModificacion = VariablesGlobales.CodUsuario,
            };

            try
            {
                nResult = await _client.PutAsync<int>(Constantes.UrlBase, Constantes.ServicePrefix, "/Boleta/ActualizarFirma", entidad, Constantes.TokenType, VariablesGlobales.Token);
            }
            catch (APIException ex)
            {
                await DisplayAlert("Error", "Código : " + ex.StatusCode.ToString() + "\nMensaje: " + ex.Content, "Aceptar");
                return;
            }
            if (nResult > 0)
            {
                ProcesoDocumento();
            }
            else
            {
                await DisplayAlert("Error", "No se pudo guardar la firma. Intentarlo otra vez.", "Aceptar");
            }
        }

        /// <summary>
        /// Erases the strokes but keeps the popup open.
        /// </summary>
        private async void BtnFirmaLimpiar_Clicked(object sender, EventArgs e)
        {
            signatureFirma.Clear();
        }

        /// <summary>
        /// Closes the popup without saving; the list selection was already cleared, so the slip can
        /// be tapped again.
        /// </summary>
        private async void BtnFirmaCancelar_Clicked(object sender, EventArgs e)
        {
            lbAdvertencia.IsVisible = false;
            popupFirmaView.IsVisible = false;

            signatureFirma.Clear();
        }
    }
}
