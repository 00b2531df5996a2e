/*
 * Loading view with no logo animation; the constructor only loads its layout.
 */
namespace TCGPokellection.Controls;

public partial class LoadingControl_NoBackground : ContentView
{
	public LoadingControl_NoBackground()
	{
		InitializeComponent();
	}

    private void BlockAllTaps_Tapped(object sender, TappedEventArgs e)
    {
       
    }
}
