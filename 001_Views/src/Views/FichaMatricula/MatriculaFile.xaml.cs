/*
 * Collects an applicant's document type, document number and up to six photos, uploads them, and
 * submits the record to the server. Document types are loaded once for the picker when the page
 * appears. Each capture or pick handler keeps its photo in a field and previews it. The save
 * handler checks the required inputs and builds a new shared PostulanteDocumento. UpLoadFile sends
 * each photo to its own server folder and writes the resulting URL into that shared object, which
 * is then posted; on success a device access log is posted and the end page opens.
 */
using System;
using System.Collections.Generic;
using SELDERIA.Common.Entities;
using SELDERIA.Common.Services;
using SELDERIA.Helpers;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.IO;
using SELDERIA.Services;

namespace SELDERIA.Views.FichaMatricula
{
    public partial class MatriculaFile : ContentPage
    {
        /// <summary>
        /// Selected photos, one per slot; each stays null until its capture or pick handler gets a
        /// photo. Save requires the profile, identity document and receipt slots; the other three
        /// are uploaded only when set.
        /// </summary>
        private FileResult _frPerfil, _frDocIden, _frHijoDocIden, _frRecibo, _frCVacunacion, _frCertiAdulto;
        /// <summary>
        /// Cached document types; while this is null, the next OnAppearing fetches the list again.
        /// </summary>
        private List<TipoDocumento> _listTipoDocumento;
        /// <summary>
        /// One client shared by the type lookup, the uploads and both posts.
        /// </summary>
        APIServices _client = new APIServices();
        /// <summary>
        /// Label text shown beside a slot once a photo is chosen for it.
        /// </summary>
        string _mensajeOk = "Cargado";
        public MatriculaFile()
        {
            InitializeComponent();
            // On iOS the page gets a 40-unit top inset; other platforms keep the default padding.
            if (Device.RuntimePlatform == "iOS")
            {
                Padding = new Thickness(0, 40, 0, 0);
            }
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, but InitializePickers fetches only while the cached list
            // is still null.
            InitializePickers();
        }

        /// <summary>
        /// Fills the progress bar from its current value to full over 1500 ms at constant speed.
        /// </summary>
        private async void StartAnimation()
        {
            await pbRegistro.ProgressTo(1, 1500, Easing.Linear);
        }
        /// <summary>
        /// Async void, so OnAppearing returns before the list arrives; the form stays hidden behind
        /// the loader until the finally block runs.
        /// </summary>
        private async void InitializePickers()
        {
            try
            {
                // After one successful load, returning to the page neither calls the service again
                // nor resets the user's picker choice.
                if (_listTipoDocumento == null)
                {
                    _listTipoDocumento = await _client.GetListAsync<List<TipoDocumento>>(Constantes.UrlBase, Constantes.ServicePrefix, "/TipoDocumento");
                    // The picker holds only the short type names, so the selected item is a
                    // string, and that string is later sent as cDesTipDoc.
                    cmbTipoDocumento.ItemsSource = _listTipoDocumento.Select(x => x.cDesAbrTipDoc).ToList();
                    // Preselects "DNI", which is also the value that turns on the exact
                    // 8-character rule in BtnGuardar_Clicked.
                    cmbTipoDocumento.SelectedItem = "DNI";
                }
            }
            catch (APIException aex)
            {
                // Service errors show the HTTP status code and response body; the list stays null,
                // so the load is tried again on the next appearance.
                await DisplayAlert("Error", "Código : " + aex.StatusCode + "\nMensaje: " + aex.Content, "Aceptar");
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Ocurrió un error al cargar los datos.", "Aceptar");
            }
            finally
            {
                // Runs on success and failure alike, so the form is always shown; after a failed
                // load the picker has no items.
                ltLoad.IsVisible = false;
                slRegistrar.IsVisible = true;
            }
        }

        /// <summary>
        /// Hides the six error indicators at once; it is called before validation so that only the
        /// current failures are shown again.
        /// </summary>
        private void OcultarValidaciones()
        {
            ltError_cmbTipoDocumento.IsVisible = false;
            ltError_txtNrDoc.IsVisible = false;
            ltError_Frontal.IsVisible = false;
            ltError_DocIdentidad.IsVisible = false;
            ltError_HijoDocIdentidad.IsVisible = false;
            ltError_Recibo.IsVisible = false;
        }

