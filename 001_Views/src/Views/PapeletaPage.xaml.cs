/*
 * Shows the current user's papeletas and lets the user sign for a selected one, then view or save
 * its document. The list is fetched from the API with the IDs and token held in VariablesGlobales
 * and bound to listDatos. Tapping a row stores it in _entidad and asks /Papeleta/FirmaVerificar
 * about it: a result of 1 goes straight to ProcesoDocumento, and any other result opens the
 * signature popup, whose accept button PUTs the drawn signature before calling ProcesoDocumento.
 * ProcesoDocumento downloads the file, opens or saves it depending on the platform, and then posts
 * a SysLogFormulario record of what was done. slLoad and slPapeleta are toggled as a pair
 * throughout, so one of them is visible while the other is hidden.
 */
using System;
using System.Collections.Generic;
using SELDERIA.Common.Entities;
using System.Net;
using System.Net.Http;
using SELDERIA.Common.Services;
using SELDERIA.Services;
using Xamarin.Essentials;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http.Headers;

using System.IO;

using static Xamarin.Essentials.Permissions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SELDERIA.Helpers;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PapeletaPage : ContentPage
    {
        /// <summary>
        /// Records from the last fetch. They are replaced on every OnAppearing.
        /// </summary>
        List<Papeleta> _lista;
        /// <summary>
        /// The row tapped most recently. ProcesoDocumento and BtnFirmaAceptar_Clicked read it, so a
        /// row must be selected before either one runs.
        /// </summary>
        Papeleta _entidad;

        readonly APIServices _client = new APIServices();
        static readonly HttpClient _clientHTTP = new HttpClient();

        public PapeletaPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs each time the page becomes visible, including on return from WebViewPage, so the
        /// list is reloaded each time. CargarRegistros is not awaited, so Title is set before the
        /// fetch finishes.
        /// </summary>
        protected override void OnAppearing()
        {
            CargarRegistros();
            Title = "Papeleta";
        }

        private async void CargarRegistros()
        {
            try
            {

                // The query carries four IDs from VariablesGlobales, and the company is fixed at
                // 1. For example, with IDs 5, 12, 3 and 7 the path is
                // "/Papeleta?pIdSysUsuario=5&pIdTrabajador=12&pIdTrabPlanilla=3&pIdPlanilla=7&pIdEmpresa=1".
                _lista = await _client.GetListAsync<List<Papeleta>>(
                           Constantes.UrlBase,
                           Constantes.ServicePrefix,
                           "/Papeleta?pIdSysUsuario=" + VariablesGlobales.IdUsuario.ToString() +
                           "&pIdTrabajador=" + VariablesGlobales.nIdTrabajador.ToString()+
                           "&pIdTrabPlanilla=" + VariablesGlobales.nIdTrabPlanilla.ToString()+
                           "&pIdPlanilla=" + VariablesGlobales.nIdPlanilla.ToString()+
                           "&pIdEmpresa=1",
                           Constantes.TokenType,
                           VariablesGlobales.Token);

                // A null _lista makes this constructor throw ArgumentNullException, which reaches
                // the general catch and shows "Ocurrió un error".
                ObservableCollection<Papeleta> papeletas = new ObservableCollection<Papeleta>(_lista);
                listDatos.ItemsSource = papeletas;
            
            }
            catch (APIException ex)
            {
                // APIException carries the HTTP status and the response body, and both are shown
                // to the user.
                await DisplayAlert("Error","Código : " + ex.StatusCode.ToString() + "\nMensaje: " + ex.Content, "Aceptar");
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Ocurrió un error", "Aceptar");
            }
            finally
            {
                // Runs on success and on every error, so the loading indicator is always replaced
                // by the list here.
                slLoad.IsVisible = false;
                slPapeleta.IsVisible = true;
            }
        }

        async void ListDatos_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem two lines below raises ItemSelected again with a null item.
            // This check ends that second call.
            if (listDatos.SelectedItem == null)
                return;

            // The row is kept in _entidad before the selection is cleared, so the signature and
            // download steps can still use it. Clearing the selection lets the same row be tapped
            // again.
            _entidad = (Papeleta)e.SelectedItem;
            ((ListView)sender).SelectedItem = null;

            Papeleta pa = new Papeleta
            {
                nId = _entidad.nId
            };
            Int32 nVerificar = 0;
            try
            {
                // Only APIException is caught here. After an API error the handler stops and
                // neither the document nor the popup appears.
                nVerificar = await _client.PostAsync<Int32>(
                           Constantes.UrlBase,
                           Constantes.ServicePrefix,
                           "/Papeleta/FirmaVerificar",
                           pa,
                           Constantes.TokenType,
                           VariablesGlobales.Token);
            }
            catch (APIException ex)
            {
                await DisplayAlert("Error", "Código : " + ex.StatusCode.ToString() + "\nMensaje: " + ex.Content, "Aceptar");
                return;
            }
            // Only exactly 1 skips the signature. A result of 0, or any other value, opens the
            // popup.
            if (nVerificar == 1)
            {

                // Not awaited, so this handler returns while the download is still running.
                ProcesoDocumento();
            }
           else
            {
                popupFirmaView.IsVisible = true;
                listDatos.SelectedItem = null;
             }
        }
        private async void ProcesoDocumento()
        {
            try
            {
                // Action code written to the log: 0 is the default, 1 means the document was
                // opened or shown, and 2 means it was saved.
                int nTipoAccion = 0;
                slLoad.IsVisible = true;
                slPapeleta.IsVisible = false;

                
                
                // Builds "{nAnio}/{cCarpeta}/{cNomArchBolExt}". The same string is recorded later
                // as cNomSysFormulario.
                string Directorio = _entidad.nAnio.ToString() + "/" + _entidad.cCarpeta + "/" + _entidad.cNomArchBolExt;
                string clave2 = "YOUR_CONTAINER_KEY";
                // The container path gets both keys appended as query parameters, the first one
                // coming from VariablesGlobales.TokenBlob.
                string ruta = "/Contenedor/iqfapp-usuario-boleta/" + Directorio + "?Clave1=" + VariablesGlobales.TokenBlob + "&Clave2=" + clave2;
               
                byte[] archivo = await _client.DownloadImageAsync(
                          Constantes.UrlBase,
                          Constantes.ServicePrefix,
                          ruta ,
                          Constantes.TokenType,
                          VariablesGlobales.Token);
               
                // A null result means the document could not be obtained. The list is restored
                // before the alert is shown.
                if (archivo == null)
                {
                    slLoad.IsVisible = false;
                    slPapeleta.IsVisible = true;
                    await DisplayAlert("Error", "El documento no está disponible.", "Aceptar");
                    return;

                }
               
                    // The file is written to the app's documents folder under cNomArchBolExt.
                    // File.WriteAllBytes replaces any earlier file with that name.
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    string filenameTemp = System.IO.Path.Combine(path, _entidad.cNomArchBolExt);

                    File.WriteAllBytes(filenameTemp, archivo);

                    // On iOS the loading view stays visible while WebViewPage is pushed. When the
                    // user comes back, OnAppearing reloads the list and its finally block restores
                    // the views.
                    if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                    {
                        nTipoAccion = 1;
                        await Navigation.PushAsync(new WebViewPage(_entidad.cAnioPeriodo, filenameTemp));
                    }

                    // On Android the list is restored first, because the action sheet below waits
                    // for the user.
                    if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                    {
                    slLoad.IsVisible = false;
                    slPapeleta.IsVisible = true;

                        // Write permission is requested only when it is not already granted.
                        if (await CheckStatusAsync<StorageWrite>() != PermissionStatus.Granted)
                        {
                            await RequestAsync<StorageWrite>();
                        }
                        // DisplayActionSheet returns the text of the chosen button. Choosing
                        // Cancelar or dismissing the sheet matches neither option and ends at the
                        // bare return, so nothing is logged.
                        string respuesta = await DisplayActionSheet("¿Que acción desea realizar con el documento?", "Cancelar", null, "Abrir", "Descargar");
                        if (respuesta == "Abrir")
                        {
                            Uri uri = new Uri(filenameTemp);
                        
                        // The check uses the scheme of the Uri built from the local path. When no
                        // app can open it, the method returns before logging.
                        if (await Launcher.CanOpenAsync(uri.Scheme + "://"))
                            {
                                nTipoAccion = 1;
                                await Xamarin.Essentials.Launcher.OpenAsync(new OpenFileRequest()
                                {
                                    File = new ReadOnlyFile(filenameTemp)
                                });
                            }
                            else
                            {
                                await DisplayAlert("Error", "No se encontró ningún visor disponible.\nIntente descargar el documento.\nSe recomienda instalar un visor de PDF.", "Aceptar");
                                return;
                            }
                        }
                    else if (respuesta == "Descargar")
                    {
                    // The platform's ISaveFile stores the bytes under cNomArchBol with ".pdf"
                    // added. A null path is treated as a failed save.
                    var filePath = DependencyService.Get<ISaveFile>().saveFile(archivo,_entidad.cNomArchBol, ".pdf");
                        if (filePath == null)
                        {
                            await DisplayAlert("Error", "No se puede guardar el documento.\nVerificar los permisos.", "Aceptar");
                            return;
                        }
                        nTipoAccion = 2;
                        await DisplayAlert(Title, "Se guardó con éxito en su almacenamiento con el nombre: " + _entidad.cNomArchBolExt, "Aceptar");
                        }
                        else
                        {
                        return;
                        }

                    }
                    // This point is reached after the iOS view (1), an Android open (1), an
                    // Android save (2), or, on any other platform, with the action code still 0.
                    SysLogFormulario entidadSysLogFormulario = new SysLogFormulario
                    {
                        nIdSysUsuario = VariablesGlobales.IdUsuario,
                        nIdSysLogAcceso = VariablesGlobales.IdSysLog,
                        nIdSysTabla = 6,
                        nIdSysFormulario = _entidad.nId,
                        cNomSysFormulario = Directorio,
                        cDesSysFormulario = _entidad.cAnioPeriodo,
                        nTipoAccion = nTipoAccion,
                        cCodAcceso = "1",
                        nIdRelacion = 0,
                        nIdEmpresa = 1,
                        cUsuarioCreacion = VariablesGlobales.CodUsuario
                    };
                    // The returned value is not used. A failure here goes to the catch below, even
                    // though the document was already handled.
                    await _client.PostAsync<Int32>(
                        Constantes.UrlBase,
                        Constantes.ServicePrefix,
                        "/SysUsuario/SysLogFormulario",
                        entidadSysLogFormulario,
                        Constantes.TokenType,
                        VariablesGlobales.Token);
                
            }
            catch (Exception ex)
            {
                // Any exception from the download, the file write, navigation, or the log call
                // restores the list and shows the exception message.
                slLoad.IsVisible = false;
                slPapeleta.IsVisible = true;
                await DisplayAlert("Excepcion", ex.Message, "Aceptar");

            }
        }
        /// <summary>
        /// Another selection handler with no signature step. It logs the access first and downloads
        /// the document only when the log call returns a positive value. It uses ltLoad rather than
        /// slLoad as its loading view.
        /// </summary>
        async void ListDatos_ItemSelectedvAnterior(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (listDatos.SelectedItem == null)
                    return;

                Papeleta oDatos = (Papeleta)e.SelectedItem;
                ((ListView)sender).SelectedItem = null;
                ltLoad.IsVisible = true;
                slPapeleta.IsVisible = false;

                
                string Directorio = oDatos.nAnio.ToString() + "/" + oDatos.cCarpeta + "/" + oDatos.cNomArchBolExt;
                string clave2 = "YOUR_CONTAINER_KEY";
                string urlBase = "/Contenedor/iqfapp-usuario-boleta/" + Directorio + "?Clave1=" + VariablesGlobales.TokenBlob + "&Clave2=" + clave2;

                // First sends a plain GET with a new HttpClient and no authorization header to the
                // same document URL. Any status other than 200 OK is reported as not available.
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(Constantes.UrlBase);
                    using (HttpResponseMessage response = await client.GetAsync(Constantes.ServicePrefix + urlBase))
                    {

                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            SysLogFormulario entity = new SysLogFormulario
                            {
                                nIdSysUsuario = VariablesGlobales.IdUsuario,
                                nIdSysLogAcceso = VariablesGlobales.IdSysLog,
                                nIdSysTabla = 6,
                                nIdSysFormulario = oDatos.nId,
                                cNomSysFormulario = Directorio,
                                cDesSysFormulario = oDatos.cAnioPeriodo,
                                cCodAcceso = "1",
                                nIdRelacion = 0,
                                nIdEmpresa = 1,
                                cUsuarioCreacion = VariablesGlobales.CodUsuario
                            };
                            //Otengo la respuesta del webservice
                            Int32 i = await _client.PostAsync<Int32>(
                                    Constantes.UrlBase,
                                    Constantes.ServicePrefix,
                                    "/SysUsuario/SysLogFormulario",
                                    entity,
                                    Constantes.TokenType,
                                    VariablesGlobales.Token);
                            // A positive value from the log call is required before the download
                            // is attempted.
                            if (i > 0)
                            {
                                // This download call passes no token type and no token.
                                byte[] archivo = await _client.DownloadImageAsync(
                                       Constantes.UrlBase,
                                       Constantes.ServicePrefix,
                                       urlBase);
                                if (archivo == null)
                                {
                                    await DisplayAlert("Error - " + Title, "No esta disponible.", "Aceptar");
                                    return;
                                }
                                //send PDF
                                string FileName = DependencyService.Get<ISaveFile>().saveFile(archivo, oDatos.cNomArchBol, ".pdf");
                                await Xamarin.Essentials.Launcher.OpenAsync(new OpenFileRequest()
                                {
                                    File = new ReadOnlyFile(FileName)
                                });
                                ltLoad.IsVisible = false;
                                slPapeleta.IsVisible = true;
                            }
                            else
                            {
                                ltLoad.IsVisible = false;
                                slPapeleta.IsVisible = true;
                                await DisplayAlert("Error - " + Title, "Ocurrio un error.", "Aceptar");
                            }
                        }
                        else
                        {
                            ltLoad.IsVisible = false;
                            slPapeleta.IsVisible = true;
                            await DisplayAlert("Error - " + Title, "No esta disponible.", "Aceptar");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ltLoad.IsVisible = false;
                slPapeleta.IsVisible = true;
                await DisplayAlert("Excepcion", ex.Message, "Aceptar");

            }
        }



        /// <summary>
        /// Handles the popup's accept button: captures the drawing, stores it on the server, then
        /// continues to ProcesoDocumento.
        /// </summary>
        private async void BtnFirmaAceptar_Clicked(object sender, EventArgs e)
        {
            Stream stream = await signatureFirma.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png);
            
            // A null stream is treated as no signature: the warning label appears and the popup
            // stays open.
            if (stream == null)
            {
                lbAdvertencia.IsVisible = true;
                return;
            }
            lbAdvertencia.IsVisible = false;
            popupFirmaView.IsVisible = false;

            // The pad can be cleared here because the PNG stream has already been captured.
            signatureFirma.Clear();


            // The stream is read as a MemoryStream. ToArray copies its whole contents, whatever
            // the current position, and the bytes are sent as Base64 text.
            string firma = Convert.ToBase64String(((MemoryStream)stream).ToArray());

            
            // Only the ID, the signature, and the modifying user are sent.
            Papeleta pa = new Papeleta
            {
                nId = _entidad.nId,
                cFirma = firma,
                cUsuarioModificacion = VariablesGlobales.CodUsuario
            };


            Int32 nResult = 0;
            try
            {
                nResult = await _client.PutAsync<Int32>(
                        Constantes.UrlBase,
                        Constantes.ServicePrefix,
                        "/Papeleta/ActualizarFirma",
                        pa,
                        Constantes.TokenType,
                        VariablesGlobales.Token);
            }
            catch (APIException ex)
            {
                await DisplayAlert("Error", "Código : " + ex.StatusCode.ToString() + "\nMensaje: " + ex.Content, "Aceptar");
                return;
            }
            // A positive count continues to the document. Otherwise the popup is already closed,
            // so the user has to tap the row again to retry.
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
        /// Clears only the drawing. The popup stays open.
        /// </summary>
        private async void BtnFirmaLimpiar_Clicked(object sender, EventArgs e)
        {
            signatureFirma.Clear();

        }
        /// <summary>
        /// Closes the popup without calling the server. _entidad keeps the row that was selected.
        /// </summary>
        private async void BtnFirmaCancelar_Clicked(object sender, EventArgs e)
        {
            lbAdvertencia.IsVisible = false;
            popupFirmaView.IsVisible = false;
            signatureFirma.Clear();
        }



    }
}
