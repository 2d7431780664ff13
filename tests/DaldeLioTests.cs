/*
 * xUnit tests for DBConnection, ReadCard and stOil, most starting from a freshly built database
 * and an empty reader. The reader is driven through files in the working folder. card.txt holds
 * the UID of the card on the reader, and the card's contents are kept in <UID>.card, which the
 * tests read back to check what was written. Because the tests share these files and Data.mdb,
 * parallel runs are turned off.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DaldeLio.Tests {
  public class DaldeLioTests {
    // a fresh Data.mdb made from src/Data.sql as the build makes it, and no card on the reader
    static DBConnection NewDb() {
      // Removes every saved card image and the card on the reader, so no test sees a card or card
      // contents left by another test.
      foreach (string f in Directory.GetFiles(".", "*.card")) {
        File.Delete(f);
      }
      File.Delete("card.txt");
      File.Delete("Data.mdb");
      // Rebuilds the database from Data.sql with the sqlite3 tool; waiting for exit makes sure the
      // file is complete before DBConnection opens it.
      Process.Start(new ProcessStartInfo("sqlite3", "Data.mdb \".read Data.sql\"") { UseShellExecute = false }).WaitForExit();
      return new DBConnection();
    }

    [Fact]
    public void Login() {
      DBConnection db = NewDb();
      // The seeded admin account logs in at level 0; a wrong password gives -1.
      Assert.Equal(0, db.Login("admin", "admin"));
      Assert.Equal(-1, db.Login("admin", "wrong"));
    }

    [Fact]
    public void Trucks() {
      // DateTime.Parse below uses the current culture, so the culture is fixed before the truck's
      // stored date is checked.
      Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
      DBConnection db = NewDb();
      Assert.Equal(1, db.AddTruck("京A12345", "中石化运输", "北京路1号"));
      Assert.Equal(1, db.AddTruck("B22222", "Co2", "Road 2"));
      // Adding an existing plate returns 0; after the update the stored date is today's.
      Assert.Equal(0, db.AddTruck("京A12345", "Other", "X"));
      Assert.Equal(1, db.UpdateTruck("京A12345", "Co3", "Road 3"));
      Truck t = db.GetATruck("京A12345");
      Assert.Equal("Co3", t.TruckCompany);
      Assert.Equal(DateTime.Today, DateTime.Parse(t.Date).Date);
      Assert.Equal(1, db.DelTruck("京A12345"));
      Assert.Equal(new object[] { "B22222" }, db.GetAllTruck().AsEnumerable().Select(r => r["TNo"]));
    }

    [Fact]
    public void Drivers() {
      DBConnection db = NewDb();
      // Dates are passed as strings and read back unchanged.
      Assert.Equal(1, db.AddDriver("D001", "张三", "A1", "2030-01-01", "Road 9", "2024-05-01"));
      Assert.Equal(1, db.AddDriver("D002", "Li", "B2", "2031-02-02", "Road 8", "2025-06-01"));
      Assert.Equal(0, db.AddDriver("D001", "Wang", "A1", "2030-01-01", "Road 7", "2024-05-01"));
      Assert.Equal(1, db.UpdateDriver("D001", "Wang", "B1", "2032-03-03", "Road 7", "2026-01-01"));
      Driver d = db.GetADriver("D001");
      Assert.Equal(new[] { "Wang", "B1", "2032-03-03", "Road 7", "2026-01-01" },
        new[] { d.DriverName, d.DriverType, d.DriverValid, d.DriverAddr, d.DriverDate });
      Assert.Equal(1, db.DelDriver("D001"));
      Assert.Equal(new object[] { "D002" }, db.GetAllDriver().AsEnumerable().Select(r => r["DNo"]));
    }

    [Fact]
    public void Accounts() {
      DBConnection db = NewDb();
      // A new user logs in at level 1. At that level GetAllUser returns only the user's own row,
      // while admin at level 0 sees both accounts.
      Assert.Equal(1, db.AddUser("op1", "pw1"));
      Assert.Equal(1, db.Login("op1", "pw1"));
      Assert.Equal(new object[] { "op1" }, db.GetAllUser(1, "op1").AsEnumerable().Select(r => r[0]));
      Assert.Equal(2, db.GetAllUser(0, "admin").Rows.Count);
      // UpdateUser replaces the password, so the old one no longer logs in.
      db.UpdateUser("op1", "new");
      Assert.Equal(-1, db.Login("op1", "pw1"));
      Assert.Equal(1, db.Login("op1", "new"));
      db.DelUser("op1");
      Assert.Equal(-1, db.Login("op1", "new"));
    }

    [Fact]
    public void Settings() {
      DBConnection db = NewDb();
      db.UpdateParamValue("CardKey", "A1B2C3D4E5F6");
      db.UpdateParamValue("Sector", 3);
      Assert.Equal("A1B2C3D4E5F6", db.GetParamValue("CardKey", "FFFFFFFFFFFF"));
      Assert.Equal(3, db.GetParamValue("Sector", 1));
      // Missing parameters return the given default, for both the string and the int overloads.
      Assert.Equal("x", db.GetParamValue("NoSuch", "x"));
      Assert.Equal(7, db.GetParamValue("NoSuch", 7));
      // A NULL stored in ParamValueInt reads as 0, not as the default.
      Process.Start(new ProcessStartInfo("sqlite3", "Data.mdb \"update YW_Param set ParamValueInt=NULL where ParamName='Sector'\"") { UseShellExecute = false }).WaitForExit();
      Assert.Equal(0, db.GetParamValue("Sector", 1));
    }

    [Fact]
    public void CardFields() {
      DBConnection db = NewDb();
      // Changes a field's display text and card placement, then saves it with UpdateField.
      FieldProp fp = db.lstField.Find(u => u.FieldName == "TAddr");
      fp.FieldText = "地址";
      fp.SaveCard = true;
      fp.BlockBegin = "9";
      fp.BlockNums = "1";
      fp.ByteBegin = "2";
      fp.ByteNums = "14";
      Assert.Equal(1, db.UpdateField(fp));
      // A new DBConnection reloads lstField from the database, so this checks that the change was
      // stored and not just kept in memory.
      FieldProp fp2 = new DBConnection().lstField.Find(u => u.FieldName == "TAddr");
      Assert.Equal(new object[] { "地址", true, "9", "1", "2", "14" },
        new object[] { fp2.FieldText, fp2.SaveCard, fp2.BlockBegin, fp2.BlockNums, fp2.ByteBegin, fp2.ByteNums });
      // GetFieldText finds the field despite different letter case.
      Assert.Equal("地址", db.GetFieldText("taddr"));
    }

    // puts the card on the reader and issues it as the main window does
    static CardRecord Issue(DBConnection db, ReadCard rc, string sUid) {
      // Writing the UID to card.txt puts that card on the reader. The record gets only truck and
      // driver numbers, and its card number comes from the reader as in IssueCard.
      File.WriteAllText("card.txt", sUid);
      CardRecord cr = new CardRecord(db.CardMaxTodayNo()) {
        ID = db.CardMaxRecordID(), TruckNo = "京A12345", DriverNo = "D001", Pos = 3, Oilcode = 12, Nums = 5000,
        OrderNo = "SO-001", CardNo = rc.OnlyGetCardNo(), User = "admin"
      };
      Assert.True(rc.CreateNewCard(cr, db.lstField.Where(u => u.SaveCard).ToArray()));
      Assert.Equal(1, db.AddRecord(cr));
      return cr;
    }

    [Fact]
    public void IssueCard() {
      DBConnection db = NewDb();
      ReadCard rc = new ReadCard();
      CardRecord cr = Issue(db, rc, "1A2B3C4D");
      Assert.Equal("1A2B3C4D", cr.CardNo);
      byte[] bCard = File.ReadAllBytes("1A2B3C4D.card");
      // Each SaveCard field's bytes sit at BlockBegin*16+ByteBegin in the card image.
      foreach (FieldProp fp in db.lstField.Where(u => u.SaveCard)) {
        int iNums = Convert.ToInt32(fp.ByteNums);
        Assert.Equal(cr.GetBytes(fp.FieldName, iNums), bCard.Skip(Convert.ToInt32(fp.BlockBegin) * 16 + Convert.ToInt32(fp.ByteBegin)).Take(iNums));
      }
      // The record's Nums of 5000 is 0x1388, found big-endian as 00 00 13 88 at offset 4*16+42 =
      // 106, inside block 6.
      Assert.Equal(new byte[] { 0, 0, 0x13, 0x88 }, bCard.Skip(4 * 16 + 42).Take(4));
      Assert.True(db.CardValidInNotComplete("1A2B3C4D"));
      // Saving the record moves both counters one past this record's values.
      Assert.Equal(cr.TodayNo + 1, db.CardMaxTodayNo());
      Assert.Equal(cr.ID + 1, db.CardMaxRecordID());
      // With card.txt gone there is no card: the number reads as empty and writing fails.
      File.Delete("card.txt");
      Assert.Equal("", rc.OnlyGetCardNo());
      Assert.False(rc.CreateNewCard(cr, db.lstField.Where(u => u.SaveCard).ToArray()));
    }

    [Fact]
    public void CardKey() {
      DBConnection db = NewDb();
      ReadCard rcOld = new ReadCard(), rcNew = new ReadCard();
      FieldProp[] fp = db.lstField.Where(u => u.SaveCard).ToArray();
      File.WriteAllText("card.txt", "1A2B3C4D");
      // The first write uses the default key, which a fresh card accepts.
      Assert.True(rcOld.CreateNewCard(new CardRecord(1), fp));
      rcNew.UpdateKey("A1B2C3D4E5F6");
      // rcNew can still write a card that holds the old key, and afterwards block 7, the trailer
      // of sector 1 (blocks 4–7), starts with the new key.
      Assert.True(rcNew.CreateNewCard(new CardRecord(2), fp));
      Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6 }, File.ReadAllBytes("1A2B3C4D.card").Skip(7 * 16).Take(6));
      // Once the card holds the new key, rcNew writes again and rcOld is refused.
      Assert.True(rcNew.CreateNewCard(new CardRecord(3), fp));
      Assert.False(rcOld.CreateNewCard(new CardRecord(4), fp));
    }

    [Fact]
    public void TakeBack() {
      DBConnection db = NewDb();
      ReadCard rc = new ReadCard();
      CardRecord cr = Issue(db, rc, "1A2B3C4D");
      Assert.Equal(1, db.GetRecordNotCompleted().Rows.Count);
      // BackCard returns 0 when the card number does not match the record's and 1 when it does;
      // only then does the record leave the not-completed list.
      Assert.Equal(0, db.BackCard(cr.ID, "FFFFFFFF"));
      Assert.Equal(1, db.BackCard(cr.ID, "1A2B3C4D"));
      Assert.Equal(0, db.GetRecordNotCompleted().Rows.Count);
      Assert.False(db.CardValidInNotComplete("1A2B3C4D"));
      // The returned card can be issued again; Issue asserts that both the write and the save
      // succeed.
      Issue(db, rc, "1A2B3C4D");
    }

    [Fact]
    public void Records() {
      DBConnection db = NewDb();
      // The truck and driver are stored, so the record row shows their company and driver name
      // although Issue sets only their numbers.
      db.AddTruck("京A12345", "中石化运输", "北京路1号");
      db.AddDriver("D001", "张三", "A1", "2030-01-01", "Road 9", "2024-05-01");
      Issue(db, new ReadCard(), "1A2B3C4D");
      // A range of today alone includes today's record; its columns are named by display text,
      // hence GetFieldText.
      DataTable dt = db.GetAllRecord(DateTime.Today, DateTime.Today);
      Assert.Equal(1, dt.Rows.Count);
      Assert.Equal(new object[] { "京A12345", "中石化运输", "张三", "1A2B3C4D" },
        new[] { "TNo", "TCompany", "DName", "CardNo" }.Select(u => dt.Rows[0][db.GetFieldText(u)]));
      // A range ending yesterday excludes it.
      Assert.Equal(0, db.GetAllRecord(DateTime.Today.AddDays(-7), DateTime.Today.AddDays(-1)).Rows.Count);
    }

    [Fact]
    public void EntryCode() {
      stOil oil = new stOil { Date = new DateTime(2026, 12, 11), Code = 0x0102, Pos = 3, No = 0x0405, Nums = 0x06070809 };
      // The date is packed as BCD digit pairs 20 26 12 11; Code, Pos and No take two big-endian
      // bytes each and Nums takes four, then two zero bytes make 16.
      Assert.Equal(new byte[] { 0x20, 0x26, 0x12, 0x11, 1, 2, 0, 3, 4, 5, 6, 7, 8, 9, 0, 0 }, oil.GetEntryCode());
      // The string is yyyyMMdd, then Code in decimal (0x0102 = 258), Pos as two digits, and No in
      // decimal (0x0405 = 1029); Nums is not part of it.
      Assert.Equal("20261211" + "258" + "03" + "1029", oil.GetEntryCodeString());
    }
  }
}
