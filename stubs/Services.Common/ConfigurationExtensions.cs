/*
 * Replacement of the shared Services.Common library (not served by any registry): checks at start
 * that the configuration holds the keys the service needs.
 */
using Microsoft.Extensions.Configuration;

namespace Services.Common;

public static class ConfigurationExtensions
{
    /// <summary>
    /// Throws when the key is missing or empty; returns the configuration so calls can be chained.
    /// </summary>
    public static IConfiguration MustContainField(this IConfiguration configuration, string key)
    {
        if (string.IsNullOrEmpty(configuration[key]))
        {
            throw new InvalidOperationException($"The configuration has no value for '{key}'");
        }

        return configuration;
    }
}
