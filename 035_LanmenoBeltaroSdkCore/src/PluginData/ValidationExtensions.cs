/*
 * Guards arguments by throwing when a value is null or, for strings, empty, naming the parameter
 * in the exception.
 */
using System;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;

namespace Lanmeno.Beltaro.Sdk.Core.PluginData
{
  internal static class ValidationExtensions
  {
    internal static void Validate(this object parameter, string parameterName)
    {
      if (parameter == null)
        throw new ArgumentNullException(parameterName);
      // Strings made only of whitespace pass; only null or zero-length strings are rejected.
      if (parameter is string && string.IsNullOrEmpty(parameter as string))
        throw new ArgumentException("Value cannot be blank.", parameterName);
    }
  }
}
