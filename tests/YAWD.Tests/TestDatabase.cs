using System;
using System.IO;
using YAWD.Data;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace YAWD.Tests
{
    /// <summary>
    /// Points Dal at a temp copy of the shipped database before Dal's static constructor runs.
    /// </summary>
    internal static class TestDatabase
    {
        public static readonly string DbPath = Path.Combine(Path.GetTempPath(), "YAWD.Tests", "Yawd.db");

        static TestDatabase()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DbPath));
            CopyShipped();
            Properties.Settings.Default.DatabasePath = "Data Source=" + DbPath;
        }

        /// <summary>The shipped database, at version 0.</summary>
        public static Dal Shipped()
        {
            CopyShipped();
            return Dal.GetInstance;
        }

        /// <summary>The shipped database upgraded to the current version.</summary>
        public static Dal Fresh()
        {
            return Upgrade(Shipped());
        }

        /// <summary>The steps DatabaseServices.Upgrade runs for version "0", in its order.</summary>
        public static Dal Upgrade(Dal dal)
        {
            dal.UpgradeDb0To1();
            dal.UpgradeDb1To2();
            dal.UpgradeDb2To3();
            dal.UpgradeDb3To4();
            return dal;
        }

        private static void CopyShipped()
        {
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Yawd.db"), DbPath, true);
        }
    }
}
