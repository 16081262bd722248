/*
 * Exception raised by the Razor rendering code, for example when a template writes before Init.
 */
using System;

namespace Briraria.Platform.PrintService.Render.Razor;

public class RazorEngineException : Exception
{
  public RazorEngineException()
  {
  }

  public RazorEngineException(string message)
    : base(message)
  {
  }

  public RazorEngineException(string message, Exception innerException)
    : base(message, innerException)
  {
  }
}
