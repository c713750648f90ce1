/*
 * Drives the app through a Phone, one fact per user job, by sending typed commands such as "tap",
 * "type", "pick", "select", "sign" and "date", then matching the text the screen prints. Each test
 * builds its own Phone, which gives it a new portal server, HOME folder and app, and disposes it
 * through using. Assertions read phone.Screen, which holds the last printed screen. They also read
 * the text a Send returns, which additionally carries alerts, toasts, prompts and PUSH lines, and
 * the records the portal stored through phone.Portal. The three FillMatricula helpers chain the
 * registration pages and are reused by RuleTests.
 */
using System.IO;
using System.Linq;
using SELDERIA.Common.Entities;
using SELDERIA.Helpers;
using Xunit;

namespace SELDERIA.Tests
{
    // One test for each job of shared/JOBS.md, driven on the text screen as a person taps it.
    public class JobTests
    {
        [Fact]
        public void J01_Start_ShowsVersionAndLastUser()
        {
            // lastUser is written to preferences before the app starts, so the login page comes up
            // with that user already in txtUsuario.
            using var phone = new Phone(lastUser: "45678912");
            Assert.Contains("Label lbVersion: v" + Xamarin.Essentials.AppInfo.VersionString, phone.Screen);
            Assert.Contains("Entry txtUsuario: \"45678912\"", phone.Screen);
            Assert.Contains("Button btnIngresar: Ingresar", phone.Screen);
            // With no ALERT on the first screen, the start went straight to login without the
            // update or no-connection alerts that RuleTests provokes.
            Assert.DoesNotContain("ALERT", phone.Screen);
        }

        [Fact]
        public void J02_Login_OpensTheDrawerPagesWithTheUser()
        {
            using var phone = new Phone();
            // The returned text joins every screen printed during the three login steps, which is
            // where the one-time PUSH subscription line shows up.
            var shown = phone.Employee();
            Assert.Contains("PUSH suscrito al tema: empleados", shown);
            Assert.Contains("(HomePage)", phone.Screen);
            // After login the user code is kept under key_usuario, the key J01 seeds, and exactly
            // one access log row names that user as its creator.
            Assert.Equal("45678912", Xamarin.Essentials.Preferences.Get("key_usuario", ""));
            Assert.Equal("45678912", Assert.Single(phone.Portal.LogAcceso).cUsuarioCreacion);
            // "menu" opens the drawer, whose header shows the initials, the full name and the DNI
            // of the logged user.
            phone.Send("menu");
            Assert.Contains("Label lblLetrasNom: JP", phone.Screen);
            Assert.Contains("Label lblNombres: JUAN CARLOS PEREZ QUISPE", phone.Screen);
            Assert.Contains("Label lblDNI: 45678912", phone.Screen);
        }

        [Fact]
        public void J03_FirstLogin_ChangesThePassword()
        {
            using var phone = new Phone();
            // A user whose password equals their code is prompted for a new one instead of
            // entering.
            Assert.Contains("PROMPT Actualizar contraseña", phone.Login("71234567", "71234567"));
            // The prompt's answer is the next line sent. A valid password ends with a toast, the
            // obreros subscription and the home page.
            var shown = phone.Send("Obrero2025");
            Assert.Contains("TOAST Se actualizó su contraseña con éxito.", shown);
            Assert.Contains("PUSH suscrito al tema: obreros", shown);
            Assert.Contains("(HomePage)", phone.Screen);
            // Only the finished login writes an access log, not the prompt before it.
            Assert.Single(phone.Portal.LogAcceso);
            var user = phone.Portal.Usuarios.Single(u => u.cCodUsuario == "71234567");
            Assert.Equal("Obrero2025", user.cContrasena);
            // The new password is stored and bCambContrasena is cleared, so the next login skips
            // the prompt.
            Assert.False(user.bCambContrasena);
        }

