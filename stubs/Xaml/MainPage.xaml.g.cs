// What MAUI's XAML compiler makes of src/MainPage.xaml: the web view hsWebView with its source and handlers.
namespace hamyar;

public partial class MainPage
{
    private global::Microsoft.Maui.Controls.WebView hsWebView;

    private void InitializeComponent()
    {
        BackgroundColor = (Color)Microsoft.Maui.Controls.Application.Current!.Resources["PageBackgroundColor"];
        hsWebView = new global::Microsoft.Maui.Controls.WebView { Source = "https://hamyar.altarix.com/" };
        hsWebView.Navigating += hsWebView_OnNavigationStarted;
        hsWebView.Navigated += hsWebView_OnNavigationCompleted;
        hsWebView.Loaded += hsWebView_OnContentLoaded;
        Content = hsWebView;
    }
}
