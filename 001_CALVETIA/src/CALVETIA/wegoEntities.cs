/*
 * Maps the site's database for Entity Framework 6: a DbContext over the projects and EVENTS
 * tables, each keyed by id. Initialization is turned off so EF leaves the existing schema alone,
 * and the context requires a connection string named wegoEntities in the config file.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace CALVETIA
{
    /// <summary>The site's own database: the projects with their web layouts, and the events (schema: App_Data/wego.sql).</summary>
    public class wegoEntities : DbContext
    {
        static wegoEntities() { Database.SetInitializer<wegoEntities>(null); }

        public wegoEntities() : base("name=wegoEntities") { }

        public virtual DbSet<projects> projects { get; set; }
        public virtual DbSet<EVENTS> EVENTS { get; set; }
    }

    [Table("projects")]
    public class projects
    {
        [Key]
        public int id { get; set; }
        public string weblayout { get; set; }
    }

    [Table("EVENTS")]
    public class EVENTS
    {
        [Key]
        public int id { get; set; }
        public string status { get; set; }
    }
}
