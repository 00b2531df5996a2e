/*
 * Subclasses Picker with no added behavior, and its constructor is empty.
 */
using Microsoft.Maui.Controls;

namespace TCGPokellection.Controls
{
    public class CustomPicker : Picker
    {
        public CustomPicker()
        {
        }
    }
}
