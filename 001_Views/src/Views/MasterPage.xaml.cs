/*
 * Runs the app's drawer menu and the logout flow. The constructor wires the drawer list's
 * selection event and an "OpenMenu" message, which other pages send to open the drawer, and resets
 * the shared session timer. When an item is picked, OnMenuItemSelected either asks the user to
 * confirm logout (id 3) or builds the item's page type by reflection inside a styled
 * NavigationPage that becomes Detail. Ids outside 1–9 also clear the user's identity and tokens
 * first. CerrarSesion clears the shared VariablesGlobales session state and makes a fresh login
 * screen the app's root page.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SELDERIA.Helpers;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : MasterDetailPage
    {
        public MasterPage()
        {
            // InitializeComponent must come first, because it creates menuPage from the XAML.
            // Subscribing to its list before this call would dereference null.
            InitializeComponent();
            //Register to handle when a user selects a navigation item from the drawer (menu)
            menuPage.navigationDrawerList.ItemSelected += OnMenuItemSelected;
            //Register to receive messages to open the menu,
            //send from other pages (screens)
            MessagingCenter.Subscribe<EventArgs>(this, "OpenMenu", (args) =>
            { IsPresented = true; });
            // Starts the shared session timer at 0. CerrarSesion sets the same field to -1 on
            // logout.
            VariablesGlobales.TimerSesion = 0;
        }
        /// <summary>
        /// Handles drawer taps. It is async void, so exceptions cannot reach the caller; the catch
        /// below reports them in an alert instead.
        /// </summary>
        async void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Setting SelectedItem to null further down raises ItemSelected again with no
                // item. This guard stops that second call from doing any work.
                if (menuPage.navigationDrawerList.SelectedItem == null)
                    return;

                // The cast throws InvalidCastException if the list holds anything other than
                // MasterPageItem. The catch below turns that into an alert.
                MasterPageItem selectedItem = (MasterPageItem)e.SelectedItem;
                var destinationPage = selectedItem.TargetType;
                // Id 3 is logout. It only leaves the session after the user confirms.
                if (selectedItem.nId == 3)
                {
                    bool answer = await DisplayAlert("Salir", "¿Esta seguro que desea cerrar sesión?", "Si", "No");
                    if (answer)
                    {
                        CerrarSesion();
                    }
                    else
                    {
                        // On "No", the selection is cleared so the same logout item can be tapped
                        // again. A still-selected list item does not raise ItemSelected a second
                        // time.
                        menuPage.navigationDrawerList.SelectedItem = null;
                    }
                }
                else if (selectedItem.nId == 2)
                {
                    // Ids 1, 2 and 4–9 all take this same path. CreateInstance needs TargetType to
                    // be a Page with a public parameterless constructor; a missing constructor or
                    // a null type throws and ends up in the alert.
                    Detail = new NavigationPage((Page)Activator.CreateInstance(destinationPage))
                    {
                        BarBackgroundColor = Color.FromHex("#094072"),
                        BarTextColor = Color.White
                    };

                    menuPage.navigationDrawerList.SelectedItem = null;
                    // Closes the drawer so the new Detail page is visible.
                    IsPresented = false;
                }
                else if (selectedItem.nId == 6)
                {
                    Detail = new NavigationPage((Page)Activator.CreateInstance(destinationPage))
                    {
                        BarBackgroundColor = Color.FromHex("#094072"),
                        BarTextColor = Color.White
                    };

                    menuPage.navigationDrawerList.SelectedItem = null;
                    IsPresented = false;
                }
                else if (selectedItem.nId == 4)
                {
                    Detail = new NavigationPage((Page)Activator.CreateInstance(destinationPage))
                    {
                        BarBackgroundColor = Color.FromHex("#094072"),
                        BarTextColor = Color.White
                    };

                    menuPage.navigationDrawerList.SelectedItem = null;
                    IsPresented = false;
                }
                else if (selectedItem.nId == 5)
                {
                    Detail = new NavigationPage((Page)Activator.CreateInstance(destinationPage))
                    {
                        BarBackgroundColor = Color.FromHex("#094072"),
                        BarTextColor = Color.White
                    };

                    menuPage.navigationDrawerList.SelectedItem = null;
                    IsPresented = false;
                }
                else if (selectedItem.nId == 1)
                {
                    Detail = new NavigationPage((Page)Activator.CreateInstance(destinationPage))
                    {
                        BarBackgroundColor = Color.FromHex("#094072"),
                        BarTextColor = Color.White
                    };

                    menuPage.navigationDrawerList.SelectedItem = null;
                    IsPresented = false;
                }
                else if (selectedItem.nId == 7)
                {
                    Detail = new NavigationPage((Page)Activator.CreateInstance(destinationPage))
                    {
                        BarBackgroundColor = Color.FromHex("#094072"),
                        BarTextColor = Color.White
                    };

                    menuPage.navigationDrawerList.SelectedItem = null;
                    IsPresented = false;
                }
                else if (selectedItem.nId == 8)
                {
                    Detail = new NavigationPage((Page)Activator.CreateInstance(destinationPage))
                    {
                        BarBackgroundColor = Color.FromHex("#094072"),
                        BarTextColor = Color.White
                    };

                    menuPage.navigationDrawerList.SelectedItem = null;
                    IsPresented = false;
                }
                else if (selectedItem.nId == 9)
                {
                    Detail = new NavigationPage((Page)Activator.CreateInstance(destinationPage))
                    {
                        BarBackgroundColor = Color.FromHex("#094072"),
                        BarTextColor = Color.White
                    };

                    menuPage.navigationDrawerList.SelectedItem = null;
                    IsPresented = false;
                }
                else
                {
                    if (selectedItem != null)
                    {
                        // Reached for ids 0, negatives, or anything above 9. It clears user name,
                        // code, log id, user id and both tokens. Unlike CerrarSesion, it leaves
                        // NomLetrasUsuario, DesEmpresa and TimerSesion untouched, and its bar gets
                        // no BarTextColor.
                        VariablesGlobales.NomUsuario = string.Empty;
                        VariablesGlobales.CodUsuario = string.Empty;
                        VariablesGlobales.IdSysLog = 0;
                        VariablesGlobales.IdUsuario = 0;
                        VariablesGlobales.Token = string.Empty;
                        VariablesGlobales.TokenBlob = string.Empty;

                        Detail = new NavigationPage((Page)Activator.CreateInstance(destinationPage))
                        {
                            BarBackgroundColor = Color.FromHex("#094072")
                        };

                        menuPage.navigationDrawerList.SelectedItem = null;

                        IsPresented = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows only the exception message. Any list selection made before the failure
                // stays set.
                await DisplayAlert("Excepcion", ex.Message, "Aceptar");
            }
        }

        /// <summary>
        /// Public, so other code can end the session directly without going through the drawer.
        /// </summary>
        public void CerrarSesion()
        {
            VariablesGlobales.IdUsuario = 0;
            VariablesGlobales.NomUsuario = string.Empty;
            VariablesGlobales.CodUsuario = string.Empty;
            VariablesGlobales.NomLetrasUsuario = string.Empty;
            VariablesGlobales.IdSysLog = 0;
            VariablesGlobales.DesEmpresa = string.Empty;
            VariablesGlobales.Token = string.Empty;
            VariablesGlobales.TokenBlob = string.Empty;
            // -1 marks the ended session, as opposed to the 0 set when this page is constructed.
            VariablesGlobales.TimerSesion = -1;

            // Replacing MainPage discards this MasterPage together with its Detail navigation
            // stack, so back navigation cannot return into the closed session.
            App.Current.MainPage = new NavigationPage(new LoginPage());
        }
    }
}