        /// <summary>
        /// Uploads one photo and returns the id from the service. Tipo 1 to 6 picks which URL field
        /// of the shared record gets the address: profile, document, receipt, child document,
        /// vaccination card, adult certificate. Any other value uploads without recording a URL.
        /// The caller must first set gvPostulanteDocumento and its cNumTipDocumento.
        /// </summary>
        public async Task<int> UpLoadFile(int Tipo, FileResult fileResult, string carpeta)
        {

            // GetExtension keeps the leading dot, so "IMG_01.JPG" gives ".jpg".
            string fileType = Path.GetExtension(fileResult.FileName).ToLower();
            // Renames the file to the document number plus extension, e.g. "12345678.jpg". Each
            // folder holds one file per document number, and every slot uses the same name inside
            // its own folder. The name change stays on the FileResult, so a retry reuses it.
            fileResult.FileName = VariablesGlobales.gvPostulanteDocumento.cNumTipDocumento + fileType;
            string streamName = fileResult.FileName;

            Stream stream = await fileResult.OpenReadAsync();

            // The folder name is appended to the container path, so the profile photo goes under
            // ".../iqfapp-postulante-imagen/Perfil".
            int IdRetorno = await _client.UploadImageAsync(Constantes.UrlBase, Constantes.ServicePrefix, @"/ContenedorP/iqfapp-postulante-imagen/" + carpeta, stream, streamName);
            // The stored URL is built on the client from the same base, prefix, folder and file
            // name used for the upload, e.g. ".../Perfil/12345678.jpg". It is not read from the
            // upload response.
            string URLImagen = Constantes.UrlBase
                + Constantes.ServicePrefix + @"/ContenedorP/iqfapp-postulante-imagen/" + carpeta + "/" + streamName;

            // The URL is recorded even when IdRetorno is negative; the caller decides on failure
            // from the returned id.
            switch (Tipo)
            {
                case 1:
                    VariablesGlobales.gvPostulanteDocumento.cRutaPerfil = URLImagen;
                    break;
                case 2:
                    VariablesGlobales.gvPostulanteDocumento.cRutaDocumento = URLImagen;
                    break;
                case 3:
                    VariablesGlobales.gvPostulanteDocumento.cRutaRecibo = URLImagen;
                    break;
                case 4:
                    VariablesGlobales.gvPostulanteDocumento.cRutaDocumentoHijo = URLImagen;
                    break;
                case 5:
                    VariablesGlobales.gvPostulanteDocumento.cRutaCarnetVacunacion = URLImagen;
                    break;
                case 6:
                    VariablesGlobales.gvPostulanteDocumento.cRutaCertiAdulto = URLImagen;
                    break;
                default:
                    break;
            }
            return IdRetorno;
        }

        /// <summary>
        /// Copies the stream from its current position to the end into a new byte array; the
        /// MemoryStream is disposed when the block ends.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Every capture and pick handler below follows this pattern. It gets a photo, stores it in
        /// its slot field, previews it and marks its label. The finally block then clears the
        /// previews of the other five slots.
        /// </summary>
        private async void btnCapturePerfil_Clicked(object sender, EventArgs e)
        {
            try
            {
                FileResult photo = await MediaPicker.CapturePhotoAsync();

                // A cancelled capture returns null, so the slot keeps any earlier photo and label.
                if (photo != null)
                {
                    _frPerfil = photo;
                    Stream stream = await photo.OpenReadAsync();
                    // The factory returns the stream already opened here, not a fresh one on each
                    // call.
                    imgFrontal.Source = ImageSource.FromStream(() => stream);
                    lbFrontal.Text = _mensajeOk;
                }
            }
            catch
            {
                // Any failure, such as missing camera or storage permission, ends in this one
                // message; the slot keeps its previous state.
                await DisplayAlert("Error", "Ocurrió un error.\nRevisar los permisos.", "Aceptar");
            }
            finally
            {
                // Runs after success, cancel or error alike. It clears only the preview images,
                // not the stored files or the "Cargado" labels, so earlier selections are still
                // uploaded on save.
                imgDocIden.Source = null;
                imgHijoDocIden.Source = null;
                imgRecibo.Source = null;
                imgCVacunacion.Source = null;
                imgCertiAdulto.Source = null;
            }
        }

