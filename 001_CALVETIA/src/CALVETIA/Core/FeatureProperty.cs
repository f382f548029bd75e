using Jayrock.Json;
using Newtonsoft.Json;
using OSGeo.MapGuide;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALVETIA.Core
{
    /// <summary>
    /// Holds one attribute of a map feature: its database name, display alias, value, and the flags
    /// that decide whether it is sent back to the map server.
    /// </summary>
    public class FeatureProperty : ICloneable
    {
        /// <summary>
        /// Setting Value marks the property as updated only once this is true, so values loaded
        /// before that do not count as edits.
        /// </summary>
        internal bool _initialized;

        /// <summary>
        /// מערך של שמות עמודות שהם עדכוניות
        /// ישמשו לצורך קביעת IsUpdated בעת יצירת אובייקט
        /// </summary>
        static readonly string[] LastUpdateAliases = new[] { "תאריך עדכון", "עדכון אחרון" };

        private object _value;

        public FeatureProperty()
        {
        }

        /// <summary>
        /// יצירת מופע של מאפיין בתוצאת שאילתה
        /// </summary>
        /// <param name="name">שם שדה מסד נתונים</param>
        /// <param name="alias">כינוי שיפורסמ למשתמשי קצה</param>
        public FeatureProperty(string name, string alias)
        {
            this.Name = name;
            this.Alias = alias;

            // Last-update fields start out updated, so GenerateProperty(true) does not skip them
            // as unchanged and writes today's date into them.
            if (LastUpdateAliases.Contains(this.Alias))
            {
                IsUpdated = true;
            }
        }

        public object Clone()
        {
            // The clone has no value and starts uninitialized. The allowed-values list and lookup
            // table are shared with the source, not copied.
            return new FeatureProperty() { _initialized = false, Alias = this.Alias, AviableValues = this.AviableValues, IsDisplayed = this.IsDisplayed, IsIdentity = this.IsIdentity, IsReadOnly = this.IsReadOnly, IsUpdated = this.IsUpdated, LookUpValues = this.LookUpValues, Name = this.Name, PropertyType = this.PropertyType };
        }

        /// <summary>
        /// יצירת אוביקט מסוג מאפיין לשרות האינטרנט של מאפיינים
        /// </summary>
        /// <returns>מאפיין מסוג אחד מהמאפיינים הנפוצים 
        /// יתכן והמאפיין מסוג אחר אך הוא כבר אינו מופיע במערכת זאת לכן לא יתמכו בו
        /// </returns>
        public MgProperty GenerateProperty()
        {
            // By default only changed properties are sent.
            return GenerateProperty(true);
        }

        public MgProperty GenerateProperty(bool changedOnly)
        {
            MgProperty prop = null;

            // Read-only and identity fields always give null. When changedOnly is true, unchanged
            // fields also give null, since the condition reduces to changedOnly && !IsUpdated.
            if (IsReadOnly || IsIdentity || !(!changedOnly || IsUpdated))
            {
                return null;
            }

            switch (this.PropertyType)
            {
                case MgPropertyType.Boolean:
                    bool boolValue;
                    // Every type is parsed from the value's string form, so a bool must read
                    // "true" or "false" in any letter case.
                    if (!bool.TryParse(this.Value.ToString(), out boolValue))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> - נתון אינו תקין", Alias));
                    }
                    return new MgBooleanProperty(Name, boolValue);

                case MgPropertyType.Byte:
                    byte byteValue;
                    if (!byte.TryParse(this.Value.ToString(), out byteValue))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> - נתון אינו תקין", Alias));
                    }
                    return new MgByteProperty(this.Name, byteValue);

                case MgPropertyType.DateTime:

                    MgDateTime date = new MgDateTime();

                    //עדכון אחרון נכתב ע"י  המערכת לעדכן ליום הנוכחי
                    if (LastUpdateAliases.Contains(Alias))
                    {
                        // This replaces whatever was edited and goes through the Value setter, so
                        // the allowed-values check and the updated flag apply to it as well.
                        Value = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // Expects day/month/year, and a DateTime value is read as its date. Parts after
                    // the third are ignored, but a time written after the year (as in
                    // "dd/MM/yyyy HH:mm") makes the year part fail to parse.
                    string[] dateParts = (Value is DateTime ? ((DateTime)Value).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) : Value.ToString()).Split('/');
                    short day;
                    short month;
                    short year;
                    if (dateParts.Length < 3 || !short.TryParse(dateParts[0], out day) || !short.TryParse(dateParts[1], out month) || !short.TryParse(dateParts[2], out year))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> פורמת תאריך שגוי", Alias));
                    }
                   
                    date.Day = day;
                    date.Month = month;
                    date.Year = year;
                    return new MgDateTimeProperty(Name, date);

                case MgPropertyType.Single:
                    break;
                case MgPropertyType.Double:
                    double doubleValue;
                    // Parsing uses the current culture, so the decimal separator follows the
                    // server's culture settings.
                    if (!double.TryParse(Value.ToString(), out doubleValue))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> חייב להיות מספר", Alias));
                    }
                    return new MgDoubleProperty(Name, doubleValue);

                case MgPropertyType.Int16:
                    short int16Value;
                    if (!short.TryParse(Value.ToString(), out int16Value))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> חייב להיות מספר", Alias));
                    }
                    return new MgInt16Property(Name, int16Value);

                case MgPropertyType.Int32:
                    int int32Value;
                    if (!int.TryParse(Value.ToString(), out int32Value))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> חייב להיות מספר", Alias));
                    }
                    return new MgInt32Property(Name, int32Value);

                case MgPropertyType.Int64:
                    long int64Value;
                    if (!long.TryParse(Value.ToString(), out int64Value))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> חייב להיות מספר", Alias));
                    }
                    return new MgInt64Property(Name, int64Value);

                case MgPropertyType.String:
                    // Strings are passed on without any check.
                    return new MgStringProperty(Name, Value.ToString());

                // Types with no case here give null, the same result as a skipped property.
                default:
                    break;
            }

            return prop;
        }

        /// <summary>
        /// אליאס מייצג לשדה
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// רשימת פרמטרים של ערכים שנלקחים ממשתנה טבלאי
        /// </summary>
        public List<String> AviableValues { get; set; }

        /// <summary>
        /// Text shown to the user: empty for null, the lookup text when the value's integer form is
        /// a lookup key, dates as dd/MM/yyyy, and ToString otherwise. Lookup is checked before the
        /// date case.
        /// </summary>
        public string DisplayedValue
        {
            get
            {
                if (_value == null)
                {
                    return string.Empty;
                }
                else if (LookUpValues != null && LookUpValues.ContainsKey(Convert.ToInt32(Value)))
                {
                    return LookUpValues[Convert.ToInt32(Value)];
                }
                else if (_value.GetType() == typeof(DateTime))
                {
                    DateTime d = (DateTime)Value;
                    // Year 1 is DateTime's default value, so it is shown as empty.
                    return ((d.Year == 1) ? string.Empty : d.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                    return Value.ToString();
            }
        }

        /// <summary>
        /// האם נתון זה ישמש לתצוגה בteebel
        /// </summary>
        public bool IsDisplayed { get; set; }

        /// <summary>
        /// מזהה ייחדי של פריט חייב להיות אסור לעדכון
        /// </summary>
        public bool IsIdentity { get; set; }

        /// <summary>
        /// פלאג שמרסנט  שעבר המרה 
        /// </summary>
        public bool IsLookupWithCode { get; set; }

        /// <summary>
        /// האם נתון זה לא מיועד לעדכון
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// האם נתון זה עודכן זוהי פונקצית עזר  שקובעת האם נתון זז מתוגל כעדכוני לאחר שהשתנה מאתחול
        /// </summary>
        public bool IsUpdated { get; set; }

        /// <summary>
        /// טבלת מערכת משתנים
        /// המפתח ישמש לשמירת ערך תחליפה כאשר ישנו אותיות בעברית
        /// </summary>
        public Dictionary<int, string> LookUpValues { get; set; }

        /// <summary>
        /// שם הנתון במסד הנתונים
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// סדר הופעה של דף
        /// </summary>
        public int OrderId { get; set; }

        /// <summary>
        /// סוג הנתון
        /// </summary>
        public int PropertyType { get; set; }

        /// <summary>
        /// ערך הנתון
        /// </summary>
        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                // A value equal to the current one by string form is ignored and does not mark the
                // property updated. For example, 5 assigned over "5" keeps "5".
                if (_value == null || _value.ToString() != Convert.ToString(value))
                {
                    // Allowed values are compared by string form, and only when the value really
                    // changes.
                    if (AviableValues != null && !AviableValues.Contains(Convert.ToString(value)))
                    {
                        throw new InvalidOperationException(string.Format("נתונים שגוים בשדה <b>{0}</b>", Alias));
                    }

                    _value = value;

                    if (_initialized)
                    {
                        IsUpdated = true;
                    }
                }
            }
        }
    }
}
