using GameSaveSyncerCore.Models;
using Microsoft.EntityFrameworkCore;

namespace GameSaveSyncerCore.DataAccessLayer
{
    /// <summary>
    /// The games catalogue in SQLite, mapped by the models' Table, Column, Key and ForeignKey
    /// attributes. Without configured options it uses a file under Constants.TMPDirectory.
    /// </summary>
    public class MasterGameDbContext : DbContext
    {
        public DbSet<Game> Games { get; set; }
        public DbSet<GameSaveLocation> GameSaveLocations { get; set; }
        public DbSet<UserGame> UserGames { get; set; }

        public MasterGameDbContext()
        {
        }

        public MasterGameDbContext(DbContextOptions<MasterGameDbContext> options) : base(options)
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (!optionsBuilder.IsConfigured)
                optionsBuilder.UseSqlite($"Data Source={Constants.TMPDirectory}\\GameSaveSyncerMasterDb.sqlite");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Game>().HasMany(g => g.GameSaveLocations).WithOne().HasForeignKey(l => l.GameID);
        }
    }
}
