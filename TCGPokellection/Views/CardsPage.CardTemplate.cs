/*
 * Builds the item template for the grid view of the cards list, stacking on top of each card image
 * a translucent overlay for cards not in the collection, a tappable icon that toggles collection
 * membership, and a variants badge. Item controls bind to the item's CardsModel, while page-wide
 * values and the command are reached on the enclosing CardsPage through FindAncestor bindings.
 * GetThemeResource supplies the light and dark colours, looking in page resources first and then
 * application resources.
 */
namespace TCGPokellection.Views;

using CommunityToolkit.Maui.Converters;
using DataLibrary.Models;
using FFImageLoading.Maui;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;

/// <summary>
/// Página de visualización de cartas con los SubTipos de cartas en el listview
/// </summary>
public partial class CardsPage
{
    // Plantilla de carta para la vista en cuadrícula
    private DataTemplate CreateCardGridItemTemplate()
    {
        // The factory runs once for each item the list realizes, so every card gets its own
        // control tree and nothing is shared between items except the values bound from the page.
        return new DataTemplate(() =>
        {
            // Card and icon containers both span all three rows and both columns so they overlap;
            // only the variants badge sits in one cell (row 2, column 1, the bottom-right corner).
            var root = new Grid
            {
                Padding = new Thickness(2),
                RowDefinitions = new RowDefinitionCollection(
                    new RowDefinition(new GridLength(0.5, GridUnitType.Star)),
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Auto)),
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(new GridLength(0.5, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Star))
            };

            // Marco de la carta
            var cardContainer = new Grid();
            Grid.SetRow(cardContainer, 0);
            Grid.SetRowSpan(cardContainer, 3);
            Grid.SetColumn(cardContainer, 0);
            Grid.SetColumnSpan(cardContainer, 2);

            var cardBorder = new Border { StrokeThickness = 0 };
            // If a theme key is found in neither resource dictionary, GetThemeResource returns
            // null and that null becomes the themed value.
            cardBorder.SetAppTheme<object>(Border.StrokeProperty, GetThemeResource("Theme_Light"), GetThemeResource("Theme_Dark"));
            // Corner radius is 8 on phones and 16 on tablets; any other idiom keeps the Border's
            // default shape.
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                cardBorder.StrokeShape = new RoundRectangle { CornerRadius = 8 };
            else if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                cardBorder.StrokeShape = new RoundRectangle { CornerRadius = 16 };
            cardBorder.SetAppTheme<object>(VisualElement.BackgroundColorProperty, GetThemeResource("Theme_Light"), GetThemeResource("Theme_Dark2"));

            var cardContent = new Grid();

            var cardImage = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                DownsampleToViewSize = true,
                LoadingPlaceholder = "pokemon_card_back.png",
                LoadingDelay = 50
            };
            Grid.SetRow(cardImage, 0);
            Grid.SetRowSpan(cardImage, 3);
            // The item's binding context is the CardsModel, so the page-level width is reached by
            // searching up for the CardsPage ancestor.
            cardImage.SetBinding(VisualElement.WidthRequestProperty,
                new Binding("Card_3x3_Width", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(CardsPage))));
            cardImage.SetBinding(CachedImage.SourceProperty, nameof(CardsModel.tcg_cards_image_url));
            cardContent.Children.Add(cardImage);

            // Capa difuminada para cartas que no están en la colección
            var fadeContainer = new Grid();
            // Dimming needs two conditions: this outer grid shows only when the page setting is
            // on, and the inner overlay shows only when the card is not in the collection.
            fadeContainer.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("ShowFadedImagesOnCardsNotInCollection", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(CardsPage))));

            // At 0.75 opacity the theme background colour covers most of the image, leaving it
            // faintly visible.
            var fadeOverlay = new Grid { Opacity = 0.75 };
            fadeOverlay.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(CardsModel.IsInCollection), converter: new InvertedBoolConverter()));
            fadeOverlay.SetAppTheme<object>(VisualElement.BackgroundColorProperty, GetThemeResource("Theme_Light"), GetThemeResource("Theme_Dark"));
            fadeContainer.Children.Add(fadeOverlay);
            cardContent.Children.Add(fadeContainer);

            cardBorder.Content = cardContent;
            cardContainer.Children.Add(cardBorder);
            root.Children.Add(cardContainer);

            // Icono para añadir o quitar de la colección
            var iconContainer = new Grid
            {
                RowDefinitions = new RowDefinitionCollection(
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Star))
            };
            Grid.SetRow(iconContainer, 0);
            Grid.SetRowSpan(iconContainer, 3);
            Grid.SetColumn(iconContainer, 0);
            Grid.SetColumnSpan(iconContainer, 2);
            // On phones the icon column is 0.65 / 1.65 ≈ 39% of the width, on tablets 0.5 / 1.5 ≈
            // 33%; other idioms get no column definitions here.
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                iconContainer.ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(0.65, GridUnitType.Star)));
            else if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                iconContainer.ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(0.5, GridUnitType.Star)));
            // Headless layout lets the container be dropped from the native visual tree, which
            // fits because it has no background or gestures of its own.
            CompressedLayout.SetIsHeadless(iconContainer, true);

            var iconBorder = new Border
            {
                BackgroundColor = Colors.Transparent,
                StrokeThickness = 0
            };
            // With no row set, the Border occupies row 0 of column 1, so the tap area is the top
            // third of the card's right side.
            Grid.SetColumn(iconBorder, 1);

            var collectionTap = new TapGestureRecognizer();
            // The "." path passes the whole CardsModel as the parameter, so the page command knows
            // which card to add or remove.
            collectionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            collectionTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("UpdateCollection_Command", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(CardsPage))));
            iconBorder.GestureRecognizers.Add(collectionTap);

            var collectionIcon = new Image
            {
                Opacity = 1,
                VerticalOptions = LayoutOptions.Start
            };
            // The icon image comes from the item, so it can change with the card's collection
            // state.
            collectionIcon.SetBinding(Image.SourceProperty, nameof(CardsModel.CollectionIconSource));
            iconBorder.Content = collectionIcon;

            iconContainer.Children.Add(iconBorder);
            root.Children.Add(iconContainer);

            // Etiqueta de SubTipos / variantes
            var subTypeLabel = new Image
            {
                Margin = new Thickness(10),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Source = ImageSource.FromFile("spr_variants_label_1.png")
            };
            Grid.SetRow(subTypeLabel, 2);
            Grid.SetColumn(subTypeLabel, 1);
            // The badge image is fixed; only its visibility depends on the item's ShowSubType.
            subTypeLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(CardsModel.ShowSubType));
            root.Children.Add(subTypeLabel);

            return root;
        });
    }

    private object GetThemeResource(string key)
    {
        // Page resources are searched first, so a key defined there overrides the application-wide
        // one with the same name.
        if (Resources.TryGetValue(key, out var value))
            return value;

        // Returns null when there is no current Application or when the key is absent from both
        // dictionaries.
        return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }
}
