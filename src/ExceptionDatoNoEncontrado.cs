/*
 * Exception type offering the usual constructors: none, a message, or a message with its inner
 * exception.
 */
using System;

namespace DALDataObjectEspecificos
{
  public class ExceptionDatoNoEncontrado : Exception
  {
    public ExceptionDatoNoEncontrado()
    {
    }

    public ExceptionDatoNoEncontrado(string Message)
      : base(Message)
    {
    }

    public ExceptionDatoNoEncontrado(string Message, Exception innerException)
      : base(Message, innerException)
    {
    }
  }
}
