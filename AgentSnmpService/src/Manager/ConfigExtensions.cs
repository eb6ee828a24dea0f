/*
 * Parses a configuration string value as a Guid, yielding null when parsing fails.
 */
using System;

namespace Agent.SnmpService.Manager;

public static class ConfigExtensions {
    public static Guid? TryGetGuid( this IKeyValueConfiguration cfg, string key ) {
        return Guid.TryParse( cfg.Get<string>( key ), out Guid rst ) ? rst : null;
    }
}
