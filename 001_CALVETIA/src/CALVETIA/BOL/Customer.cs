/*
 * Customer is a property bag over private fields, with methods that map it onto SQL Server stored
 * procedures through DBSQLExpress. Insert and Update copy each property into a named parameter.
 * They leave out optional date parameters when the value is missing, and they convert DtPast
 * (Insert only) and DtRehisha to DateTime before sending. The other methods run a procedure and
 * return a DataSet, a Customer built after reading rows, or a scalar. Every method makes a fresh
 * DBSQLExpress, so no parameters or connection state are shared between calls.
 */
using System;
using System.Linq;
using CALVETIA.DAL;
using System.Data;
using System.Data.SqlClient;

namespace CALVETIA.BOL
{
    public class Customer
    {
        int intfldID;
        int intCustomerID;
        int intFK_KEVER;
        int intHELKA;
        string strStatus;
        string strFname;
        string strLname;
        string strAddress;
        int intYeshov;
        int intZip;
        /// <summary>
        /// All date fields are kept as strings. Most are sent as text, and only the two converted
        /// with Convert.ToDateTime are typed as dates.
        /// </summary>
        string strDtBirth;
        string strDtPast;
        int intContact1;
        int intContact1Type;
        int intContact2;
        int intContact3;
        string strDtRehisha;
        string strDtGiluiMazeva;
        float fltPrice;
        string strPayment;
        string strPaymentType;
        string strComment;
        string strDtPeraoon;
        int intLayoutID;


        public int LayoutID
        {
            set { intLayoutID = value; }
            get { return intLayoutID; }
        }
        public int fldID
        {
            set { intfldID = value; }
            get { return intfldID; }
        }

        public int CustomerID
        {
            set { intCustomerID = value; }
            get { return intCustomerID; }
        }

        public int FK_KEVER
        {
            set { intFK_KEVER = value; }
            get { return intFK_KEVER; }
        }
        public int HELKA
        {
            set { intHELKA = value; }
            get { return intHELKA; }
        }

        public string Status
        {
            set { strStatus = value; }
            get { return strStatus; }
        }

        public string Fname
        {
            set { strFname = value; }
            get { return strFname; }
        }
        public string Lname
        {
            set { strLname = value; }
            get { return strLname; }
        }
        public string Address
        {
            set { strAddress = value; }
            get { return strAddress; }
        }
        public int Yeshov
        {
            set { intYeshov = value; }
            get { return intYeshov; }
        }
        public int Zip
        {
            set { intZip = value; }
            get { return intZip; }
        }
        public string DtBirth
        {
            set { strDtBirth = value; }
            get { return strDtBirth; }
        }
        public string DtPast
        {
            set { strDtPast = value; }
            get { return strDtPast; }
        }
        public int Contact1
        {
            set { intContact1 = value; }
            get { return intContact1; }
        }
        public int Contact1Type
        {
            set { intContact1Type = value; }
            get { return intContact1Type; }
        }
        public int Contact2
        {
            set { intContact2 = value; }
            get { return intContact2; }
        }
        public int Contact3
        {
            set { intContact3 = value; }
            get { return intContact3; }
        }
        public string DtRehisha
        {
            set { strDtRehisha = value; }
            get { return strDtRehisha; }
        }
        public string DtGiluiMazeva
        {
            set { strDtGiluiMazeva = value; }
            get { return strDtGiluiMazeva; }
        }
        public float Price
        {
            set { fltPrice = value; }
            get { return fltPrice; }
        }
        public string DtPeraoon
        {
            set { strDtPeraoon = value; }
            get { return strDtPeraoon; }
        }
        public string Payment
        {
            set { strPayment = value; }
            get { return strPayment; }
        }
        public string PaymentType
        {
            set { strPaymentType = value; }
            get { return strPaymentType; }
        }
        public string Comment
        {
            set { strComment = value; }
            get { return strComment; }
        }

