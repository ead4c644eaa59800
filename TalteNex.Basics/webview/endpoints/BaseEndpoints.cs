/*
 * Built-in handlers that CommunicationCentral registers; each returns a reply that echoes the
 * request's Action and Id. Window actions go through WebViewFactory's static members, so they act
 * on whatever window the factory currently holds.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;
using TalteNex.Basics.dtos;
using TalteNex.Basics.webview.communication;

namespace TalteNex.Basics.webview.endpoints;
#pragma warning disable CA2211
public abstract class BaseEndpoints
{
    public static OutgoingMessage Ping(IncomingMessage incomingMessage)
    {
        // Time is the host's local clock at the moment of the ping.
        var payload = new { Message = "Pong", Time = DateTime.Now };
        return new OutgoingMessage(incomingMessage.Action, payload, incomingMessage.Id);
    }
    public static OutgoingMessage Navigate(IncomingMessage incomingMessage)
    {
        // Language is always "de". Route is the one last passed to WebViewFactory.Create, or null
        // after Delete.
        var payload = new NavigationDto()
        {
            Language = "de",
            Route = WebViewFactory.Route
        };

        return new OutgoingMessage(incomingMessage.Action, payload, incomingMessage.Id);
    }
    public static OutgoingMessage SetWindowDimensions(IncomingMessage incomingMessage)
    {
        // The payload arrives as an untyped JSON object, so it is re-serialized and read back as
        // the DTO. Fields missing from it stay 0 and are applied as 0.
        var payloadString = JsonConvert.SerializeObject(incomingMessage.Payload);
        WindowDimensionDto parsed = JsonConvert.DeserializeObject<WindowDimensionDto>(payloadString);
        WebViewFactory.SetWindowDimensions(parsed);

        return new OutgoingMessage(incomingMessage.Action, true, incomingMessage.Id);
    }
    public static OutgoingMessage CenterWindow(IncomingMessage incomingMessage)
    {
        WebViewFactory.CenterWindow();
        return new OutgoingMessage(incomingMessage.Action, true, incomingMessage.Id);
    }

    public static OutgoingMessage CloseWindow(IncomingMessage incomingMessage)
    {
        Debug.WriteLine("Window is closed by frontend.");
        // Closing fires the factory's Closing handler, which clears its stored window and
        // instance.
        WebViewFactory.CloseWindow();

        return new OutgoingMessage(incomingMessage.Action, null, incomingMessage.Id);
    }
}
