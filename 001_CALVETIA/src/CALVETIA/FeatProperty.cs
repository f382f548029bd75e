using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using OSGeo.MapGuide;

namespace CALVETIA
{
    /// <summary> Represents the attribute of a designated feature. </summary>
    public class FeatProperty
    {
        /// <summary> The data value attached to the feature property. </summary>
        private Object mValue = null;

        /// <summary> The feature property's name in the data source. </summary> 
        public string Name { get; set; }

        /// <summary> The feature property's alias (viewable name) </summary> 
        public string Alias { get; set; }

        /// <summary> The feature property's data type. AcceptableValues are datatypes defined in MgPropertyType Class. </summary>
        public int PropertyType { get; set; }

        /// <summary> display this property as can't edit or not. </summary>
        public bool IsReadOnly { get; set; }

        /// <summary> 是标识, Feature的Keys </summary> 
        public bool IsIdentity { get; set; }

        /// <summary> 是否显示 </summary> 
        public bool IsDisplayed { get; set; }

        /// <summary> 是否基于之前的值被更改. </summary>
        /// <remarks> The value of this property should determine if we send the 'update' property to a feature during an attribute edit event, i.e., if IsUpdated == true, attempt to send it. </remarks> 
        public bool IsUpdated { get; set; }

        /// <summary> 具体的描述值 </summary>
        public Object Value
        {
            get
            {
                    return mValue; 
            }
            set
            {
                // Compares text forms, so assigning a value that prints the same as the current
                // one neither validates nor marks the property updated. A rejected value throws
                // before anything is stored or flagged.
                if (mValue == null || mValue.ToString() != Convert.ToString(value))
                {
                    // When the list is set, the value's text must match one entry exactly. A null
                    // list accepts anything.
                    if (AviableValues != null)
                        if (!AviableValues.Contains(Convert.ToString(value)))
                        {
                            // The message wraps Alias in HTML markup for display in the page.
                            throw new InvalidOperationException(string.Format("נתונים שגוים בשדה <b>{0}</b>", Alias));
                        }
                        
                    mValue = value;
                    IsUpdated = true;
                }
            }
        }

        /// <summary> 本字段的可选值。 </summary> 
        public List<string> AviableValues { get; set; }

        /// <summary> 查询值定义 </summary> 
        public Dictionary<int, string> LookUpValues { get; set; }

        public FeatProperty(string name, string alias)
        {
            Name = name;
            Alias = alias;
            // The two last-update aliases start flagged as updated, so GenerateProperty emits them
            // on every save, with today's date filled in.
            if (Alias == "תאריך עדכון" || Alias=="עדכון אחרון")
            {
                IsUpdated = true;
            }
            else
                IsUpdated = false;
        }

        /// <summary>
        /// 重新赋值，不触发相应的修改
        /// </summary>
        /// <param name="val">具体赋值</param>
        public void LoadValue(Object val)
        {
            // Skips the AviableValues check and leaves IsUpdated as it is, so loading a stored
            // value does not count as an edit.
            mValue = val;
        }

        /// <summary>
        /// 生成属性
        /// </summary>
        /// <returns>生成的属性值</returns>
        public MgProperty GenerateProperty()
        {
            MgProperty prop=null;
            // Null means nothing to send, and callers must skip it. A type code with no case below
            // also yields null.
            if (IsReadOnly || IsIdentity || !IsUpdated)
                return null;
            switch (PropertyType)
            {
                case MgPropertyType.Boolean:
                    bool bval = false;
                    // Boolean.TryParse accepts only "True" or "False", ignoring case, so "1" or
                    // "0" throws.
                    if (!Boolean.TryParse(Value.ToString(), out bval))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> - נתון אינו תקין",Alias));
                    }
                    prop = new MgBooleanProperty(Name, bval);
                    break;
                case MgPropertyType.Byte:
                    byte byteval = 0;
                    if (!byte.TryParse(Value.ToString(), out byteval))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> - נתון אינו תקין", Alias));
                    }
                    prop = new MgByteProperty(Name, byteval);
                    break;

                case MgPropertyType.Double:
                    double dval = 0;
                    // Parses with the current culture, so the decimal separator follows it.
                    if (!double.TryParse(Value.ToString(), out dval))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> חייב להיות מספר", Alias));
                    }
                    prop = new MgDoubleProperty(Name, dval);
                    break;

                case MgPropertyType.Int16:
                    Int16 i16val = 0;
                    if (!Int16.TryParse(Value.ToString(), out i16val))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> חייב להיות מספר", Alias));
                    }
                    prop = new MgInt16Property(Name, i16val);
                    break;

                case MgPropertyType.Int32:
                    int i32val = 0;
                    if (!Int32.TryParse(Value.ToString(), out i32val))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> חייב להיות מספר", Alias));
                    }
                    prop = new MgInt32Property(Name, i32val);
                    break;

                case MgPropertyType.Int64:
                    Int64 i64val = 0;
                    if (!Int64.TryParse(Value.ToString(), out i64val))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> חייב להיות מספר", Alias));
                    }
                    prop = new MgInt64Property(Name, i64val);
                    break;

                case MgPropertyType.DateTime:
                    MgDateTime date = new MgDateTime();
                    if (Alias == "תאריך עדכון" || Alias == "עדכון אחרון")
                    {
                        // Goes through the Value setter, so it sets IsUpdated and meets the
                        // AviableValues check. The invariant culture keeps the '/' that the split
                        // below looks for.
                        Value = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    // Day first: parts 0, 1 and 2 are day, month and year. Parts past the third
                    // are ignored, and a time after the year makes the Int16 parse fail.
                    string[] dateVals=Value.ToString().Split('/');
                    short d, m, y;
                    if (dateVals.Length < 3 || !Int16.TryParse(dateVals[0], out d) || !Int16.TryParse(dateVals[1], out m) || !Int16.TryParse(dateVals[2], out y))
                    {
                        throw new InvalidOperationException(string.Format("<b>{0}</b> פורמת תאריך שגוי", Alias));
                    }
                    else
                    {
                        //day
                        date.Day = d;
                        //month
                        date.Month = m;
                        //year
                        date.Year = y;
                        prop = new MgDateTimeProperty(Name, date);
                    }
                    break;

                case MgPropertyType.String:
                    string sval="";
                    sval = Value.ToString();
                    prop = new MgStringProperty(Name, sval);
                    break;
            }
            return prop;
        }
    }
}
