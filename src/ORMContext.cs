/*
 * Entity Framework context that exposes the Blacklist table through the connection named
 * ORMContext. While the model is built, it registers an initializer that creates the SQLite
 * database if it does not exist.
 */
using RalteTec.Models;
using SQLite.CodeFirst;
using System.Data.Entity;

namespace RalteTec
{
    public class ORMContext : DbContext
    {
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            var sqliteConnectionInitializer = new SqliteCreateDatabaseIfNotExists<ORMContext>(modelBuilder);
            Database.SetInitializer(sqliteConnectionInitializer);
        }

        public ORMContext()
            : base("ORMContext")
        {
        }
       
        public DbSet<Blacklist> Blacklist { get; set; }
    }

}
