/*
 * Entity Framework context exposing a Users set for the database.
 */
using System.Data.Entity;

namespace CALVETIA.Core
{
    public class MyContext : DbContext
    {
        public DbSet Users
        {
            get;
            set;
        }
    }
}
