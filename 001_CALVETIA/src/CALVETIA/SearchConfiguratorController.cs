/*
 * Web API endpoints over the TBL_SearchConfigurator and TBL_Project tables, each opening its own
 * ZallavexEntities context for a single call. Get lists configurator rows ordered by TableHebName,
 * Get(id) looks up one project by PolygonID, and Put filters projects by up to three column/value
 * pairs. Post and Delete have empty bodies.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using CALVETIA.Core;

namespace CALVETIA
{
    public class SearchConfiguratorController : ApiController
    {
        // GET api/searchconfigurator
        public List<TBL_SearchConfigurator> Get()
        {
            using (var entities = new ZallavexEntities())
            {
                var items = from p in entities.TBL_SearchConfigurator
                            orderby p.TableHebName
                            select p;
               
                // ToList runs the query while the context is still open, before the using block
                // disposes it.
                return items.ToList();
            }
        }


        // GET api/searchconfigurator/5
        public TBL_Project Get(decimal id)
        {

            using (var entities = new ZallavexEntities())
            {
                // Returns null when no project has that PolygonID.
                return entities.TBL_Project.FirstOrDefault(x => x.PolygonID == id);
            }
        }




        // POST api/searchconfigurator
        public void Post([FromBody]string value)
        {
        }


        // PUT api/searchconfigurator
        public List<TBL_Project> Put(string SelectedFilter1, string SelectedFilter2, string SelectedFilter3, string SelectedFilter1val,
            string SelectedFilter2val, string SelectedFilter3val, string SelectedDrpSearchBy)
        {

            using (var entities = new ZallavexEntities())
            {


                var results = from p in entities.TBL_Project
                              select p;

                // Each filter names a column and the value it must hold; one left empty selects all.
                IEnumerable<TBL_Project> rows = results.ToList();
                // All projects are loaded first and the filters then run in memory. Each filter
                // narrows the previous result, so the pairs combine as AND.
                foreach (var filter in new[] { new[] { SelectedFilter1, SelectedFilter1val }, new[] { SelectedFilter2, SelectedFilter2val }, new[] { SelectedFilter3, SelectedFilter3val } })
                    if (!string.IsNullOrEmpty(filter[0]) && !string.IsNullOrEmpty(filter[1]))
                    {
                        var column = typeof(TBL_Project).GetProperty(filter[0]);
                        // The column is looked up by property name through reflection and its
                        // value is converted to a string. A filter value must therefore equal that
                        // text exactly to match.
                        rows = rows.Where(p => System.Convert.ToString(column.GetValue(p, null)) == filter[1]);
                    }
                return rows.ToList();
            }




        }


        // DELETE api/searchconfigurator/5
        public void Delete(int id)
        {
        }
    }
}
