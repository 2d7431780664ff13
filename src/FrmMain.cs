/*
 * Main window of the card issuing tool: after a login dialog it builds tabs for issuing and
 * returning cards, browsing records, and editing trucks, drivers, users, card parameters and the
 * card field layout. Every tab is made by AddTab, which stores a reload action in the page's Tag.
 * Switching tabs or clicking a tab's buttons runs that action, so grids show current database
 * rows. Issuing reads the card number through rc, writes the record's fields to the card, and only
 * then saves the record through db. rc gets its key and sector from the stored parameters at
 * startup, and they are replaced when the parameters tab is saved.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace DaldeLio {
  public class FrmMain : Form {
    DBConnection db = new DBConnection();
    ReadCard rc = new ReadCard();
    TabControl tabMain = new TabControl();
    string UserName = "";
    /// <summary>
    /// Level returned by db.Login, and -1 until a login succeeds. The users tab passes it with
    /// UserName to GetAllUser, which limits which user rows are listed.
    /// </summary>
    int UserLevel = -1;
    DataGridView dgvTruck = Grid(), dgvDriver = Grid(), dgvUser = Grid(), dgvBack = Grid(), dgvRecord = Grid();
    /// <summary>
    /// Unlike the other grids this one is editable; the fields tab makes only its first two columns
    /// read-only.
    /// </summary>
    DataGridView dgvField = new DataGridView { AllowUserToAddRows = false };
    /// <summary>
    /// Box counts match the labels of the truck, driver and user tabs; clicking a grid row copies
    /// its columns into these boxes in order.
    /// </summary>
    TextBox[] tbTruck = Boxes(3), tbDriver = Boxes(6), tbUser = Boxes(2);
    TextBox tbKey = new TextBox { MaxLength = 12 };
    /// <summary>
    /// 0–15 covers the 16 four-block sectors of a 64-block card.
    /// </summary>
    NumericUpDown nudSector = new NumericUpDown { Minimum = 0, Maximum = 15 };
    ComboBox cbTruck = new ComboBox { DisplayMember = "TNo" }, cbDriver = new ComboBox { DisplayMember = "DNo" };
    /// <summary>
    /// These limits fit the int and uint casts in IssueCard and the two-, two- and four-byte slots
    /// that Pos, Code and Nums take in the entry code.
    /// </summary>
    NumericUpDown nudPos = new NumericUpDown { Maximum = 65535, Value = 1, Width = 80 };
    NumericUpDown nudCode = new NumericUpDown { Maximum = 65535, Value = 1, Width = 80 };
    NumericUpDown nudNums = new NumericUpDown { Maximum = uint.MaxValue, Value = 1, Width = 100 };
    TextBox tbOrder = new TextBox { Width = 120 };
    DateTimePicker dtpFrom = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110 };
    DateTimePicker dtpTo = new DateTimePicker { Format = DateTimePickerFormat.Short, Width = 110 };

    public FrmMain() {
      Text = "油库发卡管理";
      Width = 900;
      Height = 600;
      tabMain.Dock = DockStyle.Fill;
      Controls.Add(tabMain);
      // Loaded before login so cards can be read with the stored key; the defaults apply when a
      // parameter is absent.
      rc.UpdateKey(db.GetParamValue("CardKey", "FFFFFFFFFFFF"));
      rc.Sector = (byte)db.GetParamValue("Sector", 1);
      // Tabs are built only after a successful login, because the users tab's reload reads
      // UserLevel and UserName; cancelling the login closes the window.
      Load += (s, e) => {
        if (!ShowLogin()) {
          Close();
          return;
        }
        Text += " - " + UserName;
        AddTabs();
      };
      // Each page's Tag holds the reload Action set by AddTab, so showing a tab refreshes its
      // data.
      tabMain.SelectedIndexChanged += (s, e) => ((Action)tabMain.SelectedTab.Tag)();
    }

    private void AddTabs() {
      // The issue tab has no grid, so its reload runs only when the tab is built or shown; it
      // refreshes the truck and driver lists, whose DisplayMember columns give the text IssueCard
      // reads.
      AddTab("发卡", null, () => {
        cbTruck.DataSource = db.GetAllTruck();
        cbDriver.DataSource = db.GetAllDriver();
      }, "车牌号,机长证号,径向定位点,油品代号,已装数量,装运单号", new Control[] { cbTruck, cbDriver, nudPos, nudCode, nudNums, tbOrder },
        Btn("发卡", IssueCard));
      AddTab("退卡", dgvBack, () => dgvBack.DataSource = db.GetRecordNotCompleted(), "", new Control[0], Btn("退卡", BackCard));
      // The query button has no handler of its own; AddTab adds the reload to it, so clicking
      // re-queries with the current date range.
      AddTab("记录", dgvRecord, () => dgvRecord.DataSource = db.GetAllRecord(dtpFrom.Value, dtpTo.Value), "从,到",
        new Control[] { dtpFrom, dtpTo }, Btn("查询", null));
      AddTab("车辆", dgvTruck, () => dgvTruck.DataSource = db.GetAllTruck(), "车牌号,承运单位,单位地址", tbTruck,
        Btn("添加", (s, e) => {
          // AddTruck returns 0 when the plate is already stored. Results of update and delete are
          // not checked; the grid reload that AddTab attaches after each handler shows the
          // outcome.
          if (db.AddTruck(tbTruck[0].Text, tbTruck[1].Text, tbTruck[2].Text) == 0) {
            MessageBox.Show("车牌号已存在");
          }
        }),
        Btn("修改", (s, e) => db.UpdateTruck(tbTruck[0].Text, tbTruck[1].Text, tbTruck[2].Text)),
        Btn("删除", (s, e) => db.DelTruck(tbTruck[0].Text)));
      AddTab("司机", dgvDriver, () => dgvDriver.DataSource = db.GetAllDriver(), "机长证号,司机姓名,证件类型,有效期,司机地址,换补发时间", tbDriver,
        Btn("添加", (s, e) => {
          if (db.AddDriver(tbDriver[0].Text, tbDriver[1].Text, tbDriver[2].Text, tbDriver[3].Text, tbDriver[4].Text, tbDriver[5].Text) == 0) {
            MessageBox.Show("机长证号已存在");
          }
        }),
        Btn("修改", (s, e) => db.UpdateDriver(tbDriver[0].Text, tbDriver[1].Text, tbDriver[2].Text, tbDriver[3].Text, tbDriver[4].Text, tbDriver[5].Text)),
        Btn("删除", (s, e) => db.DelDriver(tbDriver[0].Text)));
      tbUser[1].PasswordChar = '*';
      AddTab("用户", dgvUser, () => dgvUser.DataSource = db.GetAllUser(UserLevel, UserName), "用户名,密码", tbUser,
        Btn("添加", (s, e) => db.AddUser(tbUser[0].Text, tbUser[1].Text)),
        Btn("修改密码", (s, e) => db.UpdateUser(tbUser[0].Text, tbUser[1].Text)),
        Btn("删除", (s, e) => db.DelUser(tbUser[0].Text)));
      AddTab("参数", null, () => {
        tbKey.Text = db.GetParamValue("CardKey", "FFFFFFFFFFFF");
        nudSector.Value = db.GetParamValue("Sector", 1);
      }, "卡密钥,数据扇区", new Control[] { tbKey, nudSector },
        Btn("保存", (s, e) => {
          // The reader takes the new key and sector at once, so the following cards use them
          // without a restart, and the same values are saved for the next start.
          rc.UpdateKey(tbKey.Text);
          rc.Sector = (byte)nudSector.Value;
          db.UpdateParamValue("CardKey", tbKey.Text);
          db.UpdateParamValue("Sector", (int)nudSector.Value);
        }));
      string[] sHead = "字段,类型,显示名称,保存到卡,起始块,块数,起始字节,字节数".Split(',');
      AddTab("字段", dgvField, () => {
        // Columns come from lstField's properties and headers are set by position, so the eight
        // names must follow the property order and there must be at least eight columns.
        dgvField.DataSource = db.lstField;
        for (int i = 0; i < sHead.Length; i++) {
          dgvField.Columns[i].HeaderText = sHead[i];
          dgvField.Columns[i].ReadOnly = i < 2;
        }
      }, "", new Control[0],
        Btn("保存", (s, e) => {
          // Commits a cell still being edited into its FieldProp before every field is written
          // back.
          dgvField.EndEdit();
          db.lstField.ForEach(u => db.UpdateField(u));
        }));
    }

    // 发卡：读卡号，未退的卡不发；车辆、司机的字段取自数据库，写卡成功才保存记录
    private void IssueCard(object sender, EventArgs e) {
      // An empty string means no card is on the reader.
      string sCardNo = rc.OnlyGetCardNo();
      if (sCardNo == "") {
        MessageBox.Show("读卡器上没有卡");
        return;
      }
      // A card with an unreturned record cannot be issued again until it is taken back.
      if (db.CardValidInNotComplete(sCardNo)) {
        MessageBox.Show("此卡还没有退卡");
        return;
      }
      // The day number and record ID come from CardMaxTodayNo and CardMaxRecordID, which each read
      // one higher once this record is saved.
      CardRecord cr = new CardRecord(db.CardMaxTodayNo());
      cr.ID = db.CardMaxRecordID();
      cr.TruckNo = cbTruck.Text;
      Truck t = db.GetATruck(cr.TruckNo);
      // A null TruckNo means the typed plate is not stored; the record then keeps the plate but no
      // company, address or date.
      if (t.TruckNo != null) {
        cr.TruckCompany = t.TruckCompany;
        cr.TruckAddr = t.TruckAddr;
        cr.Date = t.Date;
      }
      cr.DriverNo = cbDriver.Text;
      Driver d = db.GetADriver(cr.DriverNo);
      if (d.DriverNo != null) {
        cr.DriverName = d.DriverName;
        cr.DriverAddr = d.DriverAddr;
        cr.DriverValid = d.DriverValid;
        cr.DriverType = d.DriverType;
        cr.DriverAddTime = d.DriverDate; // 字段 dnewdate 读的是 DriverAddTime
      }
      cr.Pos = (int)nudPos.Value;
      cr.Oilcode = (int)nudCode.Value;
      cr.Nums = (uint)nudNums.Value;
      cr.OrderNo = tbOrder.Text;
      cr.CardNo = sCardNo;
      cr.User = UserName;
      // Only fields marked SaveCard are written. The record is saved only after a successful
      // write, so a failed write leaves no unreturned record tying up the card.
      if (!rc.CreateNewCard(cr, db.lstField.Where(u => u.SaveCard).ToArray())) {
        MessageBox.Show("写卡失败");
        return;
      }
      db.AddRecord(cr);
      // The entry code is built from the issue time, oil code, position, day number and quantity.
      // For example, date 2026-12-11, code 258, position 3 and number 1029 show as
      // 20261211258031029.
      rc.OilData = new stOil { Date = cr.PushTime, Code = cr.Oilcode, Pos = cr.Pos, No = cr.TodayNo, Nums = cr.Nums };
      MessageBox.Show("发卡成功，入库码：" + rc.OilData.GetEntryCodeString());
    }

    // 退卡：找到读卡器上这张卡未退的记录
    private void BackCard(object sender, EventArgs e) {
      string sCardNo = rc.OnlyGetCardNo();
      // Not-completed rows name their columns by display text, so the card number column is found
      // through GetFieldText while ID is used as is. The lookup runs before the empty check, but
      // its result is used only after it.
      DataRow row = db.GetRecordNotCompleted().AsEnumerable().FirstOrDefault(r => r[db.GetFieldText("CardNo")].ToString() == sCardNo);
      if (sCardNo == "") {
        MessageBox.Show("读卡器上没有卡");
      } else if (row == null) {
        MessageBox.Show("此卡没有未退的记录");
      } else {
        // db.BackCard matches the ID together with the card number; the grid reload added by
        // AddTab then drops the returned record.
        db.BackCard(row.Field<int>("ID"), sCardNo);
      }
    }

    private static DataGridView Grid() {
      return new DataGridView { ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
    }

    private static TextBox[] Boxes(int n) {
      return Enumerable.Range(0, n).Select(i => new TextBox { Width = 120 }).ToArray();
    }

    /// <summary>
    /// With a null handler the button does only what AddTab may add to it.
    /// </summary>
    private static Button Btn(string sText, EventHandler click) {
      Button btn = new Button { Text = sText, AutoSize = true };
      btn.Click += click;
      return btn;
    }

    // 一个标签页：上面是表格（可无），下面是输入框和按钮；进入标签页时读一遍，有表格的每次按钮之后再读，
    // 表头用字段的显示名称；点表格的一行，按列的顺序填文本框
    private void AddTab(string sTitle, DataGridView dgv, Action read, string sLabels, Control[] ctls, params Button[] btns) {
      TabPage tp = new TabPage(sTitle);
      // Without a grid the panel fills the page; with one it is a 70-pixel strip at the bottom.
      FlowLayoutPanel pnl = new FlowLayoutPanel { Dock = dgv == null ? DockStyle.Fill : DockStyle.Bottom, Height = 70 };
      string[] sLabel = sLabels.Split(',');
      for (int i = 0; i < ctls.Length; i++) {
        FlowLayoutPanel pair = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
        // Labels pair with controls by index, so sLabels must have at least as many entries as
        // ctls.
        pair.Controls.Add(new Label { Text = sLabel[i], AutoSize = true, Margin = new Padding(8, 6, 0, 0) });
        pair.Controls.Add(ctls[i]);
        pnl.Controls.Add(pair);
      }
      pnl.Controls.AddRange(btns);
      if (dgv != null) {
        foreach (Button btn in btns) {
          // This handler is added after the one given to Btn, so the reload runs after the
          // button's action and shows its result.
          btn.Click += (s, e) => read();
        }
        // Appended to read before read is stored in Tag below, so every reload, including those
        // from tab switches, also renames the headers through GetFieldText.
        read += () => {
          foreach (DataGridViewColumn col in dgv.Columns) {
            col.HeaderText = db.GetFieldText(col.HeaderText);
          }
        };
        dgv.Dock = DockStyle.Fill;
        dgv.CellClick += (s, e) => {
          // RowIndex -1 is the header row and is skipped; non-TextBox controls such as the date
          // pickers are left alone.
          for (int i = 0; i < ctls.Length && i < dgv.ColumnCount && e.RowIndex >= 0; i++) {
            if (ctls[i] is TextBox) {
              ctls[i].Text = dgv.Rows[e.RowIndex].Cells[i].Value.ToString();
            }
          }
        };
        // The grid is added before the panel, so the bottom-docked panel takes its strip first and
        // the filled grid gets the rest.
        tp.Controls.Add(dgv);
      }
      tp.Controls.Add(pnl);
      // Set before the page joins tabMain, so the tab-change handler finds an Action.
      tp.Tag = read;
      tabMain.TabPages.Add(tp);
      // Loads the tab's data once when it is built.
      read();
    }

    // 登录：密码错误时再问，取消则退出
    private bool ShowLogin() {
      // A new dialog is built for each attempt; a wrong name or password shows a message and asks
      // again.
      while (true) {
        Form frm = new Form { Text = "登录", Width = 300, Height = 170, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen };
        TextBox tbName = new TextBox { Left = 90, Top = 15, Width = 170 };
        TextBox tbPwd = new TextBox { Left = 90, Top = 45, Width = 170, PasswordChar = '*' };
        Button btnOk = new Button { Text = "登录", Left = 90, Top = 80, DialogResult = DialogResult.OK };
        Button btnCancel = new Button { Text = "取消", Left = 185, Top = 80, DialogResult = DialogResult.Cancel };
        frm.Controls.AddRange(new Control[] { new Label { Text = "用户名", Left = 15, Top = 18, Width = 70 }, tbName,
          new Label { Text = "密码", Left = 15, Top = 48, Width = 70 }, tbPwd, btnOk, btnCancel });
        frm.AcceptButton = btnOk;
        frm.CancelButton = btnCancel;
        if (frm.ShowDialog() != DialogResult.OK) {
          return false;
        }
        // Login returns the user's level (0 or higher), or -1 on failure; UserName is set only on
        // success.
        UserLevel = db.Login(tbName.Text, tbPwd.Text);
        if (UserLevel >= 0) {
          UserName = tbName.Text;
          return true;
        }
        MessageBox.Show("用户名或密码错误");
      }
    }
  }
}
