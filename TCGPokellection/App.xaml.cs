/*
 * Starts the app by registering the Syncfusion license, showing the shell, then creating static
 * controllers and a notification service that other code reaches through App.
 */
using Firebase.Auth;


namespace TCGPokellection {
    public partial class App : Application {
        public static DataLibrary.Controllers.AccountController account_controller;
        public static DataLibrary.Controllers.AppController app_controller;
        public static DataLibrary.Services.NotificationService notification_service;
        public App(FirebaseAuthClient authClient) {
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            InitializeComponent();

            MainPage = new AppShell();
            app_controller = new();
            // The app controller must exist first, because the account controller and the
            // notification service are both given it.
            account_controller = new(authClient, app_controller);
            notification_service = new(app_controller);
        }
    }
}
