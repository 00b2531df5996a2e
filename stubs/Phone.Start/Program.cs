// Stand-in for starting the app on a phone: starts it on the headless phone (stubs/Phone), waits
// until the sets page has loaded and prints what it shows.
using Phone;
using TCGPokellection;
using TCGPokellection.Controls;
using TCGPokellection.Views;

await Host.Start(MauiProgram.CreateMauiApp);
await Host.Until(() => Shell.Current.CurrentPage is SetsPage page && !page.PageBusy && !page.FindByName<View>("LoadingIndicator").IsVisible
    || CommunityToolkit.Maui.Views.PopupExtensions.OpenPopups.Any(x => x is Popup_VersionControl_Page), 60000);

await Phone.Device.Run(() =>
{
    if (Shell.Current.CurrentPage is not SetsPage page)
    {
        Console.WriteLine("Start stopped at the update popup.");
        return;
    }
    foreach (var row in Host.FindAll<VerticalStackLayout>(Host.FindAll<Syncfusion.Maui.ListView.SfListView>(page)[0]))
        Console.WriteLine($"{((DataLibrary.Models.SetsModel)row.BindingContext).set_name}: {string.Join(" | ", Host.FindAll<Label>(row).Select(x => x.Text))}");
    Console.WriteLine($"Collection Value: {page.TotalCollectionValue}");
});
