namespace GalveNix.Core
{
    /// <summary>The kinds of value a module setting holds.</summary>
    public enum ConfigPropertyType
    {
        Text,
        Number,
        Boolean
    }

    /// <summary>One setting of a module, as ModuleConfig holds it by name.</summary>
    public class ConfigProperty
    {
        public string Name { get; set; }
        public ConfigPropertyType Type { get; set; }
        public object Value { get; set; }
    }
}