        [Fact]
        public void J04_SeePassword_SwitchesStarsAndText()
        {
            using var phone = new Phone();
            // The password entry prints stars while hidden. Each check of ckbVerContrasenia flips
            // it, so two checks return it to stars.
            phone.Send("type txtContrasena secreta1");
            Assert.Contains("Entry txtContrasena: ********", phone.Screen);
            phone.Send("check ckbVerContrasenia");
            Assert.Contains("Entry txtContrasena: \"secreta1\"", phone.Screen);
            phone.Send("check ckbVerContrasenia");
            Assert.Contains("Entry txtContrasena: ********", phone.Screen);
        }

        [Fact]
        public void J05_ForgotPassword_ShowsTheAlert()
        {
            using var phone = new Phone();
            // The link is tapped by its visible text. It only raises an alert and does not leave
            // the login page.
            Assert.Contains("ALERT : Debe acercarse al área de Gestión del Talento. [Aceptar]", phone.Send("tap ¿Olvidate tu contraseña?"));
        }

        [Fact]
        public void J06_DrawerItemsOpenTheirPages_AndSalirLogsOut()
        {
            using var phone = new Phone();
            phone.Employee();
            // Drawer indexes 0 to 7 open these pages in this order. Index 8 is Salir, which asks
            // for confirmation before doing anything.
            var pages = new[] { "BoletaPage", "PapeletaPage", "ComunicadoPage", "PoliticaPage", "ReglamentoPage", "ManualPage", "BuzonSugerenciaPage", "VideoPage" };
            for (int i = 0; i < pages.Length; i++)
            {
                phone.Drawer(i);
                Assert.Contains("(" + pages[i] + ") ===", phone.Screen);
            }
            Assert.Contains("ALERT Salir: ¿Esta seguro que desea cerrar sesión? [Si|No]", phone.Drawer(8));
            // No only closes the alert. After one "back" the last opened page, VideoPage, is on
            // screen, so nothing was logged out.
            phone.Send("No", "back");
            Assert.Contains("(VideoPage) ===", phone.Screen);
            phone.Drawer(8);
            phone.Send("Si");
            Assert.Contains("(LoginPage) ===", phone.Screen);
            // Si returns to login and resets the session: Token becomes "" and IdUsuario 0.
            Assert.Equal("", VariablesGlobales.Token);
            Assert.Equal(0, VariablesGlobales.IdUsuario);
        }

        [Fact]
        public void J07_Home_ShowsTheUserAndOpensTheMenu()
        {
            using var phone = new Phone();
            phone.Employee();
            // The home header shows the user, company and payroll labels, and btnMenu opens
            // MenuPage as a page.
            Assert.Contains("Label lbNomUsuario: JUAN CARLOS PEREZ QUISPE", phone.Screen);
            Assert.Contains("Label lbDesEmpresa: SELDERIA del Perú S.A.", phone.Screen);
            Assert.Contains("Label lbDesPlanilla: Planilla: EMPLEADOS", phone.Screen);
            phone.Send("tap btnMenu");
            Assert.Contains("(MenuPage) ===", phone.Screen);
        }

