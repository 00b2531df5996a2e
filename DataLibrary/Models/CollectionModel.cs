/*
 * Models a card collection for MAUI data binding. DeviceCollectionModel is a plain pairing of a
 * card and a quantity. ListCardsModel wraps one card entry with its quantity, date added and
 * condition. ListModel groups such entries into a named list. ListCardsModel derives its
 * abbreviation, colours and estimated value from Condition by scaling the card's market price with
 * a fixed factor per condition, and its Condition setter raises change notifications for each of
 * those derived properties. ListModel totals quantities and condition-adjusted values over its
 * Cards collection every time they are read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics;

namespace DataLibrary.Models
{
    /// <summary>
    /// Plain card-and-count pair with no change notification; card starts as a new CardsModel
    /// rather than null.
    /// </summary>
    public class DeviceCollectionModel
    {
        public CardsModel card { get; set; } = new();
        public int Quantity { get; set; }
    }
    public partial class ListCardsModel : ObservableObject
    {
        /// <summary>
        /// The toolkit generates observable Card, Quantity and DateAdded properties from these
        /// fields, and the value getters below read the card through the generated Card property.
        /// </summary>
        [ObservableProperty]
        public CardsModel card = new();
        [ObservableProperty]
        public int quantity;
        [ObservableProperty]
        public DateTime dateAdded;


        private CardCondition condition;
        public CardCondition Condition
        {
            get { return condition; }
            set
            {
                // SetProperty returns true only when the value actually changes, so assigning the
                // same condition raises nothing. The six derived properties have no backing
                // fields, so without these calls bindings to them would keep showing the previous
                // condition.
                if (SetProperty(ref condition, value))
                {
                    OnPropertyChanged(nameof(Display_Condition_Abbreviation));
                    OnPropertyChanged(nameof(Display_Condition_Color));
                    OnPropertyChanged(nameof(Display_Condition_Color_DarkTheme));
                    OnPropertyChanged(nameof(Display_CardValue));
                    OnPropertyChanged(nameof(Display_ConditionPriceFlagged));
                    OnPropertyChanged(nameof(Display_HasMarketPrice));
                }
            }
        }
        public string Display_Condition_Abbreviation
        {
            get
            {
                // Any condition not matched below yields an empty string; each abbreviation keeps
                // two trailing spaces.
                string suffix = string.Empty;
                switch (Condition)
                {
                    case CardCondition.Damaged:
                        suffix = "DMG  ";
                        break;
                    case CardCondition.Heavily_Played:
                        suffix = "HP  ";
                        break;
                    case CardCondition.Moderately_Played:
                        suffix = "MP  ";
                        break;
                    case CardCondition.Lightly_Played:
                        suffix = "LP  ";
                        break;
                    case CardCondition.Near_Mint:
                        suffix = "NM  ";
                        break;
                }
                return suffix;
            }
        }
        public Color Display_Condition_Color
        {
            get
            {
                // Blue is the fallback for any condition not matched below.
                Color color = Colors.Blue;
                switch (Condition)
                {
                    case CardCondition.Damaged:
                        color = Color.FromArgb("#8B4513"); // Brown
                        break;
                    case CardCondition.Heavily_Played:
                        color = Color.FromArgb("#CC0000"); // Red
                        break;
                    case CardCondition.Moderately_Played:
                        color = Color.FromArgb("#FF9900"); // Orange
                        break;
                    case CardCondition.Lightly_Played:
                        color = Color.FromArgb("#0000CC"); // Blue
                        break;
                    case CardCondition.Near_Mint:
                        color = Color.FromArgb("#00CC00"); // Green
                        break;
                }
                return color;
            }
        }
        public Color Display_Condition_Color_DarkTheme
        {
            get
            {
                // Same mapping and fallback as the light-theme colours, using lighter shades.
                Color color = Colors.Blue;
                switch (Condition)
                {
                    case CardCondition.Damaged:
                        color = Color.FromArgb("#D2691E"); // Chocolate 
                        break;
                    case CardCondition.Heavily_Played:
                        color = Color.FromArgb("#FF6666"); // Soft Red
                        break;
                    case CardCondition.Moderately_Played:
                        color = Color.FromArgb("#FFCC66"); // Muted Yellow
                        break;
                    case CardCondition.Lightly_Played:
                        color = Color.FromArgb("#87CEEB"); // Sky Blue
                        break;
                    case CardCondition.Near_Mint:
                        color = Color.FromArgb("#66FF66"); // Soft Green
                        break;
                }
                return color;
            }
        }
        public float Display_CardValue
        {
            get
            {
                // Near_Mint and any unmatched condition keep the full factor of 1. For example, a
                // market price of 10.00 gives 8.5 when Lightly_Played and 0.6 when Damaged;
                // quantity is not applied here.
                float cond = 1;
                switch (Condition)
                {
                    case CardCondition.Lightly_Played:
                        cond = 0.85f;
                        break;
                    case CardCondition.Moderately_Played:
                        cond = 0.6f;
                        break;
                    case CardCondition.Heavily_Played:
                        cond = 0.25f;
                        break;
                    case CardCondition.Damaged:
                        cond = 0.06f;
                        break;
                }
                return Card.tcg_cards_price_market * cond;
            }
        }
        public bool Display_ConditionPriceFlagged
        {
            // True for every condition except Near_Mint, including an unmatched one that
            // Display_CardValue leaves at full price.
            get { return Condition != CardCondition.Near_Mint; }
        }
        public bool Display_HasMarketPrice
        {
            // A negative market price counts as having no price, while zero counts as having one.
            get { return Card.tcg_cards_price_market >= 0; }
        }
    }
    public partial class ListModel : ObservableObject
    {
        /// <summary>
        /// The toolkit generates the Cards property; the Display_ totals below are recomputed from
        /// it on each read and raise no notifications of their own.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<ListCardsModel> cards = new();

        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public bool HasBeenUpdatedToday { get; set; }
        /// <summary>
        /// Defaults to local time at construction.
        /// </summary>
        public DateTime Created { get; set; } = DateTime.Now;

        public int Display_ListCount
        {
            get
            {
                // Sums quantities, not entries: two entries with quantities 3 and 2 give 5, and an
                // empty list gives 0.
                int count = 0;
                foreach (var card in Cards)
                {
                    count += card.Quantity;
                }
                return count;
            }
        }
        public float Display_ListValue
        {
            get
            {
                float value = 0;
                float condition;

                foreach (var card in Cards)
                {
                    // Reset for each entry; the factors match ListCardsModel.Display_CardValue.
                    condition = 1;
                    switch (card.Condition)
                    {
                        case CardCondition.Lightly_Played:
                            condition = 0.85f;
                            break;
                        case CardCondition.Moderately_Played:
                            condition = 0.6f;
                            break;
                        case CardCondition.Heavily_Played:
                            condition = 0.25f;
                            break;
                        case CardCondition.Damaged:
                            condition = 0.06f;
                            break;
                    }
                    // Example: a price of 10.00, quantity 3 and Moderately_Played give 10 * 3 *
                    // 0.6 = 18. A negative price makes the product negative, and the clamp stops
                    // such entries from lowering the total.
                    float cardValue = (card.Card.tcg_cards_price_market * card.Quantity) * condition;
                    value += cardValue > 0 ? cardValue : 0;
                }
                return value;
            }
        }
    }
}
