/*
 * Central app state and data gateway. It keeps two display preferences, stored as JSON booleans in
 * secure storage, and runs the database queries for sets, expansions, cards, products, search, app
 * version and config values through one DataAccess instance. It also counts user actions to show
 * interstitial ads unless an ad-removal purchase is found, and it logs activities tagged with a
 * hashed device id. The constructor starts loading the preferences without waiting, so the
 * properties hold their defaults until storage has been read. Most download methods catch
 * exceptions, log them as Error activities, and return empty results or leave earlier lists
 * untouched.
 */
using DataLibrary.Models;
using Firebase.Auth;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Plugin.InAppBilling;
using Plugin.MauiMTAdmob;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Text;
using Environment = System.Environment;

namespace DataLibrary.Controllers
{
    public class AppController
    {
        /// <summary>
        /// The single DataAccess used by every query and by activity logging in this controller.
        /// </summary>
        private DataAccess data_access = new DataAccess();
        /// <summary>
        /// Product id that RestoreIAP looks for among the store purchases; it is also exposed
        /// through RemoveAdsProductId.
        /// </summary>
        private string remove_ads_product_id = "remove_ads_1";

        /// <summary>
        /// Ad unit identifiers read by callers. Inside this class only admob_InterstitialID_Android
        /// is used, when AdActionClicked loads a new interstitial.
        /// </summary>
        public readonly string admob_appID_Android = "YOUR_ADMOB_APP_ID_ANDROID";
        public readonly string admob_appID_iOS = "YOUR_ADMOB_APP_ID_IOS";
        public readonly string admob_bannerID_Android = "YOUR_ADMOB_BANNER_ID_ANDROID";
        public readonly string admob_bannerID_iOS = "YOUR_ADMOB_BANNER_ID_IOS";
        public readonly string admob_InterstitialID_Android = "YOUR_ADMOB_INTERSTITIAL_ID_ANDROID";
        public readonly string admob_InterstitialID_iOS = "YOUR_ADMOB_INTERSTITIAL_ID_IOS";

        /// <summary>
        /// Sent as the app id with every logged activity.
        /// </summary>
        private readonly int activity_app_id = 1;
        /// <summary>
        /// Filled by CheckAppVersion from the server and compared against app_version_current.
        /// </summary>
        private float app_version_latest;
        private float app_version_current = 1.5f;

        public string TCGPlayerAffiliateLink { get; set; } = string.Empty;
        public string RemoveAdsProductId => remove_ads_product_id;
        public int PageLoadDelayTimer => 300;
        public bool ShowVariants { get; set; } = true;
        public bool ShowFadedImagesOverCardsNotInCollection { get; set; }
        /// <summary>
        /// Running count of ad-eligible actions. It resets to zero each time an interstitial is
        /// shown.
        /// </summary>
        private int TotalActionsClicked { get; set; }
        /// <summary>
        /// Threshold for showing an ad. It starts at 12 and is replaced from the database by
        /// SetAdTrigger after each counted action.
        /// </summary>
        private int TotalActionsClicked_TriggerAd { get; set; } = 12;
        public bool IAP_AdsRemoved { get; set; }
        public double WindowWidth { get; set; }
        public double WindowHeight { get; set; }
        public string AppDownloadLink => "https://play.google.com/store/apps/details?id=com.zenvitra.tcgpokellection";

        public List<SetsModel> Sets { get; set; } = new List<SetsModel>();
        public List<SetsModel> Products { get; set; } = new List<SetsModel>();
        public float AppVersionCurrent => app_version_current;

        public AppController()
        {
            // Init is async void, so the constructor returns before the stored preferences are
            // applied.
            Init();
        }

        /// <summary>
        /// Loads ShowVariants and then ShowFadedCards. When nothing is stored, each one writes its
        /// current default back.
        /// </summary>
        private async void Init()
        {
            await Get_ShowVariants();
            await Get_ShowFadedCards();
        }

        /// <summary>
        /// Any exception from the request counts as offline. The tuple then carries alert title,
        /// message and button text; on success those strings are empty.
        /// </summary>
        public async Task<(bool isConnected, string errorTitle, string errorMsg, string errorBtn)> IsConnectedToInternet()
        {
            using (var client = new HttpClient())
            {
                try
                {
                    // The probe URL comes from the TCG_CONNECTION_CHECK_URL environment variable
                    // and falls back to a well-known site when it is unset.
                    await client.GetStreamAsync(Environment.GetEnvironmentVariable("TCG_CONNECTION_CHECK_URL") ?? "https://www.google.com");
                    return (true, "", "", "");
                }
                catch
                {
                    return (false, "Network Error", "Please check your internet connection and try agaian.", "Close");
                }
            }
        }

