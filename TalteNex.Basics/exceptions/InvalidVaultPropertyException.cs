/*
 * Exception for a rejected vault property; the constructor always sets Code to 400 and keeps the
 * message in ErrorMessage rather than the base Message, which ToString reports.
 */
using System;

namespace TalteNex.Basics.exceptions
{
  public class InvalidVaultPropertyException : Exception
  {
    public int Code { get; set; }
    public string Type { get; set; }
    public string ErrorMessage { get; set; }

    public InvalidVaultPropertyException(string message)
    {
      Code = 400;
      ErrorMessage = message;
    }

    public override string ToString() {
      return $"{GetType().Name}: Code: {Code} - Message: {ErrorMessage}";
    }
  }
}
