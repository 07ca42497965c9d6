/*
 * Exception whose message joins caller and message as "caller: message".
 */
using System;

public class CharacterAIException : Exception {
    public CharacterAIException(string caller, string message) : base(string.Format("{0}: {1}", caller, message)) {

    }
}