        [Fact]
        public void J08_Boletas_SignThenOpenAndDownload()
        {
            using var phone = new Phone();
            phone.Employee();
            phone.Drawer(0);
            // Boletas open on 2023. Each row prints as "index: period | start date | end date".
            Assert.Contains("=== Boletas 2023 (BoletaPage) ===", phone.Screen);
            Assert.Contains("0: 2023 - Marzo | 01/03/2023 | 31/03/2023", phone.Screen);
            phone.Send("select listDatos 0");
            // An unsigned row opens a signature popup with an empty pad rather than the action
            // sheet.
            Assert.Contains("SignaturePad signatureFirma: 0 trazos", phone.Screen);
            phone.Send("tap Aceptar");
            // Accepting with zero strokes keeps the popup open and shows the Debe Firmar warning.
            Assert.Contains("Label lbAdvertencia: Debe Firmar", phone.Screen);
            // One "sign" adds a stroke. Aceptar then stores the signature and offers Abrir or
            // Descargar.
            Assert.Contains("ACTIONS ¿Que acción desea realizar con el documento?: Abrir | Descargar [Cancelar]", phone.Send("sign signatureFirma", "tap Aceptar"));
            Assert.False(string.IsNullOrEmpty(phone.Portal.Boletas[1][0].cFirma));
            // The file is named BOL_<user>_<yyyyMM>.pdf, so March 2023 for user 45678912 gives
            // BOL_45678912_202303.pdf.
            Assert.Matches("OPEN .*BOL_45678912_202303.pdf", phone.Send("Abrir"));

            // Once signed, the same row skips the popup and goes straight to the action sheet, so
            // nothing before ACTIONS names signatureFirma.
            var again = phone.Send("select listDatos 0", "Descargar");
            Assert.DoesNotContain("signatureFirma", again.Split("ACTIONS")[0]);
            Assert.Contains("Se guardó con éxito en su almacenamiento con el nombre: BOL_45678912_202303.pdf", again);
            // Descargar leaves the file under HOME/Download, and HOME is this Phone's temporary
            // folder.
            Assert.True(File.Exists(Path.Combine(phone.Home, "Download", "BOL_45678912_202303.pdf")));
            phone.Send("Aceptar");
            // Abrir logs nTipoAccion 1 and Descargar logs 2, in that order.
            Assert.Equal(new[] { 1, 2 }, phone.Portal.LogFormulario.Select(l => l.nTipoAccion));
        }

        [Fact]
        public void J09_Papeletas_SignThenOpen()
        {
            using var phone = new Phone();
            phone.Employee();
            phone.Drawer(1);
            // Papeletas list newest first, so row 1 is Enero.
            Assert.Contains("0: 2023 - Febrero", phone.Screen);
            Assert.Contains("1: 2023 - Enero", phone.Screen);
            Assert.Contains("ACTIONS", phone.Send("select listDatos 1", "sign signatureFirma", "tap Aceptar"));
            Assert.Matches("OPEN .*PAP_45678912_202301.pdf", phone.Send("Abrir"));
            // Selecting row 1 signs the portal record at index 1 of the same list, not row 0.
            Assert.False(string.IsNullOrEmpty(phone.Portal.Papeletas[1][1].cFirma));
            // A single log entry is expected for Abrir, carrying the papeleta nIdSysTabla the test
            // expects.
            Assert.Equal(6, Assert.Single(phone.Portal.LogFormulario).nIdSysTabla);
        }

        /// <summary>
        /// Each row gives the drawer index, page title, first list entry, served file name and
        /// expected nIdSysTabla. These documents need no signature, so selecting a row goes
        /// straight to the action sheet.
        /// </summary>
        [Theory]
        [InlineData(2, "Comunicados", "Aniversario de la empresa", "COMUNICADO_1_1.pdf", 3)]
        [InlineData(3, "Políticas", "Política de seguridad y salud", "POLITICA_1_4.pdf", 4)]
        [InlineData(4, "Reglamentos", "Reglamento interno de trabajo", "REGLAMENTO_1_6.pdf", 2)]
        [InlineData(5, "Manuales", "Manual de inducción", "MANUAL_1_8.pdf", 5)]
        public void J10_13_Documents_OpenAndDownload(int item, string title, string first, string file, int tabla)
        {
            using var phone = new Phone();
            phone.Employee();
            phone.Drawer(item);
            Assert.Contains("=== " + title, phone.Screen);
            Assert.Contains("0: " + first, phone.Screen);
            Assert.Contains("ACTIONS", phone.Send("select listDatos 0"));
            // Abrir opens the file from HOME/Documents, while Descargar must leave a copy in
            // HOME/Download.
            Assert.Contains("OPEN " + Path.Combine(phone.Home, "Documents", file), phone.Send("Abrir"));
            Assert.Contains("Se guardó con éxito", phone.Send("select listDatos 0", "Descargar"));
            Assert.True(File.Exists(Path.Combine(phone.Home, "Download", file)));
            phone.Send("Aceptar");
            // Both log entries carry that document kind's table id, with action 1 for Abrir
            // followed by 2 for Descargar.
            Assert.All(phone.Portal.LogFormulario, l => Assert.Equal(tabla, l.nIdSysTabla));
            Assert.Equal(new[] { 1, 2 }, phone.Portal.LogFormulario.Select(l => l.nTipoAccion));
        }

