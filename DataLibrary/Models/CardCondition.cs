/*
 * Card wear grades, in order from Damaged up to Near_Mint.
 */
using Microsoft.Maui.Controls;

namespace DataLibrary.Models
{
    public enum CardCondition
    {
        Damaged,
        Heavily_Played,
        Moderately_Played,
        Lightly_Played,
        Near_Mint
    }
}
