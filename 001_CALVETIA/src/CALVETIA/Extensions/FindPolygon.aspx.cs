/*
 * Edit page for the project record tied to a map polygon. Every request, first load or postback,
 * loads the TBL_Project row whose PolygonID matches the "ID" request parameter into
 * _currentPolygon. On the first request the six drop-downs are bound from lookup tables and then
 * set to the row's stored foreign keys. On a postback, btnsave_Click copies the selections back
 * onto that row and saves it through a new entity context. The entity is detached between load and
 * save, because each context is disposed after use.
 */
using System;
using System.Data;
using System.Data.Entity.Infrastructure;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace CALVETIA.Extensions
{
    public class FindPolygon :utilityfunctions
    {
        public  string mgSessionId;
        public  string mgMap;
        public  string dblKanam;
        public TBL_Project _currentPolygon;

        protected HtmlForm polygonform;
        protected HtmlInputHidden px1;
        protected HtmlInputHidden py1;
        protected HtmlInputText StartDate;
        protected HtmlInputText ProjectNum;
        protected HtmlInputText ProjectName;
        protected DropDownList drpSiteTypes;
        protected HtmlInputText ProjectDesc;
        protected DropDownList DrpPriority;
        protected DropDownList DrpPrefStatus;
        protected DropDownList DrpCoordinator;
        protected HtmlInputText Comment;
        protected DropDownList DrpOrderer;
        protected HtmlInputText ContactOrderer;
        protected DropDownList DrpSponsor;
        protected HtmlInputText ContactSponsor;

        /// <summary>
        /// Read again from the request parameters on each access; it is not cached.
        /// </summary>
        public string mgPolygonID
        {
            get
            {
                return GetRequestParameters()["ID"];
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {

                // The row is loaded before the postback check so that btnsave_Click, which runs
                // after Page_Load, has it. A null parameter converts to 0 through
                // Convert.ToDecimal. A non-numeric one throws FormatException, which the
                // MgException handler does not catch.
                GetPolygonDetails(Convert.ToDecimal(mgPolygonID));
                // Binding and preselection run only on the first request, so on postbacks the
                // posted selections are what the save handler reads.
                if (!this.Page.IsPostBack)
                {
                    ClearSessions();
                    // Lists are bound before FillProjectDetailsUI because selecting a value needs
                    // a matching item already in the list.
                    FillDropDowns();
                    FillProjectDetailsUI();
                }
            }
            catch (OSGeo.MapGuide.MgException)
            {}
        }

        /// <summary>
        /// Sets _currentPolygon to the first matching row, or to null when none matches. The
        /// context is disposed on exit, so the entity is no longer tracked and must be attached
        /// again to be saved.
        /// </summary>
        private void GetPolygonDetails(decimal id)
        {
            using (ZallavexEntities ent = new ZallavexEntities())
            {
                _currentPolygon = ent.TBL_Project.FirstOrDefault(x => x.PolygonID == id);
            }

        }

        private void FillProjectDetailsUI()
        {
            // With no matching row, every list keeps its default first item.
            if (!(null == _currentPolygon))
            {
                // A null key leaves the default selection. A stored key such as 3 selects the item
                // whose value is "3", which lines up with the value fields bound in FillDropDowns.
                if (_currentPolygon.SiteTypeID.HasValue)
                {
                    drpSiteTypes.SelectedValue = _currentPolygon.SiteTypeID.ToString();
                }
                if (_currentPolygon.SponsorID.HasValue)
                {
                    DrpSponsor.SelectedValue = _currentPolygon.SponsorID.ToString();

                }
                if (_currentPolygon.OrdererID.HasValue)
                {
                    DrpOrderer.SelectedValue = _currentPolygon.OrdererID.ToString();
                }
                if (_currentPolygon.PriorityID.HasValue)
                {
                    DrpPriority.SelectedValue = _currentPolygon.PriorityID.ToString();

                }
                if (_currentPolygon.PerfStatusID.HasValue)
                {
                    DrpPrefStatus.SelectedValue = _currentPolygon.PerfStatusID.ToString();
                }
                if (_currentPolygon.CoordinatorID.HasValue)
                {
                    DrpCoordinator.SelectedValue = _currentPolygon.CoordinatorID.ToString();
                }
            }
 
        }

        /// <summary>
        /// Binds each list to its lookup table ordered by key, with the key column as item value so
        /// items match the foreign keys on TBL_Project. ToList runs each query while the context is
        /// still open.
        /// </summary>
        private void FillDropDowns()
        {
            using (ZallavexEntities db = new ZallavexEntities())
            {


                var sitetypesq = from p in db.LUT_SiteType orderby p.SiteTypeID select p;
                drpSiteTypes.DataSource = sitetypesq.ToList();
                drpSiteTypes.DataTextField = "Value";
                drpSiteTypes.DataValueField = "SiteTypeID";
                drpSiteTypes.DataBind();

                var priorities = from p in db.LUT_Priority orderby p.PriorityID select p;
                DrpPriority.DataSource = priorities.ToList();
                DrpPriority.DataTextField = "Value";
                DrpPriority.DataValueField = "PriorityID";
                DrpPriority.DataBind();

                var perfstatuses = from p in db.LUT_PerfStatus orderby p.PrefStatusID select p;
                DrpPrefStatus.DataSource = perfstatuses.ToList();
                DrpPrefStatus.DataTextField = "Value";
                DrpPrefStatus.DataValueField = "PrefStatusID";
                DrpPrefStatus.DataBind();

                var coordinatores = from p in db.LUT_Coordinator orderby p.CoordinatorID select p;
                DrpCoordinator.DataSource = coordinatores.ToList();
                DrpCoordinator.DataTextField = "Value";
                DrpCoordinator.DataValueField = "CoordinatorID";
                DrpCoordinator.DataBind();

                // The orderer list uses SponsorName and SponsorID like the sponsor list, and its
                // selection is written to OrdererID.
                var ordereres = from p in db.LUT_Orderer orderby p.SponsorID select p;
                DrpOrderer.DataSource = ordereres.ToList();
                DrpOrderer.DataTextField = "SponsorName";
                DrpOrderer.DataValueField = "SponsorID";
                DrpOrderer.DataBind();

                var sponsors=from p in db.LUT_sponser orderby p.SponsorID select p;
                DrpSponsor.DataSource = sponsors.ToList();
                DrpSponsor.DataTextField = "SponsorName";
                DrpSponsor.DataValueField = "SponsorID";
                DrpSponsor.DataBind();

            }
        }

        protected void Button2_Click(object sender, EventArgs e)
        {
        }

        private void ClearSessions()
        {
        }

        protected void btnsave_Click(object sender, EventArgs e)
        {
            // When no row matched the ID, the click saves nothing.
            if (_currentPolygon != null)
            {
                // An empty selection maps to null and any other value goes through int.Parse, so
                // "7" becomes 7 and "" becomes null; a non-numeric value throws FormatException.
                Func<DropDownList, int?> chosen = d => d.SelectedValue == "" ? (int?)null : int.Parse(d.SelectedValue);
                _currentPolygon.SiteTypeID = chosen(drpSiteTypes);
                _currentPolygon.SponsorID = chosen(DrpSponsor);
                _currentPolygon.OrdererID = chosen(DrpOrderer);
                _currentPolygon.PriorityID = chosen(DrpPriority);
                _currentPolygon.PerfStatusID = chosen(DrpPrefStatus);
                _currentPolygon.CoordinatorID = chosen(DrpCoordinator);
                using (ZallavexEntities db = new ZallavexEntities())
                {
                    // Attach registers the detached entity as Unchanged. Marking it Modified
                    // afterwards makes SaveChanges send an update of all its columns; otherwise
                    // nothing would be written.
                    db.TBL_Project.Attach(_currentPolygon);
                    ObjectStateManager stateManager = ((IObjectContextAdapter)db).ObjectContext.ObjectStateManager;
                    stateManager.ChangeObjectState(_currentPolygon, EntityState.Modified);
                    db.SaveChanges();
                }
            }
        }

        public findlocationfunctions jsonlf = new findlocationfunctions();
        private bool showPreviousResults = false;
        public OSGeo.MapGuide.MgSiteConnection siteConnection = null;
        public decimal LatInput = 0m;
        public decimal LonInput = 0m;
        private findlocationfunctions lf = new findlocationfunctions();
        public bool success = false;

    }
}
