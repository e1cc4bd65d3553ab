// What MAUI's XAML compiler makes of src/App.xaml: its colours and the Android soft input mode.
// The Label and Button styles (font Dana, colours, padding) are left out: nothing here draws them.
namespace hamyar;

public partial class App
{
    private void InitializeComponent()
    {
        Resources["PageBackgroundColor"] = Color.FromArgb("#5B70F3");
        Resources["PrimaryTextColor"] = Color.FromArgb("#E5E5E5");
        Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(this,
            Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
    }
}
