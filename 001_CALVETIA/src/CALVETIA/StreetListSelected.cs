/*
 * Reply shapes for the street locator service: StreetListSelected carries a list of key and val
 * pairs, filled with street names or table names.
 */
using System;
using System.Collections.Generic;
using System.Web;


namespace CALVETIA
{
    [Serializable]
    [System.Web.Script.Services.ScriptService]
    public class Cascadingkeyval
    {
        public string key { get; set; }
        public string val { get; set; }
    }



    [Serializable]
    [System.Web.Script.Services.ScriptService]
    public class StreetListSelected
    {
        public List<Cascadingkeyval> streetlist { get; set; }
    }

}
