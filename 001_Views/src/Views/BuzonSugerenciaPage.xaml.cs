/*
 * Builds a suggestion-box form that loads suggestion types from the API once, then validates the
 * form and posts a suggestion with a PNG signature. InitializePickers caches the type list in
 * _listTipoSugerencia, and BtnGuardar_Clicked later uses that same cache to turn the chosen name
 * back into its id. Each handler shows an alert when the API or anything else fails, and resets
 * its loading indicators in finally.
 */
using SELDERIA.Common.Entities;
using SELDERIA.Common.Services;
using SELDERIA.Helpers;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuzonSugerenciaPage : ContentPage
    {
        #region Entities

        /// <summary>
        /// Stays null until a fetch succeeds, so the picker loads only once and the save handler
        /// can map a picked name to its id.
        /// </summary>
        private List<SugerenciaTipo> _listTipoSugerencia;
        private APIServices _client = new APIServices();

        #endregion Entities

        #region Constructor

        public BuzonSugerenciaPage ()
        {
            InitializeComponent ();
        }
        protected override void OnAppearing()
        {
            InitializePickers();
        }
        private async void InitializePickers()
        {
            try
            {
                // A failed earlier fetch leaves the list null, so the next appearance retries. The
                // finally block still runs on this early return.
                if (_listTipoSugerencia != null)
                    return;

                _listTipoSugerencia = await _client.GetListAsync<List<SugerenciaTipo>>(Constantes.UrlBase, Constantes.ServicePrefix, "/Sugerencia/SugerenciaTipo?pIdEmpresa=1", Constantes.TokenType, VariablesGlobales.Token);

                // The picker shows only names; the id is found later by matching the name.
                cmbSugerenciaTipo.ItemsSource = (from x in _listTipoSugerencia select x.cNombre).ToList();
            }
            catch (APIException ex)
            {
                await DisplayAlert("Error", "Código : " + ex.StatusCode + "\nMensaje: " + ex.Content, "Aceptar");
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Ocurrió un error al cargar los datos.", "Aceptar");
            }
            finally
            {
                // Runs after a successful fetch, a cached return or an error, so the loader is
                // hidden and the form shown in each case.
                ltLoad.IsVisible = false;
                slRegistrar.IsVisible = true;
            }
        }

        #endregion Constructor

        #region Events

        #region Button

        private async void BtnGuardar_Clicked(object sender, EventArgs e)
        {
            int iError = 0;
            try
            {
                // The image is requested before validation because a null stream is what marks the
                // signature as missing.
                var streamImagen = await signatureFirma.GetImageStreamAsync(SignatureImageFormat.Png, true, true);

                // Clears error indicators from the previous attempt so only current ones show.
                OcultarValidaciones();

                iError = 0;
                ltLoadEnviar.IsVisible = true;

                #region Validaciones

                // All three checks run without stopping, so every missing field is flagged in one
                // pass; iError counts them.
                if (cmbSugerenciaTipo.SelectedItem == null)
                {
                    ltError_cmbSugerenciaTipo.IsVisible = true;
                    ltError_cmbSugerenciaTipo.Play();
                    iError++;
                }

                if (string.IsNullOrWhiteSpace(txtDescripcion.Text))
                {
                    ltError_txtDescripcion.IsVisible = true;
                    ltError_txtDescripcion.Play();
                    iError++;
                }

                if (streamImagen == null)
                {
                    ltError_firma.IsVisible = true;
                    ltError_firma.Play();
                    iError++;
                }

                #endregion Validaciones

                if (iError == 0)
                {
                    // The cast requires the stream to be a MemoryStream; any other type throws
                    // here and lands in the general catch.
                    string base64 = Convert.ToBase64String(((System.IO.MemoryStream)streamImagen).ToArray());

                    // The type id comes from the first cached type whose name equals the
                    // selection; if names repeat, the earliest one wins.
                    Sugerencia insert = new Sugerencia
                    {
                        nIdTrabajador = VariablesGlobales.nIdTrabajador,
                        cDescripcion = txtDescripcion.Text,
                        nIdTipoSugerencia = _listTipoSugerencia.First(y => y.cNombre == cmbSugerenciaTipo.SelectedItem.ToString()).nId,
                        cFirma = base64,
                        nIdSysUsuario = VariablesGlobales.IdUsuario,
                        nIdEmpresa = 1,
                        cUsuarioCreacion = VariablesGlobales.CodUsuario
                    };

                    // A result above zero means saved; any other value, including -2, shows the
                    // same error alert.
                    var intSucess = await _client.PostAsync<int>(Constantes.UrlBase, Constantes.ServicePrefix, "/Sugerencia/Sugerencia", insert, Constantes.TokenType, VariablesGlobales.Token);

                    if (intSucess > 0)
                    {
                        // The form is reset only after a successful save, so a failed send keeps
                        // the input for a retry.
                        txtDescripcion.Text = "";
                        signatureFirma.Clear();
                        cmbSugerenciaTipo.SelectedItem = null;

                        lbAdvertencia.IsVisible = false;

                        OcultarValidaciones();

                        await DisplayAlert("Enviado", "Se envió con éxito.", "Aceptar");
                    }
                    else if (intSucess == -2)
                    {
                        await DisplayAlert("Error", "Ocurrió un error.", "Aceptar");
                    }
                    else
                    {
                        await DisplayAlert("Error", "Ocurrió un error.", "Aceptar");
                    }
                }
                else
                {
                    lbAdvertencia.IsVisible = true;
                }
            }
            catch
            {
                await DisplayAlert("Error", "Ocurrió un error.", "Aceptar");
            }
            finally
            {
                // Hides the send loader whether validation failed, the post failed or it
                // succeeded.
                ltLoadEnviar.IsVisible = false;
            }
        }

        private void OcultarValidaciones()
        {
            ltError_cmbSugerenciaTipo.IsVisible = false;
            ltError_txtDescripcion.IsVisible = false;
            ltError_firma.IsVisible = false;
        }

        private void BtnLimpiarFirma_Clicked(object sender, EventArgs e)
        {
            signatureFirma.Clear();
        }

        #endregion Button

        #endregion Events
    }
}
