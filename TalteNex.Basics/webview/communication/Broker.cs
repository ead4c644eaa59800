/*
 * Keeps a per-Id record of each request from the page and the reply sent for it. Incoming messages
 * create the record. Outgoing messages with an Id fill in its reply, while those without one are
 * marked as socket messages and not stored.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace TalteNex.Basics.webview.communication;

public class Broker
{
    Dictionary<string, IncomingAndOutgoingMessages> MessageDictionary { get; set; }

    public Broker()
    {
        MessageDictionary = new Dictionary<string, IncomingAndOutgoingMessages>();
    }

    public void RegisterIncomingMessage(IncomingMessage message)
    {
        if (message.Id == null)
            return;

        // A repeated Id is only logged. The new record below replaces the old one and drops any
        // reply stored for it.
        if (MessageDictionary.ContainsKey(message.Id))
            Debug.WriteLine($"Duplicated message id {message.Id}");

        IncomingAndOutgoingMessages incomingAndOutgoingMessages = new IncomingAndOutgoingMessages();
        incomingAndOutgoingMessages.Incoming = message;
        MessageDictionary[message.Id] = incomingAndOutgoingMessages;
    }

    public OutgoingMessage RegisterOutgoingMessage(OutgoingMessage message)
    {
        if (message.Id == null)
        {
            // With no Id there is nothing to pair with, so the message is flagged as a push and
            // returned without being stored.
            message.IsSocket = true;

            return message;
        }

        // Expects an incoming record with the same Id; the indexer throws KeyNotFoundException
        // otherwise.
        MessageDictionary[message.Id].Outgoing = message;

        return message;
    }

    public void PrintDictionary()
    {
        Debug.WriteLine("Broker dictionary:");

        foreach (KeyValuePair<string, IncomingAndOutgoingMessages> valuePair in MessageDictionary)
        {
            Debug.WriteLine($" {valuePair.Key}:");
            Debug.WriteLine($" {valuePair.Value.Incoming}");
            Debug.WriteLine($" {valuePair.Value.Outgoing}\n");
        }
    }
}
