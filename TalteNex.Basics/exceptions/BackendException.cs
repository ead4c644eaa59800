/*
 * Defines a base exception for backend failures that carries a numeric code and a message, plus
 * two concrete kinds: ServerException, which records its own class name in Type, and
 * VaultConnectionException, which fixes the code at 503.
 */
using System;

namespace TalteNex.Basics.exceptions
{
    public abstract class BackendException : Exception
    {
        public int Code { get; set; }
        
        public string Type { get; set; }
        
        public string ErrorMessage { get; set; }

        protected BackendException(int code, string message) : base(message)
        {
            Code = code;
            ErrorMessage = message;
        }
        
        public override string ToString()
        {
            return $"{GetType().Name}: Code: {Code} - Message: {ErrorMessage}";
        }
    }

    public class ServerException : BackendException
    {
        public ServerException(int code, string message) : base(code, message)
        {
            // Only this subclass fills Type; a VaultConnectionException leaves it null.
            Type = GetType().Name;
        }
    }
    
    public class VaultConnectionException : BackendException
    {
        public VaultConnectionException(string message) : base(503, message)
        {
        }
    }
}
