using DataLibrary.Configuration;
using DataLibrary.Extensions;
using DataLibrary.Managers;
using DataLibrary.Models;
using DataLibrary.Requests;
using DataLibrary.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Shapes;
using Plugin.MauiMTAdmob.Controls;
using Syncfusion.Maui.ListView;
using TCGPokellection.Controls;
using TCGPokellection.Effects;
using TCGPokellection.ViewModels;

namespace TCGPokellection.Views;

public partial class ViewListPage : ContentPage, IQueryAttributable
{
    
}
