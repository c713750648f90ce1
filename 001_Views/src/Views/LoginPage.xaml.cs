/*
 * Drives the sign-in screen. On appearing it restores the last user code and asks the server for a
 * value; at 13 or above it hides the form and repeatedly sends the user to the store listing. On
 * tapping sign-in it validates the inputs, posts the credentials, then fetches the user's record
 * with the returned token. If that record demands a password change, the user is looped through a
 * prompt until a new password passes local rules and is saved. Either path then posts an access
 * log, copies the token and user data into VariablesGlobales, subscribes the device to push topics
 * by payroll group, and swaps the main page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;
using SELDERIA.Resources;
using System.Linq;
using SELDERIA.Services;
using SELDERIA.Common.Entities;
using SELDERIA.Common.Services;
using SELDERIA.Helpers;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        string _Titulo = Resource.Titulo;
        /// <summary>
        /// One client instance serves both the startup check and every sign-in request this page
        /// makes.
        /// </summary>
        readonly APIServices _client = new APIServices();
        public LoginPage()
        {
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            try
            {
                // Pre-fills the user code saved after the last successful login; when nothing was
                // stored the entry starts empty.
                txtUsuario.Text = Preferences.Get("key_usuario", "");
                lbVersion.Text = "v" + AppInfo.VersionString;

                // Any exception here, network or parsing alike, lands in the catch below and shows
                // the no-internet alert while leaving the form visible.
                var versionMinima = await _client.GetListAsync<int>(Constantes.UrlBase, Constantes.ServicePrefix, "/Sys");
                // The threshold is a fixed constant in this page: a server value of 13 blocks the
                // form, while 12 lets sign-in proceed normally.
                if (versionMinima >= 13)
                {
                    // Hiding the main layout stops the user from signing in once an update is
                    // demanded; nothing on this page shows it again.
                    slPrincipal.IsVisible = false;

                    // Each alert is awaited before the store listing opens, so the user must
                    // dismiss it first; the alert and open pair repeats four times.
                    await DisplayAlert(Resource.Actualizar, Resource.ActualizarAPP, Resource.Aceptar);
                    Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.companyname.SELDERIA"));
                    await DisplayAlert(Resource.Actualizar, Resource.ActualizarAPP, Resource.Aceptar);
                    Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.companyname.SELDERIA"));
                    await DisplayAlert(Resource.Actualizar, Resource.ActualizarAPP, Resource.Aceptar);
                    Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.companyname.SELDERIA"));
                    await DisplayAlert(Resource.Actualizar, Resource.ActualizarAPP, Resource.Aceptar);
                    Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.companyname.SELDERIA"));
                }
            }
            catch
            {
                await DisplayAlert(Resource.SinInternet, Resource.SinInternetMensaje, Resource.Aceptar);
            }

        }

        async void BtnIngresar_Clicked(object sender, EventArgs e)
        {
            // Disabling the button first prevents a second tap from starting an overlapping login
            // while requests are pending; the finally block restores it on every exit path,
            // including the early returns.
            btnIngresar.IsEnabled = false;
            ltLoadIngresar.IsVisible = true;

            try
            {
                try
                {
                    // Checks run in order and stop at the first failure: user code present,
                    // password present, then user code made only of digits.
                    if (string.IsNullOrWhiteSpace(txtUsuario.Text.Trim()))
                    {
                        await DisplayAlert(Resource.Error, Resource.ErrorUsuario, Resource.Aceptar);
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(txtContrasena.Text))
                    {
                        await DisplayAlert(Resource.Error, Resource.ErrorContrasenia, Resource.Aceptar);
                        return;
                    }

                    // A non-numeric user code gets the same message as wrong credentials without
                    // any server call; for example '12A4' stops here.
                    if (!txtUsuario.Text.Trim().All(char.IsDigit))
                    {
                        await DisplayAlert(Resource.Error, Resource.ErrorUsuarioContrasenia, Resource.Aceptar);
                        return;
                    }

                    // The password is trimmed before sending, so leading or trailing spaces never
                    // reach the server; the company id is fixed at 1.
                    SysUsuario Usuario = new SysUsuario
                    {
                        cCodUsuario = txtUsuario.Text.Trim(),
                        cContrasena = txtContrasena.Text.Trim(),
                        cCodPrograma = Constantes.CodPrograma,
                        nIdEmpresa = 1
                    };

                    var response = await _client.PostLoginAsync(Constantes.UrlBase,
                        Constantes.ServicePrefix, "/SysUsuario/Login", Usuario);
                    // Codigo carries the result: a positive value is the user id used in later
                    // requests, -2 means a locked account, and any other value is treated as bad
                    // credentials.
                    if (response.Codigo > 0)
                    {
                        // Saved only after a successful login, so the next OnAppearing pre-fills a
                        // code the server accepted.
                        Preferences.Set("key_usuario", txtUsuario.Text.Trim());

                        // The token from the login response authorizes this request and every
                        // later request in this handler.
                        SysUsuario usuarioDatos = await _client.GetListAsync<SysUsuario>(Constantes.UrlBase,
                            Constantes.ServicePrefix, "/SysUsuario/" + response.Codigo, Constantes.TokenType, response.Token);

                        // A false flag takes the direct path; any other value forces the
                        // password-change loop in the else branch before the session is set up.
                        if (usuarioDatos.bCambContrasena == false)
                        {
                            // May be null when no platform implementation is registered; the push
                            // subscription below checks for that.
                            var DispositivoInfo = DependencyService.Get<IDeviceService>();

                            // Storage write permission is requested only on Android, and the
                            // outcome is not checked, so a denial does not stop the login.
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                var permissionStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                                if (permissionStatus != PermissionStatus.Granted)
                                {
                                    await Permissions.RequestAsync<Permissions.StorageWrite>();
                                }
                            }

                            string version = AppInfo.VersionString;
                            string build = AppInfo.BuildString;
                            string manufacturer = DeviceInfo.Manufacturer;
                            string device = DeviceInfo.Model;
                            DevicePlatform platform = DeviceInfo.Platform;
                            string versionOS = DeviceInfo.VersionString;
                            DeviceIdiom idiom = DeviceInfo.Idiom;
                            DeviceType deviceType = DeviceInfo.DeviceType;

                            // Device and app details are joined into display strings; for example
                            // build 5 with version 1.2 gives '5 (1.2)', and a manufacturer and
                            // model are joined by one space.
                            SysLogAcceso Log = new SysLogAcceso
                            {
                                nIdUsuario = response.Codigo,
                                cCodApp = Constantes.CodPrograma,
                                cCodAcceso = "1",
                                cDispositivo = manufacturer + " " + device,
                                cVersionSistema = platform + " " + versionOS,
                                cVersionAPP = build + " (" + version + ")",
                                cDispositivoTipo = idiom + " " + deviceType,
                                cTokenFirebase = Preferences.Get("TokenFirebase", ""),
                                nIdRelacion = 0,
                                nIdEmpresa = 1,
                                bCierreTiempo = false,
                                cUsuarioCreacion = Usuario.cCodUsuario
                            };

                            // The returned id identifies this session's log row and is kept as
                            // IdSysLog; zero or less is treated as failure and no session is set
                            // up.
                            int idLogSistema = await _client.PostAsync<int>(Constantes.UrlBase,
                                Constantes.ServicePrefix, "/SysUsuario/SysLogAcceso", Log, Constantes.TokenType, response.Token);
                            if (idLogSistema > 0)
                            {
                                // Session values are written only after the log row exists, so
                                // VariablesGlobales never holds this token without the matching
                                // log id from this handler.
                                VariablesGlobales.Token = response.Token;
                                VariablesGlobales.TokenBlob = response.TokenBlob;
                                VariablesGlobales.IdSysLog = idLogSistema;
                                VariablesGlobales.IdUsuario = response.Codigo;
                                VariablesGlobales.CodUsuario = Usuario.cCodUsuario;
                                VariablesGlobales.NomUsuario = usuarioDatos.cNomCompleto;
                                VariablesGlobales.NomLetrasUsuario = usuarioDatos.cNomLetras;
                                VariablesGlobales.nIdTrabajador = usuarioDatos.nIdTrabajador;
                                VariablesGlobales.nIdTrabPlanilla = usuarioDatos.nIdTrabPlanilla;
                                VariablesGlobales.nIdPlanilla = usuarioDatos.nIdPlanilla;
                                VariablesGlobales.cDesPlanilla = usuarioDatos.cDesPlanilla;

                                // Company name and id are fixed values here, matching the
                                // nIdEmpresa of 1 sent in the requests.
                                VariablesGlobales.DesEmpresa = "SELDERIA del Perú S.A.";
                                VariablesGlobales.IdEmpresa = 1;

                                if (DispositivoInfo != null)
                                {
                                    DispositivoInfo.FirebaseSubscribirTema();
                                    // Payroll ids 1 to 3 subscribe to the employee topic, and 4 or
                                    // 6 to 8 to the worker topic; 5 or any other id gets only the
                                    // general topic.
                                    switch (VariablesGlobales.nIdPlanilla)
                                    {
                                        case 1:
                                        case 2:
                                        case 3:
                                            DispositivoInfo.FirebaseSuscribirEmpleados();
                                            break;
                                        case 4:
                                        case 6:
                                        case 7:
                                        case 8:
                                            DispositivoInfo.FirebaseSuscribirObreros();
                                            break;
                                    }
                                }

                                // Replacing MainPage rather than pushing drops this page from
                                // navigation, so going back cannot return to the login form.
                                Application.Current.MainPage = new MasterPage();
                            }
                            else
                            {
                                await DisplayAlert(Resource.Error, Resource.ErrorMensaje, Resource.Aceptar);
                            }

                            // Returning here skips the password-change branch, and the finally
                            // block still re-enables the button.
                            return;
                        }
                        else
                        {
                            // Looked up once and reused for the confirmation toast, the device
                            // identifier and number lookups, and the push subscriptions.
                            var DispositivoInfo = DependencyService.Get<IDeviceService>();

                            bool contrasenaSegura = false;
                            string NewContrasena = "";
                            // Loops until a candidate passes every rule; cancelling the prompt
                            // returns from the handler, with no password saved and no session
                            // created.
                            while (contrasenaSegura == false)
                            {
                                // The prompt caps input at 20 characters and starts empty; a null
                                // result means the user pressed cancel.
                                NewContrasena = await DisplayPromptAsync(
                                    Resource.ContraseniaActualizar, Resource.ContraseniaNueva,
                                    Resource.Aceptar, Resource.Cancelar, null, 20, null, "");
                                if (NewContrasena == null)
                                {
                                    return;
                                }

                                // Trimming before the checks means surrounding spaces neither
                                // count toward the minimum length nor get saved.
                                NewContrasena = NewContrasena.Trim();

                                // Rejects passwords shorter than 8, equal to the current password
                                // or the user code, containing the user code, lacking a digit or a
                                // letter, or holding '&'; for user 4512, 'clave4512x' fails for
                                // containing the code while 'Clave2024' passes.
                                if (
                                       NewContrasena.Length < 8 ||
                                       NewContrasena == txtContrasena.Text.Trim() ||
                                       NewContrasena == txtUsuario.Text.Trim() ||
                                       NewContrasena.Contains(txtUsuario.Text.Trim()) ||
                                       !(NewContrasena.Any(char.IsDigit)) ||
                                       !(NewContrasena.Any(char.IsLetter)) ||
                                       NewContrasena.Any(s => s == '&'))
                                {
                                    // The message lists four rule texts, each prefixed by an
                                    // asterisk and separated by newlines; after dismissal the loop
                                    // prompts again.
                                    await DisplayAlert(Resource.Error + " - " + Resource.Contrasenia,
                                       "*" + Resource.ErrorNewContrasenia1 + "\n" + "*" + Resource.ErrorNewContrasenia2 + "\n" + "*" + Resource.ErrorNewContrasenia3 + "\n" + "*" + Resource.ErrorNewContrasenia4, Resource.Aceptar);
                                }
                                else
                                {
                                    contrasenaSegura = true;
                                }
                            }

                            //Actualizar Contraseña
                            SysUsuario UsuarioContrasena = new SysUsuario
                            {
                                nId = response.Codigo,
                                cContrasena = NewContrasena,
                                cCodUsuario = txtUsuario.Text.Trim()
                            };

                            // The change is sent with the first login token; a result of zero or
                            // less shows the generic error and ends the handler without logging
                            // in.
                            int actualizar = await _client.PutAsync<int>(Constantes.UrlBase,
                                Constantes.ServicePrefix, "/SysUsuario/Login/Contrasena", UsuarioContrasena, Constantes.TokenType, response.Token);
                            if (actualizar > 0)
                            {
                                // Android confirms the change with a long toast, and other
                                // platforms with an alert.
                                if (Device.RuntimePlatform == Device.Android)
                                {
                                    DispositivoInfo.ToastLong(Resource.ActualizarOKContrasena);
                                }
                                else
                                {
                                    await DisplayAlert(Resource.Contrasenia, Resource.ActualizarOK, Resource.Aceptar);
                                }
                            }
                            else
                            {
                                await DisplayAlert(Resource.Error, Resource.ErrorMensaje, Resource.Aceptar);

                                return;
                            }

                            // On Android this branch asks for phone permission as well as storage
                            // ahead of reading the device identifier and number below; neither
                            // outcome is checked.
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                var permissionStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                                if (permissionStatus != PermissionStatus.Granted)
                                {
                                    await Permissions.RequestAsync<Permissions.StorageWrite>();
                                }
                                var permissionStatusPhone = await Permissions.CheckStatusAsync<Permissions.Phone>();
                                if (permissionStatusPhone != PermissionStatus.Granted)
                                {
                                    await Permissions.RequestAsync<Permissions.Phone>();
                                }
                            }

                            string version = AppInfo.VersionString;
                            string build = AppInfo.BuildString;
                            string manufacturer = DeviceInfo.Manufacturer;
                            string device = DeviceInfo.Model;
                            DevicePlatform platform = DeviceInfo.Platform;
                            string versionOS = DeviceInfo.VersionString;
                            DeviceIdiom idiom = DeviceInfo.Idiom;
                            DeviceType deviceType = DeviceInfo.DeviceType;
                            string imei;
                            string numero;

                            // Without a device service, both the identifier and the number are
                            // sent as empty strings.
                            if (DispositivoInfo != null)
                            {
                                imei = await DispositivoInfo.GetIdentifierAsync();
                                numero = await DispositivoInfo.GetNumberAsync();
                            }
                            else
                            {
                                imei = "";
                                numero = "";
                            }

                            // Same log as the direct path, plus the identifier, the number and an
                            // empty provider field.
                            SysLogAcceso Log = new SysLogAcceso
                            {
                                nIdUsuario = response.Codigo,
                                cCodApp = Constantes.CodPrograma,
                                cCodAcceso = "1",
                                cDispositivo = manufacturer + " " + device,
                                cVersionSistema = platform + " " + versionOS,
                                cVersionAPP = build + " (" + version + ")",
                                cDispositivoTipo = idiom + " " + deviceType,
                                cIMEI = imei,
                                cProveedor = "",
                                cNumero = numero,
                                cTokenFirebase = Preferences.Get("TokenFirebase", ""),
                                nIdRelacion = 0,
                                nIdEmpresa = 1,
                                bCierreTiempo = false,
                                cUsuarioCreacion = Usuario.cCodUsuario
                            };

                            // As on the direct path, a positive id means the log was stored and
                            // the session can be set up.
                            int idLogSistema = await _client.PostAsync<int>(Constantes.UrlBase,
                                Constantes.ServicePrefix, "/SysUsuario/SysLogAcceso", Log, Constantes.TokenType, response.Token);
                            if (idLogSistema > 0)
                            {
                                VariablesGlobales.Token = response.Token;
                                VariablesGlobales.TokenBlob = response.TokenBlob;
                                VariablesGlobales.IdSysLog = idLogSistema;
                                VariablesGlobales.IdUsuario = response.Codigo;
                                VariablesGlobales.CodUsuario = Usuario.cCodUsuario;
                                VariablesGlobales.NomUsuario = usuarioDatos.cNomCompleto;
                                VariablesGlobales.NomLetrasUsuario = usuarioDatos.cNomLetras;
                                VariablesGlobales.nIdTrabajador = usuarioDatos.nIdTrabajador;
                                VariablesGlobales.nIdTrabPlanilla = usuarioDatos.nIdTrabPlanilla;
                                VariablesGlobales.nIdPlanilla = usuarioDatos.nIdPlanilla;
                                VariablesGlobales.cDesPlanilla = usuarioDatos.cDesPlanilla;

                                VariablesGlobales.DesEmpresa = "SELDERIA del Perú S.A.";
                                VariablesGlobales.IdEmpresa = 1;

                                if (DispositivoInfo != null)
                                {
                                    DispositivoInfo.FirebaseSubscribirTema();
                                    switch (VariablesGlobales.nIdPlanilla)
                                    {
                                        case 1:
                                        case 2:
                                        case 3:
                                            DispositivoInfo.FirebaseSuscribirEmpleados();
                                            break;
                                        case 4:
                                        case 6:
                                        case 7:
                                        case 8:
                                            DispositivoInfo.FirebaseSuscribirObreros();
                                            break;
                                    }
                                }
                                // Swapping MainPage ends the flow on the new main screen once the
                                // password has been changed and the log stored.
                                Application.Current.MainPage = new MasterPage();
                            }
                            else
                            {
                                await DisplayAlert(Resource.Error, Resource.ErrorMensaje, Resource.Aceptar);
                            }
                        }
                    }
                    else if (response.Codigo == -2)
                    {
                        // The locked-account message is fixed text rather than a resource, so it
                        // is not localized like the other alerts.
                        await DisplayAlert(Resource.Error, "Se bloqueó tu cuenta por intentos fallidos de inicio de sesión.\nFavor de volver a intentarlo mañana.", Resource.Aceptar);
                        return;
                    }
                    else
                    {
                        await DisplayAlert(Resource.Error, Resource.ErrorUsuarioContrasenia, Resource.Aceptar);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in validation, the requests or navigation shows a generic
                    // error, with the same resource used as both title and message.
                    await DisplayAlert(Resource.Error, Resource.Error, Resource.Aceptar);
                    return;
                }
            }
            finally
            {
                // Runs after every return above, including cancelled prompts and caught errors, so
                // the button never stays disabled.
                btnIngresar.IsEnabled = true;
                ltLoadIngresar.IsVisible = false;
            }
        }
        private async void BtnRegistrar_Clicked(object sender, EventArgs e)
        {
            // Pushes the registration menu onto the navigation stack, leaving this page underneath
            // it.
            await Navigation.PushAsync(new MenuRegistroPage());
        }
        private async void ckbVerContrasenia_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // A checked box shows the password as plain text; unchecking masks it again.
            if (ckbVerContrasenia.IsChecked == true)
            {
                txtContrasena.IsPassword = false;
            }
            else
            {
                txtContrasena.IsPassword = true;
            }
        }

        public async void Handle_Tapped(object sender, EventArgs e)
        {
            // The message is fixed text and the title is empty; tapping only shows this alert.
            await DisplayAlert("", "Debe acercarse al área de Gestión del Talento.", Resource.Aceptar);
        }
    }
}
