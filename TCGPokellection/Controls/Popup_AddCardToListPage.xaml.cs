/*
 * A popup for adding a card to a list, or for editing or removing a card already in it. The
 * constructor binds the popup to itself and loads the list, card and new-card flag into bindable
 * properties. It then starts Init, which takes a snapshot of the card, fills the condition picker
 * and clears PageBusy. Each action checks PageBusy and sets it before doing anything, so only one
 * action runs. Saving and removing close the popup with true, and cancelling closes it with false.
 */
using CommunityToolkit.Maui.Views;
using DataLibrary;
using DataLibrary.Models;
using TCGPokellection.Controls;
namespace TCGPokellection.Controls;
public partial class Popup_AddCardToListPage : Popup
{
	private double popup_width;
	public double PopupWidth
	{
		set { popup_width = value; OnPropertyChanged(nameof(PopupWidth)); }
		get { return popup_width; }
	}

	/// <summary>
	/// Starts true, so taps are ignored until Init finishes.
	/// </summary>
	private bool page_busy = true;
	public bool PageBusy
	{
		set { page_busy = value; OnPropertyChanged(nameof(PageBusy)); }
		get { return page_busy; }
	}

	private bool is_new_card = false;
	public bool IsNewCard
	{
		set { is_new_card = value; OnPropertyChanged(nameof(IsNewCard)); }
		get { return is_new_card; }
	}

	private bool quantity_is_zero = false;
	public bool QuantityIsZero
	{
		set { quantity_is_zero = value; OnPropertyChanged(nameof(QuantityIsZero)); }
		get { return quantity_is_zero; }
	}

	private int quantity = 1;

	public int Quantity
	{
		set { quantity = value; OnPropertyChanged(nameof(Quantity)); }
		get { return quantity; }
	}

    private ListModel list = new ListModel();

    public ListModel List
    {
        set { list = value; OnPropertyChanged(nameof(List)); }
        get { return list; }
    }

    private ListCardsModel card = new ListCardsModel();

    public ListCardsModel Card
    {
        set { card = value; OnPropertyChanged(nameof(Card)); }
        get { return card; }
    }

    /// <summary>
    /// clone_card holds the edited values that get added for a new card. original_card keeps the
    /// condition the card had when the popup opened.
    /// </summary>
    private ListCardsModel clone_card = new ListCardsModel();
    private ListCardsModel original_card = new ListCardsModel();

    public Popup_AddCardToListPage(ListModel list, ListCardsModel card, bool newCard)
	{
		InitializeComponent();
		BindingContext = this;

		List = list;
		Card = card;
        IsNewCard = newCard;

		// Edits go to Quantity, not to Card, until SaveToList runs.
		Quantity = card.Quantity;

		Init();
	}

	/// <summary>
	/// This is async void, so the constructor returns before Init has finished.
	/// </summary>
	private async void Init()
	{
		PopupWidth = App.app_controller.WindowWidth - 20;

		if (IsNewCard)
		{
			// Only new cards get a timestamp here. Existing cards keep their DateAdded.
			Card.DateAdded = DateTime.Now;
		}

		original_card = new ListCardsModel() 
		{ 
			Card = Card.Card, 
			Quantity = this.card.Quantity, 
			Condition = this.card.Condition, 
			DateAdded = this.card.DateAdded
		};

		var values = (CardCondition[])Enum.GetValues(typeof(CardCondition));
        // Picker items follow the order of Enum.GetValues. SaveToList casts SelectedIndex straight
        // back to CardCondition, so each position must match that enum's value.
        List<string> converted_values = values.Select(x => x.ToString().Replace("_", " ")).ToList();
        Condition_Picker.ItemsSource = converted_values;
		Condition_Picker.SelectedIndex = 4;
        if (!IsNewCard)
		{
			// For existing cards, the picker selects the card's current condition by its position
			// in values.
			Condition_Picker.SelectedIndex = Array.IndexOf(values, Card.Condition);
        }

		await Task.Delay(10);

		// This reads Container_Grid.Window only after the short yield above.
		Container_Grid.WidthRequest = Container_Grid.Window.Width - 40;

        PageBusy = false;
    }

    private async void GoBack()
    {
        if (PageBusy) { return; }
        PageBusy = true;

        await CloseAsync(false);
    }

    /// <summary>
    /// The quantity is clamped at 0. For example, 1 plus -1 gives 0 and sets QuantityIsZero.
    /// Pressing minus again gives -1, which is reset to 0.
    /// </summary>
    private void ChangeQuantity(int count)
    {
        Quantity += count;
        QuantityIsZero = false;

        if (Quantity <= 0)
        {
            Quantity = 0;
            QuantityIsZero = true;
        }
    }

    private async void SaveToList()
    {
        if (PageBusy) { return; }
        PageBusy = true;

        clone_card.Card = Card.Card;
        clone_card.Quantity = Quantity;
        clone_card.Condition = (CardCondition)Condition_Picker.SelectedIndex;
        clone_card.DateAdded = Card.DateAdded;
		
		// This looks for an entry with the same card id and the newly chosen condition.
		var existing_card = List.Cards.FirstOrDefault(x => x.Card.tcg_cards_id == clone_card.Card.tcg_cards_id &&
														   x.Condition == clone_card.Condition);


        Card.Quantity = Quantity;
        Card.Condition = (CardCondition)Condition_Picker.SelectedIndex;

		// If nothing matches and the card is new, Card is removed and clone_card is added. If
		// nothing matches and the card exists, only the updates just applied to Card remain. If an
		// existing card's condition changed onto a matching entry, that entry is merged into Card,
		// so 2 and 3 become 5. If the condition is unchanged, the entry takes Card's quantity. If
		// the card is new, the quantity is added to the entry, so 3 plus 1 gives 4.
		if (existing_card == null)
		{
			if (IsNewCard) 
			{
				await App.account_controller.RemoveCardFromList(List, Card);
				await App.account_controller.AddCardToList(list, clone_card);
			}
		}
		else
		{
		    if (!IsNewCard)
			{
				// if card has had a change in condition
                if (original_card.Condition != clone_card.Condition)
				{
					List.Cards.Remove(existing_card);
					Card.Quantity += existing_card.Quantity;
                }
				else { existing_card.Quantity = Card.Quantity; }
			}
			else { existing_card.Quantity += Card.Quantity; }
        }

        // The lists are saved in every case before the popup closes.
        await App.account_controller.SaveLists();
        await CloseAsync(true);
    }

    /// <summary>
    /// The handlers start the async void actions without awaiting them.
    /// </summary>
    private void Cancel_Button_Clicked(object sender, EventArgs e) { GoBack(); }
    private void MinusButton_Tapped(object sender, TappedEventArgs e) { ChangeQuantity(-1); }
    private void PlusButton_Tapped(object sender, TappedEventArgs e) { ChangeQuantity(1); }
    private void Save_Button_Clicked(object sender, EventArgs e) { SaveToList(); }

    private async void RemoveFromList()
    {
        if (PageBusy) { return; }
        PageBusy = true;

		// A new card is not in the list yet, so nothing is removed and the popup just closes.
		if (!IsNewCard)
		{
            await App.account_controller.RemoveCardFromList(List, Card);
        }

        await CloseAsync(true);
    }

    private void Remove_Button_Clicked(object sender, EventArgs e) { RemoveFromList(); }
};
