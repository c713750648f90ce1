/*
 * Builds a health-data form page entirely in code. A header holds a progress bar and a looping
 * load animation, and below it sits a scrollable form that starts hidden. The form is one 32-row
 * grid: column 0 holds an error animation for each field, and the other columns hold labels,
 * pickers and entries. Small static helpers resolve named styles from the application resources
 * and place views into grid cells.
 */
using Lottie.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SELDERIA.Views.FichaSalud
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FichaSalud1Page : ContentPage
    {
        public FichaSalud1Page()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rows 4–7 start at zero height, with rAlergia1 and rAlergia2 as rows 6 and 7. Rows 8–31
        /// are 40 high each, so the last field at row 31 fits.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Ficha de Salud";
            Padding = new Thickness(0, 20, 0, 0);
            NavigationPage.SetHasNavigationBar(this, false);

            var root = new StackLayout();

            var header = new StackLayout();
            header.Children.Add(new Label { Style = GetStyle("lbRegistroTitle"), Text = "Datos de Salud" });
            pbRegistro = new ProgressBar { Progress = 0d, Style = GetStyle("pbRegistro") };
            header.Children.Add(pbRegistro);
            ltLoad = new AnimationView
            {
                Margin = new Thickness(0),
                Animation = "load.json",
                AutoPlay = true,
                HeightRequest = 120,
                Loop = true,
                Speed = 1.5f
            };
            header.Children.Add(ltLoad);
            root.Children.Add(header);

            var scroll = new ScrollView();
            slRegistrar = new StackLayout
            {
                Margin = new Thickness(10, 0, 40, 0),
                IsVisible = false
            };

            var grid = new Grid
            {
                Padding = new Thickness(0, 15, 25, 15),
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 25 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 75 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 125 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 125 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            foreach (var height in new double[] { 40, 40, 40, 40, 0, 0 })
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = height });
            }
            rAlergia1 = new RowDefinition { Height = 0 };
            grid.RowDefinitions.Add(rAlergia1);
            rAlergia2 = new RowDefinition { Height = 0 };
            grid.RowDefinitions.Add(rAlergia2);
            for (int i = 0; i < 24; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            }

            ltError_cmbTipoDocumento = Place(grid, CreateErrorAnimation(), 0, 0);
            Place(grid, CreateLabel("Tipo de Documento"), 0, 1, 4);
            cmbTipoDocumento = Place(grid, CreatePicker(), 1, 1, 4);

            ltError_txtNrDoc = Place(grid, CreateErrorAnimation(), 2, 0);
            Place(grid, CreateLabel("Número de Documento"), 2, 1, 4);
            txtNrDoc = Place(grid, new Entry
            {
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                IsTextPredictionEnabled = false,
                Keyboard = Keyboard.Numeric,
                MaxLength = 15,
                ReturnType = ReturnType.Go,
                Style = GetStyle("txtRegistro")
            }, 3, 1, 4);

            Place(grid, CreateSectionLabel("Hábitos Nocivos"), 8, 1, 3);

            ltError_rbHNAlcohol = Place(grid, CreateErrorAnimation(), 9, 0);
            Place(grid, CreateLabel("Alcohol"), 9, 1, 3);
            cmbHNAlcoholFre = Place(grid, CreatePicker(), 10, 1, 3);

            ltError_rbHNTabaco = Place(grid, CreateErrorAnimation(), 11, 0);
            Place(grid, CreateLabel("Tabaco"), 11, 1, 3);
            cmbHNTabacoFre = Place(grid, CreatePicker(), 12, 1, 3);

            ltError_rbHNMedicamento = Place(grid, CreateErrorAnimation(), 13, 0);
            Place(grid, CreateLabel("Medicamentos"), 13, 1, 3);
            cmbHNMedicamentoFre = Place(grid, CreatePicker(), 14, 1, 3);

            ltError_rbHNOtros = Place(grid, CreateErrorAnimation(), 15, 0);
            Place(grid, CreateLabel("Otros"), 15, 1, 3);
            cmbHNOtrosFre = Place(grid, CreatePicker(), 16, 1, 3);

            Place(grid, CreateSectionLabel("Antecedentes Patológicos Familiares"), 17, 1, 3);

            ltError_rbFamHipertension = Place(grid, CreateErrorAnimation(), 18, 0);
            Place(grid, CreateLabel("Hipertensión Arterial-Cardiopatias"), 18, 1, 3);
            cmbFamHipertension = Place(grid, CreatePicker(), 19, 1, 3);

            ltError_rbFamAsmaAlergia = Place(grid, CreateErrorAnimation(), 20, 0);
            Place(grid, CreateLabel("Asma-Alergias"), 20, 1, 3);
            cmbFamAsmaAlergia = Place(grid, CreatePicker(), 21, 1, 3);

            ltError_rbFamConvulsiones = Place(grid, CreateErrorAnimation(), 22, 0);
            Place(grid, CreateLabel("Convulsiones"), 22, 1, 3);
            cmbFamConvulsiones = Place(grid, CreatePicker(), 23, 1, 3);

            ltError_rbFamDiabetes = Place(grid, CreateErrorAnimation(), 24, 0);
            Place(grid, CreateLabel("Diabetes"), 24, 1, 3);
            cmbFamDiabetes = Place(grid, CreatePicker(), 25, 1, 3);

            ltError_rbFamArtritis = Place(grid, CreateErrorAnimation(), 26, 0);
            Place(grid, CreateLabel("Artritis"), 26, 1, 3);
            cmbFamArtritis = Place(grid, CreatePicker(), 27, 1, 3);

            ltError_rbFamCancer = Place(grid, CreateErrorAnimation(), 28, 0);
            Place(grid, CreateLabel("Cancer"), 28, 1, 3);
            cmbFamCancer = Place(grid, CreatePicker(), 29, 1, 3);

            ltError_rbFamOtros = Place(grid, CreateErrorAnimation(), 30, 0);
            Place(grid, CreateLabel("Otros"), 30, 1, 3);
            txtFamOtros = new Entry
            {
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                IsTextPredictionEnabled = false,
                Keyboard = Keyboard.Text,
                MaxLength = 50,
                Placeholder = "(Opcional)",
                ReturnType = ReturnType.Go,
                Style = GetStyle("txtRegistro")
            };
            txtFamOtros.TextChanged += TxtFamOtros_TextChanged;
            Place(grid, txtFamOtros, 31, 1, 3);

            slRegistrar.Children.Add(grid);

            lbAdvertencia = new Label { Style = GetStyle("lbRegistroError"), Text = "Falta datos o son incorrectos" };
            slRegistrar.Children.Add(lbAdvertencia);

            btnSiguiente = new Button { Margin = new Thickness(45, 10, 25, 10) };
            btnSiguiente.Clicked += BtnSiguiente_Clicked;
            btnSiguiente.Style = GetStyle("btnRegistro");
            btnSiguiente.Text = "Siguiente";
            slRegistrar.Children.Add(btnSiguiente);

            scroll.Content = slRegistrar;
            root.Children.Add(scroll);

            Content = root;
        }

        private static Style GetStyle(string key)
        {
            // The key must exist in Application.Current.Resources for this lookup to return a
            // style.
            return (Style)Application.Current.Resources[key];
        }

        private static T Place<T>(Grid grid, T view, int row, int column, int columnSpan = 1) where T : View
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            // The default span is already 1, so it is only set when wider.
            if (columnSpan > 1)
            {
                Grid.SetColumnSpan(view, columnSpan);
            }
            grid.Children.Add(view);
            return view;
        }

        private static AnimationView CreateErrorAnimation()
        {
            // AutoPlay and Loop are off, so the animation stays still until something plays it.
            return new AnimationView
            {
                Animation = "16605-error-v2.json",
                AutoPlay = false,
                Loop = false,
                Speed = 1.5f
            };
        }

        private static Label CreateLabel(string text)
        {
            return new Label { Style = GetStyle("lbRegistro"), Text = text };
        }

        private static Label CreateSectionLabel(string text)
        {
            return new Label
            {
                FontAttributes = FontAttributes.Bold,
                Style = GetStyle("lbRegistro"),
                Text = text,
                TextColor = Color.Black
            };
        }

        private static Picker CreatePicker()
        {
            return new Picker { Style = GetStyle("cmbRegistro") };
        }
    }
}
