/*
 * Code-behind for a page that lists policy documents fetched from a web API for the current
 * session's worker and payroll, and lets the user open or save one. Each time the page appears,
 * CargarRegistros reloads the list and switches the view from the loading panel to the list panel.
 * Selecting an item downloads its file, writes it to the app's documents folder, and then either
 * shows it in a WebViewPage on iOS or asks the user on Android whether to open or save it. Once a
 * file has been handled, an access-log record is posted carrying the action taken.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using SELDERIA.Common.Entities;
using SELDERIA.Common.Services;
using SELDERIA.Helpers;
using SELDERIA.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PoliticaPage : ContentPage
    {
        /// <summary>
        /// Holds the most recent API result; the list view is bound to an ObservableCollection
        /// built from it, not to this list.
        /// </summary>
        List<Politica> _lista;
        readonly APIServices _client = new APIServices();

        public PoliticaPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            // Runs on every appearance, so coming back from a pushed page refetches the list and
            // its finally block resets both panels.
            CargarRegistros();
        }
        /// <summary>
        /// Declared async void so OnAppearing can call it without awaiting, which is why every
        /// failure is caught here rather than passed up to the caller.
        /// </summary>
        private async void CargarRegistros()
        {
            try
            {
                // Query values come from the session globals in VariablesGlobales; the company id
                // is always sent as 1.
                _lista = await _client.GetListAsync<List<Politica>>(Constantes.UrlBase, Constantes.ServicePrefix, "/Planilla/Politica?pIdSysUsuario=" + VariablesGlobales.IdUsuario + "&pIdTrabajador=" + VariablesGlobales.nIdTrabajador + "&pIdTrabPlanilla=" + VariablesGlobales.nIdTrabPlanilla + "&pIdPlanilla=" + VariablesGlobales.nIdPlanilla + "&pIdEmpresa=" + 1, Constantes.TokenType, VariablesGlobales.Token);
                var politicas = new ObservableCollection<Politica>(_lista);
                listDatos.ItemsSource = politicas;
            }
            catch (APIException ex)
            {
                await DisplayAlert("Error", "Código : " + ex.StatusCode.ToString() + "\nMensaje: " + ex.Content, "Aceptar");
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Ocurrió un error", "Aceptar");
            }
            finally
            {
                // Runs after success or either alert, so the loading panel never stays up after a
                // failed load.
                slLoad.IsVisible = false;
                slPolitica.IsVisible = true;
            }
        }
        private async void ListDatos_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Clearing SelectedItem a few lines below raises ItemSelected again with a null
                // item, and this guard ends that second call.
                if (listDatos.SelectedItem == null)
                {
                    return;
                }

                var item = (Politica)e.SelectedItem;
                ((ListView)sender).SelectedItem = null;
                // Records the action for the log: it stays 0 if nothing sets it, becomes 1 when
                // the file is shown or opened, and 2 when it is saved.
                int nTipoAccion = 0;

                slLoad.IsVisible = true;
                slPolitica.IsVisible = false;

                // Also reused as cNomSysFormulario in the log record.
                string Directorio = "Politicas/" + item.cNombreBlobExt;
                string clave2 = "YOUR_CONTAINER_KEY";

                string uri = "/Contenedor/iqfapp-usuario/" + Directorio + "?Clave1=" + SELDERIA.Helpers.VariablesGlobales.TokenBlob + "&Clave2=" + clave2;

                var archivo = await _client.DownloadImageAsync(Constantes.UrlBase, Constantes.ServicePrefix, uri, Constantes.TokenType, VariablesGlobales.Token);

                // A null download shows an alert and skips both the file write and the log.
                if (archivo == null)
                {
                    slLoad.IsVisible = false;
                    slPolitica.IsVisible = true;
                    await DisplayAlert("Error", "No está disponible.", "Aceptar");
                }
                else
                {

                    var folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    var filename = item.cNombreAbre;
                    // The temporary copy takes the blob name with its extension, so each item
                    // overwrites only its own earlier copy.
                    var filenameTemp = Path.Combine(folder, item.cNombreBlobExt);
                    File.WriteAllBytes(filenameTemp, archivo);

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        nTipoAccion = 1;
                        await Navigation.PushAsync(new WebViewPage(filename, filenameTemp));
                    }

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // The loading panel is hidden before the action sheet so the user can see
                        // the prompt.
                        slLoad.IsVisible = false;
                        slPolitica.IsVisible = true;
                        var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                        if (status != PermissionStatus.Granted)
                        {
                            // The result of this request is not checked; a failed save is caught
                            // later through saveFile returning null.
                            await Permissions.RequestAsync<Permissions.StorageWrite>();
                        }
                        var action = await DisplayActionSheet("¿Que acción desea realizar con el documento?", "Cancelar", null, "Abrir", "Descargar");
                        if (action == "Abrir")
                        {
                            var uri2 = new Uri(filenameTemp);
                            bool canOpen = await Launcher.CanOpenAsync(uri2.Scheme + "://");
                            if (canOpen)
                            {
                                nTipoAccion = 1;
                                await Launcher.OpenAsync(new OpenFileRequest
                                {
                                    File = new ReadOnlyFile(filenameTemp)
                                });
                            }
                            else
                            {
                                await DisplayAlert("Error", "No se encontró ningún visor disponible.\nIntente descargar el documento.\nSe recomienda instalar un visor de PDF.", "Aceptar");
                                // Returning here skips the log; the same happens after a failed
                                // save or when the sheet is cancelled.
                                return;
                            }
                        }
                        else if (action == "Descargar")
                        {
                            // The file is stored under cNombreBlob plus ".pdf", although the
                            // success message shows cNombreBlobExt.
                            var nombreguardado = DependencyService.Get<ISaveFile>().saveFile(archivo, item.cNombreBlob, ".pdf");
                            if (nombreguardado == null)
                            {
                                await DisplayAlert("Error", "No se puede guardar el documento.\nVerificar los permisos.", "Aceptar");
                                return;
                            }
                            nTipoAccion = 2;
                            await DisplayAlert(Title, "Se guardó con éxito en su almacenamiento con el nombre: " + item.cNombreBlobExt, "Aceptar");
                        }
                        else
                        {
                            return;
                        }
                    }
                    // On platforms other than iOS and Android, both branches are skipped and a
                    // record with nTipoAccion 0 is still posted.
                    var log = new SysLogFormulario()
                    {
                        nIdSysUsuario = SELDERIA.Helpers.VariablesGlobales.IdUsuario,
                        nIdSysLogAcceso = SELDERIA.Helpers.VariablesGlobales.IdSysLog,
                        nIdSysTabla = 4,
                        nIdSysFormulario = item.nId,
                        cNomSysFormulario = Directorio,
                        cDesSysFormulario = item.cNombre,
                        nTipoAccion = nTipoAccion,
                        cCodAcceso = "1",
                        nIdRelacion = 0,
                        nIdEmpresa = 1,
                        cUsuarioCreacion = SELDERIA.Helpers.VariablesGlobales.CodUsuario
                    };
                    // The integer the server returns is discarded.
                    await _client.PostAsync<int>(Constantes.UrlBase, Constantes.ServicePrefix, "/SysUsuario/SysLogFormulario", log, Constantes.TokenType, VariablesGlobales.Token);
                }
            }
            catch (Exception ex)
            {
                // Restores the list panel for any failure, including one thrown by the log post
                // after a successful open.
                slLoad.IsVisible = false;
                slPolitica.IsVisible = true;
                await DisplayAlert("Excepcion", ex.Message, "Aceptar");
            }
        }
    }
}
