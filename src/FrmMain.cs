using System;
using System.Windows.Forms;

namespace DaldeLio {
  public class FrmMain : Form {
    DBConnection db = new DBConnection();
    ReadCard rc = new ReadCard();
    TabControl tabMain = new TabControl();
    string UserName = "";
    int UserLevel = -1;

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
      };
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