        public async Task Set_ShowVariants()
        {
            // Written as JSON "true" or "false" under the same key that Get_ShowVariants reads.
            await SecureStorage.SetAsync("ShowVariants", System.Text.Json.JsonSerializer.Serialize(ShowVariants));
        }

        public async Task Get_ShowVariants()
        {
            // A missing key returns null, which becomes empty here and leads to the current value
            // being saved as the default.
            string result = await SecureStorage.GetAsync("ShowVariants") ?? string.Empty;
            
            if (string.IsNullOrEmpty(result))
            {
                await Set_ShowVariants();
            }
            else
            {
                ShowVariants = System.Text.Json.JsonSerializer.Deserialize<bool>(result);
            }
        }

        public async Task Set_ShowFadedCards()
        {
            // Same JSON boolean format as ShowVariants, under its own key.
            await SecureStorage.SetAsync("ShowFadedCards", System.Text.Json.JsonSerializer.Serialize(ShowFadedImagesOverCardsNotInCollection));
        }

        public async Task Get_ShowFadedCards()
        {
            // Same read-or-initialise pattern as Get_ShowVariants.
            string result = await SecureStorage.GetAsync("ShowFadedCards") ?? string.Empty;

            if (string.IsNullOrEmpty(result))
            {
                await Set_ShowFadedCards();
            }
            else
            {
                ShowFadedImagesOverCardsNotInCollection = System.Text.Json.JsonSerializer.Deserialize<bool>(result);
            }
        }

        /// <summary>
        /// Lazy cache: the database is queried only while the property is empty. If the query
        /// returns an empty string, the next call queries again.
        /// </summary>
        public async Task<string> Get_TCGPlayerAffiliateLink()
        {
            if (string.IsNullOrEmpty(TCGPlayerAffiliateLink))
            {
                string sql = "SELECT tcg_api_affliate_link FROM tcg_api";
                TCGPlayerAffiliateLink = await Task.Run(() => { return data_access.LoadData_Simple(sql); });
            }

            return TCGPlayerAffiliateLink;
        }

        public async Task RestoreIAP()
        {
            // Overwrites the flag with the lookup result. A failed or unreachable store therefore
            // sets it to false, and ads are counted again.
            IAP_AdsRemoved = await WasItemPurchased(remove_ads_product_id);
        }

        /// <summary>
        /// Connects to the store, lists in-app purchases and returns true if any has the given
        /// product id. A failed connection or any exception gives false. The finally block
        /// disconnects on every path, including the early return after a failed connect.
        /// </summary>
        public async Task<bool> WasItemPurchased(string productId)
        {
            var billing = CrossInAppBilling.Current;

            try
            {
                var connected = await billing.ConnectAsync();
                if (!connected) return false;

                var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);

                if (purchases != null && purchases.Any(p => p.ProductId == productId))
                    return true;
            }
            catch (InAppBillingPurchaseException) { }
            catch (Exception) { }
            finally
            {
                await billing.DisconnectAsync();
            }

            return false;
        }

        /// <summary>
        /// Adds actions (default 1) to the counter and shows an interstitial once the counter
        /// reaches the threshold. Example: threshold 12, counter 10, actions 3 gives 13 ≥ 12, so
        /// the ad is shown and the counter goes back to 0. Nothing happens when ads were removed by
        /// purchase.
        /// </summary>
        public void AdActionClicked(int actions = 1)
        {
            if (IAP_AdsRemoved) return;

            TotalActionsClicked += actions;

            if (TotalActionsClicked >= TotalActionsClicked_TriggerAd)
            {
                CrossMauiMTAdmob.Current.ShowInterstitial();
                TotalActionsClicked = 0;
                SaveActivity(ACTIVITIES.Advertisement_Interstitial);
            }

            // Loads an interstitial whenever none is ready, including right after one was shown,
            // so one is ready for the next trigger.
            if (!CrossMauiMTAdmob.Current.IsInterstitialLoaded())
            {
                CrossMauiMTAdmob.Current.LoadInterstitial(admob_InterstitialID_Android);
            }

            // Refreshes the threshold after every counted action. The call is not awaited, so the
            // new value applies from a later action.
            SetAdTrigger();
        }

        /// <summary>
        /// async void, so callers cannot wait for it. A query failure or a non-numeric value is
        /// logged as an Error, and the previous threshold stays in effect.
        /// </summary>
        public async void SetAdTrigger()
        {
            try
            {
                string sql = "SELECT tcg_api_ad_trigger_count FROM tcg_api";
                TotalActionsClicked_TriggerAd = int.Parse( await Task.Run(() => {return data_access.LoadData_Simple(sql); }));
            }
            catch (Exception ex)
            {
                SaveActivity(ACTIVITIES.Error, ex.Message);
            }
        }

