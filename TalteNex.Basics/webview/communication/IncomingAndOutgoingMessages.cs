/*
 * Pairs a request from the page with the reply the Broker later records for the same Id.
 */
namespace TalteNex.Basics.webview.communication;

internal class IncomingAndOutgoingMessages
{
    public IncomingMessage Incoming;
    public OutgoingMessage Outgoing;
}
