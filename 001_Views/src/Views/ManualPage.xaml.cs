/*
 * Shows a list of manuals that a web service returns for the current user, worker and payroll, and
 * lets the user get any of them as a file. The list is fetched each time the page appears.
 * Selecting an item downloads its bytes and writes them to the documents folder. On iOS the file
 * then opens in a viewer page; on Android the user chooses between opening it in another app and
 * saving it through a platform service. After that step the page posts a log record whose action
 * code is 1 for opened, 2 for saved and otherwise 0.
 */
using SELDERIA.Common.Entities;
using SELDERIA.Common.Services;
using SELDERIA.Helpers;
using SELDERIA.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualPage : ContentPage
    {
        /// <summary>
        /// Holds the list from the most recent load and is replaced on each fetch.
        /// </summary>
        private List<Manual> _lista;
        private APIServices _client = new APIServices();
        public ManualPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            CargarRegistros();
        }

        /// <summary>
        /// Runs on every OnAppearing, so returning from the viewer page fetches the list again.
        /// Both catch blocks show an alert, and finally swaps the loading panel for the list
        /// whether or not the call succeeded.
        /// </summary>
        private async void CargarRegistros()
        {
            try
            {
                // The user, worker and payroll ids come from VariablesGlobales, so they must be
                // set before this page appears; the company id is fixed at 1.
                _lista = await _client.GetListAsync<List<Manual>>(Constantes.UrlBase, Constantes.ServicePrefix, "/Planilla/Manual" +
                "?pIdSysUsuario=" + VariablesGlobales.IdUsuario.ToString() +
                "&pIdTrabajador=" + VariablesGlobales.nIdTrabajador.ToString() +
                "&pIdTrabPlanilla=" + VariablesGlobales.nIdTrabPlanilla.ToString() +
                "&pIdPlanilla=" + VariablesGlobales.nIdPlanilla.ToString() +
                "&pIdEmpresa=1", Constantes.TokenType, VariablesGlobales.Token);
                var modelos = new ObservableCollection<Manual>(_lista);
                listDatos.ItemsSource = modelos;
            }
            catch (APIException ex)
            {
                // An APIException carries the HTTP status code and the response body, and both are
                // shown to the user.
                await DisplayAlert("Error", "Código : " + ex.StatusCode + "\nMensaje: " + ex.Content, "Aceptar");
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Ocurrió un error", "Aceptar");
            }
            finally
            {
                slLoad.IsVisible= false;
                slManual.IsVisible= true;
            }
        }
        /// <summary>
        /// Downloads the selected manual, runs the action for the platform, then logs it; any
        /// failure goes to the catch at the end.
        /// </summary>
        private async void ListDatos_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Setting SelectedItem to null two lines below raises this handler again with no
                // selection, and this check makes that second call return at once.
                if (listDatos.SelectedItem == null) { return; }
                var item = (Manual)e.SelectedItem;
                ((ListView)sender).SelectedItem = null;
                // Stays 0 when neither platform branch sets it, and that value is what gets
                // logged.
                int nTipoAccion = 0;

                slLoad.IsVisible = true;
                slManual.IsVisible = false;
                // For example, cNombreBlobExt "guia.pdf" gives "Manuales/guia.pdf"; the same
                // string is logged as cNomSysFormulario.
                string Directorio = "Manuales/" + item.cNombreBlobExt;

                string clave2 = "YOUR_USER_TOKEN";
                var rutaArchivo = "/Contenedor/iqfapp-usuario/" + Directorio + "?Clave1=" + VariablesGlobales.TokenBlob + "&Clave2=" + clave2;

                var bytes = await _client.DownloadImageAsync(Constantes.UrlBase, Constantes.ServicePrefix, rutaArchivo, Constantes.TokenType, VariablesGlobales.Token);

                // A null result means the blob could not be fetched, so the list is shown again
                // and nothing is logged.
                if (bytes == null)
                {
                    slLoad.IsVisible = false;
                    slManual.IsVisible = true;
                    await DisplayAlert("Error", "El documento no está disponible.", "Aceptar");
                   
                    return;
                }
                string path_tem = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                // Uses the manual's file name, so picking the same manual again overwrites the
                // earlier copy.
                string filenametemp = Path.Combine(path_tem, item.cNombreBlobExt);
                File.WriteAllBytes(filenametemp, bytes);
                                
                // iOS skips the action sheet and always counts as opened.
                if (Device.RuntimePlatform == "iOS")
                {
                    nTipoAccion = 1;
                    await Navigation.PushAsync(new WebViewPage(item.cNombreAbre, filenametemp));
                }

                if (Device.RuntimePlatform == "Android")
                {
                    slLoad.IsVisible = false;
                    slManual.IsVisible = true;

                    // Write-storage permission is requested only when it has not already been
                    // granted, before the user picks an action.
                    if (await Permissions.CheckStatusAsync<Permissions.StorageWrite>() != PermissionStatus.Granted)
                    {
                        await Permissions.RequestAsync<Permissions.StorageWrite>();
                    }
                    // Cancel, or dismissing the sheet, matches neither option and reaches the last
                    // else, which returns without logging.
                    string respuesta = await DisplayActionSheet("¿Que acción desea realizar con el documento?", "Cancelar", null, "Abrir", "Descargar");

                    if (respuesta == "Abrir")
                    {
                        
                        // The local path becomes a Uri so that its scheme can be checked for an
                        // app that handles it.
                        var uri = new Uri(filenametemp);
                        if (await Launcher.CanOpenAsync(uri.Scheme + "://"))
                        {
                            nTipoAccion = 1;
                            await Launcher.OpenAsync(new OpenFileRequest()
                            {
                                File = new ReadOnlyFile(filenametemp)
                            });
                        }
                        else
                        {
                            await DisplayAlert("Error", "No se encontró ningún visor disponible.\nIntente descargar el documento.\nSe recomienda instalar un visor de PDF.", "Aceptar");
                            return;
                        }
                    }else if(respuesta == "Descargar")
                    {
                        // A non-null result means the save worked. The name is passed without its
                        // extension and ".pdf" is added separately, while the message shows
                        // cNombreBlobExt.
                        if (DependencyService.Get<ISaveFile>().saveFile(bytes, item.cNombreBlob, ".pdf") != null)
                        {
                            nTipoAccion = 2;
                            await DisplayAlert(Title, "Se guardó con éxito en su almacenamiento con el nombre: " + item.cNombreBlobExt, "Aceptar");
                            

                        }
                        else
                        {
                            await DisplayAlert("Error", "No se puede guardar el documento.\nVerificar los permisos.", "Aceptar");
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                // Links the manual's id and name to the current session. The early returns above
                // skip this step, so only completed actions are logged.
                SysLogFormulario sysLogFormulario = new SysLogFormulario
                {
                    nIdSysUsuario = VariablesGlobales.IdUsuario,
                    nIdSysLogAcceso = VariablesGlobales.IdSysLog,
                    nIdSysTabla = 5,
                    nIdSysFormulario = item.nId,
                    cNomSysFormulario = Directorio,
                    cDesSysFormulario = item.cNombre,
                    nTipoAccion = nTipoAccion,
                    cCodAcceso = "1",
                    nIdRelacion = 0,
                    nIdEmpresa = 1,
                    cUsuarioCreacion = VariablesGlobales.CodUsuario
                };
                await _client.PostAsync<int>(Constantes.UrlBase, Constantes.ServicePrefix, "/SysUsuario/SysLogFormulario", sysLogFormulario, Constantes.TokenType, VariablesGlobales.Token);

                
            }
            catch(Exception ex)
            {
                // Errors from the download, the file write or the log post all restore the list
                // and show the exception message.
                slLoad.IsVisible = false;
                slManual.IsVisible = true;
                await DisplayAlert("Excepcion", ex.Message, "Aceptar");
            }
          
        }
    }
}