        /// <summary>
        /// Gallery version of the profile handler; same storage, preview and clearing steps.
        /// </summary>
        private async void btnPickPerfil_Clicked(object sender, EventArgs e)
        {
            try
            {
                FileResult photo = await MediaPicker.PickPhotoAsync();

                if (photo != null)
                {
                    _frPerfil = photo;
                    Stream stream = await photo.OpenReadAsync();
                    imgFrontal.Source = ImageSource.FromStream(() => stream);
                    lbFrontal.Text = _mensajeOk;
                }
            }
            catch
            {
                await DisplayAlert("Error", "Ocurrió un error.\nRevisar los permisos.", "Aceptar");
            }
            finally
            {
                imgDocIden.Source = null;
                imgHijoDocIden.Source = null;
                imgRecibo.Source = null;
                imgCVacunacion.Source = null;
                imgCertiAdulto.Source = null;
            }
        }

        /// <summary>
        /// Fills the identity-document slot from the camera; the profile preview is cleared with
        /// the others.
        /// </summary>
        private async void btnCaptureDocIde_Clicked(object sender, EventArgs e)
        {
            try
            {
                FileResult photo = await MediaPicker.CapturePhotoAsync();

                if (photo != null)
                {
                    _frDocIden = photo;
                    Stream stream = await photo.OpenReadAsync();
                    imgDocIden.Source = ImageSource.FromStream(() => stream);
                    lbDocIden.Text = _mensajeOk;
                }
            }
            catch
            {
                await DisplayAlert("Error", "Ocurrió un error.\nRevisar los permisos.", "Aceptar");
            }
            finally
            {
                imgFrontal.Source = null;
                imgHijoDocIden.Source = null;
                imgRecibo.Source = null;
                imgCVacunacion.Source = null;
                imgCertiAdulto.Source = null;
            }
        }
        /// <summary>
        /// Fills the identity-document slot from the gallery.
        /// </summary>
        private async void btnPickDocIde_Clicked(object sender, EventArgs e)
        {
            try
            {
                FileResult photo = await MediaPicker.PickPhotoAsync();

                if (photo != null)
                {
                    _frDocIden = photo;
                    Stream stream = await photo.OpenReadAsync();
                    imgDocIden.Source = ImageSource.FromStream(() => stream);
                    lbDocIden.Text = _mensajeOk;
                }
            }
            catch
            {
                await DisplayAlert("Error", "Ocurrió un error.\nRevisar los permisos.", "Aceptar");
            }
            finally
            {
                imgFrontal.Source = null;
                imgHijoDocIden.Source = null;
                imgRecibo.Source = null;
                imgCVacunacion.Source = null;
                imgCertiAdulto.Source = null;
            }
        }
        /// <summary>
        /// Fills the receipt slot, one of the three that save requires, from the camera.
        /// </summary>
        private async void btnCaptureRecibo_Clicked(object sender, EventArgs e)
        {
            try
            {
                FileResult photo = await MediaPicker.CapturePhotoAsync();

                if (photo != null)
                {
                    _frRecibo = photo;
                    Stream stream = await photo.OpenReadAsync();
                    imgRecibo.Source = ImageSource.FromStream(() => stream);
                    lbRecibo.Text = _mensajeOk;
                }
            }
            catch
            {
                await DisplayAlert("Error", "Ocurrió un error.\nRevisar los permisos.", "Aceptar");
            }
            finally
            {
                imgFrontal.Source = null;
                imgDocIden.Source = null;
                imgHijoDocIden.Source = null;
                imgCVacunacion.Source = null;
                imgCertiAdulto.Source = null;
            }
        }
        /// <summary>
        /// Fills the receipt slot from the gallery.
        /// </summary>
        private async void btnPickRecibo_Clicked(object sender, EventArgs e)
        {
            try
            {
                FileResult photo = await MediaPicker.PickPhotoAsync();

                if (photo != null)
                {
                    _frRecibo = photo;
                    Stream stream = await photo.OpenReadAsync();
                    imgRecibo.Source = ImageSource.FromStream(() => stream);
                    lbRecibo.Text = _mensajeOk;
                }
            }
            catch
            {
                await DisplayAlert("Error", "Ocurrió un error.\nRevisar los permisos.", "Aceptar");
            }
            finally
            {
                imgFrontal.Source = null;
                imgDocIden.Source = null;
                imgHijoDocIden.Source = null;
                imgCVacunacion.Source = null;
                imgCertiAdulto.Source = null;
            }
        }

