/*
 * Sets up the app's shell and registers four pages as routes, so they can be pushed by name. It
 * also passes every change of the flyout's open state to the sets or lists page, whichever is
 * showing at the time.
 */
using TCGPokellection.Views;

namespace TCGPokellection;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();

        // Route names are the page class names, so navigation calls must use the same nameof
        // strings.
        Routing.RegisterRoute(nameof(ExpansionsPage), typeof(ExpansionsPage));
        Routing.RegisterRoute(nameof(CardsPage), typeof(CardsPage));
        Routing.RegisterRoute(nameof(ViewListPage), typeof(ViewListPage));
        Routing.RegisterRoute(nameof(AccountPage), typeof(AccountPage));
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        // The base call runs first, so the shell's own bindings see the change before the pages
        // are told.
        base.OnPropertyChanged(propertyName);

        // The sets and lists pages hide their banner while the flyout is open.
        if (propertyName == nameof(FlyoutIsPresented))
        {
            if (CurrentPage is SetsPage sets_page)
                sets_page.FlyoutChanged(FlyoutIsPresented);
            else if (CurrentPage is ListsPage lists_page)
                lists_page.FlyoutChanged(FlyoutIsPresented);
        }
    }
}
