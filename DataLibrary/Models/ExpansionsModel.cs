/*
 * Holds one expansion row as read from the data source. It adds two read-only values worked out
 * from that row: a card-count caption and whether the set is still to come. It also has a
 * collection-value string that raises change notifications, so views bound to it update when the
 * value is filled in later.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DataLibrary.Models
{
    /// <summary>
    /// One tcg_sets row (an expansion of a set) with its card count.
    /// </summary>
    public partial class ExpansionsModel : ObservableObject
    {
        public int tcg_sets_id { get; set; }
        public int tcg_sets_category_id { get; set; }
        public int tcg_sets_group_id { get; set; }
        public string tcg_sets_name { get; set; } = "";
        public string tcg_sets_name_display { get; set; } = "";
        public string tcg_sets_image_logo { get; set; } = "";
        public string tcg_sets_image_symbol { get; set; } = "";
        public string tcg_sets_series { get; set; } = "";
        public string tcg_sets_abbreviation { get; set; } = "";
        public int tcg_sets_printed_total { get; set; }
        public int tcg_sets_overall_total { get; set; }
        public DateTime tcg_sets_published { get; set; }
        public DateTime tcg_sets_modified { get; set; }
        public int tcg_sets_isSupplemental { get; set; }
        public int tcg_sets_showInApp { get; set; }
        /// <summary>
        /// It has no initializer, so while it is unset the caption below reads " cards".
        /// </summary>
        public string total_cards { get; set; }

        /// <summary>
        /// Example: total_cards "151" gives "151 cards". The string is used as it stands, with no
        /// number formatting.
        /// </summary>
        public string Display_TotalCards
        {
            get { return $"{total_cards} cards"; }
        }

        /// <summary>
        /// True while the expansion's publication date is still ahead.
        /// </summary>
        public bool ComingSoon
        {
            // Compares with the local clock. A set published later today still counts as coming
            // soon until that moment passes.
            get { return tcg_sets_published > DateTime.Now; }
        }

        /// <summary>
        /// The toolkit's source generator makes the notifying property Display_TotalCollectionValue
        /// from this field, which is why the class is partial. Writing the field directly raises no
        /// change notification.
        /// </summary>
        [ObservableProperty]
        public string display_TotalCollectionValue = string.Empty;
    }
}