        /// <summary>
        /// Fills the optional child-document slot from the camera; save uploads it only when set.
        /// </summary>
        private async void btnCaptureHijoDocIde_Clicked(object sender, EventArgs e)
        {
            try
            {
                FileResult photo = await MediaPicker.CapturePhotoAsync();

                if (photo != null)
                {
                    _frHijoDocIden = photo;
                    Stream stream = await photo.OpenReadAsync();
                    imgHijoDocIden.Source = ImageSource.FromStream(() => stream);
                    lbHijoDocIden.Text = _mensajeOk;
                }
            }
            catch
            {
                await DisplayAlert("Error", "Ocurrió un error.\nRevisar los permisos.", "Aceptar");
            }
            finally
            {
                imgFrontal.Source = null;
                imgDocIden.Source = null;
                imgRecibo.Source = null;
                imgCVacunacion.Source = null;
                imgCertiAdulto.Source = null;
            }
        }

        /// <summary>
        /// Fills the optional child-document slot from the gallery.
        /// </summary>
        private async void btnPickHijoDocIde_Clicked(object sender, EventArgs e)
        {
            try
            {
                FileResult photo = await MediaPicker.PickPhotoAsync();

                if (photo != null)
                {
                    _frHijoDocIden = photo;
                    Stream stream = await photo.OpenReadAsync();
                    imgHijoDocIden.Source = ImageSource.FromStream(() => stream);
                    lbHijoDocIden.Text = _mensajeOk;
                }
            }
            catch
            {
                await DisplayAlert("Error", "Ocurrió un error.\nRevisar los permisos.", "Aceptar");
            }
            finally
            {
                imgFrontal.Source = null;
                imgDocIden.Source = null;
                imgRecibo.Source = null;
                imgCVacunacion.Source = null;
                imgCertiAdulto.Source = null;
            }
        }

        /// <summary>
        /// Fills the optional vaccination-card slot from the camera.
        /// </summary>
        private async void btnCaptureCVacunacion_Clicked(object sender, EventArgs e)
        {
            try
            {
                FileResult photo = await MediaPicker.CapturePhotoAsync();

                if (photo != null)
                {
                    _frCVacunacion = photo;
                    Stream stream = await photo.OpenReadAsync();
                    imgCVacunacion.Source = ImageSource.FromStream(() => stream);
                    lbCVacunacion.Text = _mensajeOk;
                }
            }
            catch
            {
                await DisplayAlert("Error", "Ocurrió un error.\nRevisar los permisos.", "Aceptar");
            }
            finally
            {
                imgFrontal.Source = null;
                imgDocIden.Source = null;
                imgHijoDocIden.Source = null;
                imgRecibo.Source = null;
                imgCertiAdulto.Source = null;
            }
        }

        /// <summary>
        /// Fills the optional vaccination-card slot from the gallery.
        /// </summary>
        private async void btnPickCVacunacion_Clicked(object sender, EventArgs e)
        {
            try
            {
                FileResult photo = await MediaPicker.PickPhotoAsync();

                if (photo != null)
                {
                    _frCVacunacion = photo;
                    Stream stream = await photo.OpenReadAsync();
                    imgCVacunacion.Source = ImageSource.FromStream(() => stream);
                    lbCVacunacion.Text = _mensajeOk;
                }
            }
            catch
            {
                await DisplayAlert("Error", "Ocurrió un error.\nRevisar los permisos.", "Aceptar");
            }
            finally
            {
                imgFrontal.Source = null;
                imgDocIden.Source = null;
                imgHijoDocIden.Source = null;
                imgRecibo.Source = null;
                imgCertiAdulto.Source = null;
            }
        }

        /// <summary>
        /// Fills the optional adult-certificate slot from the camera.
        /// </summary>
        private async void btnCaptureCertiAdulto_Clicked(object sender, EventArgs e)
        {
            try
            {
                FileResult photo = await MediaPicker.CapturePhotoAsync();

                if (photo != null)
                {
                    _frCertiAdulto = photo;
                    Stream stream = await photo.OpenReadAsync();
                    imgCertiAdulto.Source = ImageSource.FromStream(() => stream);
                    lbCertiAdulto.Text = _mensajeOk;
                }
            }
            catch
            {
                await DisplayAlert("Error", "Ocurrió un error.\nRevisar los permisos.", "Aceptar");
            }
            finally
            {
                imgFrontal.Source = null;
                imgDocIden.Source = null;
                imgHijoDocIden.Source = null;
                imgRecibo.Source = null;
                imgCVacunacion.Source = null;
            }
        }

