/*
 * Describes one configuration setting and converts a default value given as text into a string,
 * int or bool, chosen by the setting's Type.
 */
using System;

namespace GalveNix.Core
{
    internal class ConfigPropertyDefinition
    {
        internal string Alias { get; set; }
        internal object DefaultValue { get; set; }
        /// <summary>
        /// Set Type first: a Number default that is not an integer makes Convert.ToInt32 throw, and
        /// any other Type leaves DefaultValue unchanged.
        /// </summary>
        internal void SetDefaultValue(string value)
        {
            switch (Type)
            {
                case ConfigPropertyType.Text:
                    DefaultValue = value;
                    break;
                case ConfigPropertyType.Number:
                    DefaultValue = Convert.ToInt32(value);
                    break;
                case ConfigPropertyType.Boolean:
                    // Only "true" or "1", in any letter case, gives true, so "Yes" or "0" gives
                    // false.
                    DefaultValue = value.ToLower() == "true" || value.ToLower() == "1";
                    break;
            }
        }
        internal string Group { get; set; }
        internal int Id { get; set; }
        internal string ModuleName { get; set; }
        internal string Name { get; set; }
        internal ConfigPropertyType Type { get; set; }
    }
}
