using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SELDERIA.Common.Entities;
using SELDERIA.Common.Services;
using SELDERIA.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class Matricula4Page : ContentPage
    {
        APIServices _client = new APIServices();
        /// <summary>
        /// Lookup lists behind the pickers. The save handler turns the selected area and
        /// communication text back into an id by matching cDescripcion in _listArea and
        /// _listPostulanteComunicacion, so those lists must be loaded and must hold the same
        /// strings the pickers display.
        /// </summary>
        List<Area> _listArea;
        List<PostulanteComunicacion> _listPostulanteComunicacion;
        List<SitEducativa> _listSitEducativa;
        List<PaisEmisorDocumento> _listPaisEmisor;
        List<TipoDocumento> _listTipoDocumento;
        List<TipoInstitucion> _listTipoInstitucion;
        List<RegEducativo> _listRegEducativo;
        List<Constante> _listSexo;

        /// <summary>
        /// Set by the two picker handlers below. When set, they make the save handler validate the
        /// extra education or child fields and copy them into the applicant.
        /// </summary>
        bool _bDatosExtrasSitEdu = false;
        bool _bDatosExtrasHijo = false;

        string _Titulo = "Registrar";

        public Matricula4Page()
        {
            InitializeComponent();

            // Keeps the child's birth date from being set in the future.
            dtpFecNacimiento.MaximumDate = DateTime.Now;

            if (Device.RuntimePlatform == "iOS")
            {
                // On iOS the page gets 40 units of top padding, so content starts below the top of
                // the screen.
                this.Padding = new Thickness(0, 40, 0, 0);
            }
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, including a return with Back from the next page, not only
            // the first time the page is shown.
            InitializePickers();
            StartAnimation();
        }

        private async void BtnAtras_Clicked(object sender, EventArgs e)
        {
            // Goes back one page without saving anything from this form.
            await Navigation.PopAsync();
        }

        private async void BtnGuardar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Clears the error markers from any earlier attempt before the checks run again.
                OcultarValidaciones();
                // Counts failed checks. Each failure shows and plays its own error animation, and
                // the other checks still run, so all faulty fields are marked in one pass. Values
                // are copied only when the count stays at 0.
                int i = 0;
                if (cmbArea.SelectedItem == null)
                {
                    ltError_cmbArea.IsVisible = true;
                    ltError_cmbArea.Play();
                    i++;
                }
                if (cmbPostulanteComunicacion.SelectedItem == null)
                {
                    ltError_cmbPostulanteComunicacion.IsVisible = true;
                    ltError_cmbPostulanteComunicacion.Play();
                    i++;
                }
                if (cmbSitEducativa.SelectedItem == null)
                {
                    ltError_cmbSitEducativa.IsVisible = true;
                    ltError_cmbSitEducativa.Play();
                    i++;
                }

                // The education detail fields are required only when the selected education level
                // has switched _bDatosExtrasSitEdu on.
                if (cmbRegEducativo.SelectedItem == null && _bDatosExtrasSitEdu == true)
                {
                    ltError_cmbRegEducativo.IsVisible = true;
                    ltError_cmbRegEducativo.Play();
                    i++;
                }
                if (cmbTipoInstitucion.SelectedItem == null && _bDatosExtrasSitEdu == true)
                {
                    ltError_cmbTipoInstitucion.IsVisible = true;
                    ltError_cmbTipoInstitucion.Play();
                    i++;
                }
                if (string.IsNullOrWhiteSpace(txtNomInstitucion.Text) && _bDatosExtrasSitEdu == true)
                {
                    ltError_txtNomInstitucion.IsVisible = true;
                    ltError_txtNomInstitucion.Play();
                    i++;
                }
                if (string.IsNullOrWhiteSpace(txtNomEspecialidad.Text) && _bDatosExtrasSitEdu == true)
                {
                    ltError_txtNomEspecialidad.IsVisible = true;
                    ltError_txtNomEspecialidad.Play();
                    i++;
                }
                if (_bDatosExtrasSitEdu == true)
                {
                    // The graduation year must be exactly four characters with no '.'. For
                    // example, "2015" passes, while "201" or "20.5" fail. The value is later read
                    // with int.Parse.
                    if (string.IsNullOrWhiteSpace(txtAnioEgreso.Text))
                    {
                        ltError_txtAnioEgreso.IsVisible = true;
                        ltError_txtAnioEgreso.Play();
                        i++;
                    }
                    else if (txtAnioEgreso.Text.Length != 4 || txtAnioEgreso.Text.Contains("."))
                    {
                        ltError_txtAnioEgreso.IsVisible = true;
                        ltError_txtAnioEgreso.Play();
                        i++;
                    }
                }

                // The yes/no answer about minor children is always required, whatever the
                // education choice.
                if (cmbAfirHijosMen.SelectedItem == null)
                {
                    ltError_cmbAfirHijosMen.IsVisible = true;
                    ltError_cmbAfirHijosMen.Play();
                    i++;
                }

                // Child data is checked only after "Si" has been chosen, which sets
                // _bDatosExtrasHijo.
                if (cmbPaisEmisor.SelectedItem == null && _bDatosExtrasHijo == true)
                {
                    ltError_cmbPaisEmisor.IsVisible = true;
                    ltError_cmbPaisEmisor.Play();
                    i++;
                }
                if (cmbTipoDocumento.SelectedItem == null && _bDatosExtrasHijo == true)
                {
                    ltError_cmbTipoDocumento.IsVisible = true;
                    ltError_cmbTipoDocumento.Play();
                    i++;
                }

                if (_bDatosExtrasHijo == true)
                {
                    // The document number needs at least 8 characters and no '.'. If the type is
                    // "DNI", it must have exactly 8. For example, "123456789" passes for other
                    // types but fails for DNI.
                    if (string.IsNullOrWhiteSpace(txtNrDoc.Text))
                    {
                        ltError_txtNrDoc.IsVisible = true;
                        ltError_txtNrDoc.Play();
                        i++;
                    }
                    else if (txtNrDoc.Text.Length < 8 || txtNrDoc.Text.Contains(".") ||
                        (cmbTipoDocumento.SelectedItem?.ToString() == "DNI" && txtNrDoc.Text.Length != 8))
                    {
                        ltError_txtNrDoc.IsVisible = true;
                        ltError_txtNrDoc.Play();
                        i++;
                    }
                }

                if (string.IsNullOrWhiteSpace(txtNombres.Text) && _bDatosExtrasHijo == true)
                {
                    ltError_txtNombres.IsVisible = true;
                    ltError_txtNombres.Play();
                    i++;
                }
                if (string.IsNullOrWhiteSpace(txtApePaterno.Text) && _bDatosExtrasHijo == true)
                {
                    ltError_txtApePaterno.IsVisible = true;
                    ltError_txtApePaterno.Play();
                    i++;
                }
                if (string.IsNullOrWhiteSpace(txtApeMaterno.Text) && _bDatosExtrasHijo == true)
                {
                    ltError_txtApeMaterno.IsVisible = true;
                    ltError_txtApeMaterno.Play();
                    i++;
                }

                if (cmbSexo.SelectedItem == null && _bDatosExtrasHijo == true)
                {
                    ltError_cmbSexo.IsVisible = true;
                    ltError_cmbSexo.Play();
                    i++;
                }

                // Valid input is written into VariablesGlobales.gvPostulante, the shared applicant
                // object. The following pages read it from there.
                if (i == 0)
                {
                    // First throws if no list entry has the displayed description. The catch below
                    // turns that into the generic error alert.
                    VariablesGlobales.gvPostulante.nidArea = _listArea.First(y => y.cDescripcion == cmbArea.SelectedItem.ToString()).nId;
                    VariablesGlobales.gvPostulante.cTrabEstadoIngreso = "";
                    VariablesGlobales.gvPostulante.nIdComunicacion = _listPostulanteComunicacion.First(y => y.cDescripcion == cmbPostulanteComunicacion.SelectedItem.ToString()).nId;
                    VariablesGlobales.gvPostulante.cDesSitEducativa = cmbSitEducativa.SelectedItem.ToString();

                    // When the education details are hidden, these applicant fields are not
                    // touched, so they keep whatever they held before.
                    if(_bDatosExtrasSitEdu == true)
                    {
                        VariablesGlobales.gvPostulante.cDesRegEducativa = cmbRegEducativo.SelectedItem.ToString();
                        VariablesGlobales.gvPostulante.cDesTipoInstEduc = cmbTipoInstitucion.SelectedItem.ToString();
                        VariablesGlobales.gvPostulante.cDesInstitucion = txtNomInstitucion.Text;
                        VariablesGlobales.gvPostulante.cDesEspecialidad = txtNomEspecialidad.Text;
                        VariablesGlobales.gvPostulante.nAnioEgreso = int.Parse(txtAnioEgreso.Text);
                    }
                    
                    // bHijosMenorEdad is set either way, so a later "No" overwrites an earlier
                    // "Si" on the shared object. The other child fields are left as they were.
                    if(_bDatosExtrasHijo == true)
                    {
                        VariablesGlobales.gvPostulante.bHijosMenorEdad = true;
                        VariablesGlobales.gvPostulante.cHijoDesPaisEmiDoc = cmbPaisEmisor.SelectedItem.ToString();
                        VariablesGlobales.gvPostulante.cHijoDesTipDoc = cmbTipoDocumento.SelectedItem.ToString();
                        VariablesGlobales.gvPostulante.cHijoNumTipDocumento = txtNrDoc.Text;
                        VariablesGlobales.gvPostulante.cHijoNombres = txtNombres.Text;
                        VariablesGlobales.gvPostulante.cHijoApellidoPaterno = txtApePaterno.Text;
                        VariablesGlobales.gvPostulante.cHijoApellidoMaterno = txtApeMaterno.Text;
                        VariablesGlobales.gvPostulante.cHijoDesSexo = cmbSexo.SelectedItem.ToString();
                        VariablesGlobales.gvPostulante.dHijoFechaNacimiento = dtpFecNacimiento.Date;
                    }
                    else
                    {
                        VariablesGlobales.gvPostulante.bHijosMenorEdad = false;
                    }
                    

                    // Navigation happens first. The warning and error markers are then hidden, so
                    // the form looks clean if the user comes back.
                    await Navigation.PushAsync(new Matricula6Page());
                    lbAdvertencia.IsVisible = false;
                    OcultarValidaciones();
                }
                else
                {
                    lbAdvertencia.IsVisible = true;
                }
            }
            catch
            {
                // Any exception in the handler, from a lookup, a parse or navigation, shows the
                // same generic alert and leaves the form as it is.
                await DisplayAlert("Error", "Ocurrió un error.", "Aceptar");
            }
        }

        /// <summary>
        /// The selected text must match one of these levels exactly, including the double space in
        /// "Superior completa  (instit super)". Only these levels reveal the extra education rows.
        /// </summary>
        private void CmbSitEducativa_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbSitEducativa.SelectedItem.ToString() == "Técnica completa" ||
                cmbSitEducativa.SelectedItem.ToString() == "Superior completa  (instit super)" ||
                cmbSitEducativa.SelectedItem.ToString() == "Universitaria completa" ||
                cmbSitEducativa.SelectedItem.ToString() == "Grado de bachiller" ||
                cmbSitEducativa.SelectedItem.ToString() == "Titulado" ||
                cmbSitEducativa.SelectedItem.ToString() == "Estud. Maestría incompleta" ||
                cmbSitEducativa.SelectedItem.ToString() == "Estud. Maestría completa" ||
                cmbSitEducativa.SelectedItem.ToString() == "Grado de maestría" ||
                cmbSitEducativa.SelectedItem.ToString() == "Estud. Doctorado incompleto" ||
                cmbSitEducativa.SelectedItem.ToString() == "Estud. Doctorado completo" ||
                cmbSitEducativa.SelectedItem.ToString() == "Grado de doctor")
            {
                // Rows are opened in alternating heights of 35 and 40. A height of 0 in the else
                // branch collapses them.
                _bDatosExtrasSitEdu = true;

                rSitEdu1.Height = 35;
                rSitEdu2.Height = 40;
                rSitEdu3.Height = 35;
                rSitEdu4.Height = 40;
                rSitEdu5.Height = 35;
                rSitEdu6.Height = 40;
                rSitEdu7.Height = 35;
                rSitEdu8.Height = 40;
                rSitEdu9.Height = 35;
                rSitEdu10.Height = 40;
            }
            else
            {
                // Hiding the rows does not clear what was typed in them. The values are simply no
                // longer validated or saved.
                _bDatosExtrasSitEdu = false;

                rSitEdu1.Height = 0;
                rSitEdu2.Height = 0;
                rSitEdu3.Height = 0;
                rSitEdu4.Height = 0;
                rSitEdu5.Height = 0;
                rSitEdu6.Height = 0;
                rSitEdu7.Height = 0;
                rSitEdu8.Height = 0;
                rSitEdu9.Height = 0;
                rSitEdu10.Height = 0;
            }
        }

        private void cmbAfirHijosMen_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the exact text "Si" opens the child section. Any other selection collapses all
            // sixteen rows and clears the flag.
            if (cmbAfirHijosMen.SelectedItem.ToString() == "Si")
            {
                _bDatosExtrasHijo = true;

                // Sixteen rows alternate between heights of 35 and 40, the same pattern as the
                // education section.
                rAfirHijo1.Height = 35;
                rAfirHijo2.Height = 40;
                rAfirHijo3.Height = 35;
                rAfirHijo4.Height = 40;
                rAfirHijo5.Height = 35;
                rAfirHijo6.Height = 40;
                rAfirHijo7.Height = 35;
                rAfirHijo8.Height = 40;
                rAfirHijo9.Height = 35;
                rAfirHijo10.Height = 40;
                rAfirHijo11.Height = 35;
                rAfirHijo12.Height = 40;
                rAfirHijo13.Height = 35;
                rAfirHijo14.Height = 40;
                rAfirHijo15.Height = 35;
                rAfirHijo16.Height = 40;
            }
            else
            {
                // As with the education rows, values already entered stay in the controls but are
                // ignored on save.
                _bDatosExtrasHijo = false;

                rAfirHijo1.Height = 0;
                rAfirHijo2.Height = 0;
                rAfirHijo3.Height = 0;
                rAfirHijo4.Height = 0;
                rAfirHijo5.Height = 0;
                rAfirHijo6.Height = 0;
                rAfirHijo7.Height = 0;
                rAfirHijo8.Height = 0;
                rAfirHijo9.Height = 0;
                rAfirHijo10.Height = 0;
                rAfirHijo11.Height = 0;
                rAfirHijo12.Height = 0;
                rAfirHijo13.Height = 0;
                rAfirHijo14.Height = 0;
                rAfirHijo15.Height = 0;
                rAfirHijo16.Height = 0;
            }
        }

        void TxtNombres_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Accepts only ASCII letters, characters in the range À to ú, and whitespace. A null
            // new value is treated as empty.
            bool isValid = Regex.IsMatch(e.NewTextValue ?? "", "^[a-zA-ZÀ-ú\\s]+$");
            // Empty text skips the check, so the field can be cleared. Otherwise an invalid edit
            // restores the previous text. For example, typing "Ana1" reverts the field to "Ana".
            if (e.NewTextValue?.Length > 0)
            {
                ((Entry)sender).Text = isValid ? e.NewTextValue : e.OldTextValue;
            }
        }

        void TxtApePaterno_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Applies the same letters-and-spaces rule to the paternal surname field, reverting
            // any edit that adds another character.
            bool isValid = Regex.IsMatch(e.NewTextValue ?? "", "^[a-zA-ZÀ-ú\\s]+$");
            if (e.NewTextValue?.Length > 0)
            {
                ((Entry)sender).Text = isValid ? e.NewTextValue : e.OldTextValue;
            }
        }
    }
}
