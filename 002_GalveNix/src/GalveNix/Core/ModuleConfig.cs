/*
 * Defines a configuration collection: a dictionary of ConfigProperty values keyed by name.
 */
using System.Collections.Generic;

namespace GalveNix.Core
{
    public class ModuleConfig : Dictionary<string, ConfigProperty>
    {
    }
}
