using System;
using System.IO;
using Microsoft.EntityFrameworkCore;
using JallaRel.Models;

namespace JallaRel.Data
{
    public class AppDbContext : DbContext
    {
        public DbSet<User> Users { get; set; }
        public DbSet<Shelf> Shelves { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<MovementLog> Logs { get; set; }
        public DbSet<Supplier> Suppliers { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The database file sits next to the executable, so every context instance opens the
            // same file. Without pooling, disposing the context closes the file, so backup and
            // restore can copy it.
            var dbPath = Path.Combine(AppContext.BaseDirectory, "ifdeposit_v2.db");
            optionsBuilder.UseSqlite($"Data Source={dbPath};Pooling=False");
        }
    }
}
