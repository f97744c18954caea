/*
 * Extension checks for a finished BestHTTP request: success needs no exception and a successful
 * response, and the error text prefers the exception message.
 */
using BestHTTP;
using UnityEngine;

public static class HTTPRequestExtensions
{
    public static bool IsEverythingFine(this HTTPRequest self)
    {
        return self != null &&
               self.Exception == null &&
               self.Response != null && self.Response.IsSuccess;
    }

    public static string ReadableError(this HTTPRequest self)
    {
        if (self.Exception != null)
            return self.Exception.Message;
        if (self.Response != null)
            return self.Response.Message;
        // Returns an empty string when there is neither an exception nor a response.
        return "";
    }
}