        [Fact]
        public void J14_Suggestion_IsStoredAndTheFormCleared()
        {
            using var phone = new Phone();
            phone.Employee();
            phone.Drawer(6);
            // A picker prints its options and "(nada)" while nothing is picked.
            Assert.Contains("Picker cmbSugerenciaTipo: [Sugerencia | Reclamo | Felicitación] = (nada)", phone.Screen);
            // Type, description and one signature stroke are everything the form needs before
            // btnGuardar sends it.
            var sent = phone.Send("pick cmbSugerenciaTipo Reclamo", "type txtDescripcion Falta agua en el comedor", "sign signatureFirma", "tap btnGuardar");
            Assert.Contains("ALERT Enviado: Se envió con éxito. [Aceptar]", sent);
            phone.Send("Aceptar");
            var stored = Assert.Single(phone.Portal.Sugerencias);
            // Reclamo is stored as type 2.
            Assert.Equal(2, stored.nIdTipoSugerencia);
            Assert.Equal("Falta agua en el comedor", stored.cDescripcion);
            // After the success alert the form is reset: empty description, zero strokes and no
            // type picked.
            Assert.Contains("Editor txtDescripcion: \"\"", phone.Screen);
            Assert.Contains("SignaturePad signatureFirma: 0 trazos", phone.Screen);
            Assert.Contains("= (nada)", phone.Screen);
        }

        [Fact]
        public void J15_Videos_ShowsTheCompanyVideos()
        {
            using var phone = new Phone();
            phone.Employee();
            phone.Drawer(7);
            Assert.Contains("=== Videos (VideoPage) ===", phone.Screen);
            // The video page is a WebView on Constantes.UrlVideos. Once it has loaded, no
            // animation using load.json is printed.
            Assert.Contains("WebView Webview: " + Constantes.UrlVideos, phone.Screen);
            Assert.DoesNotContain("load.json", phone.Screen);
        }

        [Fact]
        public void J16_DocumentsOnIos_OpenInTheWebViewPage()
        {
            // XF_PLATFORM "iOS" makes selecting a document open WebViewPage, titled with the
            // document, instead of the action sheet.
            using var phone = new Phone(platform: "iOS");
            phone.Employee();
            phone.Drawer(2);
            phone.Send("select listDatos 0");
            Assert.Contains("=== Aniversario de la empresa (WebViewPage) ===", phone.Screen);
            Assert.Contains("WebView Webview: " + Path.Combine(phone.Home, "Documents", "COMUNICADO_1_1.pdf"), phone.Screen);
            // On that page btnDescargar opens the local file, and only one Abrir entry (type 1) is
            // logged.
            Assert.Contains("OPEN " + Path.Combine(phone.Home, "Documents", "COMUNICADO_1_1.pdf"), phone.Send("tap btnDescargar"));
            Assert.Equal(1, Assert.Single(phone.Portal.LogFormulario).nTipoAccion);
        }

        [Fact]
        public void J17_Registrarse_OpensItsThreeForms()
        {
            using var phone = new Phone();
            // Registrarse is reached from login without signing in. Each button opens its form,
            // and "back" returns to MenuRegistroPage for the next one.
            phone.Send("tap Registrarse");
            Assert.Contains("=== Registrarse (MenuRegistroPage) ===", phone.Screen);
            foreach (var (button, page) in new[] { ("btnFichaInscripcion", "Matricula1Page"), ("btnFichaSalud", "FichaSalud1Page"), ("btnDocumentos", "MatriculaFile") })
            {
                phone.Send("tap " + button);
                Assert.Contains("(" + page + ") ===", phone.Screen);
                phone.Send("back");
            }
        }

