namespace TCGPokellection.Views {
    using CommunityToolkit.Maui.Converters;
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Devices;
    using Microsoft.Maui.Graphics;

    public partial class ViewListPage : Microsoft.Maui.Controls.ContentPage, Microsoft.Maui.Controls.IQueryAttributable {

        /// <summary>
        /// Builds the view of one card entry; its binding context is a DataLibrary.Models.ListCardsModel.
        /// </summary>
        private Grid CreateCardListItem() {
            var rootGrid = new Grid {
                RowDefinitions = new RowDefinitionCollection(
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Auto)),
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)),
                ColumnSpacing = 10,
                Margin = new Thickness(10, 4)
            };

            var quantityLabel = new Label {
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRowSpan(quantityLabel, 2);
            SetIdiomFontSize(quantityLabel, NamedSize.Medium, NamedSize.Large);
            quantityLabel.SetBinding(Label.TextProperty, new Binding("Quantity", stringFormat: "{0}x"));
            rootGrid.Children.Add(quantityLabel);

            var nameLabel = new Label {
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 1);
            SetIdiomFontSize(nameLabel, null, NamedSize.Large);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Card.tcg_CardsPage_DisplayName"));
            rootGrid.Children.Add(nameLabel);

            var detailGrid = new Grid {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star))
            };
            Grid.SetRow(detailGrid, 1);
            Grid.SetColumn(detailGrid, 1);

            var conditionLightLabel = new Label {
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(conditionLightLabel, 0);
            conditionLightLabel.SetAppTheme(VisualElement.IsVisibleProperty, true, false);
            SetIdiomFontSize(conditionLightLabel, NamedSize.Micro, NamedSize.Small);
            conditionLightLabel.SetBinding(Label.TextProperty, new Binding("Display_Condition_Abbreviation"));
            conditionLightLabel.SetBinding(Label.TextColorProperty, new Binding("Display_Condition_Color"));
            detailGrid.Children.Add(conditionLightLabel);

            var conditionDarkLabel = new Label {
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(conditionDarkLabel, 0);
            conditionDarkLabel.SetAppTheme(VisualElement.IsVisibleProperty, false, true);
            SetIdiomFontSize(conditionDarkLabel, NamedSize.Micro, NamedSize.Small);
            conditionDarkLabel.SetBinding(Label.TextProperty, new Binding("Display_Condition_Abbreviation"));
            conditionDarkLabel.SetBinding(Label.TextColorProperty, new Binding("Display_Condition_Color_DarkTheme"));
            detailGrid.Children.Add(conditionDarkLabel);

            var setLabel = new Label {
                Opacity = 0.8
            };
            Grid.SetColumn(setLabel, 1);
            SetIdiomFontSize(setLabel, NamedSize.Micro, NamedSize.Small);
            setLabel.SetBinding(Label.TextProperty, new Binding("Card.CardSet"));
            detailGrid.Children.Add(setLabel);

            var separatorLabel = new Label {
                Opacity = 0.8,
                Text = " - "
            };
            Grid.SetColumn(separatorLabel, 2);
            SetIdiomFontSize(separatorLabel, NamedSize.Micro, NamedSize.Small);
            detailGrid.Children.Add(separatorLabel);

            var expansionLabel = new Label {
                Opacity = 0.8,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetColumn(expansionLabel, 3);
            SetIdiomFontSize(expansionLabel, NamedSize.Micro, NamedSize.Small);
            expansionLabel.SetBinding(Label.TextProperty, new Binding("Card.CardExpansion"));
            detailGrid.Children.Add(expansionLabel);

            rootGrid.Children.Add(detailGrid);

            var priceStack = new HorizontalStackLayout {
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(priceStack, 0);
            Grid.SetColumn(priceStack, 2);
            priceStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("Display_HasMarketPrice"));

            var priceLabel = new Label {
                HorizontalOptions = LayoutOptions.End
            };
            SetIdiomFontSize(priceLabel, NamedSize.Small, NamedSize.Large);
            priceLabel.SetBinding(Label.TextProperty, new Binding("Display_CardValue", stringFormat: "{0:C}"));
            priceStack.Children.Add(priceLabel);

            var priceFlagLabel = new Label {
                Margin = new Thickness(4, 0, 0, 0),
                FontFamily = "FASolid",
                VerticalOptions = LayoutOptions.Center,
                Text = "\uF05A"
            };
            priceFlagLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Display_ConditionPriceFlagged"));
            SetIdiomFontSize(priceFlagLabel, NamedSize.Small, NamedSize.Medium);
            priceFlagLabel.SetAppThemeColor(Label.TextColorProperty,
                FindResourceValue("Theme_Infomark_LightTheme") as Color,
                FindResourceValue("Theme_Infomark_DarkTheme") as Color);
            priceStack.Children.Add(priceFlagLabel);

            rootGrid.Children.Add(priceStack);

            var noDataStack = new HorizontalStackLayout {
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(noDataStack, 0);
            Grid.SetColumn(noDataStack, 2);
            noDataStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("Display_HasMarketPrice", converter: new InvertedBoolConverter()));

            var noDataLabel = new Label {
                HorizontalOptions = LayoutOptions.End,
                Text = "No Data"
            };
            SetIdiomFontSize(noDataLabel, null, NamedSize.Medium);
            noDataLabel.SetAppThemeColor(Label.TextColorProperty,
                FindResourceValue("Theme_Infomark_LightTheme") as Color,
                FindResourceValue("Theme_Infomark_DarkTheme") as Color);
            noDataStack.Children.Add(noDataLabel);

            rootGrid.Children.Add(noDataStack);

            var rarityLabel = new Label {
                Opacity = 0.8,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(rarityLabel, 1);
            Grid.SetColumn(rarityLabel, 2);
            SetIdiomFontSize(rarityLabel, NamedSize.Micro, NamedSize.Small);
            rarityLabel.SetBinding(Label.TextProperty, new Binding("Card.tcg_cards_rarity"));
            rootGrid.Children.Add(rarityLabel);

            var divider = new Border {
                Margin = new Thickness(0, 4, 0, -6),
                HeightRequest = 1,
                Opacity = 0.5
            };
            Grid.SetRow(divider, 2);
            Grid.SetColumnSpan(divider, 3);
            divider.SetAppTheme<Brush>(Border.StrokeProperty,
                ToBrush(FindResourceValue("Primary_lightTheme")),
                ToBrush(FindResourceValue("Gray400")));
            rootGrid.Children.Add(divider);

            return rootGrid;
        }

        private static void SetIdiomFontSize(Label label, NamedSize? phoneSize, NamedSize tabletSize) {
            var idiom = DeviceInfo.Idiom;
            if (idiom == DeviceIdiom.Phone && phoneSize.HasValue) {
                label.FontSize = Device.GetNamedSize(phoneSize.Value, typeof(Label));
            }
            else if (idiom == DeviceIdiom.Tablet) {
                label.FontSize = Device.GetNamedSize(tabletSize, typeof(Label));
            }
        }

        private object FindResourceValue(string key) {
            if (Resources.TryGetValue(key, out var value)) {
                return value;
            }
            return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
        }

        private static Brush ToBrush(object value) {
            if (value is Color color) {
                return new SolidColorBrush(color);
            }
            return value as Brush;
        }
    }
}
