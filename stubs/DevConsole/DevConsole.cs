// Stand-in for the DevConsole asset's DevConsole (an in-game console holding named commands) and its TheCommand callback.
using System.Collections.Generic;
using UnityEngine;

public delegate void TheCommand(string[] args);

public class DevConsole : MonoBehaviour
{
    readonly Dictionary<string, KeyValuePair<string, TheCommand>> _commands = new Dictionary<string, KeyValuePair<string, TheCommand>>();

    /// <summary>False when a command of that name is already there.</summary>
    public bool AddCommand(string name, string description, TheCommand callback)
    {
        if (_commands.ContainsKey(name))
            return false;
        _commands[name] = new KeyValuePair<string, TheCommand>(description, callback);
        return true;
    }

    public bool DelCommand(string name)
    {
        return _commands.Remove(name);
    }
}
