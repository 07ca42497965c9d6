/*
 * Exception whose message reads "caller: message" from its two arguments.
 */
using System;

public class GetSpotFailedException : Exception {
    public GetSpotFailedException(string caller, string message) : base(string.Format("{0}: {1}", caller, message)) {

    }
}
