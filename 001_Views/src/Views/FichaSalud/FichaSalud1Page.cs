/*
 * Collects an applicant's health form: document type and number, how often four habits occur, and
 * yes/no answers on six family conditions, then posts it as a PostulanteSalud. On appearance the
 * document-type and frequency catalogs are loaded once and the progress bar runs to full. Next
 * validates every required picker and marks each failure with its indicator. It then builds the
 * record in VariablesGlobales.gvPostulanteSalud and reacts to the id the API returns: it goes back
 * on success and shows an alert otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Lottie.Forms;
using SELDERIA.Common.Entities;
using SELDERIA.Common.Services;
using SELDERIA.Helpers;
using Xamarin.Forms;

namespace SELDERIA.Views.FichaSalud
{
    public partial class FichaSalud1Page : ContentPage
    {
        private ProgressBar pbRegistro;
        private AnimationView ltLoad;
        private StackLayout slRegistrar;
        private RowDefinition rAlergia1, rAlergia2;
        private AnimationView ltError_cmbTipoDocumento, ltError_txtNrDoc;
        private Picker cmbTipoDocumento;
        private Entry txtNrDoc;
        /// <summary>
        /// Error indicators for the required questions; each is paired with its picker in
        /// BtnSiguiente.
        /// </summary>
        private AnimationView ltError_rbHNAlcohol, ltError_rbHNTabaco, ltError_rbHNMedicamento, ltError_rbHNOtros;
        private Picker cmbHNAlcoholFre, cmbHNTabacoFre, cmbHNMedicamentoFre, cmbHNOtrosFre;
        private AnimationView ltError_rbFamHipertension, ltError_rbFamAsmaAlergia, ltError_rbFamConvulsiones, ltError_rbFamDiabetes, ltError_rbFamArtritis, ltError_rbFamCancer, ltError_rbFamOtros;
        private Picker cmbFamHipertension, cmbFamAsmaAlergia, cmbFamConvulsiones, cmbFamDiabetes, cmbFamArtritis, cmbFamCancer;
        private Entry txtFamOtros;
        private Label lbAdvertencia;
        private Button btnSiguiente;

        private List<TipoDocumento> _listTipoDocumento;
        /// <summary>
        /// Frequency catalog. Picker indices index straight into it, so the pickers' items must
        /// keep this list's order. A non-null value marks a finished load.
        /// </summary>
        private List<Constante> _listFrecuencia;
        private APIServices _client = new APIServices();

        protected override void OnAppearing()
        {
            InitializePickers();
        }

        private async void InitializePickers()
        {
            try
            {
                // Set after the document-type fetch, so a failure of either fetch leads to both
                // being fetched again on the next appearance.
                if (_listFrecuencia != null) return;

                _listTipoDocumento = await _client.GetListAsync<List<TipoDocumento>>(Constantes.UrlBase, Constantes.ServicePrefix, "/TipoDocumento");
                cmbTipoDocumento.ItemsSource = _listTipoDocumento.Select(x => x.cDesAbrTipDoc).ToList();
                cmbTipoDocumento.SelectedItem = "DNI";

                _listFrecuencia = await _client.GetListAsync<List<Constante>>(Constantes.UrlBase, Constantes.ServicePrefix, "/Constante/Constantes?pSubCodConstante=" + 101.ToString());
                // All four habit pickers show the same frequency descriptions, each with its own
                // list.
                foreach (var cmb in new[] { cmbHNAlcoholFre, cmbHNTabacoFre, cmbHNMedicamentoFre, cmbHNOtrosFre })
                    cmb.ItemsSource = _listFrecuencia.Select(x => x.cDesSubCodConstante).ToList();

                // Family questions use the shared ListRptAfirmacion; the record later counts only
                // the exact text "Si" as yes.
                foreach (var cmb in new[] { cmbFamHipertension, cmbFamAsmaAlergia, cmbFamConvulsiones, cmbFamDiabetes, cmbFamArtritis, cmbFamCancer })
                    cmb.ItemsSource = VariablesGlobales.ListRptAfirmacion.ToList();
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
                // finally shows the form and fills the bar whether the load succeeded, failed or
                // was skipped.
                ltLoad.IsVisible = false;
                slRegistrar.IsVisible = true;
                await pbRegistro.ProgressTo(1, 1500, Easing.Linear);
            }
        }

        /// <summary>
        /// Same letters-and-whitespace filter as the name fields of Matricula1Page, applied to the
        /// optional other family antecedents.
        /// </summary>
        void TxtFamOtros_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool isValid = Regex.IsMatch(e.NewTextValue ?? "", "^[a-zA-ZÀ-ú\\s]+$");
            if (e.NewTextValue?.Length > 0)
            {
                ((Entry)sender).Text = isValid ? e.NewTextValue : e.OldTextValue;
            }
        }

        private async void BtnSiguiente_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Disabled during validation and posting so one tap sends one record; finally
                // re-enables it.
                btnSiguiente.IsEnabled = false;
                OcultarValidaciones();
                int errores = 0;

                if (cmbTipoDocumento.SelectedItem == null)
                { ltError_cmbTipoDocumento.IsVisible = true; ltError_cmbTipoDocumento.Play(); errores++; }

                // Same document rule as the enrollment step: at least 8 characters, no '.', and
                // exactly 8 for DNI.
                if (string.IsNullOrWhiteSpace(txtNrDoc.Text) || txtNrDoc.Text.Length < 8 || txtNrDoc.Text.Contains('.') ||
                    (cmbTipoDocumento.SelectedItem?.ToString() == "DNI" && !(txtNrDoc.Text.Length == 8)))
                { ltError_txtNrDoc.IsVisible = true; ltError_txtNrDoc.Play(); errores++; }

                // Pairs each required picker with its indicator; a new question must be added here
                // and in OcultarValidaciones. txtFamOtros is optional and not checked.
                var preguntas = new (Picker Respuesta, AnimationView Error)[]
                {
                    (cmbHNAlcoholFre, ltError_rbHNAlcohol), (cmbHNTabacoFre, ltError_rbHNTabaco),
                    (cmbHNMedicamentoFre, ltError_rbHNMedicamento), (cmbHNOtrosFre, ltError_rbHNOtros),
                    (cmbFamHipertension, ltError_rbFamHipertension), (cmbFamAsmaAlergia, ltError_rbFamAsmaAlergia),
                    (cmbFamConvulsiones, ltError_rbFamConvulsiones), (cmbFamDiabetes, ltError_rbFamDiabetes),
                    (cmbFamArtritis, ltError_rbFamArtritis), (cmbFamCancer, ltError_rbFamCancer)
                };
                foreach (var p in preguntas.Where(p => p.Respuesta.SelectedItem == null))
                { p.Error.IsVisible = true; p.Error.Play(); errores++; }

                // The early return still runs finally, so the button comes back enabled.
                if (errores > 0)
                {
                    lbAdvertencia.IsVisible = true;
                    return;
                }
                lbAdvertencia.IsVisible = false;

                // Habit flags are true for any choice except the frequency catalog's first entry,
                // and the frequency code is that entry's nSubCodConstante. With selected index 2,
                // bHNAlcohol is true and nHNAlcoholFre is _listFrecuencia[2].nSubCodConstante.
                // Family answers become 1 only for the exact text "Si", and 0 otherwise.
                VariablesGlobales.gvPostulanteSalud = new PostulanteSalud
                {
                    nIdEmpresa = 1,
                    cDesTipDoc = cmbTipoDocumento.SelectedItem.ToString(),
                    cNumTipDocumento = txtNrDoc.Text,
                    bHNAlcohol = cmbHNAlcoholFre.SelectedIndex != 0,
                    nHNAlcoholFre = _listFrecuencia[cmbHNAlcoholFre.SelectedIndex].nSubCodConstante,
                    bHNTabaco = cmbHNTabacoFre.SelectedIndex != 0,
                    nHNTabacoFre = _listFrecuencia[cmbHNTabacoFre.SelectedIndex].nSubCodConstante,
                    bHNMedicamento = cmbHNMedicamentoFre.SelectedIndex != 0,
                    nHNMedicamentoFre = _listFrecuencia[cmbHNMedicamentoFre.SelectedIndex].nSubCodConstante,
                    bHNOtros = cmbHNOtrosFre.SelectedIndex != 0,
                    nHNOtrosFre = _listFrecuencia[cmbHNOtrosFre.SelectedIndex].nSubCodConstante,
                    nFamHipertensionArterial = cmbFamHipertension.SelectedItem.ToString() == "Si" ? 1 : 0,
                    nFamAsmaAlergia = cmbFamAsmaAlergia.SelectedItem.ToString() == "Si" ? 1 : 0,
                    nFamConvulsiones = cmbFamConvulsiones.SelectedItem.ToString() == "Si" ? 1 : 0,
                    nFamDiabetes = cmbFamDiabetes.SelectedItem.ToString() == "Si" ? 1 : 0,
                    nFamArtritis = cmbFamArtritis.SelectedItem.ToString() == "Si" ? 1 : 0,
                    nFamCancer = cmbFamCancer.SelectedItem.ToString() == "Si" ? 1 : 0,
                    cFamOtrosAnt = txtFamOtros.Text ?? ""
                };

                // The record stays in VariablesGlobales.gvPostulanteSalud whatever the outcome.
                int IdRetorno = await _client.PostAsync<int>(Constantes.UrlBase, Constantes.ServicePrefix, "/Postulante/Salud", VariablesGlobales.gvPostulanteSalud);

                // A positive id means the record was stored; -2 means no enrollment form exists
                // for that document; anything else is a generic failure.
                if (IdRetorno > 0)
                {
                    await DisplayAlert("Enviado", "Se envió con éxito.", "Aceptar");
                    // Only success leaves the page; on an error the answers remain for another
                    // try.
                    await Navigation.PopAsync();
                }
                else if (IdRetorno == -2)
                {
                    await DisplayAlert("Error", "Primero debe registrar su ficha de inscripción.", "Aceptar");
                }
                else
                {
                    await DisplayAlert("Error", "Ocurrió un error.", "Aceptar");
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Ocurrió un error.", "Aceptar");
            }
            finally
            {
                btnSiguiente.IsEnabled = true;
            }
        }

        /// <summary>
        /// Hides all twelve indicators BtnSiguiente can show.
        /// </summary>
        private void OcultarValidaciones()
        {
            ltError_cmbTipoDocumento.IsVisible = false; ltError_txtNrDoc.IsVisible = false;
            ltError_rbHNAlcohol.IsVisible = false; ltError_rbHNTabaco.IsVisible = false; ltError_rbHNMedicamento.IsVisible = false; ltError_rbHNOtros.IsVisible = false;
            ltError_rbFamHipertension.IsVisible = false; ltError_rbFamAsmaAlergia.IsVisible = false; ltError_rbFamConvulsiones.IsVisible = false;
            ltError_rbFamDiabetes.IsVisible = false; ltError_rbFamArtritis.IsVisible = false; ltError_rbFamCancer.IsVisible = false;
        }
    }
}
