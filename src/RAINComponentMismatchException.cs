/*
 * Exception whose message combines caller and message as "caller: message".
 */
using System;

public class RAINComponentMismatchException : Exception {
    public RAINComponentMismatchException(string caller, string message) : base(string.Format("{0}: {1}", caller, message)) {

    }
}
