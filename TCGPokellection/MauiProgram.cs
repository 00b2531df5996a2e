using Firebase.Auth;

namespace TCGPokellection;

public static class MauiProgram
{
    /// <summary>
    /// The app's start: registers the App and the sign-in client its constructor takes.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();
        builder.Services.AddSingleton(new FirebaseAuthClient(new FirebaseAuthConfig
        {
            ApiKey = "YOUR_FIREBASE_API_KEY",
            AuthDomain = "YOUR_FIREBASE_AUTH_DOMAIN"
        }));

        return builder.Build();
    }
}
