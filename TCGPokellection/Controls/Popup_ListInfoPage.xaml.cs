/*
 * Information popup whose close button starts the close without awaiting it.
 */
using System;

namespace TCGPokellection.Controls;

public partial class Popup_ListInfoPage
{
    public Popup_ListInfoPage()
    {
        InitializeComponent();

        BindingContext = this;
    }

    private void Close_Button_Clicked(object sender, EventArgs e)
    {
        CloseAsync();
    }
}