        /// <summary>
        /// Fills the optional adult-certificate slot from the gallery.
        /// </summary>
        private async void btnPickCertiAdulto_Clicked(object sender, EventArgs e)
        {
            try
            {
                FileResult photo = await MediaPicker.PickPhotoAsync();

                if (photo != null)
                {
                    _frCertiAdulto = photo;
                    Stream stream = await photo.OpenReadAsync();
                    imgCertiAdulto.Source = ImageSource.FromStream(() => stream);
                    lbCertiAdulto.Text = _mensajeOk;
                }
            }
            catch
            {
                await DisplayAlert("Error", "Ocurrió un error.\nRevisar los permisos.", "Aceptar");
            }
            finally
            {
                imgFrontal.Source = null;
                imgDocIden.Source = null;
                imgHijoDocIden.Source = null;
                imgRecibo.Source = null;
                imgCVacunacion.Source = null;
            }
        }

        /// <summary>
        /// Runs validation, then uploads, record post, log post and navigation in that order. Any
        /// exception along the way ends in the general error alert.
        /// </summary>
        private async void BtnGuardar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Both buttons stay disabled until the finally block, so a second tap cannot start
                // another submission while this one is awaiting.
                btnGuardar.IsEnabled = false;
                btnAtras.IsEnabled = false;

                OcultarValidaciones();
                ltLoadEnviar.IsVisible = true;

                #region "Validaciones"
                // Counts failed checks; every check runs, so all failing fields show their
                // animated error at once, not only the first.
                int cont = 0;
                if (cmbTipoDocumento.SelectedItem == null)
                {
                    ltError_cmbTipoDocumento.IsVisible = true;
                    ltError_cmbTipoDocumento.Play();
                    cont++;
                }
                // The number must be non-blank, at least 8 characters and free of dots, and
                // exactly 8 characters when the type is "DNI". With DNI, "1234567" fails the
                // minimum and "123456789" fails the exact length. With another type, "123456789"
                // passes and "12.345678" fails.
                if (string.IsNullOrWhiteSpace(txtNrDoc.Text) ||
                    txtNrDoc.Text.Length < 8 ||
                    txtNrDoc.Text.Contains('.') ||
                    (cmbTipoDocumento.SelectedItem?.ToString() == "DNI" && !(txtNrDoc.Text.Length == 8)))
                {
                    ltError_txtNrDoc.IsVisible = true;
                    ltError_txtNrDoc.Play();
                    cont++;
                }
                // Only these three photos are required; the child document, vaccination card and
                // adult certificate have no check.
                if (_frPerfil == null)
                {
                    ltError_Frontal.IsVisible = true;
                    ltError_Frontal.Play();
                    cont++;
                }
                if (_frDocIden == null)
                {
                    ltError_DocIdentidad.IsVisible = true;
                    ltError_DocIdentidad.Play();
                    cont++;
                }
                if (_frRecibo == null)
                {
                    ltError_Recibo.IsVisible = true;
                    ltError_Recibo.Play();
                    cont++;
                }
                #endregion

