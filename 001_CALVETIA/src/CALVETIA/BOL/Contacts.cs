/*
 * Contacts is a holder class whose properties wrap private fields, plus static methods that move
 * those values to and from SQL Server stored procedures through DBSQLExpress. Reads return whole
 * DataSets filtered by contact type and layout. Inserts and updates copy a Contacts object's
 * properties into named parameters one by one. Each static method creates its own DBSQLExpress and
 * builds its own parameter set, so the class shares no state between calls.
 */
using System.Web;
using System.Data;
using CALVETIA.DAL;
using System.Data.SqlClient;

namespace CALVETIA.BOL
{
    public class Contacts
    {
        int intfldID;
        string strFNAME;
        string strLNAME;
        string strLname;
        string strAddress;
        string strCity;
        string strEmail;
        string strPH1;
        string strPH2;
        string strCOMMENTS;
        string strContactType;
        int intLayoutID;

        public int fldID
        {
            set { intfldID = value; }
            get { return intfldID; }
        }

        public string Fname
        {
            set { strFNAME = value; }
            get { return strFNAME; }
        }

        public string Lname
        {
            set { strLNAME = value; }
            get { return strLNAME; }
        }

        public string Address
        {
            set { strAddress = value; }
            get { return strAddress; }
        }

        public string City
        {
            set { strCity = value; }
            get { return strCity; }
        }

        public string Email
        {
            set { strEmail = value; }
            get { return strEmail; }
        }

        public string PH1
        {
            set { strPH1 = value; }
            get { return strPH1; }
        }

        public string PH2
        {
            set { strPH2 = value; }
            get { return strPH2; }
        }

        public string COMMENTS
        {
            set { strCOMMENTS = value; }
            get { return strCOMMENTS; }
        }
        public string ContactType
        {
            set { strContactType = value; }
            get { return strContactType; }
        }
        public int LayoutID
        {
            set { intLayoutID = value; }
            get { return intLayoutID; }
        }

        /// <summary>
        /// Both filters go to the select-by-type procedure as parameters. lid is passed as a
        /// string, unlike the int LayoutID property.
        /// </summary>
        public static DataSet GetContacts(string contactype, string lid)
        {

            DBSQLExpress _Entity = new DBSQLExpress();
            _Entity.Parameters.Add(new SqlParameter("@ContactType", contactype));
            _Entity.Parameters.Add(new SqlParameter("@LayoutID", lid));

            return _Entity.ExecuteDataSet("BetolamDb_Contacts_SelectByType");
        }
        /// <summary>
        /// Takes no parameters and returns every row the procedure selects.
        /// </summary>
        public static DataSet GetContactTypes()
        {
            var _Entity = new DBSQLExpress();
            return _Entity.ExecuteDataSet("BetolamDb_ContactTypes_SelectAll");

        }

        public static int InsertStatus(Contacts c)
        {
            DBSQLExpress _Entity = new DBSQLExpress();

            _Entity.AddParameter("@sFNAME", c.Fname);
            _Entity.AddParameter("@sLNAME", c.Lname);
            _Entity.AddParameter("@sAddress", c.Address);
            _Entity.AddParameter("@sCity", c.City);
            _Entity.AddParameter("@sEmail", c.Email);
            _Entity.AddParameter("@sPH1", c.PH1);
            _Entity.AddParameter("@sPH2", c.PH2);
            _Entity.AddParameter("@sCOMMENTS", c.COMMENTS);
            _Entity.AddParameter("@sContactType", c.ContactType);
            _Entity.AddParameter("@iUID", c.LayoutID);

            var result = _Entity.ExecuteNonQuery("Betolam_Contacts_Insert");
            return result;

        }
        public static void InsertContactWithKeverID(int LUID, int KeverID, string ContactType)
        {
            DBSQLExpress _Entity = new DBSQLExpress();

            _Entity.AddParameter("@iKeverID", KeverID);
            _Entity.AddParameter("@iUID", LUID);
            _Entity.AddParameter("@sContactType", ContactType);

            var result = _Entity.ExecuteNonQuery("Betolam_Contacts_Insert");

        }
        /// <summary>
        /// Matches the row by fldID and sends the name, address, email, phone and comment fields
        /// under unprefixed parameter names. ContactType and LayoutID are not sent.
        /// </summary>
        public static void UpdateContact(Contacts c)
        {
            DBSQLExpress _Entity = new DBSQLExpress();

            _Entity.AddParameter("@fldID", c.fldID);
            _Entity.AddParameter("@FNAME", c.Fname);
            _Entity.AddParameter("@LNAME", c.Lname);
            _Entity.AddParameter("@Address", c.Address);
            _Entity.AddParameter("@City", c.City);
            _Entity.AddParameter("@Email", c.Email);
            _Entity.AddParameter("@PH1", c.PH1);
            _Entity.AddParameter("@PH2", c.PH2);
            _Entity.AddParameter("@COMMENTS", c.COMMENTS);

            _Entity.ExecuteNonQuery("Betolam_Contacts_Update");
        }
    }

}
