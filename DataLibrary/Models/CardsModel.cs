using CommunityToolkit.Mvvm.ComponentModel;

namespace DataLibrary.Models
{
    /// <summary>
    /// One tcg_cards row (a card variant or a sealed product) with the aliases the card queries add.
    /// </summary>
    public partial class CardsModel : ObservableObject
    {
        public int tcg_cards_id { get; set; }
        public int tcg_cards_group_id { get; set; }
        public int tcg_cards_product_id { get; set; }
        public string tcg_cards_name { get; set; } = "";
        public string tcg_cards_cardNumber { get; set; } = "";
        public string tcg_cards_rarity { get; set; } = "";
        public string tcg_cards_subType { get; set; } = "";
        public string tcg_cards_image_url { get; set; } = "";
        public int tcg_cards_is_product { get; set; }
        // A negative price means there is no price data.
        public float tcg_cards_price_directLow { get; set; }
        public float tcg_cards_price_low { get; set; }
        public float tcg_cards_price_mid { get; set; }
        public float tcg_cards_price_high { get; set; }
        public float tcg_cards_price_market { get; set; }
        public DateTime tcg_cards_last_sync { get; set; }
        public DateTime tcg_cards_modified { get; set; }

        public string CardSet { get; set; } = "";
        public string CardExpansion { get; set; } = "";
        public int CardNumber { get; set; }

        /// <summary>
        /// The name followed by the card number; sealed products have no number.
        /// </summary>
        public string tcg_CardsPage_DisplayName
        {
            get { return string.IsNullOrEmpty(tcg_cards_cardNumber) ? tcg_cards_name : $"{tcg_cards_name} {tcg_cards_cardNumber}"; }
        }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CollectionIconSource))]
        private bool isInCollection;

        public string CollectionIconSource
        {
            get { return IsInCollection ? "icon_in_collection.png" : "icon_add_to_collection.png"; }
        }

        /// <summary>
        /// Marks a variant (a later row of the same product) on the cards page.
        /// </summary>
        [ObservableProperty]
        private bool showSubType;
    }
}
