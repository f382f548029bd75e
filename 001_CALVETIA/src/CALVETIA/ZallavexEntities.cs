/*
 * Maps the projects database for Entity Framework 6 code-first. One DbContext holds a DbSet per
 * table, and plain entity classes use [Table] and [Key] attributes to name the existing tables and
 * their keys. The static constructor turns off database initialization, so EF never creates or
 * checks the schema, and each class must match its table as it already is. The ID columns of
 * TBL_Project are plain nullable ints with no navigation properties to the lookup tables, so any
 * join to a lookup value is written by the caller.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace CALVETIA
{
    /// <summary>The projects database: project polygons, the search configuration and the lookup tables (schema: App_Data/Zallavex.sql).</summary>
    public class ZallavexEntities : DbContext
    {
        /// <summary>
        /// With a null initializer EF neither creates, migrates nor compares the model with the
        /// database at first use; a property the table lacks surfaces only as an error when a query
        /// runs.
        /// </summary>
        static ZallavexEntities() { Database.SetInitializer<ZallavexEntities>(null); }

        /// <summary>
        /// The name= form makes EF require a connection string of that name in the config file and
        /// throw if it is missing, instead of treating the text as a database name.
        /// </summary>
        public ZallavexEntities() : base("name=ZallavexEntities") { }

        public virtual DbSet<TBL_Project> TBL_Project { get; set; }
        public virtual DbSet<TBL_SearchConfigurator> TBL_SearchConfigurator { get; set; }
        public virtual DbSet<LUT_SiteType> LUT_SiteType { get; set; }
        public virtual DbSet<LUT_Priority> LUT_Priority { get; set; }
        public virtual DbSet<LUT_PerfStatus> LUT_PerfStatus { get; set; }
        public virtual DbSet<LUT_Coordinator> LUT_Coordinator { get; set; }
        public virtual DbSet<LUT_Orderer> LUT_Orderer { get; set; }
        public virtual DbSet<LUT_sponser> LUT_sponser { get; set; }
    }

    [Table("TBL_Project")]
    public class TBL_Project
    {
        /// <summary>
        /// EF sends the PolygonID the caller sets on insert rather than expecting the database to
        /// generate it.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public decimal PolygonID { get; set; }
        /// <summary>
        /// A null here maps to a NULL column; EF checks nothing against the lookup tables, so any
        /// rule linking these IDs to them lives in the database.
        /// </summary>
        public int? SiteTypeID { get; set; }
        public int? SponsorID { get; set; }
        public int? OrdererID { get; set; }
        public int? PriorityID { get; set; }
        public int? PerfStatusID { get; set; }
        public int? CoordinatorID { get; set; }
    }

    [Table("TBL_SearchConfigurator")]
    public class TBL_SearchConfigurator
    {
        [Key]
        public int ID { get; set; }
        public string TableName { get; set; }
        public string TableHebName { get; set; }
    }

    [Table("LUT_SiteType")]
    public class LUT_SiteType
    {
        [Key]
        public int SiteTypeID { get; set; }
        public string Value { get; set; }
    }

    [Table("LUT_Priority")]
    public class LUT_Priority
    {
        [Key]
        public int PriorityID { get; set; }
        public string Value { get; set; }
    }

    [Table("LUT_PerfStatus")]
    public class LUT_PerfStatus
    {
        [Key]
        public int PrefStatusID { get; set; }
        public string Value { get; set; }
    }

    [Table("LUT_Coordinator")]
    public class LUT_Coordinator
    {
        [Key]
        public int CoordinatorID { get; set; }
        public string Value { get; set; }
    }

    [Table("LUT_Orderer")]
    public class LUT_Orderer
    {
        [Key]
        public int SponsorID { get; set; }
        public string SponsorName { get; set; }
    }

    [Table("LUT_sponser")]
    public class LUT_sponser
    {
        [Key]
        public int SponsorID { get; set; }
        public string SponsorName { get; set; }
    }
}