                if (cont == 0)
                {
                    lbAdvertencia.IsVisible = false;
                    OcultarValidaciones();

                    string CarpetaPerfil = "Perfil";
                    string CarpetaDocumento = "Documento";
                    string CarpetaRecibo = "Recibo";
                    string CarpetaDocumentoHijo = "DocumentoHijo";
                    string CarpetaCarnetVacunacion = "CarnetVacunacion";
                    string CarpetaCertiAdulto = "CertiAdulto";

                    // A fresh record on each attempt, so URLs from an earlier failed attempt are
                    // not carried over.
                    VariablesGlobales.gvPostulanteDocumento = new PostulanteDocumento();
                    VariablesGlobales.gvPostulanteDocumento.cDesTipDoc = cmbTipoDocumento.SelectedItem.ToString();
                    // Must be set before the first UpLoadFile call, which reads it to name every
                    // uploaded file.
                    VariablesGlobales.gvPostulanteDocumento.cNumTipDocumento = txtNrDoc.Text;
                    VariablesGlobales.gvPostulanteDocumento.nIdEmpresa = 1;

                    // The uploads run one after another, and all of them, including the optional
                    // ones, finish before any result is checked.
                    int IdRetornoPerfil = await UpLoadFile(1, _frPerfil, CarpetaPerfil);
                    int IdRetornoDocIdentidad = await UpLoadFile(2, _frDocIden, CarpetaDocumento);
                    int IdRetornoRecibo = await UpLoadFile(3, _frRecibo, CarpetaRecibo);

                    // Optional uploads are skipped when their slot is empty, which leaves that URL
                    // field unset. Their returned ids are not checked.
                    if (_frHijoDocIden != null)
                    {
                        await UpLoadFile(4, _frHijoDocIden, CarpetaDocumentoHijo);
                    }
                    if (_frCVacunacion != null)
                    {
                        await UpLoadFile(5, _frCVacunacion, CarpetaCarnetVacunacion);
                    }
                    if (_frCertiAdulto != null)
                    {
                        await UpLoadFile(6, _frCertiAdulto, CarpetaCertiAdulto);
                    }

                    // A negative id from any required upload stops the submission before the
                    // record is posted. The finally block still re-enables the buttons.
                    if (IdRetornoPerfil < 0 || IdRetornoDocIdentidad < 0 || IdRetornoRecibo < 0)
                    {
                        await DisplayAlert("Error", "Ocurrió un error.\nFavor de volver a intentarlo.", "Aceptar");
                        return;
                    }

                    // Posts the record with every URL recorded by the uploads; the returned id
                    // decides the outcome below.
                    var IdRetorno = await _client.PostAsync<int>(Constantes.UrlBase, Constantes.ServicePrefix, @"/Postulante/Documento", VariablesGlobales.gvPostulanteDocumento);

                    // Only a positive id counts as success; zero falls to the general error
                    // branch.
                    if (IdRetorno > 0)
                    {
                        var version = AppInfo.VersionString;
                        var build = AppInfo.BuildString;
                        var manufacturer = DeviceInfo.Manufacturer;
                        var device = DeviceInfo.Model;
                        var platform = DeviceInfo.Platform;
                        var versionOS = DeviceInfo.VersionString;
                        var idiom = DeviceInfo.Idiom;
                        var deviceType = DeviceInfo.DeviceType;

                        // DependencyService.Get returns null when no platform implementation is
                        // registered; then the identifier and number are sent as empty strings.
                        IDeviceService DispositivoInfo = DependencyService.Get<IDeviceService>();
                        string imei = "", numero = "";

                        if (DispositivoInfo != null)
                        {
                            imei = await DispositivoInfo.GetIdentifierAsync();
                            numero = await DispositivoInfo.GetNumberAsync();
                        }

                        // Access log for this submission; cUsuarioCreacion is "FD:" plus the
                        // document number, e.g. "FD:12345678".
                        SysLogAcceso objSysLogAcceso = new SysLogAcceso
                        {
                            nIdUsuario = 0,
                            cCodApp = Constantes.CodPrograma,
                            cCodAcceso = "0",
                            cDispositivo = manufacturer + " " + device,
                            cVersionSistema = platform.ToString() + " " + versionOS,
                            cVersionAPP = build + " (" + version + ")",
                            cDispositivoTipo = idiom.ToString() + " " + deviceType.ToString(),
                            cIMEI = imei,
                            cProveedor = "",
                            cNumero = numero,
                            nIdRelacion = 0,
                            nIdEmpresa = 1,
                            bCierreTiempo = false,
                            cUsuarioCreacion = "FD:" + txtNrDoc.Text
                        };
                        // This result is not checked, but an exception here jumps to the catch and
                        // the end page is never opened.
                        await _client.PostAsync<int>(Constantes.UrlBase, Constantes.ServicePrefix, @"/Postulante/SysLogPostulante", objSysLogAcceso);

                        // Navigation happens only after the record and the log have both been
                        // posted.
                        await Navigation.PushAsync(new MatriculaFileEndPage());
                    }
                    else
                    {
                        // -2 from the service shows two alerts in turn: the enrollment form must
                        // be registered first, then which document number was not found.
                        if (IdRetorno == -2)
                        {
                            await DisplayAlert("Error", "Primero debe registrar su ficha de inscripción.", "Aceptar");
                            await DisplayAlert("Error", "No se encuentra el documento: " + VariablesGlobales.gvPostulanteDocumento.cNumTipDocumento, "Aceptar");

                        }
                        else
                        {
                            await DisplayAlert("Error", "Ocurrió un error.", "Aceptar");
                        }
                    }
                }
                else
                {
                    // Shown when at least one check failed; nothing is uploaded or posted in that
                    // case.
                    lbAdvertencia.IsVisible = true;
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Ocurrió un error.", "Aceptar");
            }
            finally
            {
                // Runs on every exit path, including the early return after a failed upload and
                // any caught exception.
                btnGuardar.IsEnabled = true;
                btnAtras.IsEnabled = true;
                ltLoadEnviar.IsVisible = false;
            }
        }

        private async void BtnAtras_Clicked(object sender, EventArgs e)
        {
            // Returns to the previous page; selected photos and entered values are not saved
            // anywhere.
            await Navigation.PopAsync();
        }
    }
}
