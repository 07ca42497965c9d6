// Stand-in for UnitySerializer's UIDSystem (gives each component under its object a unique id, so links survive a merge).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIDSystem : MonoBehaviour
{
    readonly Dictionary<Component, string> _ids = new Dictionary<Component, string>();

    /// <summary>Gives an id to every component under this object that has none; force renews them all.</summary>
    public void UpdateUIDs(bool force)
    {
        foreach (var component in gameObject.GetComponentsInChildren<Component>(true))
        {
            if (force || !_ids.ContainsKey(component))
                _ids[component] = Guid.NewGuid().ToString();
        }
    }
}