        /// <summary>
        /// Sends all properties plus one output parameter, then reduces the affected-row count to a
        /// status. A count of exactly 1 gives 1, and any other count, such as 0 or 2, gives -1.
        /// </summary>
        public static int Insert(Customer c)
        {

            DBSQLExpress _Entity = new DBSQLExpress();
            // Declared BigInt and marked Output, so the procedure can write a value into @ifldID.
            // It is appended after all the input parameters.
            SqlParameter PfldID = new SqlParameter("@ifldID", SqlDbType.BigInt);
            PfldID.Direction = System.Data.ParameterDirection.Output;

            _Entity.Parameters.Add(new SqlParameter("@iCustomerID", c.CustomerID));
            _Entity.Parameters.Add(new SqlParameter("@iFK_KEVER", c.FK_KEVER));
            _Entity.Parameters.Add(new SqlParameter("@sFName", c.Fname));
            _Entity.Parameters.Add(new SqlParameter("@sLName", c.Lname));
            _Entity.Parameters.Add(new SqlParameter("@sAddress", c.Address));
            _Entity.Parameters.Add(new SqlParameter("@iCity", c.Yeshov));
            _Entity.Parameters.Add(new SqlParameter("@iZip", c.Zip));
            // A null optional date leaves its parameter out entirely rather than sending a null
            // value. An empty string is still sent.
            if (c.DtBirth != null)
                _Entity.Parameters.Add(new SqlParameter("@dtBirth", c.DtBirth));
            // Convert.ToDateTime parses with the current culture and throws FormatException on
            // text it can't read, including the empty string. So a non-null DtPast must hold a
            // valid date here.
            if (c.DtPast != null)
                _Entity.Parameters.Add(new SqlParameter("@dtPaste", Convert.ToDateTime(c.DtPast)));
            _Entity.Parameters.Add(new SqlParameter("@iContact1", c.Contact1));
            _Entity.Parameters.Add(new SqlParameter("@iContact1Type", c.Contact1Type));
            _Entity.Parameters.Add(new SqlParameter("@iContact2", c.Contact2));
            _Entity.Parameters.Add(new SqlParameter("@iContact3", c.Contact3));
            // Same rule as DtPast: null skips the parameter, while any other value must parse or
            // the call throws before the procedure runs.
            if (c.DtRehisha != null)
                _Entity.Parameters.Add(new SqlParameter("@dtREHISHA", Convert.ToDateTime(c.DtRehisha)));
            if (c.DtGiluiMazeva != null)
                _Entity.Parameters.Add(new SqlParameter("@dtGILOUIMAZEVA", c.DtGiluiMazeva));

            _Entity.Parameters.Add(new SqlParameter("@mPrice", c.Price));
            _Entity.Parameters.Add(new SqlParameter("@sPayment", c.Payment));
            _Entity.Parameters.Add(new SqlParameter("@sPaymentType", c.PaymentType));
            _Entity.Parameters.Add(new SqlParameter("@sCommants", c.Comment));
            if (c.DtPeraoon != null)
                _Entity.Parameters.Add(new SqlParameter("@dtPayPeraoon", c.DtPeraoon));
            _Entity.Parameters.Add(new SqlParameter("@iStatus", c.Status));
            _Entity.Parameters.Add(new SqlParameter("@iUID", c.LayoutID));
            _Entity.Parameters.Add(PfldID);
            int result = _Entity.ExecuteNonQuery("Betolam_Customers_Insert");
            // Example: one inserted row gives result 1 and a return of 1. A count of 0 gives -1,
            // so callers only see success or failure, not the count.
            if (result == 1)
            {
                return 1;
            }
            else
            {
                return -1;
            }

        }

