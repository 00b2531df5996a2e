/*
 * A card set record that mixes bindable properties with public tcg_sets_ fields. Its Display_
 * properties turn raw values into page text, falling back when the name or release date is
 * missing, and a generated observable property holds a total collection value that is assigned
 * from outside.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DataLibrary.Models
{
    public partial class SetsModel : ObservableObject
    {
        public int ID { get; set; }
        public string set_name { get; set; } = "";
        public string set_image { get; set; }
        public DateTime? release_date { get; set; }
        public string total_expansions { get; set; }
        public string set_number_of_products { get; set; }
        public string SetsPage_TitleDisplay
        {
            get
            {
                // With no release date, the current date is shown. The time part is dropped, and
                // MMMM uses the current culture's month names, so 5 March 2023 shows as "Released
                // on March 05, 2023." under an English culture.
                DateTime shown_date = DateTime.Now;
                if (release_date != null)
                {
                    shown_date = new DateTime(release_date.Value.Year, release_date.Value.Month, release_date.Value.Day);
                }
                return $"Released on {shown_date.ToString("MMMM dd, yyyy")}.";
            }
        }
        public string Display_TotalExpansions
        {
            // A null count interpolates as empty text, giving " expansions".
            get { return $"{total_expansions} expansions"; }
        }
        public string Display_NumberOfProducts
        {
            get { return $"{set_number_of_products} products found"; }
        }


        //////////////////////////////////////////////
        // POCO CONTENT.
        public int tcg_sets_id;
        public int tcg_sets_category_id;
        public int tcg_sets_group_id;
        public string tcg_sets_name = "";
        public string tcg_sets_name_display = "";
        public string tcg_sets_image_logo = "";
        public string tcg_sets_image_symbol = "";
        public string tcg_sets_series = "";
        public string tcg_sets_abbreviation = "";
        public int tcg_sets_printed_total = 0;
        public int tcg_sets_overall_total = 0;
        public DateTime tcg_sets_published = DateTime.Now;
        public DateTime tcg_sets_modified = DateTime.Now;
        public int tcg_sets_isSupplemental = 0;
        public int tcg_sets_showInApp = 0;
        public string Display_SetName
        {
            get
            {
                // A null name and an empty name both fall back to "Misc Products".
                if (!string.IsNullOrEmpty(set_name))
                {
                    return set_name; 
                }
                else
                {
                    return "Misc Products";
                }
            }
        }
        /// <summary>
        /// The toolkit generates a Display_TotalCollectionValue property that raises change
        /// notification when it is set.
        /// </summary>
        [ObservableProperty]
        public string display_TotalCollectionValue = string.Empty;
    }
}
