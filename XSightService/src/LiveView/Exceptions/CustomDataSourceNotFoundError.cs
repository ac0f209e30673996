/*
 * Raised when a custom data source path does not exist, and the message includes the path.
 */
using System;

namespace XSightService.LiveView.Exceptions;

public class CustomDataSourceNotFoundError : Exception
{
   public CustomDataSourceNotFoundError(string path) : base($"ERROR: Custom data source not found, {path} does not exist") {}
}
