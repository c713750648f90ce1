/*
 * Shows a list of regulation documents fetched from the API for the current user's worker and
 * payroll identifiers, and lets the user view or save one. The list reloads each time the page
 * appears. Selecting an item downloads its bytes and writes them to the app's documents folder. On
 * iOS the file is then shown in a pushed web view page; on Android the user can open it in an
 * external viewer or save it through a platform save service. After a view or save, the action is
 * posted as a log record, and the slLoad and slReglamento layouts are swapped to show either the
 * loading view or the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SELDERIA.Common.Entities;
using SELDERIA.Common.Services;
using SELDERIA.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReglamentoPage : ContentPage
    {
        /// <summary>
        /// The most recently fetched list, replaced on each load.
        /// </summary>
        List<Reglamento> _lista;

        /// <summary>
        /// One client for the page, shared by the list load, the file download and the log post.
        /// </summary>
        private APIServices _client = new APIServices();
        public ReglamentoPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every appearance, including when navigating back from the pushed web view page,
        /// so the list is fetched again and the loading view is hidden again.
        /// </summary>
        protected override void OnAppearing()
        {
            CargarRegistros();
        }

        /// <summary>
        /// async void, so callers cannot await it. Every failure is handled here with an alert.
        /// </summary>
        private async void CargarRegistros()
        {
            try
            {
                // The query string carries the user, worker, worker-payroll and payroll ids from
                // the global session values, with the company fixed at 1.
                _lista = await _client.GetListAsync<List<Reglamento>>(
                Constantes.UrlBase, Constantes.ServicePrefix,
                "/Planilla/Reglamento?pIdSysUsuario=" + VariablesGlobales.IdUsuario.ToString() + "&pIdTrabajador=" + VariablesGlobales.nIdTrabajador.ToString()
                + "&pIdTrabPlanilla=" + VariablesGlobales.nIdTrabPlanilla.ToString() + "&pIdPlanilla=" + VariablesGlobales.nIdPlanilla.ToString() + "&pIdEmpresa=1", Constantes.TokenType, VariablesGlobales.Token);

                // If the service returned null, this constructor throws ArgumentNullException,
                // which the general catch below reports.
                ObservableCollection<Reglamento> lst = new ObservableCollection<Reglamento>(_lista);
                listDatos.ItemsSource = lst;
            }
            catch (APIException ex)
            {
                await DisplayAlert("Error", "Código : " + ex.StatusCode.ToString() + "\nMensaje: " + ex.Content, "Aceptar");
                return;
            }
            catch (Exception e)
            {
                await DisplayAlert("Error", "Ocurrió un error", "Aceptar");
                return;
            }
            finally
            {
                // Runs after success and after either catch, so the loading view is always
                // replaced by the list, even when the load failed.
                slLoad.IsVisible = false;
                slReglamento.IsVisible = true;
            }
        }

        private async void ListDatos_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Clearing the selection two lines below raises this handler again with no
                // selection, and this check ends that second call.
                if(listDatos.SelectedItem == null)
                {
                    return;
                }
                Reglamento item = (Reglamento)e.SelectedItem;
                ((ListView)sender).SelectedItem = null;
                // Action code stored in the log: 0 if neither platform branch sets it, 1 when the
                // file is opened or viewed, 2 when it is saved.
                var nTipoAccion = 0;
                slLoad.IsVisible = true;
                slReglamento.IsVisible = false;
                string directorio = "Reglamentos/" + item.cNombreBlobExt;
                string clave2 = "<CONTAINER_ACCESS_KEY>";
                // The download path combines the blob folder and file name with two access keys
                // passed as query parameters.
                string rutaArchivo = "/Contenedor/iqfapp-usuario/" + directorio + "?Clave1=" + VariablesGlobales.TokenBlob + "&Clave2="
                    + clave2;
                var archivo = await _client.DownloadImageAsync(
                Constantes.UrlBase, Constantes.ServicePrefix, rutaArchivo, Constantes.TokenType, VariablesGlobales.Token);
                // A null result means the download gave no file. The list is restored and no log
                // record is posted.
                if (archivo == null)
                {
                    slLoad.IsVisible = false;
                    slReglamento.IsVisible = true;
                    await DisplayAlert("Error", "No está disponible.", "Aceptar");
                    return;
                }

                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                string filenameTemp = System.IO.Path.Combine(folderPath, item.cNombreBlobExt);
                // Overwrites any earlier download with the same name. This local path is what the
                // web view or the launcher later opens.
                System.IO.File.WriteAllBytes(filenameTemp, archivo);

                if (Device.RuntimePlatform == Device.iOS)
                {
                    nTipoAccion = 1;
                    await Navigation.PushAsync(new WebViewPage(item.cNombreAbre, filenameTemp));
                }

                if (Device.RuntimePlatform == Device.Android)
                {
                    slLoad.IsVisible = false;
                    slReglamento.IsVisible = true;
                    // Asks for storage write permission only when it is not already granted. The
                    // result of the request is not checked.
                    if(await Permissions.CheckStatusAsync<Permissions.StorageWrite>() != PermissionStatus.Granted)
                    {
                        await Permissions.RequestAsync<Permissions.StorageWrite>();
                    }
                    var action = await DisplayActionSheet("¿Que acción desea realizar con el documento?", "Cancelar", null, "Abrir", "Descargar");
                    if(action == "Abrir")
                    {
                        Uri uri = new Uri(filenameTemp);
                        // Checks whether any app handles the scheme of the Uri built from the
                        // local path. If none does, the user is told to download instead.
                        bool canOpen = await Launcher.CanOpenAsync(uri.Scheme+"://");
                        if(canOpen)
                        {
                            nTipoAccion = 1;
                            await Launcher.OpenAsync( new OpenFileRequest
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
                    else if(action == "Descargar")
                    {
                        // Saves the downloaded bytes under cNombreBlob with a ".pdf" extension. A
                        // null result is treated as a failed save.
                        var result = DependencyService.Get<Services.ISaveFile>().saveFile(archivo, item.cNombreBlob, ".pdf");
                        if(result == null)
                        {
                            await DisplayAlert("Error", "No se puede guardar el documento.\nVerificar los permisos.", "Aceptar");
                            return;
                        }
                        nTipoAccion = 2;
                        await DisplayAlert(Title, "Se guardó con éxito en su almacenamiento con el nombre: " + item.cNombreBlobExt, "Aceptar");
                    }
                    else
                    {
                        // Cancel, or dismissing the sheet, leaves without posting a log record.
                        return;
                    }
                }
                /* -- REGISTRO DE DESCARGA -- */
                SysLogFormulario logForm = new SysLogFormulario()
                {
                    nIdSysUsuario = VariablesGlobales.IdUsuario,
                    nIdSysLogAcceso = VariablesGlobales.IdSysLog,
                    nIdSysTabla = 2,
                    nIdSysFormulario = item.nId,
                    cNomSysFormulario = directorio,
                    cDesSysFormulario = item.cNombre,
                    nTipoAccion = nTipoAccion,
                    cCodAcceso = "1",
                    nIdRelacion = 0,
                    nIdEmpresa = 1,
                    cUsuarioCreacion = VariablesGlobales.CodUsuario
                };
                // Reached only after a view or save that did not return early. The integer
                // returned by the post is not used.
                await _client.PostAsync<int>(Constantes.UrlBase, Constantes.ServicePrefix, "/SysUsuario/SysLogFormulario",
                    logForm, Constantes.TokenType, VariablesGlobales.Token);
                /* -- FIN REGISTRO DE DESCARGA -- */

            }
            catch(Exception ex)
            {
                // Any failure, including one in the log post, restores the list and shows the
                // exception message.
                slLoad.IsVisible = false;
                slReglamento.IsVisible = true;
                await DisplayAlert("Excepcion", ex.Message, "Aceptar");
            }
        }
    }
}
