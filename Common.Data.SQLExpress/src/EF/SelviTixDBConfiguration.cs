namespace Common.Data.SQLExpress.EF
{
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Infrastructure;
    using System.Data.SQLite;
    using System.Data.SQLite.EF6;

    /// <summary>
    /// Registers the SQLite provider for Entity Framework, so the model also runs on a SQLite file
    /// when the SqlProvider setting names it. SQL Server's provider is found by Entity Framework itself.
    /// </summary>
    public class SelviTixDBConfiguration : DbConfiguration
    {
        public const string SQLiteProvider = "System.Data.SQLite.EF6";

        public SelviTixDBConfiguration()
        {
            SetProviderFactory(SQLiteProvider, SQLiteProviderFactory.Instance);
            SetProviderServices(SQLiteProvider, (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(new FactoryResolver());
        }

        /// <summary>
        /// System.Data.SQLite's .NET Standard build does not tell its connections' factory, so
        /// Entity Framework is told it here; other connections answer for themselves.
        /// </summary>
        private class FactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection) =>
                connection is SQLiteConnection ? SQLiteProviderFactory.Instance : DbProviderFactories.GetFactory(connection);
        }
    }
}
