/*
 * Bridges page scripts and the .NET endpoints. A web message arrives as JSON, is parsed into an
 * IncomingMessage, recorded in the Broker and passed to CommunicationCentral. Each resulting
 * OutgoingMessage is then recorded and sent back by calling the page's dispatchWebViewEvent
 * function, with the Broker pairing requests and replies by Id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using TalteNex.Basics.io;
using TalteNex.Basics.logger;
using TalteNex.Basics.webview.communication;

namespace TalteNex.Basics.webview;

public partial class WebViewPage : Page
{
    private Broker _broker;
    private CommunicationCentral _communicationCentral;

    public WebViewPage(CommunicationCentral communicationCentral)
    {
        _communicationCentral = communicationCentral;
        _broker = new();

        InitializeComponent();
    }

    // AsyncReceiveRequest
    private async void ReceiveMessage(object sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        IncomingMessage incomingMessage = null;

        LogHelper.LogInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "ReceivedMessage: " + e.WebMessageAsJson, "Package-P.B.");

        // Parse and register incoming message
        try
        {
            // If parsing succeeds but registration throws, the message is still handled. Only a
            // failed parse leaves it null and stops the method below.
            incomingMessage = JsonConvert.DeserializeObject<IncomingMessage>(e.WebMessageAsJson);
            _broker.RegisterIncomingMessage(incomingMessage);
        }

        catch (Exception exception)
        {
            LogHelper.LogError(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, $"{exception}", "Package-P.B.");
        }

        if (incomingMessage == null)
            return;

        List<OutgoingMessage> reactions = await _communicationCentral.React(incomingMessage);

        // SendMessage is async void and is not awaited, so several sends run without waiting on
        // each other.
        foreach (OutgoingMessage reaction in reactions)
        {
            SendMessage(reaction);
        }
    }

    // a method for sending messages to the client
    private async void SendMessage(communication.OutgoingMessage message)
    {
        // Register outgoing message
        _broker.RegisterOutgoingMessage(message);

        // Send messages: [{id, status, message}]
        try
        {
            // The JSON text is inserted as an object literal, so the script receives an object
            // rather than a string.
            string messageAsString = JsonIO.Stringify(message);
            // InvokeAsync returns an operation whose result is the script task. The first await
            // gets that task on the UI thread, and the second waits for the script to finish.
            await await this.Dispatcher.InvokeAsync(() => webView.ExecuteScriptAsync($"dispatchWebViewEvent({messageAsString})"));
            LogHelper.LogInfo(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, "Message sent: " + messageAsString, "Package-P.B.");
        }

        catch (Exception e)
        {
            LogHelper.LogError(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, $"{e}", "Package-P.B.");
        }
    }
    private void WebView_OnUnloaded(object sender, RoutedEventArgs e)
    {
        Debug.WriteLine("WebView unloading.");
    }

    private void WebView_Loaded(object sender, RoutedEventArgs e)
    {
        Debug.WriteLine("WebView loaded.");
    }
}
