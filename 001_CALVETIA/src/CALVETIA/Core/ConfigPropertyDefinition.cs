/*
 * Holds the metadata of one configuration property and turns a textual default into a typed value
 * chosen by the property's Type, so Type must be assigned before SetDefaultValue is called.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web.Http;
using System.Net.Http;
using GalveNix.Core;

namespace CALVETIA.Core
{
    internal class ConfigPropertyDefinition
    {
        private string _alias;
        private object _defaultValue;
        private string _group;
        private int _id;
        private string _moduleName;
        private string _name;
        private ConfigPropertyType _type;

        /// <summary>
        /// Uses whichever Type is set at call time; a Type outside the three handled cases leaves
        /// DefaultValue unchanged.
        /// </summary>
        internal void SetDefaultValue(string value)
        {
            switch (Type)
            {
                case ConfigPropertyType.Text:
                    DefaultValue = value;
                    break;
                case ConfigPropertyType.Number:
                    // "42" becomes 42; non-numeric text throws FormatException, values beyond int
                    // range throw OverflowException, and null gives 0.
                    DefaultValue = Convert.ToInt32(value);
                    break;
                case ConfigPropertyType.Boolean:
                    // Case-insensitive: "TRUE" or "1" give true, anything else such as "yes" gives
                    // false; null throws.
                    DefaultValue = value.ToLower() == "true" || value.ToLower() == "1";
                    break;
            }
        }

        internal string Alias
        {
            get { return _alias; }
            set { _alias = value; }
        }
        /// <summary>
        /// Holds a string, int or bool depending on Type when set through SetDefaultValue.
        /// </summary>
        internal Object DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }
        internal string Group
        {
            get { return _group; }
            set { _group = value; }
        }
        internal int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        internal string ModuleName
        {
            get { return _moduleName; }
            set { _moduleName = value; }
        }
        internal string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        internal ConfigPropertyType Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
}
