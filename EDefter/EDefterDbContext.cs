/*
 * Exposes the Entity Framework Core sets the program stores locally, backed by a SQLite database
 * file. OnConfiguring runs only when no options were supplied from outside. It then builds the
 * connection string from the entry assembly's directory and a file name read from the ConnStr app
 * setting.
 */
using EDefter.Model;
using Microsoft.EntityFrameworkCore;
using RalraTec;
using System.Configuration;
using System.IO;
using System.Reflection;


namespace EDefter
{
    public class EDefterDbContext : DbContext
    {
        public virtual DbSet<Config> Config { get; set; }
        public virtual DbSet<ConfigSettings> ConfigSettings { get; set; }
        public virtual DbSet<User> User { get; set; }
        public virtual DbSet<FileProcess> FileProcess { get; set; }
        public virtual DbSet<FileDataPrep> FileDataPrep { get; set; }
        public virtual DbSet<ReadyHostEdefter> ReadyHostEdefter { get; set; }
        public virtual DbSet<FileStep> FileStep { get; set; }
        public virtual DbSet<ZipFormat> ZipFormat { get; set; }
        public virtual DbSet<Device> Device { get; set; }
        public virtual DbSet<QueueLog> QueueLog { get; set; }
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Skipped when options are already configured, so a provider passed in by a caller
            // takes precedence over the SQLite default.
            if (!optionsBuilder.IsConfigured)
            {
                var path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                var connString = ConfigurationManager.AppSettings["ConnStr"];
                // Example: an entry assembly in /opt/app and a ConnStr of edefter.db give "Data
                // Source=/opt/app/edefter.db". The file is resolved next to the executable, not
                // the working directory.
                string connectionString = "Data Source=" + path + "/" + connString;
                pLogger.DEBUG("Connection string: " + connectionString);
                optionsBuilder.UseSqlite(connectionString);
            }
        }
    }
}
