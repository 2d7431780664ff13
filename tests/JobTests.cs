using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DaldeLio.Tests {
  public class JobTests {
    // a fresh Data.mdb made from src/Data.sql as the build makes it, and no card on the reader
    static DBConnection NewDb() {
      foreach (string f in Directory.GetFiles(".", "*.card")) {
        File.Delete(f);
      }
      File.Delete("card.txt");
      File.Delete("Data.mdb");
      Process.Start(new ProcessStartInfo("sqlite3", "Data.mdb \".read Data.sql\"") { UseShellExecute = false }).WaitForExit();
      return new DBConnection();
    }

    [Fact]
    public void Login() {
      DBConnection db = NewDb();
      Assert.Equal(0, db.Login("admin", "admin"));
      Assert.Equal(-1, db.Login("admin", "wrong"));
    }
  }
}
