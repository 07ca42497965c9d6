using System;
using System.Collections.Generic;
using SellaZo.Models.DB;
using UnityEngine;

/// <summary>
/// More of the game controller: what customers, characters, furniture and props ask of it.
/// </summary>
public partial class GameController
{
    public SlotPanelViewModel SlotPanel { get; set; }
    public CharacterInfoView CurrentCharacterInfoView { get; set; }
    public Occasions AssistMode { get; set; }
    public string FakeServerTime { get; set; }
    // The share of a sale that a customer adds as a tip while the tips booster runs (0.1 = 10%).
    public float TipsBoostPercent = 0.1f;

    public float GetTipBoostPercenatage()
    {
        return TipsBoostPercent;
    }

    /// <summary>
    /// Spawns one customer, picked at random among those unlocked at the player's level, while the
    /// boutique has room for one more character.
    /// </summary>
    public void AddCustomer()
    {
        if (!CharacterService.CanSpawnCustomer())
            return;
        var customers = new List<Character>();
        foreach (Character c in UserDataService.CharacterList)
        {
            if (UserDataService.UserData.UserLevel >= c.SpawnLevel && (c.CharacterType == "customer" || c.CharacterType == "unique customer"))
                customers.Add(c);
        }
        if (customers.Count > 0)
            CharacterService.AddCustomer(customers[UnityEngine.Random.Range(0, customers.Count)]);
    }

    public void RegisterCharacterView(CharacterView characterView)
    {
        CharacterService.RegisterCharacterView(characterView);
    }

    public void UnregisterCharacterView(CharacterView characterView)
    {
        CharacterService.UnregisterCharacterView(characterView);
    }

    public void RegisterFurnitureView(FurnitureView furnitureView)
    {
        FurnitureService.RegisterFurnitureView(furnitureView);
    }

    public void UnregisterFurnitureView(FurnitureView furnitureView)
    {
        FurnitureService.UnregisterFurnitureView(furnitureView);
    }

    /// <summary>
    /// An animation prop (a hanger, a bag...) by its resource name, or null when there is none.
    /// </summary>
    public Transform SpawnAnimationProps(string propsName)
    {
        var prefab = Resources.Load<GameObject>(propsName);
        return prefab == null ? null : Instantiate(prefab).transform;
    }

    public void DespawnAnimationProps(Transform props)
    {
        Destroy(props.gameObject);
    }

    /// <summary>
    /// A product held as a prop, from the resource path inside its props bundle.
    /// </summary>
    public Transform SpawnPropsProduct(string propsBundleName, string propsResourcePath)
    {
        var prefab = Resources.Load<GameObject>(propsBundleName + "/" + propsResourcePath);
        return (prefab == null ? new GameObject(propsResourcePath) : Instantiate(prefab)).transform;
    }

    public void DespawnPropsProduct(Transform props)
    {
        Destroy(props.gameObject);
    }

    /// <summary>
    /// One rewarded video of today's allowance is used up; the allowance does not go below 0.
    /// </summary>
    public void ReduceGlobalVideoLimitToday()
    {
        if (UserDataService.GlobalVideoLimitToday > 0)
            UserDataService.GlobalVideoLimitToday--;
    }
}
