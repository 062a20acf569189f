using JallaRel.Data;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace JallaRel.Tests
{
    /// <summary>
    /// Every AppDbContext opens the one file beside the test assembly, so each test starts it anew.
    /// </summary>
    internal static class TestDatabase
    {
        public static void Fresh()
        {
            File.Delete(Path.Combine(AppContext.BaseDirectory, "ifdeposit_v2.db"));
            using var db = new AppDbContext();
            db.Database.EnsureCreated();
        }
    }
}