        /// <summary>
        /// Fills every field Matricula1 requires and moves on. The dni and sede defaults can be
        /// replaced; RuleTests passes a different sede to hit the staff-only rule.
        /// </summary>
        internal static void FillMatricula1(Phone phone, string dni = "40404040", string sede = "Ica - Planta Santa Dominguita") =>
            phone.Send("tap Registrarse", "tap btnFichaInscripcion", "type txtNrDoc " + dni, "type txtApePaterno Rojas", "type txtApeMaterno Quispe",
                "type txtNombres Ana Lucia", "pick cmbSexo Femenino", "pick cmbEstadoCivil Soltero(a)", "type txtTelefono 987654321",
                "pick cmbSucursal " + sede, "tap btnSiguiente");

        /// <summary>
        /// Pickers must go department, province, district in order, because each list is filled
        /// from the previous pick. A via with its name and no zona is enough to pass.
        /// </summary>
        internal static void FillMatricula2(Phone phone) =>
            phone.Send("pick cmbDirDepartamento Ica", "pick cmbDirProvincia Ica", "pick cmbDirDistrito Parcona", "pick cmbVia Av.",
                "type txtVia Los Incas 123", "pick cmbZona (ninguno)", "tap btnSiguiente");

        /// <summary>
        /// The final "Si" answers the alert that asks to confirm the birth date.
        /// </summary>
        internal static void FillMatricula3(Phone phone) =>
            phone.Send("pick cmbNacDepartamento Ica", "pick cmbNacProvincia Pisco", "pick cmbNacDistrito San Andrés", "date dtpFecNacimiento 1995-05-20", "tap btnSiguiente", "Si");

        [Fact]
        public void J18_FichaDeInscripcion_IsStoredThenTheDocumentsPage()
        {
            using var phone = new Phone();
            FillMatricula1(phone);
            Assert.Contains("(Matricula2Page) ===", phone.Screen);
            FillMatricula2(phone);
            Assert.Contains("(Matricula3Page) ===", phone.Screen);
            FillMatricula3(phone);
            Assert.Contains("(Matricula4Page) ===", phone.Screen);
            // Saving page 4 with no higher education and no children jumps to Matricula6Page.
            phone.Send("pick cmbArea Campo", "pick cmbPostulanteComunicacion Radio", "pick cmbSitEducativa Secundaria completa", "pick cmbAfirHijosMen No", "tap btnGuardar");
            Assert.Contains("(Matricula6Page) ===", phone.Screen);
            // A signature stroke is required on Matricula6. Saving stores the applicant and opens
            // the documents page.
            phone.Send("sign signatureFirma", "tap btnGuardar");
            Assert.Contains("=== Documentos (MatriculaFile) ===", phone.Screen);
            var p = Assert.Single(phone.Portal.Postulantes);
            // The default document type DNI and issuing country Perú are stored without being
            // picked.
            Assert.Equal(("40404040", "DNI", "Perú", "Ana Lucia", "Ica - Planta Santa Dominguita"), (p.cNumTipDocumento, p.cDesTipDoc, p.cDesPaisEmiDoc, p.cNombres, p.cDesSucursal));
            // Each picked place and via is stored both as the portal's id and as its text.
            Assert.Equal((6, "Av.", "Los Incas 123", 8, "Perú"), (p.nIdDirUbigeo, p.cDirDesVia, p.cDirNomVia, p.nIdNacUbigeo, p.cDesNacionalidad));
            Assert.Equal((2, 2, "Secundaria completa", false), (p.nidArea, p.nIdComunicacion, p.cDesSitEducativa, p.bHijosMenorEdad));
            Assert.Equal(new System.DateTime(1995, 5, 20), p.dFechaNacimiento);
            Assert.False(string.IsNullOrEmpty(p.cFirma));
        }

