using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;

namespace hamyar;

/// <summary>
/// Represents the error page that is displayed when an error occurs.
/// </summary>
public partial class ErrorPage : ContentPage
{
    /// <summary>
    /// One client instance is reused for every check made while this page exists.
    /// </summary>
    HttpClient client = new HttpClient();

    /// <summary>
    /// Initializes a new instance of the <see cref="ErrorPage"/> class.
    /// </summary>
    public ErrorPage()
    {
        InitializeComponent();

        // Hide the navigation bar
        NavigationPage.SetHasNavigationBar(this, false);

        // Subscribe to connectivity changes
        Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
    }

    /// <summary>
    /// Handles the ConnectivityChanged event of the Connectivity class.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The event arguments.</param>
    private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
    {
        CheckConnection();
    }

    /// <summary>
    /// Handles the Clicked event of the retry button.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The event arguments.</param>
    private async void btnRetry_Clicked(object sender, EventArgs e)
    {
        CheckConnection();
    }

    /// <summary>
    /// Checks the network connection and takes appropriate actions.
    /// </summary>
    private async void CheckConnection()
    {
        // Hide the retry button
        btnRetry.IsVisible = false;

        // Show the loading indicator
        loading.IsVisible = true;
        loading.IsRunning = true;

        // Hide the error label
        lblError.IsVisible = false;

        // The check starts one second after the loading indicator is shown.
        await Task.Delay(1000);

        // Check network access and site access
        if (Connectivity.NetworkAccess == NetworkAccess.Internet && await HasSiteAccess())
        {
            if (Navigation.ModalStack.Count > 0)
            {
                // Unsubscribe before leaving, so a later connectivity change cannot run the check
                // again on a page that is no longer shown.
                Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
                await Navigation.PopAsync();
            }
            else
            {
                MainPage mainPage = new MainPage();
                await Navigation.PushAsync(mainPage);
                Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
                // This page is removed only after MainPage has been pushed, so the stack always
                // holds a page and Back does not return here.
                Navigation.RemovePage(this);
            }

            // Hide the loading indicator and show the retry button
            loading.IsRunning = false;
            loading.IsVisible = false;
            btnRetry.IsVisible = true;
        }

        // Hide the loading indicator and show the retry button
        loading.IsRunning = false;
        loading.IsVisible = false;
        btnRetry.IsVisible = true;

        // Show the error label
        lblError.IsVisible = true;
    }

    /// <summary>
    /// Handles the behavior when the back button is pressed.
    /// </summary>
    /// <returns>True if the event has been handled, false otherwise.</returns>
    protected override bool OnBackButtonPressed()
    {
        return base.OnBackButtonPressed();
    }

    /// <summary>
    /// Checks if the site is accessible.
    /// </summary>
    /// <returns>True if the site is accessible, false otherwise.</returns>
    private async Task<bool> HasSiteAccess()
    {
        HttpResponseMessage response;
        try
        {
            // Any exception from the request, such as a DNS failure or timeout, counts as no site
            // access rather than reaching the caller.
            response = await client.GetAsync(Preferences.Get("hs-site-url", "https://hamyar.altarix.com/"));
        }
        catch (Exception)
        {
            return false;
        }

        // Only an exact 200 counts as access; any other status, including 204, returns false.
        if (response.StatusCode == HttpStatusCode.OK)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
