/*
 * Checks the validation rules, branches and failure paths behind the jobs, using the same Phone
 * driver and JobTests' registration helpers. Some tests change the portal before the app touches
 * it, by editing a copy of its data, adding records to its store or placing a file in the uploads
 * folder. Others change shared state such as VariablesGlobales.Token in the middle of a test and
 * restore it. Assertions check both what the screen says and that the portal's stores stay empty
 * when a step is refused.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SELDERIA.Common.Entities;
using SELDERIA.Common.Services;
using SELDERIA.Helpers;
using Xunit;

namespace SELDERIA.Tests
{
    // The rules, branches and error paths the jobs rest on.
    public class RuleTests
    {
        /// <summary>
        /// Animation file that every error mark uses; a mark prints as "Animation &lt;mark
        /// name&gt;: &lt;this file&gt;".
        /// </summary>
        private const string Error = "16605-error-v2.json";

        [Fact]
        public void Start_AsksForTheUpdateFrom13_AndWarnsWithoutThePortal()
        {
            // The edited sys.json copy raises nVersionMinima to 13, so the app asks for an update
            // as soon as it starts.
            using (var phone = new Phone(data => File.WriteAllText(Path.Combine(data, "sys.json"), "{\"nVersionMinima\": 13}")))
            {
                Assert.StartsWith("ALERT Actualizar: Hay una nueva versión", phone.Screen);
                // Each Aceptar opens the store page and the alert comes back, so four presses give
                // four OPEN lines. The login page never gets its btnIngresar.
                var shown = phone.Send("Aceptar", "Aceptar", "Aceptar", "Aceptar");
                Assert.Equal(4, Regex.Matches(shown, "OPEN https://play.google.com/store/apps/details\\?id=com.companyname.SELDERIA").Count);
                Assert.Contains("(LoginPage) ===", phone.Screen);
                Assert.DoesNotContain("btnIngresar", phone.Screen);
            }
            // Without a portal nothing listens on Url, so the start shows the no-connection alert
            // instead.
            using (var offline = new Phone(portal: false))
                Assert.Contains("ALERT Sin internet: No se pudo conectar con el servidor.", offline.Screen);
        }

        [Fact]
        public void Login_ValidatesItsFields_AndLocksAfterThreeFailures()
        {
            using var phone = new Phone();
            // An empty user is reported before the password is checked.
            Assert.Contains("ALERT Error: Ingrese su usuario.", phone.Send("tap btnIngresar"));
            Assert.Contains("ALERT Error: Ingrese su contraseña.", phone.Send("Aceptar", "type txtUsuario 45678912", "tap btnIngresar"));
            // A user code containing a letter gets the generic wrong-credentials message, and
            // Fallidos stays empty, so no failure is recorded for it.
            Assert.Contains("ALERT Error: Usuario o contraseña incorrectos.", phone.Send("Aceptar", "type txtUsuario 4567891a", "type txtContrasena x", "tap btnIngresar"));
            phone.Send("Aceptar");
            Assert.Empty(phone.Portal.Fallidos);
            for (int i = 0; i < 3; i++)
                Assert.Contains("ALERT Error: Usuario o contraseña incorrectos.", phone.Login("45678912", "Equivocada" + i) + phone.Send("Aceptar"));
            // After three failures even the correct password is refused with the lock message, and
            // no access log is written.
            Assert.Contains("ALERT Error: Se bloqueó tu cuenta por intentos fallidos", phone.Employee());
            phone.Send("Aceptar");
            Assert.Contains("(LoginPage) ===", phone.Screen);
            Assert.Empty(phone.Portal.LogAcceso);
        }

        [Fact]
        public void ForcedPasswordChange_RepeatsWhileARuleIsBroken_AndCancelStops()
        {
            using var phone = new Phone();
            phone.Login("71234567", "71234567");
            // The cases are: too short, equal to the user code, containing it, without digits,
            // only digits, and with a symbol. Each gets the same rules alert, and Aceptar brings
            // the prompt back.
            foreach (var bad in new[] { "corta1", "71234567", "ab71234567", "sinnumeros", "123456789", "clave&2025" })
            {
                Assert.Contains("ALERT Error - Contraseña: *Debe tener 8 caracteres como mínimo.", phone.Send(bad));
                Assert.Contains("PROMPT Actualizar contraseña", phone.Send("Aceptar"));
            }
            // Cancelar on the prompt abandons the login. bCambContrasena stays true and no access
            // is logged.
            phone.Send("Cancelar");
            Assert.Contains("(LoginPage) ===", phone.Screen);
            Assert.True(phone.Portal.Usuarios.Single(u => u.cCodUsuario == "71234567").bCambContrasena);
            Assert.Empty(phone.Portal.LogAcceso);
        }

        [Fact]
        public void Boletas_YearButtonStepsDownTo2021AndBack_AndAMissingFileIsSaid()
        {
            using var phone = new Phone();
            phone.Employee();
            phone.Drawer(0);
            // Each tap steps the year down: 2023, 2022, 2021, then back to 2023, and 2020 never
            // appears.
            foreach (var year in new[] { 2022, 2021, 2023 })
            {
                phone.Send("tap btnCambiarAnio");
                Assert.Contains("=== Boletas " + year + " (BoletaPage) ===", phone.Screen);
                Assert.Contains("0: " + year + " - Marzo", phone.Screen);
                Assert.DoesNotContain("2020", phone.Screen);
            }
            // Two taps from 2023 land on 2021. Signing its first row and accepting gives the
            // not-available alert, and nothing is logged.
            phone.Send("tap btnCambiarAnio", "tap btnCambiarAnio", "select listDatos 0", "sign signatureFirma");
            Assert.Contains("ALERT Error: El documento no está disponible.", phone.Send("tap Aceptar"));
            Assert.Empty(phone.Portal.LogFormulario);
        }

        [Fact]
        public void SignaturePopup_ClearAndCancelStoreNothing_AndCancellingTheActionLogsNothing()
        {
            using var phone = new Phone();
            phone.Employee();
            phone.Drawer(1);
            // Two "sign" lines give two strokes.
            phone.Send("select listDatos 0", "sign signatureFirma", "sign signatureFirma");
            Assert.Contains("SignaturePad signatureFirma: 2 trazos", phone.Screen);
            phone.Send("tap Limpiar");
            // Limpiar empties the pad, and pressing it again leaves the pad at 0 strokes.
            Assert.Contains("SignaturePad signatureFirma: 0 trazos", phone.Send("tap Limpiar"));
            // Cancelar closes the popup without storing a signature. The record's cFirma stays
            // null, and selecting the row again shows a fresh pad.
            phone.Send("sign signatureFirma", "tap Cancelar");
            Assert.DoesNotContain("signatureFirma", phone.Screen);
            Assert.Null(phone.Portal.Papeletas[1][0].cFirma);
            phone.Send("select listDatos 0");
            Assert.Contains("0 trazos", phone.Screen);
            Assert.Contains("ACTIONS", phone.Send("sign signatureFirma", "tap Aceptar"));
            // Cancelling the action sheet opens nothing and logs nothing.
            phone.Send("Cancelar");
            Assert.Empty(phone.Portal.LogFormulario);
        }

        [Fact]
        public void Documentos_RequireAValidNumberAndTheThreePhotos()
        {
            using var phone = new Phone();
            // Saving the empty form marks the number and the profile, ID and receipt photos. The
            // list has no mark for the vaccination card.
            phone.Send("tap Registrarse", "tap btnDocumentos", "tap btnGuardar");
            foreach (var mark in new[] { "ltError_txtNrDoc", "ltError_Frontal", "ltError_DocIdentidad", "ltError_Recibo" })
                Assert.Contains("Animation " + mark + ": " + Error, phone.Screen);
            Assert.Contains("Label lbAdvertencia: Falta datos o son incorrectos", phone.Screen);
            // Under DNI, 7 digits, 9 digits and 8 characters holding a dot are each refused, while
            // J19's 8 digits pass.
            foreach (var number in new[] { "1234567", "123456789", "1234.678" })
                Assert.Contains("ltError_txtNrDoc", phone.Send("type txtNrDoc " + number, "tap btnGuardar"));
            // With CE picked, the 9-digit number that DNI refused is accepted.
            phone.Send("pick cmbTipoDocumento CE", "type txtNrDoc 123456789", "tap btnGuardar");
            Assert.DoesNotContain("ltError_txtNrDoc", phone.Screen);
            // An empty answer to the PHOTO? prompt loads nothing and uploads nothing.
            phone.Send("tap btnPickPerfil", "");
            Assert.DoesNotContain("lbFrontal: Cargado", phone.Screen);
            Assert.Empty(phone.Portal.Archivos);
        }

        [Fact]
        public void Documentos_AFailedUploadStoresNoRecord()
        {
            using var phone = new Phone();
            phone.Portal.Postulantes.Add(new Postulante { cNumTipDocumento = "40404040" });
            Directory.CreateDirectory(Path.Combine(phone.Home, "uploads"));
            // A plain file named Recibo takes the path where J19's receipt folder goes, so the
            // receipt upload fails while the applicant exists.
            File.WriteAllText(Path.Combine(phone.Home, "uploads", "Recibo"), "");
            phone.Send("tap Registrarse", "tap btnDocumentos", "type txtNrDoc 40404040", "tap btnPickPerfil", phone.Photo("a.jpg"),
                "tap btnPickDocIde", phone.Photo("b.jpg"), "tap btnPickRecibo", phone.Photo("c.jpg"));
            Assert.Contains("ALERT Error: Ocurrió un error.", phone.Send("tap btnGuardar"));
            phone.Send("Aceptar");
            // The error leaves the user on the documents page, and no documents record is stored.
            Assert.Contains("(MatriculaFile) ===", phone.Screen);
            Assert.Empty(phone.Portal.PostulanteDocumentos);
        }

        /// <summary>
        /// Item 0 is Boletas, with the year button, and item 1 is Papeletas. Each phase swaps Token
        /// for "vencido" so the portal answers 401, then restores the saved token.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void BoletasAndPapeletas_ShowAFailingPortal_AndGoOn(int item)
        {
            using var phone = new Phone();
            phone.Employee();
            var token = VariablesGlobales.Token;
            VariablesGlobales.Token = "vencido";
            // A 401 while loading the list is shown as "Código : 401" and the page stays usable.
            Assert.Contains("ALERT Error: Código : 401", phone.Drawer(item));
            phone.Send("Aceptar", item == 0 ? "tap btnCambiarAnio" : "");
            VariablesGlobales.Token = token;
            phone.Drawer(item);
            VariablesGlobales.Token = "vencido";
            // Selecting a row with the bad token also shows the 401.
            Assert.Contains("ALERT Error: Código : 401", phone.Send("select listDatos 0"));
            VariablesGlobales.Token = token;
            phone.Send("Aceptar", "select listDatos 0", "sign signatureFirma");
            VariablesGlobales.Token = "vencido";
            // A 401 while storing the signature is shown the same way. A retry with the real token
            // then reaches the action sheet.
            Assert.Contains("ALERT Error: Código : 401", phone.Send("tap Aceptar"));
            VariablesGlobales.Token = token;
            Assert.Contains("ACTIONS", phone.Send("Aceptar", "select listDatos 0", "sign signatureFirma", "tap Aceptar"));
        }

        [Fact]
        public void Documentos_AndSalud_RefuseAnUnregisteredApplicant()
        {
            using var phone = new Phone();
            // No Postulante is added here, so saving the documents is refused with the
            // registration-first message.
            phone.Send("tap Registrarse", "tap btnDocumentos", "type txtNrDoc 40404040", "tap btnPickPerfil", phone.Photo("a.jpg"),
                "tap btnPickDocIde", phone.Photo("b.jpg"), "tap btnPickRecibo", phone.Photo("c.jpg"));
            Assert.Contains("ALERT Error: Primero debe registrar su ficha de inscripción.", phone.Send("tap btnGuardar"));
            phone.Send("Aceptar", "Aceptar", "back", "tap btnFichaSalud", "type txtNrDoc 40404040");
            // Every required health answer is given, so the refusal below comes from the missing
            // registration and not from validation.
            foreach (var cmb in new[] { "cmbHNAlcoholFre", "cmbHNTabacoFre", "cmbHNMedicamentoFre", "cmbHNOtrosFre" }) phone.Send("pick " + cmb + " Nunca");
            foreach (var cmb in new[] { "cmbFamHipertension", "cmbFamAsmaAlergia", "cmbFamConvulsiones", "cmbFamDiabetes", "cmbFamArtritis", "cmbFamCancer" }) phone.Send("pick " + cmb + " No");
            Assert.Contains("ALERT Error: Primero debe registrar su ficha de inscripción.", phone.Send("tap btnSiguiente"));
            Assert.Empty(phone.Portal.PostulanteDocumentos);
            Assert.Empty(phone.Portal.PostulanteSalud);
        }

        [Fact]
        public void FichaDeSalud_MarksEachMissingAnswer()
        {
            using var phone = new Phone();
            // Only the alcohol answer is given, so it is the only habit left unmarked. The
            // txtFamOtros value "1" has only digits.
            phone.Send("tap Registrarse", "tap btnFichaSalud", "pick cmbHNAlcoholFre Nunca", "type txtFamOtros 1", "tap btnSiguiente");
            foreach (var mark in new[] { "ltError_txtNrDoc", "ltError_rbHNTabaco", "ltError_rbHNMedicamento", "ltError_rbHNOtros", "ltError_rbFamHipertension", "ltError_rbFamCancer" })
                Assert.Contains("Animation " + mark + ": " + Error, phone.Screen);
            Assert.DoesNotContain("ltError_rbHNAlcohol", phone.Screen);
            // The optional field is emptied after its digit is dropped and gets no mark.
            Assert.Contains("Entry txtFamOtros: \"\" ((Opcional))", phone.Screen);
            Assert.Contains("Label lbAdvertencia: Falta datos o son incorrectos", phone.Screen);
        }

        [Fact]
        public void Matricula1_MarksEachMissingField_AndWantsNineDigitsForThePhone()
        {
            using var phone = new Phone();
            // An 8-digit phone is marked because 9 digits are wanted. The digit in "Ana3" is
            // dropped, and the document type is not marked because it starts as DNI.
            phone.Send("tap Registrarse", "tap btnFichaInscripcion", "type txtTelefono 98765432", "type txtNombres Ana3", "tap btnSiguiente");
            foreach (var mark in new[] { "ltError_txtNrDoc", "ltError_txtApePaterno", "ltError_txtApeMaterno", "ltError_cmbSexo", "ltError_cmbEstadoCivil", "ltError_txtTelefono", "ltError_cmbSucursal" })
                Assert.Contains("Animation " + mark + ": " + Error, phone.Screen);
            Assert.DoesNotContain("ltError_cmbTipoDocumento", phone.Screen);
            Assert.Contains("Entry txtNombres: \"Ana\"", phone.Screen);
            Assert.Contains("(Matricula1Page) ===", phone.Screen);
        }

        [Fact]
        public void Matricula2_CascadesTheUbigeo_AndChecksViaAndZona()
        {
            using var phone = new Phone();
            JobTests.FillMatricula1(phone);
            // The province list is empty until a department is picked.
            Assert.Contains("Picker cmbDirProvincia: [] = (nada)", phone.Screen);
            Assert.Contains("Picker cmbDirProvincia: [Ica | Pisco] = (nada)", phone.Send("pick cmbDirDepartamento Ica"));
            Assert.Contains("Picker cmbDirDistrito: [Pisco | San Andrés] = (nada)", phone.Send("pick cmbDirProvincia Pisco"));
            // Changing the department to Lima refills the provinces with [Lima] and empties the
            // districts, dropping the earlier picks.
            phone.Send("pick cmbDirDistrito Pisco", "pick cmbDirDepartamento Lima");
            Assert.Contains("Picker cmbDirProvincia: [Lima] = (nada)", phone.Screen);
            Assert.Contains("Picker cmbDirDistrito: [] = (nada)", phone.Screen);
            // Picking a via or zona type without its name text marks the missing text.
            phone.Send("pick cmbDirProvincia Lima", "pick cmbDirDistrito Miraflores", "pick cmbVia Av.", "pick cmbZona Urb.", "tap btnSiguiente");
            Assert.Contains("Animation ltError_txtVia", phone.Screen);
            Assert.Contains("Animation ltError_txtZona", phone.Screen);
            // With both types set to (ninguno) both pickers are marked, so at least one of via or
            // zona is needed.
            phone.Send("pick cmbVia (ninguno)", "pick cmbZona (ninguno)", "tap btnSiguiente");
            Assert.Contains("Animation ltError_cmbVia", phone.Screen);
            Assert.Contains("Animation ltError_cmbZona", phone.Screen);
            // A zona with its name and no via passes.
            phone.Send("type txtZona Santa Rosa", "pick cmbZona Urb.", "tap btnSiguiente");
            Assert.Contains("(Matricula3Page) ===", phone.Screen);
            // The chosen district's id is stored on VariablesGlobales.gvPostulante, the applicant
            // kept across the registration pages.
            Assert.Equal(12, VariablesGlobales.gvPostulante.nIdDirUbigeo);
        }

        [Fact]
        public void Matricula3_OtherNationalityFixesIca_UnderAgeIsRefused_AndTheDateIsConfirmed()
        {
            using var phone = new Phone();
            JobTests.FillMatricula1(phone);
            JobTests.FillMatricula2(phone);
            // Nationality starts as Perú.
            Assert.Contains("Picker cmbNacionalidad: [Perú | Venezuela | Colombia] = Perú", phone.Screen);
            // Picking Venezuela sets all three birth-place pickers to Ica and disables them.
            phone.Send("pick cmbNacionalidad Venezuela");
            foreach (var cmb in new[] { "cmbNacDepartamento", "cmbNacProvincia", "cmbNacDistrito" })
                Assert.Matches("Picker " + cmb + ": \\[.*\\] = Ica \\(desactivado\\)", phone.Screen);
            // Today minus 18 years plus one day is one day short of the 18th birthday, so the date
            // is marked.
            phone.Send("date dtpFecNacimiento " + System.DateTime.Today.AddYears(-18).AddDays(1).ToString("yyyy-MM-dd"), "tap btnSiguiente");
            Assert.Contains("Animation ltError_dtpFecNacimiento", phone.Screen);
            // An adult date raises a confirmation. No stays on page 3, and Si moves on.
            Assert.Contains("ALERT ¿Usted nacio en esta fecha?", phone.Send("date dtpFecNacimiento 1990-01-31", "tap btnSiguiente"));
            phone.Send("No");
            Assert.Contains("(Matricula3Page) ===", phone.Screen);
            phone.Send("tap btnSiguiente", "Si");
            Assert.Contains("(Matricula4Page) ===", phone.Screen);
            Assert.Equal((4, "Venezuela"), (VariablesGlobales.gvPostulante.nIdNacUbigeo, VariablesGlobales.gvPostulante.cDesNacionalidad));
        }

        [Fact]
        public void Matricula4_HigherEducationAndChildrenOpenTheirFields_WithTheirRules()
        {
            using var phone = new Phone();
            JobTests.FillMatricula1(phone);
            JobTests.FillMatricula2(phone);
            JobTests.FillMatricula3(phone);
            Assert.DoesNotContain("cmbRegEducativo", phone.Screen);
            Assert.DoesNotContain("cmbPaisEmisor", phone.Screen);
            // Titulado opens the education fields, and Si for children opens the child's fields.
            // Saving them empty marks each one.
            phone.Send("pick cmbArea Producción", "pick cmbPostulanteComunicacion Afiche", "pick cmbSitEducativa Titulado", "pick cmbAfirHijosMen Si", "tap btnGuardar");
            foreach (var mark in new[] { "ltError_cmbRegEducativo", "ltError_cmbTipoInstitucion", "ltError_txtNomInstitucion", "ltError_txtNomEspecialidad", "ltError_txtAnioEgreso", "ltError_txtNrDoc", "ltError_txtNombres", "ltError_cmbSexo" })
                Assert.Contains("Animation " + mark, phone.Screen);
            // The child's issuing country and document type start as Perú and DNI.
            Assert.Contains("Picker cmbPaisEmisor: [Perú | Venezuela | Colombia] = Perú", phone.Screen);
            Assert.Contains("Picker cmbTipoDocumento: [DNI | CE | PAS] = DNI", phone.Screen);
            // A 3-digit year and a 7-digit child number are marked. The child's name loses its
            // digit.
            phone.Send("pick cmbRegEducativo Presencial", "pick cmbTipoInstitucion Pública", "type txtNomInstitucion SENATI", "type txtNomEspecialidad Mecánica",
                "type txtAnioEgreso 201", "type txtNrDoc 7777777", "type txtNombres Luis3", "type txtApePaterno Rojas", "type txtApeMaterno Paz", "pick cmbSexo Masculino", "tap btnGuardar");
            Assert.Contains("Animation ltError_txtAnioEgreso", phone.Screen);
            Assert.Contains("Animation ltError_txtNrDoc", phone.Screen);
            Assert.Contains("Entry txtNombres: \"Luis\"", phone.Screen);
            // A 4-digit year, an 8-digit number and a birth date let page 4 pass to page 6.
            phone.Send("type txtAnioEgreso 2015", "type txtNrDoc 77777777", "date dtpFecNacimiento 2015-06-01", "tap btnGuardar");
            Assert.Contains("(Matricula6Page) ===", phone.Screen);
            var p = VariablesGlobales.gvPostulante;
            Assert.Equal(("Presencial", 2015, true, "77777777", "Luis"), (p.cDesRegEducativa, p.nAnioEgreso, p.bHijosMenorEdad, p.cHijoNumTipDocumento, p.cHijoNombres));
            // Going back and choosing Primaria completa and No hides both field groups again.
            phone.Send("back", "pick cmbSitEducativa Primaria completa", "pick cmbAfirHijosMen No");
            Assert.DoesNotContain("cmbRegEducativo", phone.Screen);
            Assert.DoesNotContain("cmbPaisEmisor", phone.Screen);
        }

        [Fact]
        public void Matricula6_WantsTheSignature_AndAStaffOnlySedeRefusesOthers()
        {
            using var phone = new Phone();
            JobTests.FillMatricula1(phone, sede: "Pisco - Planta Paracas");
            JobTests.FillMatricula2(phone);
            JobTests.FillMatricula3(phone);
            // The first btnGuardar leaves page 4, and the second, on page 6 without a signature,
            // shows the warning.
            phone.Send("pick cmbArea Campo", "pick cmbPostulanteComunicacion Radio", "pick cmbSitEducativa Secundaria completa", "pick cmbAfirHijosMen No", "tap btnGuardar", "tap btnGuardar");
            Assert.Contains("Label lbAdvertencia: Debe firmar", phone.Screen);
            // This sede refuses an applicant who is not staff, and nothing is stored.
            Assert.Contains("ALERT Error: Actualmente en la 'Sede' elegida solo se permite personal Activo o de Descanso", phone.Send("sign signatureFirma", "tap btnGuardar"));
            Assert.Empty(phone.Portal.Postulantes);
            // Giving the applicant the seeded employee's number, the one Employee logs in with,
            // lets the same save pass.
            VariablesGlobales.gvPostulante.cNumTipDocumento = "45678912";
            phone.Send("Aceptar", "tap btnGuardar");
            Assert.Contains("(MatriculaFile) ===", phone.Screen);
            Assert.Single(phone.Portal.Postulantes);
        }

        [Fact]
        public void Suggestion_MarksEachMissingPart()
        {
            using var phone = new Phone();
            phone.Employee();
            phone.Drawer(6);
            phone.Send("tap btnGuardar");
            // An empty suggestion marks the type, the description and the signature.
            foreach (var mark in new[] { "ltError_cmbSugerenciaTipo", "ltError_txtDescripcion", "ltError_firma" })
                Assert.Contains("Animation " + mark, phone.Screen);
            Assert.Contains("Label lbAdvertencia: Falta datos o son incorrectos", phone.Screen);
            // Picking a type and signing leaves only the description marked, and nothing is
            // stored.
            phone.Send("pick cmbSugerenciaTipo Sugerencia", "sign signatureFirma", "tap btnGuardar");
            Assert.Contains("Animation ltError_txtDescripcion", phone.Screen);
            Assert.DoesNotContain("ltError_firma", phone.Screen);
            Assert.Empty(phone.Portal.Sugerencias);
        }

        [Fact]
        public async Task APIServices_ThrowsAPIExceptionOnAFailedCall()
        {
            using var phone = new Phone();
            // APIServices is called directly here, without the screen.
            var api = new APIServices();
            // With the arguments "bearer" and "ninguno" the portal answers 401, which surfaces as
            // APIException with StatusCode 401.
            var denied = await Assert.ThrowsAsync<APIException>(() => api.GetListAsync<List<Boleta>>(Phone.Url, "/api", "/Planilla/Boleta", "bearer", "ninguno"));
            Assert.Equal(401, denied.StatusCode);
            // Nothing answers on port 1, so the failed connection is reported as StatusCode -1.
            var down = await Assert.ThrowsAsync<APIException>(() => api.PostAsync<int>("http://127.0.0.1:1", "/api", "/Postulante", new Postulante()));
            Assert.Equal(-1, down.StatusCode);
            // With the same arguments, DownloadImageAsync returns null instead of throwing.
            Assert.Null(await api.DownloadImageAsync(Phone.Url, "/api", "/Contenedor/iqfapp-usuario/Comunicados/COMUNICADO_1_1.pdf?Clave1=x", "bearer", "ninguno"));
        }
    }
}
