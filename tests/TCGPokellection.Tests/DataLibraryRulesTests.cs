// The rules DataLibrary's calls rest on: card values by condition, list and collection entries,
// and notifications scheduled once.
using DataLibrary.Controllers;
using DataLibrary.Models;
using DataLibrary.Services;
using Microsoft.Maui.Storage;
using Plugin.LocalNotification;
using Xunit;

namespace TCGPokellection.Tests;

[Collection("Database")]
public class DataLibraryRulesTests : DbTest
{
    /// <summary>
    /// The card value is market price × condition multiplier. For Lightly_Played, 4 × 0.85 = 3.4,
    /// and 3 copies give 10.2; Moderately_Played uses 0.6, Heavily_Played 0.25 and Damaged 0.06.
    /// </summary>
    [Theory]
    [InlineData(CardCondition.Near_Mint, 10f, 1, 10f, 10f)]
    [InlineData(CardCondition.Lightly_Played, 4f, 3, 3.4f, 10.2f)]
    [InlineData(CardCondition.Moderately_Played, 10f, 1, 6f, 6f)]
    [InlineData(CardCondition.Heavily_Played, 10f, 2, 2.5f, 5f)]
    [InlineData(CardCondition.Damaged, 10f, 1, 0.6f, 0.6f)]
    [InlineData(CardCondition.Near_Mint, -1f, 2, -1f, 0f)]   // no price data adds nothing
    public void CardValue_IsTheMarketPriceTimesTheConditionMultiplier(CardCondition condition, float market, int quantity, float cardValue, float listValue)
    {
        var card = Card(1);
        card.tcg_cards_price_market = market;
        var entry = new ListCardsModel { Card = card, Quantity = quantity, Condition = condition };
        // The second entry has no price set; it adds one copy to the count, and the expected list
        // values leave it out of the total.
        var list = new ListModel { Cards = { entry, new ListCardsModel { Card = Card(2), Quantity = 1 } } };
        // Compared within 0.0001 because the products are floats.
        Assert.Equal(cardValue, entry.Display_CardValue, 0.0001f);
        Assert.Equal(listValue, list.Display_ListValue, 0.0001f);
        Assert.Equal(quantity + 1, list.Display_ListCount);
    }

    [Fact]
    public async Task AddCardToList_MergesTheSameCardInTheSameCondition()
    {
        var account = NewAccountController();
        var list = new ListModel { Id = "a", Name = "Trades" };
        await account.CreateList(list);
        await account.AddCardToList(list, new ListCardsModel { Card = Card(4), Quantity = 1, Condition = CardCondition.Near_Mint });
        // Same card in the same condition: the quantities merge into the first entry, 1 + 2 = 3.
        await account.AddCardToList(list, new ListCardsModel { Card = Card(4), Quantity = 2, Condition = CardCondition.Near_Mint });
        // A different condition of the same card gets its own entry, placed after the first.
        await account.AddCardToList(list, new ListCardsModel { Card = Card(4), Quantity = 1, Condition = CardCondition.Damaged });
        await account.AddCardToList(list, new ListCardsModel { Card = Card(3), Quantity = 1, Condition = CardCondition.Near_Mint });
        Assert.Equal(new[] { "4 Near_Mint 3", "4 Damaged 1", "3 Near_Mint 1" }, list.Cards.Select(c => $"{c.Card.tcg_cards_id} {c.Condition} {c.Quantity}"));
    }

    [Fact]
    public async Task Collection_KeepsOneEntryPerCard_AndQuantityZeroRemovesIt()
    {
        var account = NewAccountController();
        account.AddCardToCollection_Device(Card(4));
        // Adding a card that is already collected sets its quantity to 3 rather than adding 3,
        // which would give 4.
        account.AddCardToCollection_Device(Card(4), 3);
        // Adding the list leaves card 4 at 3 and adds card 7 with quantity 1.
        account.AddListOfCardsToCollection_Device(new List<CardsModel> { Card(4), Card(7) });
        Assert.Equal(new[] { "4:3", "7:1" }, account.DeviceCollection.Select(c => $"{c.card.tcg_cards_id}:{c.Quantity}"));
        // A guest's collection is kept on the device for the next start.
        var restarted = NewAccountController();
        // A fresh controller loads the same entries from device storage.
        await restarted.LoadCollection_Device();
        Assert.Equal(new[] { 4, 7 }, restarted.DeviceCollection.Select(c => c.card.tcg_cards_id));

        // A quantity of 0 removes the entry.
        account.AddCardToCollection_Device(Card(4), 0);
        Assert.Equal(7, account.DeviceCollection.Single().card.tcg_cards_id);
        account.RemoveListOfCardsFromCollection_Device(new List<CardsModel> { Card(7) });
        Assert.Empty(account.DeviceCollection);
        // An empty collection is stored as an empty JSON array rather than removed.
        Assert.Equal("[]", await SecureStorage.GetAsync("DeviceCollection"));
    }

    [Fact]
    public async Task Notifications_AreScheduledOnce_AndPastOnesAreCleared()
    {
        var service = new NotificationService(new AppController());
        NotificationRequest Request(int id, DateTime time) => new() { NotificationId = id, Title = $"n{id}", Schedule = new() { NotifyTime = time } };
        // Blocks on the pending list with Result and counts the requests that have the given id.
        int Count(int id) => LocalNotificationCenter.Current.GetPendingNotificationList().Result.Count(n => n.NotificationId == id);

        service.ScheduleNotification(Request(9001, DateTime.Now.AddDays(1)));
        // Scheduling the same id again still leaves only one pending request.
        service.ScheduleNotification(Request(9001, DateTime.Now.AddDays(2)));
        Assert.Equal(1, Count(9001));

        // A time that has already passed is not kept as scheduled.
        service.ScheduleNotification(Request(9002, DateTime.Now.AddMinutes(-1)));
        Assert.False(await service.IsNotificationScheduled(9002));

        await service.CancelNotification(9001);
        Assert.Equal(0, Count(9001));
    }
}
