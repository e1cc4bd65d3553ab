// What MAUI's XAML compiler makes of src/ErrorPage.xaml: the logo, lblError, btnRetry and loading, with their texts
// and the retry handler. Layout, font and colour properties are left out: nothing here draws them.
namespace hamyar;

public partial class ErrorPage
{
    private global::Microsoft.Maui.Controls.Label lblError;
    private global::Microsoft.Maui.Controls.Button btnRetry;
    private global::Microsoft.Maui.Controls.ActivityIndicator loading;

    private void InitializeComponent()
    {
        Title = "ErrorPage";
        lblError = new() { Text = "ارتباط با اینترنت برقرار نیست                  لطفا مجددا تلاش فرمایید" };
        btnRetry = new() { Text = "    تلاش مجدد    " };
        btnRetry.Clicked += btnRetry_Clicked;
        loading = new() { IsVisible = false, IsRunning = false };
        Content = new global::Microsoft.Maui.Controls.StackLayout
        {
            Children = { new global::Microsoft.Maui.Controls.StackLayout { Children = { new Image { Source = "Resources/Images/error_logo.png" }, lblError, btnRetry, loading } } }
        };
    }
}