        /// <summary>
        /// Here the optional dates are skipped only when they equal the empty string, not when they
        /// are null as in Insert; DtRehisha, the one date converted to DateTime, is skipped when null
        /// too. LayoutID is not sent, and the raw count from ExecuteNonQuery is returned.
        /// </summary>
        public static int Update(Customer c)
        {

            DBSQLExpress _Entity = new DBSQLExpress();

            // Here @ifldID is an input that picks the row to change, whereas Insert declares the
            // same name as an output.
            _Entity.Parameters.Add(new SqlParameter("@ifldID", c.fldID));
            _Entity.Parameters.Add(new SqlParameter("@iCustomerID", c.CustomerID));
            _Entity.Parameters.Add(new SqlParameter("@iFK_KEVER", c.FK_KEVER));
            _Entity.Parameters.Add(new SqlParameter("@sFName", c.Fname));
            _Entity.Parameters.Add(new SqlParameter("@sLName", c.Lname));
            _Entity.Parameters.Add(new SqlParameter("@sAddress", c.Address));
            _Entity.Parameters.Add(new SqlParameter("@iCity", c.Yeshov));
            _Entity.Parameters.Add(new SqlParameter("@iZip", c.Zip));
            if (c.DtBirth != "")
                _Entity.Parameters.Add(new SqlParameter("@dtBirth", c.DtBirth));
            if (c.DtPast != "")
                _Entity.Parameters.Add(new SqlParameter("@dtPaste", c.DtPast));
            _Entity.Parameters.Add(new SqlParameter("@iContact1", c.Contact1));
            _Entity.Parameters.Add(new SqlParameter("@iContact1Type", c.Contact1Type));
            _Entity.Parameters.Add(new SqlParameter("@iContact2", c.Contact2));
            _Entity.Parameters.Add(new SqlParameter("@iContact3", c.Contact3));
            // Both null and empty skip this parameter, because Convert.ToDateTime("") would throw
            // FormatException, while a null string would convert to DateTime.MinValue.
            if (!string.IsNullOrEmpty(c.DtRehisha))
                _Entity.Parameters.Add(new SqlParameter("@dtREHISHA", Convert.ToDateTime(c.DtRehisha)));
            if (c.DtGiluiMazeva != "")
                _Entity.Parameters.Add(new SqlParameter("@dtGILOUIMAZEVA", c.DtGiluiMazeva));

            _Entity.Parameters.Add(new SqlParameter("@mPrice", c.Price));
            _Entity.Parameters.Add(new SqlParameter("@sPayment", c.Payment));
            _Entity.Parameters.Add(new SqlParameter("@sPaymentType", c.PaymentType));
            _Entity.Parameters.Add(new SqlParameter("@sCommants", c.Comment));
            if (c.DtPeraoon != "")
                _Entity.Parameters.Add(new SqlParameter("@dtPayPeraoon", c.DtPeraoon));
            // The last parameter. No output parameter is added, so nothing comes back from the
            // procedure except the affected-row count.
            _Entity.Parameters.Add(new SqlParameter("@iStatus", c.Status));

            int result = _Entity.ExecuteNonQuery("Betolam_Customers_Update");
            return result;
        }

        public Customer GetCustomersKeverID(string sqlWhere)
        {
            SqlDataReader results;
            DBSQLExpress _Entity = new DBSQLExpress();
            // The whole sqlWhere text goes in as the value of the single @namelist parameter, not
            // as SQL text.
            _Entity.Parameters.Add(new SqlParameter("@namelist", sqlWhere));
            // The cast expects ExecuteReader to return a SqlDataReader. Any other reader type
            // throws InvalidCastException.
            results = (SqlDataReader)_Entity.ExecuteReader("Betolam_Customers_KeverByName");
            if (results.HasRows)
            {
                Customer c = new Customer();

                while (results.Read())
                {
                }
                results.Close();
                return null;
            }
            results.Close();
            return null;
        }

        /// <summary>
        /// Returns null when no rows come back. Otherwise it reads through every row, closes the
        /// reader and returns a new Customer instance.
        /// </summary>
        public static Customer GetCompany(int companyid)
        {
            SqlDataReader results;

            var _Entity = new DBSQLExpress();
            _Entity.Parameters.Add(new SqlParameter("@iCompanyID", companyid));
            // The reader is closed on both paths below, since each return is preceded by Close.
            results = (SqlDataReader)_Entity.ExecuteReader("JobsDb_Companies_SelectOne");
            if (results.HasRows)
            {
                Customer cmpany = new Customer();

                while (results.Read())
                {
                }
                results.Close();
                return cmpany;
            }
            results.Close();
            return null;
        }
        /// <summary>
        /// This is an instance method, unlike the other read methods, so a Customer object is
        /// needed to call it. The layout goes in as an int through AddParameter.
        /// </summary>
        public DataSet GetCustomers_ByLayoutID(int layoutid)
        {
            var _Entity = new DBSQLExpress();
            _Entity.AddParameter("@LayoutID", layoutid);
            return _Entity.ExecuteDataSet("BetOlam_GetCustomersByLayoutID");
        }
        /// <summary>
        /// The (int) cast unboxes the procedure's scalar, so the result must be an Int32. A null,
        /// DBNull or bigint result throws instead of converting.
        /// </summary>
        public static int GetCompanyCount()
        {
            DBSQLExpress _Entity = new DBSQLExpress();
            return (int)_Entity.ExecuteScalar("JobsDb_Companies_GetCount");
        }


    }


}
