/*
 * Builds the side menu page. After the XAML loads, it applies iOS-only layout tweaks, fills the
 * header labels from the shared VariablesGlobales values, and builds a fixed list of nine menu
 * entries bound to navigationDrawerList.
 */
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SELDERIA.Helpers;

namespace SELDERIA.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        public List<MasterPageItem> MenuList { get; set; }
        public MenuPage()
        {
            // Must run first, because it creates the named elements (rlLayout, boxView, the
            // labels) used below.
            InitializeComponent();

            // Only iOS gets this 40-unit top margin; other platforms keep the margin set in XAML.
            if (Device.RuntimePlatform == Device.iOS)
            {
                rlLayout.Margin = new Thickness(0, 40, 0, 0);
            }
            if (Device.RuntimePlatform == Device.iOS) { boxView.CornerRadius = 42; }
            if (Device.RuntimePlatform == Device.iOS) { boxView2.CornerRadius = 42; }
            // These values are read once, at construction, so later changes to VariablesGlobales
            // do not update the header.
            lblLetrasNom.Text = VariablesGlobales.NomLetrasUsuario;
            lblNombres.Text = VariablesGlobales.NomUsuario;
            lblDNI.Text = VariablesGlobales.CodUsuario;
            MenuList = new List<MasterPageItem>();

            // The order of these Add calls sets the display order; nId does not, since it runs 2,
            // 6, 4, 5, 1, 7, 8, 9, 3.
            MenuList.Add(new MasterPageItem() { nId = 2, Title = "Boletas", Icon = "Boleta.png", TargetType = typeof(BoletaPage) });
            MenuList.Add(new MasterPageItem() { nId = 6, Title = "Papeletas", Icon = "papeleta.png", TargetType = typeof(PapeletaPage) });
            MenuList.Add(new MasterPageItem() { nId = 4, Title = "Comunicados", Icon = "Comunicado.png", TargetType = typeof(ComunicadoPage) });
            MenuList.Add(new MasterPageItem() { nId = 5, Title = "Políticas", Icon = "Reglamento.png", TargetType = typeof(PoliticaPage) });
            MenuList.Add(new MasterPageItem() { nId = 1, Title = "Reglamentos", Icon = "Reglamento.png", TargetType = typeof(ReglamentoPage) });
            MenuList.Add(new MasterPageItem() { nId = 7, Title = "Manuales", Icon = "manual.png", TargetType = typeof(ManualPage) });
            MenuList.Add(new MasterPageItem() { nId = 8, Title = "Buzón de Sugerencia", Icon = "buzon.png", TargetType = typeof(BuzonSugerenciaPage) });
            MenuList.Add(new MasterPageItem() { nId = 9, Title = "Videos", Icon = "Video.png", TargetType = typeof(VideoPage) });
            // Unlike the other entries, Salir sets no TargetType, so it stays null.
            MenuList.Add(new MasterPageItem() { nId = 3, Title = "Salir", Icon = "Salir.png" });

            // The list is bound only after it is complete, because a plain List raises no change
            // notifications and later additions would not appear.
            navigationDrawerList.ItemsSource = MenuList;

        }
    }
}
