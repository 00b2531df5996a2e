/*
 * Keeps the signed-in user's account, card collection and named card lists in step across three
 * stores: the Firebase auth client, the users, users_collections and users_lists tables reached
 * through DataAccess, and SecureStorage under the keys "user", "DeviceCollection" and "my_lists".
 * The collection and the lists are each kept as one JSON string per user in a single column, and
 * are read and written whole. Edits to the collection or lists are written to the device first,
 * then to the database only when User.Id is above zero. Sign-in, LoadUser_FromDevice or
 * CreateAccount must set User before the database loads and saves run, since those queries key on
 * User.Id. Most failures are logged through app_controller.SaveActivity with ACTIVITIES.Error
 * instead of being thrown.
 */
using Dapper;
using DataLibrary.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using System.Collections.ObjectModel;
using System.Text.Json;


namespace DataLibrary.Controllers
{
    public partial class AccountController
    {
        /// <summary>
        /// Set only by the constructor; used for account creation, sign-in, password reset and
        /// deleting the current auth user.
        /// </summary>
        private Firebase.Auth.FirebaseAuthClient? auth_client;
        /// <summary>
        /// Each catch block in this class passes the exception message to this controller's
        /// SaveActivity; the exception is not rethrown.
        /// </summary>
        private AppController? app_controller;
        /// <summary>
        /// Raised on the main thread by CollectionPricesUpdated, after
        /// UpdateCollectionValues_FromDB has copied fresh prices into DeviceCollection.
        /// </summary>
        public event EventHandler<EventArgs>? CollectionPricesUpdated_Event;

        /// <summary>
        /// Runs every query in this class; most calls are wrapped in Task.Run so the database work
        /// runs on the thread pool.
        /// </summary>
        private DataAccess data_access = new();
        /// <summary>
        /// User.Id keys every per-user query; SaveCollection_Device and SaveLists skip the database
        /// while it is zero or below.
        /// </summary>
        public UserModel User { get; set; } = new();
        /// <summary>
        /// The add methods keep one entry per tcg_cards_id. The load methods assign a new instance,
        /// so handlers attached to the previous instance's CollectionChanged do not see later
        /// changes.
        /// </summary>
        public ObservableCollection<DeviceCollectionModel> DeviceCollection { get; set; } = new();
        /// <summary>
        /// CreateList keeps names unique; DeleteList and RemoveCardFromList find a list by Id,
        /// while AddCardToList finds it by Name.
        /// </summary>
        public List<ListModel> Lists { get; set; } = new();


        public AccountController(Firebase.Auth.FirebaseAuthClient authClient, AppController appController)
        {
            auth_client = authClient;
            app_controller = appController;
        }


        #region User - Accounts


