using System.ComponentModel;

using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore;
using EvdaFen.MvvmCross.ViewModels;
using SellaZo.Services;
using UnityEngine;
using SellaZo.Models.DB;

/// <summary>
/// Viewmodel for Dressup.
/// </summary>
public partial class DressupViewModel : BaseViewModel, IDressupViewModel
{
    #region Enums

    /// <summary>
    /// A list of the dressup tabs.
    /// </summary>
    public enum DressupTabEnum
    {
        Look,
        Accessory,
        Beauty,
        Fashion,
        Brand,
        Worn,
        Contest,
        VipShop,
        DailySpecial,
        Category,
        /// <summary>
        /// None sits last, so a value that is ordinal-compared or cast from an int past the real
        /// tabs lands on it only while no tab is added after it.
        /// </summary>
        None,
    }

    /// <summary>
    /// The type of department store in the dressup tab
    /// </summary>
    public enum DressupTabTypeEnum
    {
        None,
        Category,
        Brand,
        Hidden,
    }

    /// <summary>
    /// Used by selection to decide how to handle selection of tab
    /// </summary>
    public enum DressupModeEnum
    {
        /// <summary>
        /// Staff, Mannequin and Contest select different selection handling, so adding a mode means
        /// every switch on this enum needs a matching branch.
        /// </summary>
        Staff,
        Mannequin,
        Contest,
        Character,
        User,
    }

    #endregion
}
