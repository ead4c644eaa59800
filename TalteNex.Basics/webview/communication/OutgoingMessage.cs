/*
 * Reply or push sent to the page. Id, Action and Payload are fixed by the constructor, while
 * IsSocket stays settable so the Broker can flag messages that have no Id.
 */
using System;

namespace TalteNex.Basics.webview.communication;
#pragma warning disable CA2211
public class OutgoingMessage
{
    public string Id { get; private set; }
    public bool IsSocket { get; set; }
    public string Action { get; private set; }
    public object Payload { get; private set; }

    public OutgoingMessage(string action, object payload, string id = null, bool isSocket = false)
    {
        // A null Id marks a message that answers no request.
        Id = id;
        Action = action;
        Payload = payload;
        IsSocket = isSocket;
    }
}
