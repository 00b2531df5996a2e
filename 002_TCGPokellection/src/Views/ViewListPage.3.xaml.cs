namespace TCGPokellection.Views;

using DataLibrary;
using DataLibrary.Models;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.ListView;
using System.Windows.Input;

public partial class ViewListPage : ContentPage, IQueryAttributable
{
    #region [Properties]

    /// <summary>
    /// List shown on this page, expected to be supplied through query attributes during navigation.
    /// </summary>
    public ListModel List { get; set; }
    public float TotalListValue { get; set; }
    public int TotalListCount { get; set; }

    /// <summary>
    /// Bound from the view to request more cards as the user scrolls.
    /// </summary>
    public ICommand TryLoadMoreCards_Command { get; }
    public ICommand ViewCardDetails_Command { get; }

    #endregion [Properties]
}