        //set|expansion|cards
        public async Task Download_Sets()
        {
            try
            {
                // One row per set with the number of its expansions that are shown in the app,
                // newest release first. Because the WHERE clause tests ts columns, sets with no
                // shown expansion drop out despite the LEFT JOIN.
                string sql = "SELECT DISTINCT ps.*, COUNT(ts.tcg_sets_series) AS total_expansions FROM pokemon_sets ps " +
                    "LEFT JOIN tcg_sets ts ON ps.set_name = ts.tcg_sets_series " +
                    "WHERE ts.tcg_sets_showInApp = 1 " +
                    "GROUP BY ps.set_name " +
                    "ORDER BY release_date DESC;";
                
                // A fixed key passed to LoadData with the query.
                string cache_key = $"sets";
                // If this throws, Sets keeps its previous contents.
                Sets = await Task.Run(() => { return data_access.LoadData<SetsModel, dynamic>(sql, new { }, cache_key); });
            }
            catch (Exception ex)
            {
                SaveActivity(ACTIVITIES.Error, ex.Message);
            }
        }

        public async Task<ObservableCollection<ExpansionsModel>> Download_SelectedSetsExpansions(string set_name)
        {
            try
            {
                // One row per shown expansion of the set, with its count of distinct non-product
                // card numbers, newest published first. The is_product test sits in the ON clause,
                // so an expansion with no cards still appears with a count of 0.
                string sql = $"SELECT ts.*, COUNT(DISTINCT tc.tcg_cards_cardNumber) as total_cards " +
                    $"FROM tcg_sets ts " +
                    $"LEFT JOIN tcg_cards tc ON ts.tcg_sets_group_id = tc.tcg_cards_group_id AND tc.tcg_cards_is_product = 0 " +
                    $"WHERE ts.tcg_sets_series = @set_name AND ts.tcg_sets_showInApp = 1 " +
                    $"GROUP BY ts.tcg_sets_group_id " +
                    $"ORDER BY ts.tcg_sets_published DESC;";
                
                // The set name is part of the key, so each set's expansions get their own key.
                string cache_key = $"{set_name}_expansions";
                return new ObservableCollection<ExpansionsModel>(await Task.Run(() => { return data_access.LoadData<ExpansionsModel, dynamic>(sql, new { set_name }, cache_key); }));
            }
            catch(Exception ex)
            {
                SaveActivity(ACTIVITIES.Error, ex.Message);
                return new ObservableCollection<ExpansionsModel>();
            }
        }

        public async Task<ObservableCollection<CardsModel>> Download_SelectedExpansionsCards(int group_id, string set_name, string expansion_name)
        {
            try
            {
                // CardNumber keeps the text before '/', strips the non-digits and casts the rest
                // to a number. Example: "SV012/198" becomes "SV012", then "012", then 12. Sorting
                // on it puts card 2 before card 10. Code cards and products are excluded.
                string sql = $"SELECT c.*, s.tcg_sets_name_display AS CardExpansion, s.tcg_sets_series AS CardSet," +
                    $" CAST(REGEXP_REPLACE(SUBSTRING_INDEX(c.tcg_cards_cardNumber, '/', 1), '[^0-9]', '') AS UNSIGNED) AS CardNumber " +
                    $"FROM tcg_cards c, tcg_sets s " +
                    $"WHERE s.tcg_sets_group_id = '{group_id}' AND c.tcg_cards_group_id = '{group_id}' AND " +
                    $" tcg_cards_is_product = 0 AND c.tcg_cards_cardNumber NOT LIKE '%Code Card%' " +
                    $" ORDER BY CAST(REGEXP_REPLACE(SUBSTRING_INDEX(c.tcg_cards_cardNumber, '/', 1), '[^0-9]', '') AS UNSIGNED);";
                
                // The key is built from the set and expansion names, not from group_id.
                string cache_key = $"{set_name}_{expansion_name}_cards";
                return new ObservableCollection<CardsModel>(await Task.Run(() => { return data_access.LoadData<CardsModel, dynamic>(sql, new { }, cache_key); }));
            }
            catch (Exception ex)
            {
                SaveActivity(ACTIVITIES.Error, ex.Message);
                return new ObservableCollection<CardsModel>();
            }
        }