        [Fact]
        public void J19_Documentos_AreUploadedAndStored()
        {
            using var phone = new Phone();
            // The documents page refuses an applicant without a registration, so a bare Postulante
            // with the number is put straight into the store.
            phone.Portal.Postulantes.Add(new Postulante { cNumTipDocumento = "40404040" });
            phone.Send("tap Registrarse", "tap btnDocumentos", "type txtNrDoc 40404040");
            // Each pick button prints a PHOTO? prompt. The next line sent is taken as the chosen
            // file's path.
            Assert.Contains("PHOTO?", phone.Send("tap btnPickPerfil"));
            phone.Send(phone.Photo("perfil.jpg"));
            Assert.Contains("Label lbFrontal: Cargado", phone.Screen);
            // btnCaptureDocIde answers the same prompt as the pick buttons. Saving uploads all
            // four photos.
            phone.Send("tap btnCaptureDocIde", phone.Photo("dni.png"), "tap btnPickRecibo", phone.Photo("recibo.jpg"), "tap btnPickCVacunacion", phone.Photo("carnet.jpg"), "tap btnGuardar");
            Assert.Contains("(MatriculaFileEndPage) ===", phone.Screen);
            var d = Assert.Single(phone.Portal.PostulanteDocumentos);
            // Each upload is stored under its own folder and named by the document number, keeping
            // the photo's extension, as the .png for dni shows.
            Assert.EndsWith("/api/ContenedorP/iqfapp-postulante-imagen/Perfil/40404040.jpg", d.cRutaPerfil);
            Assert.EndsWith("/Documento/40404040.png", d.cRutaDocumento);
            Assert.EndsWith("/CarnetVacunacion/40404040.jpg", d.cRutaCarnetVacunacion);
            // The receipt lands in HOME/uploads, the folder the Phone passed to the portal as
            // --Uploads.
            Assert.True(File.Exists(Path.Combine(phone.Home, "uploads", "Recibo", "40404040.jpg")));
            // The applicant log names its creator as "FD:" followed by the document number.
            Assert.Equal("FD:40404040", Assert.Single(phone.Portal.LogPostulante).cUsuarioCreacion);
            phone.Send("tap btnFinalizar");
            Assert.Contains("(LoginPage) ===", phone.Screen);
        }

        [Fact]
        public void J20_FichaDeSalud_IsStored()
        {
            using var phone = new Phone();
            phone.Portal.Postulantes.Add(new Postulante { cNumTipDocumento = "40404040" });
            // The frequency pickers and yes/no pickers are all answered. txtFamOtros gets text
            // with a trailing digit.
            phone.Send("tap Registrarse", "tap btnFichaSalud", "type txtNrDoc 40404040", "pick cmbHNAlcoholFre Nunca", "pick cmbHNTabacoFre Ocasionalmente",
                "pick cmbHNMedicamentoFre Nunca", "pick cmbHNOtrosFre Frecuentemente", "pick cmbFamHipertension No", "pick cmbFamAsmaAlergia No",
                "pick cmbFamConvulsiones No", "pick cmbFamDiabetes Si", "pick cmbFamArtritis No", "pick cmbFamCancer No", "type txtFamOtros Asma2");
            Assert.Contains("ALERT Enviado: Se envió con éxito. [Aceptar]", phone.Send("tap btnSiguiente"));
            phone.Send("Aceptar");
            Assert.Contains("(MenuRegistroPage) ===", phone.Screen);
            var s = Assert.Single(phone.Portal.PostulanteSalud);
            // Nunca stores "not used" with frequency 1, Ocasionalmente stores used with 2 and
            // Frecuentemente stores used with 3.
            Assert.Equal((false, 1, true, 2, true, 3), (s.bHNAlcohol, s.nHNAlcoholFre, s.bHNTabaco, s.nHNTabacoFre, s.bHNOtros, s.nHNOtrosFre));
            // No becomes 0 and Si becomes 1. The entry drops digits, so "Asma2" is kept as "Asma".
            Assert.Equal((0, 1, "Asma", "40404040"), (s.nFamHipertensionArterial, s.nFamDiabetes, s.cFamOtrosAnt, s.cNumTipDocumento));
        }
    }
}
