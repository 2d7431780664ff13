using System;
using System.Linq;
using System.Windows.Forms;

namespace DaldeLio {
  public class FrmMain : Form {
    DBConnection db = new DBConnection();
    ReadCard rc = new ReadCard();
    TabControl tabMain = new TabControl();
    string UserName = "";
    int UserLevel = -1;
    DataGridView dgvTruck = Grid(), dgvDriver = Grid(), dgvUser = Grid();
    DataGridView dgvField = new DataGridView { AllowUserToAddRows = false };
    TextBox[] tbTruck = Boxes(3), tbDriver = Boxes(6), tbUser = Boxes(2);
    TextBox tbKey = new TextBox { MaxLength = 12 };
    NumericUpDown nudSector = new NumericUpDown { Minimum = 1, Maximum = 15 };

    public FrmMain() {
      Text = "油库发卡管理";
      Width = 900;
      Height = 600;
      tabMain.Dock = DockStyle.Fill;
      Controls.Add(tabMain);
      rc.UpdateKey(db.GetParamValue("CardKey", "FFFFFFFFFFFF"));
      rc.Sector = (byte)db.GetParamValue("Sector", 1);
      Load += (s, e) => {
        if (!ShowLogin()) {
          Close();
          return;
        }
        Text += " - " + UserName;
        AddTabs();
      };
      tabMain.SelectedIndexChanged += (s, e) => ((Action)tabMain.SelectedTab.Tag)();
    }

    private void AddTabs() {
      AddTab("车辆", dgvTruck, () => dgvTruck.DataSource = db.GetAllTruck(), "车牌号,承运单位,单位地址", tbTruck,
        Btn("添加", (s, e) => {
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
          rc.UpdateKey(tbKey.Text);
          rc.Sector = (byte)nudSector.Value;
          db.UpdateParamValue("CardKey", tbKey.Text);
          db.UpdateParamValue("Sector", (int)nudSector.Value);
        }));
      string[] sHead = "字段,类型,显示名称,保存到卡,起始块,块数,起始字节,字节数".Split(',');
      AddTab("字段", dgvField, () => {
        dgvField.DataSource = db.lstField;
        for (int i = 0; i < sHead.Length; i++) {
          dgvField.Columns[i].HeaderText = sHead[i];
          dgvField.Columns[i].ReadOnly = i < 2;
        }
      }, "", new Control[0],
        Btn("保存", (s, e) => {
          dgvField.EndEdit();
          db.lstField.ForEach(u => db.UpdateField(u));
        }));
    }

    private static DataGridView Grid() {
      return new DataGridView { ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
    }

    private static TextBox[] Boxes(int n) {
      return Enumerable.Range(0, n).Select(i => new TextBox { Width = 120 }).ToArray();
    }

    private static Button Btn(string sText, EventHandler click) {
      Button btn = new Button { Text = sText, AutoSize = true };
      btn.Click += click;
      return btn;
    }

    // 一个标签页：上面是表格（可无），下面是输入框和按钮；进入标签页和每次按钮之后都重读一遍，
    // 表头用字段的显示名称；点表格的一行，按列的顺序填文本框
    private void AddTab(string sTitle, DataGridView dgv, Action read, string sLabels, Control[] ctls, params Button[] btns) {
      TabPage tp = new TabPage(sTitle);
      FlowLayoutPanel pnl = new FlowLayoutPanel { Dock = dgv == null ? DockStyle.Fill : DockStyle.Bottom, Height = 70 };
      string[] sLabel = sLabels.Split(',');
      for (int i = 0; i < ctls.Length; i++) {
        pnl.Controls.Add(new Label { Text = sLabel[i], AutoSize = true, Margin = new Padding(8, 6, 0, 0) });
        pnl.Controls.Add(ctls[i]);
      }
      foreach (Button btn in btns) {
        btn.Click += (s, e) => read();
        pnl.Controls.Add(btn);
      }
      if (dgv != null) {
        read += () => {
          foreach (DataGridViewColumn col in dgv.Columns) {
            col.HeaderText = db.GetFieldText(col.HeaderText);
          }
        };
        dgv.Dock = DockStyle.Fill;
        dgv.CellClick += (s, e) => {
          for (int i = 0; i < ctls.Length && i < dgv.ColumnCount && e.RowIndex >= 0; i++) {
            if (ctls[i] is TextBox) {
              ctls[i].Text = dgv.Rows[e.RowIndex].Cells[i].Value.ToString();
            }
          }
        };
        tp.Controls.Add(dgv);
      }
      tp.Controls.Add(pnl);
      tp.Tag = read;
      tabMain.TabPages.Add(tp);
      read();
    }

    // 登录：密码错误时再问，取消则退出
    private bool ShowLogin() {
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
