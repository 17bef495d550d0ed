/*
 * Exception carrying only a message, with no extra data or inner exception.
 */
using System;

internal sealed class ProcessingException : Exception
{
  public ProcessingException(string message) : base(message)
  {
  }
}