        //products
        public async Task Download_Products()
        {
            try
            {
                // Product counts per series. The is_product = 1 test in the WHERE clause keeps
                // only series that have products. Series with an image come first, because IS NULL
                // sorts false before true, and the rest are ordered newest published first.
                string sql = "SELECT s.tcg_sets_series AS set_name, ps.set_image as set_image, COUNT(DISTINCT c.tcg_cards_id) AS set_number_of_products " +
                    "FROM tcg_sets s LEFT JOIN tcg_cards c ON s.tcg_sets_group_id = c.tcg_cards_group_id " +
                    "LEFT JOIN pokemon_sets ps ON ps.set_name = s.tcg_sets_series " +
                    "WHERE c.tcg_cards_cardNumber NOT LIKE '%Code Card%' AND c.tcg_cards_is_product = 1 " +
                    "GROUP BY s.tcg_sets_series " +
                    "ORDER BY ps.set_image IS NULL, s.tcg_sets_published DESC";

                string cache_key = $"products";
                // Product rows reuse SetsModel, with the count returned as set_number_of_products.
                Products = await Task.Run(() => { return data_access.LoadData<SetsModel, dynamic>(sql, new { }, cache_key); });
            }
            catch (Exception ex)
            {
                SaveActivity(ACTIVITIES.Error, ex.Message);
            }
        }

        public async Task<ObservableCollection<CardsModel>> Download_Products_BySet(string set_name)
        {
            try
            {
                // Product items of one series, most recently modified first. No cache key is
                // passed here.
                string sql = $"SELECT c.*, s.tcg_sets_name_display as CardExpansion, s.tcg_sets_series AS CardSet " +
                    $"FROM tcg_cards c LEFT JOIN tcg_sets s ON s.tcg_sets_group_id = c.tcg_cards_group_id " +
                    $"WHERE c.tcg_cards_is_product = 1 " +
                    $"AND c.tcg_cards_cardNumber NOT LIKE '%code card%' " +
                    $"AND s.tcg_sets_series = @set_name " +
                    $"ORDER BY c.tcg_cards_modified DESC";

                return new ObservableCollection<CardsModel>(await Task.Run(() => { return data_access.LoadData<CardsModel, dynamic>(sql, new { set_name }); }));
            }
            catch (Exception ex)
            {
                SaveActivity(ACTIVITIES.Error, ex.Message);
                return new ObservableCollection<CardsModel>();
            }
        }

        //search
        public async Task<string> Download_SearchResults_TotalCount(string search_string)
        {
            try
            {
                // The count is cast to text so it comes back as a string. The term is matched as a
                // substring in six card and set columns. A null term is sent as empty, and '%%'
                // matches any non-null value.
                string sql_count = $"SELECT CAST(COUNT(*) as char) " +
                    $"FROM tcg_cards c, tcg_sets s " +
                    $"WHERE (c.tcg_cards_name LIKE CONCAT('%', @search_string, '%') " +
                    $"OR s.tcg_sets_name LIKE CONCAT('%', @search_string, '%') " +
                    $"OR s.tcg_sets_series LIKE CONCAT('%', @search_string, '%') " +
                    $"OR c.tcg_cards_cardNumber LIKE CONCAT('%', @search_string, '%') " +
                    $"OR c.tcg_cards_rarity LIKE CONCAT('%', @search_string, '%') " +
                    $"OR c.tcg_cards_subType LIKE CONCAT('%', @search_string, '%') ) " +
                    $"AND c.tcg_cards_group_id = s.tcg_sets_group_id " +
                    $"AND c.tcg_cards_cardNumber NOT LIKE '%Code Card%'";
                // .Result blocks a Task.Run worker thread, not the caller. A missing row gives
                // "0".
                return await Task.Run(() => { return data_access.LoadData<string, dynamic>(sql_count, new { search_string = search_string ?? string.Empty }).Result.FirstOrDefault() ?? "0"; });
            }
            catch(Exception ex)
            {
                SaveActivity(ACTIVITIES.Error, ex.Message);
                return "0";
            }
        }