        /// <summary>
        /// Creates the auth user first, passing the email as the display name, then inserts a users
        /// row only if none exists for that email. Returns true only when the new row and its
        /// collection and lists rows were inserted; returns false if a row already exists or any
        /// step throws.
        /// </summary>
        public async Task<bool> CreateAccount(string email, string password)
        {
            try
            {
                await auth_client.CreateUserWithEmailAndPasswordAsync(email, password, email);

                // User is replaced before the database work so the insert below can fill in its
                // Id.
                User = new UserModel
                {
                    Email = email,
                    Password = password,
                    Created = DateTime.Now
                };

                // Save User to DB first to get User Id back

                // First let's look if the user exits
                var sql_check_user = "SELECT * FROM users WHERE Email = @Email";
                var params_check_user = new { Email = email };

                // Looks up the email first so the same address never gets a second users row from
                // this method.
                var getResults_User = await Task.Run(() => data_access.LoadData<UserModel, dynamic>(sql_check_user, params_check_user));
                if (getResults_User.Count == 0)
                {

                    // Insert new user
                    var sql_insert_user = "INSERT INTO users (Email) VALUES (@Email)";
                    var params_insert_user = new { Email = email };
                    // The id returned by the insert becomes User.Id, which the next inserts and
                    // all later collection and list queries use.
                    User.Id = await Task.Run(() => data_access.SaveData_ReturnId<dynamic>(sql_insert_user, params_insert_user));

                    // Create collection and Lists for user
                    var sql_insert_collection_and_lists = "INSERT INTO users_collections (UserId) VALUES (@Uid); INSERT INTO users_lists (UserId) VALUES (@Uid); ";
                    // Creates one empty row in each per-user table, so the UPDATE statements in
                    // SaveCollection_ToDB and SaveLists_ToDB have a row to change; an UPDATE with
                    // no matching row changes nothing.
                    var params_insert_collection_and_lists = new { Uid = User.Id };
                    // Runs through LoadData because the batch returns no rows; the result is
                    // ignored.
                    await Task.Run(() => data_access.LoadData<dynamic, dynamic>(sql_insert_collection_and_lists, params_insert_collection_and_lists));
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Logged only; the caller sees false and gets no detail.
                app_controller.SaveActivity(ACTIVITIES.Error, ex.Message ?? "");
                return false;
            }
        }


        /// <summary>
        /// Returns true whenever the auth sign-in succeeds, even if no users row matches the email;
        /// in that case User becomes a new default model. Any exception, including a failed
        /// sign-in, is logged and gives false.
        /// </summary>
        public async Task<bool> Signin_EmailPassword(string email, string password)
        {
            try
            {
                await auth_client.SignInWithEmailAndPasswordAsync(email, password);

                // Build a model with signed-in user ID
                var sql_get_user = "SELECT * FROM users WHERE Email = @Email";
                var params_get_user = new { Email = email };
                // The .Result wait runs inside Task.Run, so it blocks a pool thread rather than
                // the caller; FirstOrDefault gives null when no row matches.
                var user = await Task.Run(() => data_access.LoadData<UserModel, dynamic>(sql_get_user, params_get_user).Result.FirstOrDefault());

                User = user ?? new();
                // The password stays on User, so a later SaveUser_ToDevice writes it into
                // SecureStorage along with the rest of the model.
                User.Password = password;

                return true;
            }
            catch (Exception ex)
            {
                // Handle sign-in exception
                app_controller.SaveActivity(ACTIVITIES.Error, ex.Message ?? "");
                return false;
            }
        }


        /// <summary>
        /// Clears the in-memory state and the three SecureStorage keys; the auth client is not
        /// called. The collection and lists are cleared in place, so anything bound to these
        /// instances sees them empty.
        /// </summary>
        public void Signout()
        {
            User = new();
            DeviceCollection.Clear();
            Lists.Clear();
            DeleteUser_FromDevice();
        }


        /// <summary>
        /// Errors are only logged, so the caller cannot tell whether the reset email was sent.
        /// </summary>
        public async Task SendForgotPasswordLink(string email)
        {
            try
            {
                await auth_client.ResetEmailPasswordAsync(email);
            }
            catch (Exception ex)
            {
                // Handle exception
                app_controller.SaveActivity(ACTIVITIES.Error, ex.Message ?? "");
            }
        }


        /// <summary>
        /// Deletes in order: auth user, database rows, device data. A failure at one step returns
        /// false and skips the steps after it, so device data is removed only after both remote
        /// deletes succeed.
        /// </summary>
        public async Task<bool> DeleteAccount()
        {
            // Delete the user in the firebase auth
            try
            {
                // Acts on the auth client's current user, not on User, so a user must be signed in
                // on the client.
                await auth_client.User.DeleteAsync();
            }
            catch (Exception ex)
            {
                app_controller.SaveActivity(ACTIVITIES.Error, ex.Message ?? "");
                return false;
            }

            // Delete user from database
            try
            {
                // One batch removes the users row and both per-user rows keyed by User.Id.
                var sql_delete_user = "DELETE FROM users WHERE Id = @Id; DELETE FROM users_collections WHERE UserId = @Id; DELETE FROM users_lists WHERE UserId = @Id;";
                var params_delete_user = new { Id = User.Id };
                await Task.Run(() => data_access.LoadData<dynamic, dynamic>(sql_delete_user, params_delete_user));
            }
            catch (Exception ex)
            {
                app_controller.SaveActivity(ACTIVITIES.Error, ex.Message ?? "");
                return false;
            }

            DeleteUser_FromDevice();
            User = new();

            return true;
        }


        #region Save user to and from device


        /// <summary>
        /// Serializes the whole UserModel, password included, under "user"; nothing here catches a
        /// storage or serialization error.
        /// </summary>
        public async Task SaveUser_ToDevice()
        {
            await SecureStorage.SetAsync("user", JsonSerializer.Serialize<UserModel>(User));
        }


        /// <summary>
        /// Returns true whenever a non-empty value is stored; if it deserializes to null, User
        /// becomes a new model and the result is still true.
        /// </summary>
        public async Task<bool> LoadUser_FromDevice()
        {
            var user = await SecureStorage.GetAsync("user");

            if (!string.IsNullOrEmpty(user))
            {
                User = JsonSerializer.Deserialize<UserModel>(user) ?? new();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Shared by Signout and DeleteAccount; it removes the user, collection and lists keys
        /// together.
        /// </summary>
        public void DeleteUser_FromDevice()
        {
            SecureStorage.Remove("user");

            DeleteCollection_FromDevice();
            DeleteLists_FromDevice();
        }


        #endregion


        #endregion




        #region Saving And Loading Users Collection To And From DB


        /// <summary>
        /// Every exception is caught here.
        /// </summary>
        public async Task LoadCollection_FromDB()
        {
            // A missing row and a null column both end up as an empty string, and then
            // DeviceCollection is left as it was.
            try
            {
                // Get the users collection
                var sql_load_collection = "SELECT Collection FROM users_collections WHERE UserId = @Id";
                var params_load_collection = new { Id = User.Id };
                var json_collection = await Task.Run(() => data_access.LoadData<string, dynamic>(sql_load_collection, params_load_collection).Result.FirstOrDefault()) ?? string.Empty;

                if (!string.IsNullOrEmpty(json_collection))
                {
                    // Replaces the collection instance rather than filling the existing one.
                    DeviceCollection = JsonSerializer.Deserialize<ObservableCollection<DeviceCollectionModel>>(json_collection) ?? new();
                    // Not awaited, because the method is async void, so this method returns before
                    // prices are refreshed; CollectionPricesUpdated_Event marks when the refresh
                    // is done.
                    UpdateCollectionValues_FromDB();
                }
            }
            catch (Exception ex)
            {
                app_controller.SaveActivity(ACTIVITIES.Error, ex.Message ?? "");
            }
        }


        /// <summary>
        /// Builds an OR chain of card ids with the values written into the SQL text. For ids 5 and
        /// 9 it gives "SELECT * FROM tcg_cards WHERE tcg_cards_id = 5  OR tcg_cards_id = 9 ", then
        /// copies the prices from the returned rows into the matching entries.
        /// </summary>
        private async void UpdateCollectionValues_FromDB()
        {
            try
            {
                // Create a sql string that contains all of the tcg_card_ids that are in the Collection
                var sql_card_ids = $"SELECT * FROM tcg_cards WHERE ";
                int count = 0;
                foreach (var card in DeviceCollection)
                {
                    sql_card_ids += $"tcg_cards_id = {card.card.tcg_cards_id} ";
                    // count tracks the position, so " OR " follows every id except the last; for
                    // two cards it is added once, when count is 0.
                    if (count < DeviceCollection.Count - 1)
                    {
                        sql_card_ids += " OR ";
                    }
                    count++;
                }

                // Load the cards and update the values on the DeviceCollection
                // run all data access on the threadpool
                var cards = await Task.Run(() => data_access.LoadData<CardsModel, dynamic>(sql_card_ids, new { }));
                // For each returned row, the matching entry gets the sync time and the five price
                // fields; Quantity is not touched.
                foreach (var updated_price in cards)
                {
                    // Takes the first entry with the id; the add methods keep ids unique, so there
                    // is normally at most one.
                    var cardToUpdate = DeviceCollection.Where(x => x.card.tcg_cards_id == updated_price.tcg_cards_id).FirstOrDefault();
                    if (cardToUpdate is not null)
                    {
                        cardToUpdate.card.tcg_cards_last_sync = updated_price.tcg_cards_last_sync;
                        cardToUpdate.card.tcg_cards_price_directLow = updated_price.tcg_cards_price_directLow;
                        cardToUpdate.card.tcg_cards_price_low = updated_price.tcg_cards_price_low;
                        cardToUpdate.card.tcg_cards_price_mid = updated_price.tcg_cards_price_mid;
                        cardToUpdate.card.tcg_cards_price_high = updated_price.tcg_cards_price_high;
                        cardToUpdate.card.tcg_cards_price_market = updated_price.tcg_cards_price_market;
                    }
                }

                // Writes the collection to the device, and to the database when User.Id is above
                // zero; the save is not awaited.
                SaveCollection_Device();       // Save data to device
                // Because the save above is async void, the event can fire before the save has
                // finished.
                CollectionPricesUpdated();     // fire Collection Updated event
            }
            catch (Exception ex)
            {
                app_controller.SaveActivity(ACTIVITIES.Error, ex.Message ?? "");
            }
        }


        /// <summary>
        /// Writes the whole collection as JSON into the user's row made by CreateAccount; an error
        /// is logged, not thrown.
        /// </summary>
        public async Task SaveCollection_ToDB()
        {
            try
            {
                var collectionJson = JsonSerializer.Serialize(DeviceCollection);
                var sql_update_collection = "UPDATE users_collections SET Collection = @CollectionString WHERE UserId = @Uid";
                var params_update_collection = new { CollectionString = collectionJson, Uid = User.Id };
                // The task is awaited, so this catch also sees the update's errors.
                await Task.Run(() => data_access.SaveData_ReturnId<dynamic>(sql_update_collection, params_update_collection));
            }
            catch (Exception ex)
            {
                app_controller.SaveActivity(ACTIVITIES.Error, ex.Message ?? "");
            }
        }


        /// <summary>
        /// BeginInvokeOnMainThread queues the raise so handlers can update the UI, and returns
        /// without waiting for them.
        /// </summary>
        public void CollectionPricesUpdated()
        {
            // pass the UI thread
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CollectionPricesUpdated_Event?.Invoke(this, EventArgs.Empty);
            });
        }


        #endregion




        #region Saving And Loading Collection to And From device


        /// <summary>
        /// Reads the device copy; when the key is missing or empty, the current collection stays as
        /// it is.
        /// </summary>
        public async Task LoadCollection_Device()
        {
            var new_collection = await SecureStorage.GetAsync("DeviceCollection");
            if (!string.IsNullOrEmpty(new_collection))
                DeviceCollection = JsonSerializer.Deserialize<ObservableCollection<DeviceCollectionModel>>(new_collection) ?? new();
        }


        /// <summary>
        /// async void, so callers cannot await it and continue before either write has finished;
        /// SaveCollection_ToDB catches its own errors.
        /// </summary>
        public async void SaveCollection_Device()
        {
            await SecureStorage.SetAsync("DeviceCollection", JsonSerializer.Serialize(DeviceCollection));

            // Also save to DB
            if (User.Id > 0)
                await SaveCollection_ToDB();
        }


        private void DeleteCollection_FromDevice()
        {
            SecureStorage.Remove("DeviceCollection");
        }


        /// <summary>
        /// The two-argument overload sets the quantity rather than adding to it, so calling this
        /// for a card already held resets its quantity to 1.
        /// </summary>
        public void AddCardToCollection_Device(CardsModel card)
        {
            AddCardToCollection_Device(card, 1);
        }


        public void AddCardToCollection_Device(CardsModel card, int quantity)
        {
            // A zero or negative quantity removes the card's entry instead, e.g. quantity 0 for
            // card id 7 removes the entry for id 7.
            if (quantity <= 0)
                RemoveCardFromCollection_Device(card);
            else
            {
                // Create new model
                var new_card = new DeviceCollectionModel
                {
                    card = card,
                    Quantity = quantity
                };

                // See if the card is already listed
                if (DeviceCollection.Where(x => x.card.tcg_cards_id == new_card.card.tcg_cards_id).ToList().Count <= 0)
                    // Add new
                    DeviceCollection.Add(new_card);
                else
                    // Update existing
                    DeviceCollection.Where(x => x.card.tcg_cards_id == new_card.card.tcg_cards_id).ToList()[0].Quantity = quantity;
                // Saved only on this branch; the removal branch saves inside
                // RemoveCardFromCollection_Device, and only when something was removed.
                SaveCollection_Device();
            }
        }


        /// <summary>
        /// Adds new ids with quantity 1 and leaves existing entries unchanged; a repeated card in
        /// the input is found as existing on its second pass and skipped. The collection is saved
        /// once, after the loop.
        /// </summary>
        public void AddListOfCardsToCollection_Device(List<CardsModel> cards)
        {
            foreach (var card in cards)
            {
                // See if the card is already listed
                var existing_card = DeviceCollection.FirstOrDefault(x => x.card.tcg_cards_id == card.tcg_cards_id);
                if (existing_card is null)
                {
                    // Save a new instance of the card model
                    var new_card = new DeviceCollectionModel
                    {
                        card = card,
                        Quantity = 1
                    };
                    DeviceCollection.Add(new_card);
                }
            }
            SaveCollection_Device();
        }


        /// <summary>
        /// Removes the entry for each id present and skips the rest; the collection is saved once,
        /// even if nothing was removed.
        /// </summary>
        public void RemoveListOfCardsFromCollection_Device(List<CardsModel> cards)
        {
            foreach (var card in cards)
            {
                // See if the card is already listed
                var existing_card = DeviceCollection.FirstOrDefault(x => x.card.tcg_cards_id == card.tcg_cards_id);
                if (existing_card is not null)
                {
                    DeviceCollection.Remove(existing_card);
                }
            }
            SaveCollection_Device();
        }


        /// <summary>
        /// Saves only when an entry with the id existed and was removed.
        /// </summary>
        public void RemoveCardFromCollection_Device(CardsModel card)
        {
            if (DeviceCollection.Where(x => x.card.tcg_cards_id == card.tcg_cards_id).ToList().Count > 0)
            {
                DeviceCollection.Remove(DeviceCollection.Where(x => x.card.tcg_cards_id == card.tcg_cards_id).First());
                SaveCollection_Device();
            }
        }



        #endregion




        #region Saving And Loading Users Lists To And From DB


        /// <summary>
        /// Writes all lists as one JSON string into the user's users_lists row; an error is logged,
        /// not thrown.
        /// </summary>
        public async Task SaveLists_ToDB()
        {
            try
            {
                var listsJson = JsonSerializer.Serialize(Lists);
                var sql_update_lists = "UPDATE users_lists SET Lists = @ListString WHERE UserId = @Uid";
                var params_update_lists = new { ListString = listsJson, Uid = User.Id };
                await Task.Run(() => data_access.SaveData_ReturnId<dynamic>(sql_update_lists, params_update_lists));
            }
            catch (Exception ex)
            {
                app_controller.SaveActivity(ACTIVITIES.Error, ex.Message ?? "");
            }
        }


        /// <summary>
        /// A missing row or an empty value leaves Lists unchanged; otherwise the list is replaced
        /// whole.
        /// </summary>
        public async Task LoadLists_FromDB()
        {
            try
            {
                // Get the users Lists
                var sql_load_lists = "SELECT Lists FROM users_lists WHERE UserId = @Id";
                var params_load_lists = new { Id = User.Id };
                var json_lists = await Task.Run(() => data_access.LoadData<string, dynamic>(sql_load_lists, params_load_lists).Result.FirstOrDefault()) ?? string.Empty;
                if (!string.IsNullOrEmpty(json_lists))
                    Lists = JsonSerializer.Deserialize<List<ListModel>>(json_lists) ?? new();
            }
            catch (Exception ex)
            {
                app_controller.SaveActivity(ACTIVITIES.Error, ex.Message ?? "");
            }
        }


        #endregion




        #region Save Lists And to From device


        /// <summary>
        /// Reads the device copy under "my_lists", not the database; a missing or empty value
        /// leaves Lists unchanged.
        /// </summary>
        public async Task DownloadLists()
        {
            var new_lists = await SecureStorage.GetAsync("my_lists");
            if (!string.IsNullOrEmpty(new_lists))
                Lists = JsonSerializer.Deserialize<List<ListModel>>(new_lists) ?? new();
        }


        private void DeleteLists_FromDevice()
        {
            SecureStorage.Remove("my_lists");
        }


        /// <summary>
        /// Names are compared with exact, case-sensitive string equality; on a duplicate it returns
        /// false without adding or saving.
        /// </summary>
        public async Task<bool> CreateList(ListModel list)
        {
            // See if the list name is already taken
            if (Lists.FirstOrDefault(x => x.Name == list.Name) != null)
                return false;

            Lists.Add(list);
            await SaveLists();
            return true;
        }


        /// <summary>
        /// The device write finishes before the database write starts; the database write runs only
        /// when User.Id is above zero.
        /// </summary>
        public async Task SaveLists()
        {
            await SecureStorage.SetAsync("my_lists", JsonSerializer.Serialize(Lists));

            // Also save to DB
            if (User.Id > 0)
                await SaveLists_ToDB();
        }


        public async Task DeleteList(ListModel list)
        {
            // When no list has the Id, a new ListModel is passed to Remove instead, and SaveLists
            // still runs.
            var toDelete = Lists.FirstOrDefault(x => x.Id == list.Id) ?? new();
            Lists.Remove(toDelete);
            await SaveLists();
        }


        public async Task AddCardToList(ListModel list, ListCardsModel card)
        {
            // Matches the list by Name, so the Name of the argument must equal a stored list's
            // Name.
            var stored_list = Lists.FirstOrDefault(x => x.Name == list.Name);

            // A card is identified by its id together with its Condition. With id 12 "NM" quantity
            // 2 stored, adding id 12 "NM" quantity 3 gives 5, while id 12 "LP" becomes a separate
            // entry.
            var stored_card = stored_list?.Cards.FirstOrDefault(x => x.Card.tcg_cards_id == card.Card.tcg_cards_id && x.Condition == card.Condition);

            // If no list has that name, stored_list is null and the null-conditional operator
            // skips the add, but SaveLists still runs.
            if (stored_card is null)
                stored_list?.Cards.Add(card);
            else
                stored_card.Quantity += card.Quantity;

            await SaveLists();
        }


        /// <summary>
        /// Removes the whole matching entry whatever its quantity, and saves only when an entry was
        /// removed.
        /// </summary>
        public async Task RemoveCardFromList(ListModel list, ListCardsModel card)
        {
            var stored_list = Lists.FirstOrDefault(x => x.Id == list.Id);
            if (stored_list is not null)
            {
                var stored_card = stored_list.Cards.FirstOrDefault(c => c.Card.tcg_cards_id == card.Card.tcg_cards_id && c.Condition == card.Condition);
                if (stored_card is not null)
                {
                    stored_list.Cards.Remove(stored_card);
                    await SaveLists();
                }
            }
        }


        /// <summary>
        /// Refreshes the prices of one list's cards by card id, the same way
        /// UpdateCollectionValues_FromDB does for the collection. It returns at once if
        /// HasBeenUpdatedToday is already set; this class only ever sets that flag, never clears
        /// it. The lists are not saved here.
        /// </summary>
        public async Task UpdateListValues_FromDB(ListModel list)
        {
            if (list.HasBeenUpdatedToday)
                return;

            try
            {
                // Create a sql string that contains all of the tcg_card_ids that are in the list
                var sql_card_ids = $"SELECT * FROM tcg_cards WHERE ";
                // Same separator logic as the collection query: " OR " goes after each id except
                // the last.
                int count = 0;
                foreach (var card in list.Cards)
                {
                    sql_card_ids += $"tcg_cards_id = {card.Card.tcg_cards_id} ";
                    if (count < list.Cards.Count - 1)
                    {
                        sql_card_ids += " OR ";
                    }
                    count++;
                }
                // A list with no cards has no ids to ask for, so no query is run.
                var cards = list.Cards.Count == 0 ? new List<CardsModel>() : await Task.Run(() => data_access.LoadData<CardsModel, dynamic>(sql_card_ids, new { }));

                // Load the cards and update the values on the Users list
                foreach (var updated_price in cards)
                {
                    // The first card with the id is updated; the same card id held under two
                    // conditions gets only the first one refreshed.
                    var cardToUpdate = list.Cards.Where(x => x.Card.tcg_cards_id == updated_price.tcg_cards_id).FirstOrDefault();
                    if (cardToUpdate is not null)
                    {
                        cardToUpdate.Card.tcg_cards_last_sync = updated_price.tcg_cards_last_sync;
                        cardToUpdate.Card.tcg_cards_price_directLow = updated_price.tcg_cards_price_directLow;
                        cardToUpdate.Card.tcg_cards_price_low = updated_price.tcg_cards_price_low;
                        cardToUpdate.Card.tcg_cards_price_mid = updated_price.tcg_cards_price_mid;
                        cardToUpdate.Card.tcg_cards_price_high = updated_price.tcg_cards_price_high;
                        cardToUpdate.Card.tcg_cards_price_market = updated_price.tcg_cards_price_market;
                    }
                }

                // Set only after the refresh succeeds, so a failed refresh is tried again on the
                // next call.
                list.HasBeenUpdatedToday = true;
            }
            catch (Exception ex)
            {
                app_controller.SaveActivity(ACTIVITIES.Error, ex.Message ?? "");
            }
        }


        /// <summary>
        /// A failure is logged as an error; callers may await it.
        /// </summary>
        public async Task UpdateAllListData()
        {
            // For each list that has cards, runs one parameterized query matching product id and
            // subType pairs, then copies the prices to the list's cards. Unlike
            // UpdateListValues_FromDB, it does not copy the sync time, set HasBeenUpdatedToday or
            // save. The try surrounds the whole loop, so one failing list stops the lists after
            // it.
            try
            {
                foreach (var list in Lists)
                {
                    if (list.Cards.Count == 0) continue;

                    // Build the SQL query
                    string sql_card_ids = string.Empty;
                    var sql_params = new DynamicParameters();
                    for (int i = 0; i < list.Cards.Count; i++)
                    {
                        var card = list.Cards[i];
                        // The index suffix keeps parameter names unique. Two cards give "(
                        // tcg_cards_product_id = @ProductId0 AND tcg_cards_subType = @SubType0 )
                        // OR ( tcg_cards_product_id = @ProductId1 AND tcg_cards_subType =
                        // @SubType1 )".
                        sql_card_ids += $"( tcg_cards_product_id = @ProductId{i} AND tcg_cards_subType = @SubType{i} )";
                        sql_params.Add($"ProductId{i}", card.Card.tcg_cards_product_id);
                        sql_params.Add($"SubType{i}", card.Card.tcg_cards_subType);
                        if (i < list.Cards.Count - 1)
                        {
                            sql_card_ids += " OR ";
                        }
                    }
                    string sql_get_cards_from_list = "SELECT * FROM tcg_cards WHERE " + sql_card_ids;

                    // Load the current rows of the list's cards
                    var cards = await data_access.LoadData<CardsModel, dynamic>(sql_get_cards_from_list, sql_params);

                    // Copy each fetched row's prices onto the list cards with the same product id and subType
                    foreach (var card in cards)
                    {
                        // Every list card with the same product id and subType is updated, so one
                        // product held under several conditions gets the same prices.
                        foreach (var cardToUpdate in list.Cards.Where(x => x.Card.tcg_cards_product_id == card.tcg_cards_product_id && x.Card.tcg_cards_subType == card.tcg_cards_subType))
                        {
                            cardToUpdate.Card.tcg_cards_price_directLow = card.tcg_cards_price_directLow;
                            cardToUpdate.Card.tcg_cards_price_low = card.tcg_cards_price_low;
                            cardToUpdate.Card.tcg_cards_price_mid = card.tcg_cards_price_mid;
                            cardToUpdate.Card.tcg_cards_price_high = card.tcg_cards_price_high;
                            cardToUpdate.Card.tcg_cards_price_market = card.tcg_cards_price_market;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                app_controller.SaveActivity(ACTIVITIES.Error, ex.Message ?? "");
            }
        } 


        #endregion












    }
}
