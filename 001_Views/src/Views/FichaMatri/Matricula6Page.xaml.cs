/*
 * Captures a drawn signature, stores it as a Base64 PNG on the shared
 * VariablesGlobales.gvPostulante record and posts that whole record to "/Postulante". A positive
 * returned id moves on to the MatriculaFile page, and other ids show alerts. UpLoadFile sends a
 * picked file under the applicant's document number and writes the resulting path into a record
 * field chosen by Tipo.
 */
using SELDERIA.Common.Services;
using SELDERIA.Helpers;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Matricula6Page : ContentPage
    {
        /// <summary>
        /// One client instance serves both the record post and the file upload.
        /// </summary>
        readonly APIServices _client = new APIServices();
        public Matricula6Page()
        {
            InitializeComponent();
        }
        private async void BtnGuardar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A null stream counts as a missing signature and blocks the post.
                var streamFirma = await this.signatureFirma.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png);
                int contadorErrores = 0;
                // The loader is shown before any await and hidden in finally on every path,
                // including the warning and exception paths.
                this.ltLoadEnviar.IsVisible = true;
                if (streamFirma == null)
                {
                    contadorErrores++;
                }


                if (contadorErrores == 0)
                {
                    // ToArray copies the whole buffer, whatever the stream's current position.
                    var inBase64Firma = Convert.ToBase64String(((MemoryStream)streamFirma).ToArray());
                    VariablesGlobales.gvPostulante.cFirma = inBase64Firma;
                    // A positive id means success, -2 means the chosen Sede rejects the applicant,
                    // and any other value, including 0, gets the generic alerts.
                    int id =
                    await _client.PostAsync<int>(Constantes.UrlBase,
                                                                    Constantes.ServicePrefix,
                                                                    "/Postulante",
                                                                    VariablesGlobales.gvPostulante);

                    if (id > 0)
                    {
                        await Navigation.PushAsync(new FichaMatricula.MatriculaFile());
                        this.lbAdvertencia.IsVisible = false;
                    }
                    else if (id == -2)
                    {
                        await DisplayAlert("Error", "Actualmente en la 'Sede' elegida solo se permite personal Activo o de Descanso", "Aceptar");
                    }
                    else
                    {
                        await DisplayAlert("Error", "Ocurrió un error.", "Aceptar");
                        await DisplayAlert("Error", "Cerrar e intentarlo de nuevo.", "Aceptar");
                    }
                }
                else
                {
                    // Without a signature only the warning label appears, and nothing is sent.
                    this.lbAdvertencia.IsVisible = true;
                }



            }
            catch
            {
                // Any exception from encoding, posting or navigating ends here with one generic
                // alert.
                await DisplayAlert("Error", "Ocurrió un error.", "Aceptar");

            }
            finally
            {
                this.ltLoadEnviar.IsVisible = false;
            }
        }

        private void BtnLimpiar_Clicked(object sender, EventArgs e)
        {
            // After clearing, the next save sees an empty pad and shows the warning.
            this.signatureFirma.Clear();
        }

        private async void BtnAtras_Clicked(object sender, EventArgs e)
        {

            await Navigation.PopAsync();
        }

        public async Task<int> UpLoadFile(int Tipo, FileResult fileResult, string carpeta)
        {
            string extension = System.IO.Path.GetExtension(fileResult.FileName);
            extension = extension.ToLower();
            // For example, document number 12345678 with "Foto.JPG" gives "12345678.jpg", so
            // repeat uploads to one folder reuse that name.
            fileResult.FileName = VariablesGlobales.gvPostulante.cNumTipDocumento + extension;
            var streamName = fileResult.FileName;
            var streamData = await fileResult.OpenReadAsync();
            int numero = await _client.UploadImageAsync(Constantes.UrlBase, Constantes.ServicePrefix, "/ContenedorP/iqfapp-postulante-imagen/" + carpeta, streamData, streamName);
            // The path repeats the upload URL plus the file name and does not depend on numero.
            string Ruta = Constantes.UrlBase + Constantes.ServicePrefix + "/ContenedorP/iqfapp-postulante-imagen/" + carpeta + "/" + streamName;
            // Tipo 1, 2, 3, 4 and 6 set cRutaPerfil, cRutaDocIden, cRutaRecibo, cRutaHijoDocIden
            // and cRutaCertiAdulto. Any other value uploads the file but records no path.
            switch (Tipo)
            {
                case 1:
                    VariablesGlobales.gvPostulante.cRutaPerfil = Ruta;
                    break;
                case 2:
                    VariablesGlobales.gvPostulante.cRutaDocIden = Ruta;
                    break;
                case 3:
                    VariablesGlobales.gvPostulante.cRutaRecibo = Ruta;
                    break;
                case 6:
                    VariablesGlobales.gvPostulante.cRutaCertiAdulto = Ruta;
                    break;
                case 4:
                    VariablesGlobales.gvPostulante.cRutaHijoDocIden = Ruta;
                    break;

                default:
                    break;
            }
            // Returns the upload service's number, not the stored path.
            return numero;
        }
    }
}
