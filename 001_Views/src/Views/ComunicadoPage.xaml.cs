/*
 * Loads the current user's notices from the web API into a list and, when one is tapped, downloads
 * its file, shows or saves it, and then posts an access log. CargarRegistros builds the query from
 * VariablesGlobales and fills the list, and OnAppearing re-runs it each time the page shows.
 * ListDatos_ItemSelected writes the bytes to the documents folder and branches by platform: iOS
 * opens a WebViewPage, while Android asks whether to open or save. The slLoad and slComunicado
 * panels are toggled as a pair, so the spinner and the list are never shown together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SELDERIA.Common.Entities;
using SELDERIA.Common.Services;
using SELDERIA.Helpers;
using SELDERIA.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SELDERIA.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComunicadoPage : ContentPage {
        List<Comunicado> _lista;
        private APIServices _client = new APIServices();
        public ComunicadoPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every appearance, including the return from WebViewPage, so the list is
        /// refetched and the finally block hides the spinner that the iOS branch left showing.
        /// </summary>
        protected override void OnAppearing() {
            CargarRegistros();
        }

        async void CargarRegistros() {
            try {

                ObservableCollection<Comunicado> DataComunicado;

                // Comunicados
                _lista = await _client.GetListAsync<List<Comunicado>>(Constantes.UrlBase, Constantes.ServicePrefix,
                    "/Planilla/Comunicado?pIdSysUsuario=" + VariablesGlobales.IdUsuario
                     + "&pIdTrabajador=" + VariablesGlobales.nIdTrabajador
                     + "&pIdTrabPlanilla=" + VariablesGlobales.nIdTrabPlanilla
                     + "&pIdPlanilla=" + VariablesGlobales.nIdPlanilla
                     + "&pIdEmpresa=1"
                     , Constantes.TokenType, VariablesGlobales.Token);

                // A null result from the API makes this constructor throw, and the general catch
                // then shows the generic error.
                DataComunicado = new ObservableCollection<Comunicado>(_lista);
                listDatos.ItemsSource = DataComunicado;
            } catch (APIException ex) {
                await DisplayAlert("Error", "Código : " + ex.StatusCode + "\n" + "Mensaje: " + ex.Content, "Aceptar");
            } catch (Exception ex) {
                await DisplayAlert("Error", "Ocurrió un error", "Aceptar");
            } finally {
                slLoad.IsVisible = false;
                slComunicado.IsVisible = true;
            }
        }

        private async void ListDatos_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            try {
                // Clearing the selection two lines below raises this event again with no item, and
                // this return stops that second call.
                if (listDatos.SelectedItem == null) { return; }
                var item = (Comunicado)e.SelectedItem;
                ((ListView)sender).SelectedItem = null;
                
                int nTipoAccion = 0;

                slLoad.IsVisible = true;
                slComunicado.IsVisible = false;

                // The same value is reused later as cNomSysFormulario in the log.
                string Directorio = "Comunicados/" + item.cNombreBlobExt;
                string clave2 = "<OTP_CODE>"; 
                
                string rutaArchivo = "/Contenedor/iqfapp-usuario/" + Directorio + "?Clave1=" + VariablesGlobales.TokenBlob + "&" + "Clave2=" + clave2;

                var archivo = await _client.DownloadImageAsync(Constantes.UrlBase, Constantes.ServicePrefix,
                    rutaArchivo, Constantes.TokenType, VariablesGlobales.Token);

                if( archivo == null ) {
                    slLoad.IsVisible = false;
                    slComunicado.IsVisible = true;

                    await DisplayAlert("Error", "El documento no está disponible.", "Aceptar");
                    return;
                }

                var docfolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                var filenameTemp = System.IO.Path.Combine(docfolder, item.cNombreBlobExt);
                // A file with the same name from an earlier tap is overwritten.
                System.IO.File.WriteAllBytes(filenameTemp, archivo);


                if (Device.RuntimePlatform == "iOS") {

                    nTipoAccion = 1;
                    await Navigation.PushAsync(new WebViewPage(item.cNombreAbre, filenameTemp));
                }

                // On any platform other than iOS or Android, neither branch runs and the log is
                // posted with nTipoAccion still 0.
                if (Device.RuntimePlatform == "Android") {

                    slLoad.IsVisible = false;
                    slComunicado.IsVisible = true;

                    
                    // The storage write permission is requested only when it is not already
                    // granted, and the result of the request is not checked before continuing.
                    var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                    if (status != PermissionStatus.Granted) {
                        await Permissions.RequestAsync<Permissions.StorageWrite>();
                    }

                    // Cancelar, a dismissed sheet, or any other value falls through to the final
                    // else, which returns without posting a log.
                    string action = await DisplayActionSheet("¿Que acción desea realizar con el documento?", "Cancelar", null, "Abrir", "Descargar");

                    if (action == "Abrir") {

                        Uri uri = new Uri(filenameTemp);
                        var can_open = await Launcher.CanOpenAsync(uri.Scheme + "://");

                        if (can_open) {
                            
                            nTipoAccion = 1;
                            await Launcher.OpenAsync(new OpenFileRequest() {
                                File = new ReadOnlyFile(filenameTemp)
                            });

                        } else {
                            await DisplayAlert("Error", "No se encontró ningún visor disponible.\nIntente descargar el documento.\nSe recomienda instalar un visor de PDF.", "Aceptar");
                            // Returning here skips the log, because nothing was opened.
                            return;
                        }
                        

                    } else if( action == "Descargar") {

                        // The platform-specific ISaveFile implementation stores the bytes under
                        // cNombreBlob with a ".pdf" extension, and a null path is treated as a
                        // failed save.
                        var docpath = DependencyService.Get<ISaveFile>().saveFile(archivo, item.cNombreBlob, ".pdf");

                        if (docpath == null) {
                            await DisplayAlert("Error", "No se puede guardar el documento.\nVerificar los permisos.", "Aceptar");
                            return;
                        } else {
                           nTipoAccion = 2;
                           await DisplayAlert(this.Title, "Se guardó con éxito en su almacenamiento con el nombre: " + item.cNombreBlobExt, "Aceptar");
                        }

                    } else {
                        return;
                    }
                    

                }



                // The log is reached only after a view or a save, with nTipoAccion 1 for an opened
                // document and 2 for a saved one.
                SysLogFormulario entLogsFormulario = new SysLogFormulario() {
                    nIdSysUsuario = VariablesGlobales.IdUsuario,
                    nIdSysLogAcceso = VariablesGlobales.IdSysLog,
                    nIdSysTabla = 3,
                    nIdSysFormulario = item.nId,
                    cNomSysFormulario = Directorio,
                    cDesSysFormulario = item.cNombre,
                    nTipoAccion = nTipoAccion,
                    cCodAcceso = "1",
                    nIdRelacion = 0,
                    nIdEmpresa = 1,
                    cUsuarioCreacion = VariablesGlobales.CodUsuario
                };

                await _client.PostAsync<int>(Constantes.UrlBase, Constantes.ServicePrefix,
                     "/SysUsuario/SysLogFormulario",
                         entLogsFormulario, Constantes.TokenType, VariablesGlobales.Token);

            } catch( Exception ex ) {
                slLoad.IsVisible = false;
                slComunicado.IsVisible = true;
                await DisplayAlert("Excepcion", ex.Message, "Aceptar");
            }

        }
    }
}
