/*
 * Shape of a JSON web message: Id pairs the reply, Action picks the endpoint and Payload is
 * free-form.
 */
namespace TalteNex.Basics.webview.communication;

public class IncomingMessage
{
    public string Id;
    public string Action;
    public object Payload;
}
