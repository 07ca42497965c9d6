/*
 * Exception carrying a message formatted as "caller: message".
 */
using System;

public class PlayerStupidException : Exception {
    public PlayerStupidException(string caller, string message) : base(string.Format("{0}: {1}", caller, message)) {

    }
}
