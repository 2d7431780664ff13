/*
 * Wraps one OLE DB connection to a local database and provides the data access for trucks (YW_T),
 * drivers (YW_D), settings (YW_Param), user accounts (YW_User), card records (YW_Record) and field
 * metadata (YW_Field). Public methods build SQL with positional ? placeholders and route through
 * GetQuery, GetTheFirstValue or ExeCmd, which bind arguments in order via AddParams. The
 * constructor opens the connection and then loads YW_Field into lstField, which GetFieldText later
 * reads to alias record columns with display names. Write and scalar helpers show errors in a
 * message box and return 0, while GetQuery lets exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.Data;
using System.Security.Cryptography;
using System.Windows.Forms;


namespace DaldeLio
{
    public class DBConnection
    {
        /// <summary>
        /// Opened by the constructor and handed to every adapter and command, so all calls share
        /// this single connection.
        /// </summary>
        public OleDbConnection Conn;

        /// <summary>
        /// Set true only after Open succeeds; if opening throws, the empty catch leaves it false.
        /// </summary>
        public bool Connected;

        /// <summary>
        /// Filled once by the constructor; UpdateField does not touch it, so edits made through
        /// UpdateField appear here only in a new instance.
        /// </summary>
        public List<FieldProp> lstField = new List<FieldProp>();

        /// <summary>
        /// The field list is loaded after the open attempt because GetAllField queries through
        /// Conn. It runs even when opening failed, and since GetQuery has no catch, an error there
        /// leaves the constructor by exception.
        /// </summary>
        public DBConnection()
        {
            Conn = new OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=Data.mdb");
            try
            {
                Conn.Open();
                Connected = true;//打开成功后，设置Connected状态为真
            }
            catch (Exception)
            {
            }

            GetAllField(u => lstField.Add(u));
        }

        #region 一些基础函数

        /// <summary>
        /// Hashes the password's gb2312 bytes with MD5 and returns the 16-byte digest as 32
        /// lowercase hex characters; x2 pads each byte, so 0x0A becomes 0a. Login, AddUser and
        /// UpdateUser all use it, so stored UserPwd values match only when produced this way.
        /// </summary>
        private string MD5Encrypt(string password)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] t = md5.ComputeHash(Encoding.GetEncoding("gb2312").GetBytes(password));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in t)
            {
                sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// OLE DB binds ? placeholders by position, not by name, so args must come in the same
        /// order as the ? marks in the SQL. A null argument is sent as an empty string, and a null
        /// array adds nothing.
        /// </summary>
        private void AddParams(OleDbCommand cmd, object[] args)
        {
            if (args == null) return;
            foreach (object arg in args)
            {
                cmd.Parameters.AddWithValue("?", arg ?? "");
            }
        }

        /// <summary>
        /// Fills a fresh DataSet and returns its first table; no matching rows gives an empty
        /// table, not null.
        /// </summary>
        private DataTable GetQuery(string sSQL, params object[] args)
        {
            var DataST = new DataSet();
            OleDbDataAdapter da = new OleDbDataAdapter(sSQL, Conn);
            AddParams(da.SelectCommand, args);
            da.Fill(DataST);
            return DataST.Tables[0];
        }

        /// <summary>
        /// Runs the SQL without parameters and converts the first column of the first row to int; a
        /// null result converts to 0, and an error shows a message box and also returns 0.
        /// </summary>
        private int ExeInsertandGetID(string sSQL)
        {
            OleDbCommand cmd = new OleDbCommand(sSQL, Conn);//定义到对象中
            try
            {
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Serves count(*) and max() lookups. NULL, which max() yields over no rows, maps to 0, and
        /// so does any error after its message box, so 0 stands for both none found and a failed
        /// query.
        /// </summary>
        private int GetTheFirstValue(string sSQL, params object[] args)
        {
            OleDbCommand cmd = new OleDbCommand(sSQL, Conn);//定义到对象中
            AddParams(cmd, args);
            try
            {
                object obj = cmd.ExecuteScalar();
                if ((obj == null) || (obj == DBNull.Value))
                {
                    return 0;
                }
                else
                {
                    return Convert.ToInt32(obj);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Returns the number of rows affected, so 0 means either that no row matched or that the
        /// command failed.
        /// </summary>
        private int ExeCmd(string sSQL, params object[] args)
        {
            OleDbCommand cmd = new OleDbCommand(sSQL, Conn);//定义到对象中
            AddParams(cmd, args);
            try
            {
                return cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return 0;
            }
        }
        #endregion

        #region 增删改查全部车辆数据的方法
        public DataTable GetAllTruck()
        {

            return GetQuery("Select  * from YW_T");

        }

        /// <summary>
        /// Reads only the first matching row; when TNo matches nothing, the struct keeps its
        /// default, all-null fields. TAddTime is read as DateTime and turned into text in the
        /// current culture's format.
        /// </summary>
        public Truck GetATruck(string TruckNo)
        {
            Truck tResult = new Truck();
            DataTable dtall = GetQuery("Select * From YW_T where TNo=?", TruckNo);
            if (dtall.Rows.Count > 0)
            {
                tResult.TruckNo = dtall.Rows[0].Field<string>("TNo");
                tResult.TruckCompany = dtall.Rows[0].Field<string>("TCompany");
                tResult.TruckAddr = dtall.Rows[0].Field<string>("TAddr");
                tResult.Date = dtall.Rows[0].Field<DateTime>("TAddTime").ToString();
            }

            return tResult;
        }

        /// <summary>
        /// Inserts only when no row has this TNo, returning 1 for a new row and 0 for a duplicate
        /// or a failure. The Values list is positional: number, company, address, then the inlined
        /// current time.
        /// </summary>
        public int AddTruck(string TruckNo, string TruckCompany, string TruckAddr)
        {
            if (GetTheFirstValue("select count(*) from YW_T where TNo=?", TruckNo) == 0)
            {
                string sSql = "Insert into YW_T Values(?,?,?,'" + System.DateTime.Now.ToString() + "')";
                return ExeCmd(sSql, TruckNo, TruckCompany, TruckAddr);
            }
            return 0;
        }

        /// <summary>
        /// Also refreshes TAddTime to now. TruckNo is bound last because its ? sits in the where
        /// clause after the two set placeholders.
        /// </summary>
        public int UpdateTruck(string TruckNo, string TruckCompany, string TruckAddr)
        {
            string sSql = "Update  YW_T set TCompany=?,TAddr=?,TAddTime='" +
                          System.DateTime.Now.ToString() + "' where TNo=?";
            return ExeCmd(sSql, TruckCompany, TruckAddr, TruckNo);
        }

        public int DelTruck(string TruckNo)
        {
            string sSql = "delete from  YW_T  where TNo=?";
            return ExeCmd(sSql, TruckNo);
        }
        #endregion
        #region 增删改查全部Driver的方法
        public DataTable GetAllDriver()
        {
            return GetQuery("Select  * from YW_D");
        }

        /// <summary>
        /// First row only, and a default struct when nothing matches; DNewDate fills DriverDate.
        /// </summary>
        public Driver GetADriver(string DriverNo)
        {
            Driver tResult = new Driver();
            DataTable dtall = GetQuery("Select * From YW_D where DNo=?", DriverNo);
            if (dtall.Rows.Count > 0)
            {
                tResult.DriverNo = dtall.Rows[0].Field<string>("DNo");
                tResult.DriverName = dtall.Rows[0].Field<string>("DName");
                tResult.DriverAddr = dtall.Rows[0].Field<string>("DAddr");
                tResult.DriverDate = dtall.Rows[0].Field<string>("DNewDate");
                tResult.DriverValid = dtall.Rows[0].Field<string>("DValid");
                tResult.DriverType = dtall.Rows[0].Field<string>("DType");
            }

            return tResult;
        }

        /// <summary>
        /// A duplicate DNo returns 0 without inserting. Values bind in the order number, name,
        /// type, validity, address, new date, followed by the inlined current time.
        /// </summary>
        public int AddDriver(string DriverNo, string DriverName, string DriverType, string DriverValid, string DriverAddr, string DriverNewDate)
        {
            if (GetTheFirstValue("select count(*) from YW_D where DNo=?", DriverNo) == 0)
            {
                string sSql = "Insert into YW_D Values(?,?,?,?,?,?,'" + System.DateTime.Now.ToString() + "')";
                return ExeCmd(sSql, DriverNo, DriverName, DriverType, DriverValid, DriverAddr, DriverNewDate);
            }
            return 0;
        }

        /// <summary>
        /// Binding follows the set clause, not the parameter list: DriverNewDate goes before
        /// DriverAddr, and DriverNo goes last for the where clause. The time column stays
        /// unchanged.
        /// </summary>
        public int UpdateDriver(string DriverNo, string DriverName, string DriverType, string DriverValid, string DriverAddr, string DriverNewDate)
        {
            string sSql = "Update  YW_D set DName=?,Dtype=?,DValid=?,DNewDate=?,DAddr=? where DNo=?";
            return ExeCmd(sSql, DriverName, DriverType, DriverValid, DriverNewDate, DriverAddr, DriverNo);
        }

        public int DelDriver(string DriverNo)
        {
            string sSql = "delete from  YW_D  where DNo=?";
            return ExeCmd(sSql, DriverNo);
        }
        #endregion

        #region 参数设置
        /// <summary>
        /// A missing row returns defaultValue; a row whose ParamValueInt is NULL returns 0, because
        /// DBNull turns into an empty string. Non-numeric text makes Convert.ToInt32 throw.
        /// </summary>
        public int GetParamValue(string ParamName, int defaultValue)
        {
            string sSql = "Select ParamValueInt from YW_Param where ParamName=?";
            DataTable dtall = GetQuery(sSql, ParamName);
            if (dtall.Rows.Count == 0) return defaultValue;
            string value = dtall.Rows[0][0].ToString();
            if (string.IsNullOrEmpty(value)) return 0;
            return Convert.ToInt32(value);
        }

        public string GetParamValue(string ParamName, string defaultValue)
        {
            string sSql = "Select ParamValueString from YW_Param where ParamName=?";
            DataTable dtall = GetQuery(sSql, ParamName);
            if (dtall.Rows.Count == 0) return defaultValue;
            string value = dtall.Rows[0][0].ToString();
            return value;
        }

        /// <summary>
        /// Only updates an existing row, so a name absent from YW_Param returns 0. The int is
        /// inlined and the name fills the single ?.
        /// </summary>
        public int UpdateParamValue(string ParamName, int ParamValue)
        {
            string sSql = "Update YW_Param set ParamValueInt =" + ParamValue.ToString() + " where ParamName=?";
            return ExeCmd(sSql, ParamName);
        }

        public int UpdateParamValue(string ParamName, string ParamValue)
        {
            string sSql = "Update YW_Param set ParamValueString =? where ParamName=?";
            return ExeCmd(sSql, ParamValue, ParamName);
        }
       
        #endregion

        #region 增删查（账户不允许修改）账户
        /// <summary>
        /// Matches the name and the hash of the password. Returns -1 when nothing matches,
        /// otherwise the first match's third column as int; AddUser writes 1 there, and GetAllUser
        /// treats 0 as the level that sees all users.
        /// </summary>
        public int Login(string UserName, string UserPwd)
        {
            string sSql = "Select * from YW_User where UserName = ? and UserPwd=?";
            DataTable dtall = GetQuery(sSql, UserName, MD5Encrypt(UserPwd));
            if (dtall.Rows.Count == 0)
            {
                return -1; //登录失败  
            }
            else
            {
                return Convert.ToInt32(dtall.Rows[0][2]);
            }
        }
        /// <summary>
        /// Level 0 lists every user name; any other level lists only the current user.
        /// </summary>
        public DataTable GetAllUser(int Level, string CurrentUserName)
        {
            if (Level == 0)
                return GetQuery("Select UserName as 用户名 from YW_User");
            else
                return GetQuery("Select UserName as 用户名 from YW_User where UserName = ?", CurrentUserName);

        }

        public int AddUser(string UserName, string UserPwd)
        {
            string sSql = "Insert into YW_User Values(?,?,1)";
            return ExeCmd(sSql, UserName, MD5Encrypt(UserPwd));
        }


        public int UpdateUser(string UserName, string UserPwd)
        {
            string sSql = "Update  YW_User set UserPwd=? where UserName=?";
            return ExeCmd(sSql, MD5Encrypt(UserPwd), UserName);
        }

        public int DelUser(string UserName)
        {
            string sSql = "delete from  YW_User  where UserName=?";
            return ExeCmd(sSql, UserName);
        }
        #endregion

        #region 卡片保存记录


        /// <summary>
        /// Values are positional: ID, truck no, driver no, Pos, Oilcode, Nums, TodayNo, order no,
        /// card no, Returned, PushTime, ReturnTime, user. Numbers and both times are inlined, with
        /// times as yyyy-MM-dd HH:mm:ss, and the five ? take TruckNo, DriverNo, OrderNo, CardNo and
        /// User in order.
        /// </summary>
        public int AddRecord(CardRecord m)
        {
            string sSql = "Insert into YW_Record   Values(" + m.ID.ToString() + ",?,?," + m.Pos.ToString() + "," + m.Oilcode.ToString() + "," + m.Nums.ToString() + "," +m.TodayNo.ToString() + ",?,?," +
                          m.Returned.ToString() + ",'" + m.PushTime.ToString("yyyy-MM-dd HH:mm:ss") + "','" + m.ReturnTime.ToString("yyyy-MM-dd HH:mm:ss") + "',?)";
            return ExeCmd(sSql, m.TruckNo, m.DriverNo, m.OrderNo, m.CardNo, m.User);
        }
        /// <summary>
        /// The inner query left-joins records to trucks and keeps PushTime from the start of dt1 to
        /// 23:59:59 of dt2, so dt1 on the 3rd and dt2 on the 5th covers three whole days. Columns
        /// are renamed to display texts, so the outer join to drivers must use the DNo alias.
        /// Records without a matching truck or driver still appear, with those columns empty.
        /// </summary>
        public DataTable GetAllRecord(DateTime dt1, DateTime dt2)
        {
            string sSql = "Select d.*, c.DName as " + GetFieldText("DName")+ " From (Select a.TNo as " + GetFieldText("TNo") + ",  a.DNo as " + GetFieldText("DNo")  + 
                ", b.TCompany as " + GetFieldText("TCompany") + ",b.TAddr as " + GetFieldText("TAddr") + 
                ", Pos as " + GetFieldText("Pos") + ",  code as " + GetFieldText("code") + ",  Nums as " + GetFieldText("Nums") + 
                ",  TodayNo as " + GetFieldText("TodayNo") + ", OrderNo as " + GetFieldText("OrderNo") + ",  CardNo as " + GetFieldText("CardNo") + 
                ",  Returned as " + GetFieldText("Returned") + ",  PushTime as " + GetFieldText("PushTime") + ",  ReturnTime as " + GetFieldText("ReturnTime") + 
                ",  User as " + GetFieldText("User") 
                + "  from YW_Record as a left join YW_T as b on a.TNo=b.TNo " + 
                " where PushTime>=#" + dt1.ToString("yyyy-MM-dd 00:00:00") + "# and PushTime<=#" + dt2.ToString("yyyy-MM-dd 23:59:59") + "#) as d Left join YW_D as c on d."+GetFieldText("DNo")+"= c.DNo";
            return GetQuery(sSql);
        }

        /// <summary>
        /// Open records only (Returned=0), with the same aliases but no joins; ID keeps its own
        /// name, and BackCard needs it together with the card number.
        /// </summary>
        public DataTable GetRecordNotCompleted()
        {
            string sSql = "Select ID, TNo as " + GetFieldText("TNo") + ",  DNo as " + GetFieldText("DNo")  +
                ",  Pos as " + GetFieldText("Pos") + ",  code as " + GetFieldText("code") + ",  Nums as " + GetFieldText("Nums") +
                ",  TodayNo as " + GetFieldText("TodayNo") + ", OrderNo as " + GetFieldText("OrderNo") + ",  CardNo as " + GetFieldText("CardNo") +
                ",  Returned as " + GetFieldText("Returned") + ",  PushTime as " + GetFieldText("PushTime") + ",  ReturnTime as " + GetFieldText("ReturnTime") +
                ",  User as " + GetFieldText("User") 
                + "  from YW_Record where Returned=0";
            return GetQuery(sSql);
        }

        /// <summary>
        /// True when the card sits on at least one record not yet returned.
        /// </summary>
        public bool CardValidInNotComplete(string CardNo)
        {
           return GetTheFirstValue("Select count(*) from YW_Record where Returned=0 and CardNo =?", CardNo) > 0;
        }

        /// <summary>
        /// max(TodayNo) over records pushed today, plus 1. With no records today, max gives NULL,
        /// which becomes 0, so the first record gets 1; if today's highest is 7, the next is 8.
        /// </summary>
        public int CardMaxTodayNo()
        {
            int value= GetTheFirstValue("Select max(TodayNo) from YW_Record where PushTime>=#" +System.DateTime.Now.ToString("yyyy-MM-dd 00:00:00")+"# and PushTime<=#"+ System.DateTime.Now.ToString("yyyy-MM-dd 23:59:59") + "#");
            return value + 1;
        }

        /// <summary>
        /// An empty table gives 1; a highest ID of 41 gives 42.
        /// </summary>
        public int CardMaxRecordID()
        {
            int value = GetTheFirstValue("Select max(ID) from YW_Record");
            return value + 1;
        }
        /// <summary>
        /// Both ID and CardNo must match, so a mismatched pair updates nothing and returns 0.
        /// </summary>
        public int BackCard(int ID,string CardNo)
        {
            string sSql = "Update YW_Record set Returned=1,ReturnTime = '" +System.DateTime.Now.ToString()+ "' where ID=" + ID.ToString() +" and CardNo=?";
            return ExeCmd(sSql, CardNo);
        }

        #endregion

        #region 显示的字段与数据库中的字段属性对应
        /// <summary>
        /// The lookup ignores case, so tno and TNO find the same entry. An unknown name comes back
        /// unchanged, so queries still run with the raw column name.
        /// </summary>
        public string GetFieldText(string FieldName)
        {
            int index = lstField.FindIndex(u => u.FieldName.ToLower() == FieldName.ToLower());
            if (index < 0)
                return FieldName;
            else
                return lstField[index].FieldText;
        }

        /// <summary>
        /// Passes each YW_Field row to OutRow as a new FieldProp. The four position columns are
        /// read as int and stored as text; Field&lt;bool&gt; and Field&lt;int&gt; throw on NULL, so
        /// every row needs those values.
        /// </summary>
        public void GetAllField(Action<FieldProp> OutRow  )
        {
            DataTable dtall = GetQuery("Select * From YW_Field");
            FieldProp fp; 
            foreach (DataRow row in dtall.Rows)
            {
                fp = new FieldProp();
               fp.FieldName = row.Field<string>("FieldName");
               fp.FieldType = row.Field<string>("FieldType");
               fp.FieldText = row.Field<string>("FieldText");
               fp.SaveCard=row.Field<bool>("SaveCard");
               fp.BlockBegin = row.Field<int>("BlockBegin").ToString();
               fp.BlockNums = row.Field<int>("BlockNums").ToString();
               fp.ByteBegin = row.Field<int>("ByteBegin").ToString();
               fp.ByteNums = row.Field<int>("ByteNums").ToString();
               OutRow.Invoke(fp); 
            }
        }

        /// <summary>
        /// SaveCard is inlined as True or False; the rest bind as FieldText, BlockBegin, BlockNums,
        /// ByteBegin, ByteNums, then FieldName for the where clause.
        /// </summary>
        public int UpdateField( FieldProp fp)
        {
            string sSql = "Update  YW_Field set FieldText=?,SaveCard=" + fp.SaveCard.ToString() + ",BlockBegin=?," +
                "BlockNums=?,ByteBegin=?,ByteNums=? where FieldName=?";
            return ExeCmd(sSql, fp.FieldText, fp.BlockBegin, fp.BlockNums, fp.ByteBegin, fp.ByteNums, fp.FieldName);
        }
        #endregion
    }
}
