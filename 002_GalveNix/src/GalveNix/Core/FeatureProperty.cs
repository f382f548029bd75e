using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using OSGeo.MapGuide;

namespace GalveNix.Core
{
    /// <summary>
    /// A feature property container class
    /// </summary>
    public class FeatureProperty : ICloneable
    {
        /// <summary>
        /// Stays false after construction and cloning; until it is set, Value changes do not mark
        /// the property as updated.
        /// </summary>
        internal bool _initialized;
        /// <summary>
        /// Properties with one of these aliases count as last-update dates: they start marked as
        /// updated and always get today's date when generated.
        /// </summary>
        private static readonly string[] LastUpdateAliases = new string[] { "תאריך עדכון", "עדכון אחרון" };

        public FeatureProperty()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureProperty"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="alias">The alias.</param>
        public FeatureProperty(string name, string alias)
        {
            this.Name = name;
            this.Alias = alias;

            if (LastUpdateAliases.Contains(this.Alias))
            {
                IsUpdated = true;
            }
        }

        /// <summary>
        /// Gets or sets the alias.
        /// </summary>
        /// <value>The alias.</value>
        public string Alias { get; set; }

        /// <summary>
        /// Gets the value from look up.
        /// </summary>
        /// <value>The value from look up.</value>
        public string DisplayedValue
        {
            // Order of checks: null gives an empty string, then the lookup text, then a dd/MM/yyyy
            // date (year 1 counts as empty), then ToString.
            get
            {
                if (_value == null)
                {
                    return string.Empty;
                }

                // If this is a lookup, then return the appropriate string
                if (LookUpValues != null && LookUpValues.ContainsKey(Convert.ToInt32(Value)))
                {
                    return LookUpValues[Convert.ToInt32(this.Value)];
                }

                if (_value.GetType() == typeof(System.DateTime))
                {
                    var val = (DateTime)Value;
                    if (val.Year != 1)
                    {
                        return val.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    return string.Empty;
                }

                return this.Value.ToString();
            }
        }

        private object _value;

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set
            {
                // Values are compared as strings, so setting 5 over "5" changes nothing and does
                // not mark the property. A null value compares as an empty string.
                if (this._value == null || !(this._value.ToString() == Convert.ToString(value)))
                {
                    // When AviableValues is set, the value's string must be in that list;
                    // otherwise the message names the field by its alias.
                    if (AviableValues != null && !AviableValues.Contains(Convert.ToString(value)))
                    {
                        throw new InvalidOperationException(string.Format(@"נתונים שגוים בשדה <b>{0}</b>", Alias));
                    }

                    this._value = value;
                    if (_initialized)
                    {
                        this.IsUpdated = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is readonly.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is identity.
        /// </summary>
        public bool IsIdentity { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is displayed.
        /// </summary>
        public bool IsDisplayed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has lookup header.
        /// </summary>
        public bool IsLookupWithCode { get; set; }

        /// <summary>
        /// Gets or sets the lookup values.
        /// </summary>
        /// <value>The look up values.</value>
        public Dictionary<int, string> LookUpValues { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is updated.
        /// </summary>
        public bool IsUpdated { get; set; }

        /// <summary>
        /// Gets or sets the aviable values.
        /// </summary>
        /// <value>The aviable values.</value>
        public List<string> AviableValues { get; set; }

        /// <summary>
        /// Gets or sets the type of the property.
        /// </summary>
        public int PropertyType { get; set; }

        /// <summary>
        /// Gets or sets the order id.
        /// </summary>
        /// <value>The order id.</value>
        public int OrderId { get; set; }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public object Clone()
        {
            var item = new FeatureProperty
                        {
                            _initialized = false,
                            Alias = this.Alias,
                            AviableValues = this.AviableValues,
                            IsDisplayed = this.IsDisplayed,
                            IsIdentity = this.IsIdentity,
                            IsReadOnly = this.IsReadOnly,
                            IsUpdated = this.IsUpdated,
                            LookUpValues = this.LookUpValues,
                            Name = this.Name,
                            PropertyType = this.PropertyType
                        };

            return item;
        }

        /// <summary>
        /// Generates the property to submit as an update.
        /// Note: Will not generate property if not changed or if the property is not editable
        /// </summary>
        /// <value>The property.</value>
        public MgProperty GenerateProperty()
        {
            return this.GenerateProperty(true);
        }

        /// <summary>
        /// Generates the property to submit as an update.
        /// Note: Will not generate property if not changed or if the property is not editable
        /// </summary>
        /// <param name="changedOnly">If false, changes are ignored</param>
        /// <value>The property.</value>
        public MgProperty GenerateProperty(bool changedOnly)
        {
            MgProperty property = null;
            if (this.IsReadOnly || this.IsIdentity || (!this.IsUpdated && changedOnly != false))
            {
                return null;
            }

            switch (this.PropertyType)
            {
                case MgPropertyType.Boolean:
                    bool bValue;
                    if (!Boolean.TryParse(Value.ToString(), out bValue))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> - נתון אינו תקין", Alias));
                    }

                    property = new MgBooleanProperty(this.Name, bValue);
                    break;
                case MgPropertyType.Byte:
                    byte bytValue;
                    if (!Byte.TryParse(Value.ToString(), out bytValue))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> - נתון אינו תקין", Alias));
                    }

                    property = new MgByteProperty(this.Name, bytValue);
                    break;
                case MgPropertyType.DateTime:
                    // Allways generate date value of today for LastUpdated
                    var dateTimeValue = new MgDateTime();
                    // Overwrites the last-update date with today before parsing, so the stored
                    // value is always the save date.
                    if (LastUpdateAliases.Contains(this.Alias))
                    {
                        this.Value = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // Expects day/month/year, e.g. "25/12/2011" gives day 25, month 12, year 2011;
                    // a DateTime value is read as its date. Text without two slashes throws
                    // IndexOutOfRangeException instead of the format message.
                    var dateParts = (Value is DateTime ? ((DateTime)Value).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) : Value.ToString()).Split('/');
                    short day;
                    short month;
                    short year;

                    if (!Int16.TryParse(dateParts[0], out day) || !Int16.TryParse(dateParts[1], out month) ||!Int16.TryParse(dateParts[2], out year))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> פורמת תאריך שגוי", Alias));
                    }

                    dateTimeValue.Day = day;
                    dateTimeValue.Month = month;
                    dateTimeValue.Year = year;
                    property = new MgDateTimeProperty(this.Name, dateTimeValue);
                    break;
                // Single properties are not generated, so this returns null for them.
                case MgPropertyType.Single:
                    // Not supported yet
                    break;
                case MgPropertyType.Double:
                    var dblValue = 0.0;
                    if (!Double.TryParse(Value.ToString(), out dblValue))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> חייב להיות מספר", Alias));
                    }

                    property = new MgDoubleProperty(this.Name, dblValue);
                    break;
                case MgPropertyType.Int16:
                    short shrtValue;
                    if (!Int16.TryParse(Value.ToString(), out shrtValue))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> חייב להיות מספר", Alias));
                    }

                    property = new MgInt16Property(this.Name, shrtValue);
                    break;
                case MgPropertyType.Int32:
                    int intValue;
                    if (!Int32.TryParse(Value.ToString(), out intValue))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> חייב להיות מספר", Alias));
                    }

                    property = new MgInt32Property(this.Name, intValue);
                    break;
                case MgPropertyType.Int64:
                    long longValue;
                    if (!Int64.TryParse(Value.ToString(), out longValue))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> חייב להיות מספר", Alias));
                    }

                    property = new MgInt64Property(this.Name, longValue);
                    break;
                case MgPropertyType.String:
                    property = new MgStringProperty(this.Name, Value.ToString());
                    break;
            }

            return property;
        }
    }
}
