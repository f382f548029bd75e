/*
 * Holds one attribute of a map feature: its name, display alias, MapGuide type, flags and value.
 * It tracks whether the value changed and, if so, turns it into a typed MgProperty for an update.
 * Values set through Value are checked against an optional picklist and mark the property as
 * updated. LoadValue stores a value without either effect. GenerateProperty returns null for
 * read-only, identity or unchanged properties, so only edited fields (plus the two date aliases)
 * produce properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using OSGeo.MapGuide;

namespace GalveNix
{
    public class FeatProperty
    {
        /// <summary>
        /// Backing field for Value. LoadValue writes it directly, skipping the change check.
        /// </summary>
        private object mValue;

        public string Name { get; set; }
        public string Alias { get; set; }
        public int PropertyType { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsDisplayed { get; set; }
        public bool IsUpdated { get; set; }

        /// <summary>
        /// The setter compares old and new values as strings. Assigning "5" over a stored int 5 is
        /// treated as no change: it is not validated and does not set IsUpdated.
        /// </summary>
        public object Value
        {
            get
            {
                return mValue;
            }
            set
            {
                // When no value has been stored yet, any assignment counts as a change and goes
                // through validation.
                if (mValue == null || mValue.ToString() != Convert.ToString(value))
                {
                    // A null picklist accepts any value. Otherwise the string form must match one
                    // entry exactly, or an exception carrying the field alias is thrown.
                    if (AviableValues != null && !AviableValues.Contains(Convert.ToString(value)))
                    {
                        throw new InvalidOperationException(string.Format("נתונים שגוים בשדה <b>{0}</b>", Alias));
                    }
                    mValue = value;
                    IsUpdated = true;
                }
            }
        }

        /// <summary>
        /// Optional picklist of allowed string values. Once set, it restricts every later change
        /// made through Value.
        /// </summary>
        public List<string> AviableValues { get; set; }
        public Dictionary<int, string> LookUpValues { get; set; }

        /// <summary>
        /// The two update-date aliases start out marked as updated, so GenerateProperty always
        /// emits them even if the user never edits them.
        /// </summary>
        public FeatProperty(string name, string alias)
        {
            Name = name;
            Alias = alias;
            if (Alias == "תאריך עדכון" || Alias == "עדכון אחרון")
            {
                IsUpdated = true;
            }
            else
            {
                IsUpdated = false;
            }
        }

        /// <summary>
        /// Stores a value as loaded from the source. It does not check the picklist or set
        /// IsUpdated, so a loaded value is not written back unless it is changed later.
        /// </summary>
        public void LoadValue(object val)
        {
            mValue = val;
        }

        #region basic methods

        /// <summary>
        /// Converts Value's string form by PropertyType. Each numeric or boolean case parses with
        /// TryParse and throws InvalidOperationException with the alias when parsing fails.
        /// </summary>
        public MgProperty GenerateProperty()
        {
            MgProperty property = null;

            if (IsReadOnly || IsIdentity || !IsUpdated)
                return null;

            switch (PropertyType)
            {
                case MgPropertyType.Boolean:
                    bool valB = false;
                    if (!bool.TryParse(Value.ToString(), out valB))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> - נתון אינו תקין", Alias));
                    }
                    property = new MgBooleanProperty(Name, valB);
                    break;
                case MgPropertyType.Byte:
                    byte valBT = 0;
                    if (!byte.TryParse(Value.ToString(), out valBT))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> - נתון אינו תקין", Alias));
                    }
                    property = new MgByteProperty(Name, valBT);
                    break;
                // Single, Blob, Geometry, Raster and any other type leave property null, just like
                // a skipped property.
                case MgPropertyType.Single:
                    break;
                case MgPropertyType.Double:
                    double valD = 0;
                    if (!double.TryParse(Value.ToString(), out valD))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> חייב להיות מספר", Alias));
                    }
                    property = new MgDoubleProperty(Name, valD);
                    break;
                case MgPropertyType.Int16:
                    short valI16 = 0;
                    if (!short.TryParse(Value.ToString(), out valI16))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> חייב להיות מספר", Alias));
                    }
                    property = new MgInt16Property(Name, valI16);
                    break;
                case MgPropertyType.Int32:
                    int valI32 = 0;
                    if (!int.TryParse(Value.ToString(), out valI32))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> חייב להיות מספר", Alias));
                    }
                    property = new MgInt32Property(Name, valI32);
                    break;
                case MgPropertyType.Int64:
                    Int64 valI64 = 0;
                    if (!Int64.TryParse(Value.ToString(), out valI64))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> חייב להיות מספר", Alias));
                    }
                    property = new MgInt64Property(Name, valI64);
                    break;
                case MgPropertyType.DateTime:
                    //now fake the date a little bit
                    MgDateTime mgDateTime = new MgDateTime();
                    // For the update-date aliases, the stored value is replaced with today's date
                    // as dd/MM/yyyy. It goes through the Value setter, so a picklist on such a
                    // field would make this throw.
                    if (Alias == "תאריך עדכון" || Alias == "עדכון אחרון")
                    {
                        Value = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    // The value is split at '/' into day, month and year. The third part must be
                    // purely numeric, so a trailing time text makes the year parse fail and throw.
                    // Any parts after the third are ignored.
                    string[] dateParts = Value.ToString().Split(new char[] {'/'});
                    short dayI16, monthI16, yearI16;
                    if (dateParts.Length < 3 || !short.TryParse(dateParts[0], out dayI16) || !short.TryParse(dateParts[1], out monthI16) || !short.TryParse(dateParts[2], out yearI16))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> פורמת תאריך שגוי", Alias));
                    }
                    mgDateTime.Day = dayI16;
                    mgDateTime.Month = monthI16;
                    mgDateTime.Year = yearI16;
                    property = new MgDateTimeProperty(Name, mgDateTime);
                    break; 
                // Strings are passed through as they are, including empty ones, with no parsing.
                case MgPropertyType.String:
                    string valString = "";
                    valString = Value.ToString();
                    property = new MgStringProperty(Name, valString);
                    break;
                case MgPropertyType.Blob:
                case MgPropertyType.Geometry:
                case MgPropertyType.Raster:
                default:
                     break;
            }

            return property;
        }

        #endregion

    }
}