        public async Task<ObservableCollection<CardsModel>> Download_SearchResults(string search_string, int offset, int limit)
        {
            try
            {
                // Uses the same filter as the count query so page totals agree. LIMIT offset,
                // limit pages the rows; for example offset 40, limit 20 returns rows 41 to 60,
                // oldest published first.
                string sql = $"SELECT DISTINCT c.*, s.tcg_sets_name_display AS CardExpansion, s.tcg_sets_series AS CardSet " +
                    $"FROM tcg_cards c, tcg_sets s " +
                    $"WHERE (c.tcg_cards_name LIKE CONCAT('%', @search_string, '%') " +
                    $"OR s.tcg_sets_name LIKE CONCAT('%', @search_string, '%') " +
                    $"OR s.tcg_sets_series LIKE CONCAT('%', @search_string, '%') " +
                    $"OR c.tcg_cards_cardNumber LIKE CONCAT('%', @search_string, '%') " +
                    $"OR c.tcg_cards_rarity LIKE CONCAT('%', @search_string, '%') " +
                    $"OR c.tcg_cards_subType LIKE CONCAT('%', @search_string, '%') ) " +
                    $"AND c.tcg_cards_group_id = s.tcg_sets_group_id " +
                    $"AND c.tcg_cards_cardNumber NOT LIKE '%Code Card%' " +
                    $"ORDER BY s.tcg_sets_published " +
                    $"LIMIT {offset}, {limit}";
                return new ObservableCollection<CardsModel>(await Task.Run(() => { return data_access.LoadData<CardsModel, dynamic>(sql, new { search_string = search_string ?? string.Empty }); }));
            }
            catch(Exception ex)
            {
                SaveActivity(ACTIVITIES.Error, ex.Message);
                return new ObservableCollection<CardsModel>();
            }
        }

        //home page
        public async Task<bool> CheckAppVersion()
        {
            try
            {
                // WHERE 1 is always true, so this reads the version from the config row.
                string sql_get_latest_app_version = "SELECT tcg_api_currentAppVersion FROM tcg_api WHERE 1";

                // With no rows, FirstOrDefault yields 0, and any current version passes.
                app_version_latest = await Task.Run(() => data_access.LoadData<float, dynamic>(sql_get_latest_app_version, new { }).Result.FirstOrDefault());

                // True means up to date. Example: current 1.5 against latest 1.6 gives false. An
                // error also returns false, just like an outdated app.
                return app_version_current >= app_version_latest;
            }
            catch (Exception ex)
            {
                SaveActivity(ACTIVITIES.Error, ex.Message);
                return false;
            }
        }

        public void SaveActivity(ACTIVITIES activity, string description = "")
        {
            // Fire-and-forget: the caller does not wait, and any failure inside the background
            // task is not seen by the caller.
            Task.Run(() =>
            {
                data_access.SaveActivity(GetUID(), activity_app_id, AppVersionCurrent, activity, description);
            });
        }

        private string GetUID()
        {
            // Reads the Android device id, which ties this method to Android. A null id becomes
            // empty and is still hashed, so every such device gets the same value.
            string uid = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId) ?? string.Empty;
            string hashedUid = string.Empty;

            using (SHA256 sha256 = SHA256.Create())
            {
                // SHA-256 over the UTF-8 bytes of the id, so only a hash of the raw id is logged.
                byte[] hashBytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(uid));
                StringBuilder stringBuilder = new StringBuilder();
                
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    // "x2" writes two lowercase hex digits per byte, so 32 bytes become a
                    // 64-character string.
                    stringBuilder.Append(hashBytes[i].ToString("x2"));
                }
                hashedUid = stringBuilder.ToString();
            }
            return hashedUid;
        }

        //images
        public async Task<byte[]> GetImageAsByteArray(string imageUrl)
        {
            // No try/catch here: request failures reach the caller, unlike in
            // DownloadAndSaveImageAsync.
            using (var httpClient = new HttpClient())
            {
                return await httpClient.GetByteArrayAsync(imageUrl);
            }
        }


        public async Task<string> DownloadAndSaveImageAsync(string imageUrl, string fileName)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var data = await httpClient.GetByteArrayAsync(imageUrl);

                    // The file lands in the app cache directory under the name the caller gives.
                    // WriteAllBytesAsync replaces any existing file with that name.
                    string filePath = Path.Combine(FileSystem.CacheDirectory, fileName);

                    // Write data to the file
                    await File.WriteAllBytesAsync(filePath, data);

                    return filePath;
                }
            }
            catch (Exception ex)
            {
                // Failures go only to the console, not to the activity log. The empty string tells
                // the caller nothing was saved.
                Console.WriteLine("Error downloading or saving image: " + ex.Message);
                return string.Empty;
            }
        }

    }
}

namespace DataLibrary
{
    /// <summary>
    /// Activity kinds passed to SaveActivity. This controller logs Error and
    /// Advertisement_Interstitial.
    /// </summary>
    public enum ACTIVITIES
    {
        App_Open,
        App_Close,
        Login,
        Logout,
        Account_Created,
        Account_Updated,
        Account_Deleted,
        Error,
        Advertisement_Banner,
        Advertisement_Interstitial,
        Advertisement_RewardedVideo,
        IAP
    }
}
