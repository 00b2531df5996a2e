using DataLibrary.ViewModels;
using DataLibrary.Models;
using DataLibrary.Functions;
using DataLibrary.Extras;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.ListView;
using Microsoft.Maui.Platform;
using Microsoft.Maui;
using static Microsoft.Maui.Controls.Element;
using TCGPokellection.Resources;
using UraniumUI.Pages;
using UraniumUI.Dialogs;
using CommunityToolkit.Maui.Views;
using Syncfusion.Maui.Core.Carousel;
using static DataLibrary.Models.CardsModel;
using Microsoft.Maui.Dispatching;
using System.Runtime.Intrinsics.Arm;
using static System.Runtime.InteropServices.JavaScript.JSType;
using DataLibrary.PokemonTCG_API_Wrappers;
using Microsoft.Maui.Graphics;
using TCGPokellection.Views;
using Microsoft.Maui.Controls.Internals;
using CommunityToolkit.Maui.Behaviors;
using System.Transactions;
using DataLibrary.Services.Database_Manager;
using TCGPokellection.Utils;
using TCGPokellection.Views.Binders;

namespace TCGPokellection.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ViewListPage : ContentPage, IQueryAttributable
{
	public ViewListPage()
	{
        InitializeComponent();
        this.BindingContextChanged += OnBindingContextChanged;
        Binder.Log_ListCards("ViewListPage");
    }

    private void OnBindingContextChanged(object sender, EventArgs e)
    {
        if(BindingContext is ViewListPageViewModel viewModel)
        {
            if (viewModel.ParameterList == null) viewModel.ParameterList = new Dictionary<string, object>();

            // Add throws if "Parent" is already in the dictionary. The handler unsubscribes itself
            // below, so it runs only on the first binding-context change.
            viewModel.ParameterList.Add("Parent", viewModel.Parent);
        }

        this.BindingContextChanged -= OnBindingContextChanged;
    }

    private void ColorThemeChanged()
    {
        if (BindingContext is ViewListPageViewModel viewModel)
        {
            viewModel.SetPageColors();
        }
    }

    protected override void OnAppearing()
    {
        // Subscribed only while the page is visible and removed in OnDisappearing, so a hidden
        // page never recolors itself.
        Colors.ThemeChanged += ColorThemeChanged;

        base.OnAppearing();

        SettingsService.Instance.mainPage = this;
    }

    protected override void OnDisappearing()
    {
        Colors.ThemeChanged -= ColorThemeChanged;

        base.OnDisappearing();

        SettingsService.Instance.mainPage = null;
    }

    void IQueryAttributable.ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Queries without "Parent" are ignored and leave the current list untouched.
        if (!query.ContainsKey("Parent")) return;

        if (BindingContext is not ViewListPageViewModel viewModel) return;

        // On the first navigation the query is only stored. No fetch is started from here.
        if (viewModel.ParameterList == null) viewModel.ParameterList = query;
        else
        {
            if (viewModel.ParameterList.ContainsKey("Parent"))
            {
                // Comparison is by reference, because both sides are typed object, so a different
                // instance holding the same card still takes the full reload path.
                if (query["Parent"] != viewModel.Parent)
                {
                    viewModel.ParameterList = query;

                    viewModel.FetchPage();
                }
                else
                {
                    viewModel.ParameterList = query;

                    // The same Parent instance is kept and only its quantity fields are copied
                    // over from the stored record, so bindings that point at Parent stay valid.
                    ListCardsModel storedCard = ListCardsModel.Get(query["Parent"]);

                    var previousQuantity = 0;

                    // IntToA picks which quantity field is compared. Values outside 0 to 4 leave
                    // the previous quantity at 0.
                    switch (viewModel.IntToA)
                    {
                        case 0:
                            previousQuantity = viewModel.Parent.Quantity;
                            break;
                        case 1:
                            previousQuantity = viewModel.Parent.QuantityWanted;
                            break;
                        case 2:
                            previousQuantity = viewModel.Parent.QuantityTraded;
                            break;
                        case 3:
                            previousQuantity = viewModel.Parent.QuantitySellNow;
                            break;
                        case 4:
                            previousQuantity = viewModel.Parent.QuantitySellNowSecret;
                            break;
                    }

                    // IntToB picks which field is copied from the stored card, and it may differ
                    // from IntToA. If IntToB names a field that IntToA does not read, the two
                    // reads match and the page reloads.
                    switch (viewModel.IntToB)
                    {
                        case 0:
                            viewModel.Parent.Quantity = storedCard.Quantity;
                            break;
                        case 1:
                            viewModel.Parent.QuantityWanted = storedCard.QuantityWanted;
                            break;
                        case 2:
                            viewModel.Parent.QuantityTraded = storedCard.QuantityTraded;
                            break;
                        case 3:
                            viewModel.Parent.QuantitySellNow = storedCard.QuantitySellNow;
                            break;
                        case 4:
                            viewModel.Parent.QuantitySellNowSecret = storedCard.QuantitySellNowSecret;
                            break;
                    }

                    // Read again after the copy, so the comparison with the value taken before the
                    // copy shows whether the chosen field changed.
                    var currentQuantity = 0;

                    switch (viewModel.IntToA)
                    {
                        case 0:
                            currentQuantity = viewModel.Parent.Quantity;
                            break;
                        case 1:
                            currentQuantity = viewModel.Parent.QuantityWanted;
                            break;
                        case 2:
                            currentQuantity = viewModel.Parent.QuantityTraded;
                            break;
                        case 3:
                            currentQuantity = viewModel.Parent.QuantitySellNow;
                            break;
                        case 4:
                            currentQuantity = viewModel.Parent.QuantitySellNowSecret;
                            break;
                    }

                    // A changed quantity refreshes only the Parent binding on the list's binder.
                    // An unchanged one falls back to a full page fetch.
                    if (previousQuantity != currentQuantity)
                    {
                        // The as-cast gives null when the list's BindingContext is not a
                        // ListCardsBinder.
                        ListCardsBinder levelBinder = listView.BindingContext as ListCardsBinder;

                        levelBinder.UpdateProperty("Parent");
                    }
                    else viewModel.FetchPage();
                }
            }
            else
            {
                viewModel.ParameterList = query;

                viewModel.FetchPage();
            }
        }
    }
}
