// Stand-in for the SQLite.CodeFirst package, which NuGet does not serve here: only the initializer
// that src/ORMContext.cs uses.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.IO;
using System.Linq;

namespace SQLite.CodeFirst
{
    /// <summary>
    /// 数据库文件不存在时，按模型为每个实体集建表；已有文件不作改动
    /// </summary>
    public class SqliteCreateDatabaseIfNotExists<TContext> : IDatabaseInitializer<TContext> where TContext : DbContext
    {
        private readonly DbModelBuilder modelBuilder;

        public SqliteCreateDatabaseIfNotExists(DbModelBuilder modelBuilder)
        {
            this.modelBuilder = modelBuilder;
        }

        public void InitializeDatabase(TContext context)
        {
            var connection = context.Database.Connection;
            var builder = new DbConnectionStringBuilder { ConnectionString = connection.ConnectionString };
            if (File.Exists((string)builder["Data Source"]))
                return;
            var container = modelBuilder.Build(connection).StoreModel.Container;
            var tables = new List<string>();
            // Only columns, NOT NULL and the primary key are written; SQLite.CodeFirst also
            // creates foreign keys and indexes from the model.
            foreach (var set in container.EntitySets)
            {
                var columns = set.ElementType.Properties
                    .Select(p => "[" + p.Name + "] " + p.TypeName + (p.Nullable ? "" : " NOT NULL"))
                    .Concat(new[] { "PRIMARY KEY (" + string.Join(", ", set.ElementType.KeyProperties.Select(k => "[" + k.Name + "]")) + ")" });
                tables.Add("CREATE TABLE [" + set.Table + "] (" + string.Join(", ", columns) + ");");
            }
            context.Database.ExecuteSqlCommand(string.Join("\n", tables));
        }
    }
}
