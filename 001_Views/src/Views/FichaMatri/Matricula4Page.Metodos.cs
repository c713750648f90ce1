/*
 * Filters typed surnames, toggles error labels, animates a progress bar and fills a form's pickers
 * from a web service. InitializePickers fetches each lookup list once and stores it in a field. It
 * then gives the matching picker one text field per entry, in the same order, so a picker's
 * SelectedIndex points at the same entry in its list. Whether loading succeeds or fails, it hides
 * the loading indicator and shows the registration section.
 */
using SELDERIA.Common.Entities;
using SELDERIA.Common.Services;
using SELDERIA.Helpers;
using Lottie.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using SignaturePad.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace SELDERIA.Views
{
    public partial class Matricula4Page : ContentPage
	{
        #region *** Métodos ***
        /// <summary>
        /// Accepts only letters and whitespace: an edit that breaks the pattern is undone by
        /// putting the previous text back into the Entry.
        /// </summary>
        private void TxtApeMaterno_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A null new value is tested as empty, and empty fails the "+" quantifier. For
            // example, "Pérez" matches, while "Pérez1" gives false.
            bool rta = Regex.IsMatch(e.NewTextValue ?? "", @"^[a-zA-ZÀ-ú\s]+$");

            // Empty or null text skips the revert, so the field can still be cleared even though
            // empty text fails the pattern.
            if (e.NewTextValue?.Length > 0)
            {
                ((Entry)sender).Text = rta ? e.NewTextValue : e.OldTextValue;
            }
        }
        /// <summary>
        /// Hides all sixteen error labels, including those that MostrarValidaciones never shows.
        /// </summary>
        private void OcultarValidaciones()
        {
            ltError_cmbArea.IsVisible = false;
            ltError_cmbPostulanteComunicacion.IsVisible = false;
            ltError_cmbSitEducativa.IsVisible = false;
            ltError_cmbRegEducativo.IsVisible = false;
            ltError_cmbTipoInstitucion.IsVisible = false;
            ltError_txtNomInstitucion.IsVisible = false;
            ltError_txtNomEspecialidad.IsVisible = false;
            ltError_txtAnioEgreso.IsVisible = false;
            ltError_cmbAfirHijosMen.IsVisible = false;
            ltError_cmbPaisEmisor.IsVisible = false;
            ltError_cmbTipoDocumento.IsVisible = false;
            ltError_txtNrDoc.IsVisible = false;
            ltError_txtNombres.IsVisible = false;
            ltError_txtApePaterno.IsVisible = false;
            ltError_txtApeMaterno.IsVisible = false;
            ltError_cmbSexo.IsVisible = false;
        }
        /// <summary>
        /// Shows only the four picker errors (area, communication, educational situation, children
        /// question); every other label keeps its current visibility.
        /// </summary>
        private void MostrarValidaciones()
        {
            ltError_cmbArea.IsVisible = true;
            ltError_cmbPostulanteComunicacion.IsVisible = true;
            ltError_cmbSitEducativa.IsVisible = true;
            ltError_cmbAfirHijosMen.IsVisible = true;
        }
        /// <summary>
        /// Runs as async void, so the caller cannot await the 1500 ms linear fill to 1.
        /// </summary>
        private async void StartAnimation()
        {
            await pbRegistro.ProgressTo(1, 1500, Easing.Linear);
        }
        /// <summary>
        /// Runs as async void, so callers cannot await it or see its exceptions; errors are shown
        /// to the user as alerts.
        /// </summary>
        private async void InitializePickers()
        {
            try
            {
               
                // A non-null area list means loading already happened. The return still runs the
                // finally block, so the loading indicator is hidden again. If an earlier call
                // failed after this list was assigned, the later pickers stay unfilled.
                if (_listArea != null)
                    return;
                //***************OBTENER DATOS********************
                _listArea = await _client.GetListAsync<List<Area>>(
                Constantes.UrlBase, Constantes.ServicePrefix, "/Postulante/Areas");
                cmbArea.ItemsSource = _listArea.Select(x => x.cDescripcion).ToList();
                //----------------------------------------------------------
                _listPostulanteComunicacion = await _client.GetListAsync<List<PostulanteComunicacion>>(
                Constantes.UrlBase, Constantes.ServicePrefix, "/Postulante/Comunicacion");
                cmbPostulanteComunicacion.ItemsSource = _listPostulanteComunicacion.Select(x => x.cDescripcion).ToList();
                //----------------------------------------------------------
                _listSitEducativa= await _client.GetListAsync<List<SitEducativa>>(
                Constantes.UrlBase, Constantes.ServicePrefix, "/SitEducativa");
                cmbSitEducativa.ItemsSource = _listSitEducativa.Select(x => x.cDesAbrevSitEdu).ToList();
                //----------------------------------------------------------
                _listTipoInstitucion = await _client.GetListAsync<List<TipoInstitucion>>(
                Constantes.UrlBase, Constantes.ServicePrefix, "/TipoInstitucion");
                cmbTipoInstitucion.ItemsSource = _listTipoInstitucion.Select(x => x.cDesTipInstitucion).ToList();
                //----------------------------------------------------------
                _listRegEducativo= await _client.GetListAsync<List<RegEducativo>>(
                Constantes.UrlBase, Constantes.ServicePrefix, "/RegEducativo");
                cmbRegEducativo.ItemsSource = _listRegEducativo.Select(x => x.cDesRegEduc).ToList();
                //----------------------------------------------------------
                cmbAfirHijosMen.ItemsSource = VariablesGlobales.ListRptAfirmacion.ToList();
                //----------------------------------------------------------
                _listPaisEmisor = await _client.GetListAsync<List<PaisEmisorDocumento>>(
                Constantes.UrlBase, Constantes.ServicePrefix, "/PaisEmisorDocumento");
                cmbPaisEmisor.ItemsSource = _listPaisEmisor.Select(x => x.cDesPaisEmiDoc).ToList();
                // The default is chosen by matching the display text, so it only takes effect if
                // the service list contains exactly this string.
                cmbPaisEmisor.SelectedItem = "Perú";
                //----------------------------------------------------------
                _listTipoDocumento = await _client.GetListAsync<List<TipoDocumento>>(
                Constantes.UrlBase, Constantes.ServicePrefix, "/TipoDocumento");
                cmbTipoDocumento.ItemsSource = _listTipoDocumento.Select(x => x.cDesAbrTipDoc).ToList();
                cmbTipoDocumento.SelectedItem = "DNI";
                //----------------------------------------------------------
                _listSexo = await _client.GetListAsync<List<Constante>>(
                Constantes.UrlBase, Constantes.ServicePrefix, "/Constante/Constantes?pSubCodConstante=" + 100.ToString());
                cmbSexo.ItemsSource = _listSexo.Select(x => x.cDesSubCodConstante).ToList();
                //***************************************************
            }
            catch (APIException ex)
            {
                // APIException carries the HTTP status and response body, both shown to the user.
                await DisplayAlert("Error", "Código : " + ex.StatusCode + "\nMensaje: " + ex.Content, "Aceptar");
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Ocurrió un error al cargar los datos.", "Aceptar");
            }
            finally
            {
                ltLoad.IsVisible = false;
                slRegistrar.IsVisible = true;
            }
        }
        #endregion
    }
}
