/*
 * Registers System.Data.SQLite with Entity Framework 6 through code-based configuration. The
 * constructor maps both provider invariant names to their factories and takes the EF provider
 * services from the EF6 factory. It also installs a resolver that returns the ADO.NET SQLite
 * factory for any SQLiteConnection and asks DbProviderFactories about every other connection.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace CALVETIA.Core
{
    /// <summary>Entity Framework over SQLite: the netstandard SQLite build names no provider factory for its connections, so one is given here.</summary>
    public class SQLiteConfiguration : DbConfiguration
    {
        /// <summary>
        /// EF finds a DbConfiguration subclass in the context's assembly by itself, and only one
        /// configuration may be in use per application domain.
        /// </summary>
        public SQLiteConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(new FactoryResolver());
        }

        private class FactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                return connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
            }
        }
    }
}
