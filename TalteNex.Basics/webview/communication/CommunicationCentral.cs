/*
 * Routes each incoming message to a handler chosen by its Action and turns the outcome into
 * outgoing replies. Handlers sit in a dictionary keyed by action name: the constructor adds the
 * five built-in BaseEndpoints actions, and RegisterEndpoint adds or replaces others. React looks
 * up the handler and runs it. Unknown actions and handler exceptions become error replies that are
 * flagged as socket messages and keep the request Id.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TalteNex.Basics.logger;
using TalteNex.Basics.webview.endpoints;

namespace TalteNex.Basics.webview.communication
{
    // class for receiving and sending server-intern messages
    public class CommunicationCentral
    {
        /// <summary>
        /// Keys are case-sensitive action names, since the dictionary uses the default string
        /// comparer.
        /// </summary>
        private Dictionary<string, Func<IncomingMessage, OutgoingMessage>> Endpoints { get; }

        public CommunicationCentral()
        {
            Endpoints = new Dictionary<string, Func<IncomingMessage, OutgoingMessage>>();

            // Built-ins are registered first, so a later RegisterEndpoint with the same name
            // replaces them.
            RegisterEndpoint("Ping", (incomingMessage) => BaseEndpoints.Ping(incomingMessage));
            RegisterEndpoint("Navigate", (incomingMessage) => BaseEndpoints.Navigate(incomingMessage));
            RegisterEndpoint("SetWindowDimensions", (incomingMessage) => BaseEndpoints.SetWindowDimensions(incomingMessage));
            RegisterEndpoint("CenterWindow", (incomingMessage) => BaseEndpoints.CenterWindow(incomingMessage));
            RegisterEndpoint("CloseWindow", (incomingMessage) => BaseEndpoints.CloseWindow(incomingMessage));
        }

        public void RegisterEndpoint(string action, Func<IncomingMessage, OutgoingMessage> function)
        {
            // Registering a name twice keeps only the latest handler.
            if (Endpoints.ContainsKey(action))
            {
                Endpoints[action] = function; // optional overwrite behavior
            }
            else
            {
                Endpoints.Add(action, function);
            }
        }

        // main method for receiving and deciding which method can handle the received prompt
        public async Task<List<OutgoingMessage>> React(IncomingMessage message)
        {
            // Each branch below adds exactly one reply.
            List<OutgoingMessage> reactions = new();

            // The payload is serialized only for logging and error text.
            var payloadString = JsonConvert.SerializeObject(message.Payload);
            LogHelper.LogInfo(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, $"ID: {message.Id},\nAction: {message.Action},\nPayload: {payloadString}", "Package-P.B.");
            try
            {

                // A null Action makes ContainsKey throw ArgumentNullException, which the catch
                // below turns into a FatalError reply.
                if (Endpoints.ContainsKey(message.Action))
                {
                    reactions.Add(Endpoints[message.Action](message));
                }
                else
                {
                    // error response
                    var error = new Exception("This request cannot be handled!");
                    // Unknown actions reply under the action name UnknownActionError, with the
                    // exception object as payload.
                    reactions.Add(new OutgoingMessage("UnknownActionError", error, message.Id, true));
                }

            }
            catch (Exception ex)
            {
                LogHelper.LogError(GetType().Name, MethodBase.GetCurrentMethod().Name, "Error: " + ex.Message + ", Id: " + message.Id + ", Action: " + message.Action + ", Payload: " + payloadString, "Package-P.B.");
                var error = new Exception("The request '" + message.Action + "' cannot be handled!");
                // For example, a throwing handler for Action "Save" yields Action "FatalError:
                // Save" with the original Id.
                var errorResponse = new OutgoingMessage("FatalError: " + message.Action, error, message.Id, true);
                reactions.Add(errorResponse);
            }

            return reactions;
        }

        public void ListEndpoints()
        {
            foreach (KeyValuePair<string, Func<IncomingMessage, OutgoingMessage>> valuePair in Endpoints)
            {
                LogHelper.LogInfo(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, valuePair.Key ?? "", "Package-P.B.");
            }
        }
    }
}
