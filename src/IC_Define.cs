/*
 * Defines plain value types for a truck, a driver and a card record. CardRecord combines truck,
 * driver and loading data, and GetBytes turns one named field into a byte array of fixed length.
 * Text fields are encoded with the system default encoding, left-aligned, and either cut or
 * zero-padded. Integer fields are written with their bytes reversed, so the low byte ends last.
 * Its case labels are lowercased forms of the column names used by the record, truck and driver
 * queries.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace DaldeLio
{
    /// <summary>
    /// Holds one YW_T row as GetATruck fills it; Date carries TAddTime as text.
    /// </summary>
    public struct Truck
    {
        public string TruckNo;
        public string TruckCompany;
        public string TruckAddr;
        public string Date;

        public Truck(string No, string Com, string Addr, string d)
        {
            TruckNo = No;
            TruckCompany = Com;
            TruckAddr = Addr;
            Date = d;
        }
    }
    /// <summary>
    /// 司机数据类型
    /// </summary>
    public struct Driver
    {
        /// <summary>
        /// GetADriver fills these from YW_D, with DriverDate taken from DNewDate.
        /// </summary>
        public string DriverNo;
        public string DriverName;
        public string DriverAddr;
        public string DriverDate;
        public string DriverValid;
        public string DriverType;

        public Driver(string No, string Name, string Addr, string D, string Valid,string type)
        {
            DriverNo = No;
            DriverName = Name;
            DriverAddr = Addr;
            DriverDate = D;
            DriverValid = Valid;
            DriverType = type;

        }
    }
    /// <summary>
    /// 卡片记录数据类型
    /// </summary>
    public struct CardRecord
    {
        /// <summary>
        /// Record key supplied by the caller; CardMaxRecordID returns one above the current
        /// maximum.
        /// </summary>
        public int ID;
        public string TruckNo;//车牌号
        public string TruckCompany;//承运单位
        public string TruckAddr;//单位地址
        public string Date;//入库日期
        public string DriverNo;//机长证号
        public string DriverName;
        public string DriverAddr;
        public string DriverDate;
        public string DriverValid;//有效期
        public string DriverType;//证件类型
        public string DriverAddTime;//换/补发时间
        public int Pos;//径向定位点
        public int Oilcode;//油品代号
        public int TodayNo;//当天序号
        /// <summary>
        /// Unsigned 32-bit, so GetBytes gets four bytes from BitConverter.
        /// </summary>
        public UInt32 Nums;//已装数量
        public string OrderNo;//装运单号
        public string CardNo;//卡编码
        /// <summary>
        /// 0 while the card is out. BackCard sets it to 1, and the open-record queries filter on 0.
        /// </summary>
        public int Returned;//已退卡
        public DateTime PushTime;//插卡时间
        public DateTime ReturnTime;//退卡时间
        public string User;//操作员


        /// <summary>
        /// Always returns exactly BytesNums bytes, all of them zero when FieldName matches no case.
        /// FieldName is compared lowercased, so CardNo and cardno pick the same field.
        /// </summary>
        public byte[] GetBytes(string FieldName, int BytesNums)
        {
            byte[] value;
            int realNums = 0;
            byte[] result = new byte[BytesNums];
            Array.Clear(result, 0, BytesNums);


            switch (FieldName.ToLower())
            {
                case "cardno":
                    // Example: a CardNo of 5 encoded bytes with BytesNums 8 fills bytes 0 to 4 and
                    // leaves 5 to 7 zero; with BytesNums 3, only the first 3 bytes are kept.
                    value = Encoding.Default.GetBytes(CardNo);
                    realNums = Math.Min(BytesNums, value.Length);
                    Array.Copy(value, 0, result, 0, realNums);
                    break;
                case "code":
                    // On little-endian machines BitConverter gives the low byte first, and writing
                    // byte i to BytesNums-1-i makes the value big-endian at the buffer's end. For
                    // Oilcode 258, whose bytes are 02 01 00 00, BytesNums 4 gives 00 00 01 02.
                    // BytesNums 2 gives 01 02, dropping the high bytes. BytesNums 6 gives 00 00 00
                    // 00 01 02.
                    value = BitConverter.GetBytes(Oilcode);
                    realNums = Math.Min(BytesNums, value.Length);
                    for (int i = 0; i < realNums; i++)
                    {
                        result[BytesNums - 1 - i] = value[i];
                    }
                    break;
                case "daddr":
                    value = Encoding.Default.GetBytes(DriverAddr);
                    realNums = Math.Min(BytesNums, value.Length);
                    Array.Copy(value, 0, result, 0, realNums);
                    break;
                case "daddtime":
                    value = Encoding.Default.GetBytes(DriverDate);
                    realNums = Math.Min(BytesNums, value.Length);
                    Array.Copy(value, 0, result, 0, realNums);
                    break;
                case "dname":
                    value = Encoding.Default.GetBytes(DriverName);
                    realNums = Math.Min(BytesNums, value.Length);
                    Array.Copy(value, 0, result, 0, realNums);
                    break;
                case "dnewdate":
                    value = Encoding.Default.GetBytes(DriverAddTime);
                    realNums = Math.Min(BytesNums, value.Length);
                    Array.Copy(value, 0, result, 0, realNums);
                    break;
                case "dno":
                    value = Encoding.Default.GetBytes(DriverNo);
                    realNums = Math.Min(BytesNums, value.Length);
                    Array.Copy(value, 0, result, 0, realNums);
                    break;
                case "dtype":
                    value = Encoding.Default.GetBytes(DriverType);
                    realNums = Math.Min(BytesNums, value.Length);
                    Array.Copy(value, 0, result, 0, realNums);
                    break;
                case "dvalid":
                    value = Encoding.Default.GetBytes(DriverValid);
                    realNums = Math.Min(BytesNums, value.Length);
                    Array.Copy(value, 0, result, 0, realNums);
                    break;
                case "nums":
                    value = BitConverter.GetBytes(Nums);
                    realNums = Math.Min(BytesNums, value.Length);
                    for (int i = 0; i < realNums; i++)
                    {
                        result[BytesNums - 1 - i] = value[i];
                    }
                    break;
                case "orderno":
                    value = Encoding.Default.GetBytes(OrderNo);
                    realNums = Math.Min(BytesNums, value.Length);
                    Array.Copy(value, 0, result, 0, realNums);
                    break;
                case "pos":
                    value = BitConverter.GetBytes(Pos);
                    realNums = Math.Min(BytesNums, value.Length);
                    for (int i = 0; i < realNums; i++)
                    {
                        result[BytesNums - 1 - i] = value[i];
                    }
                    break;


                case "pushtime":
                    // Uses the current culture's default date format, not the fixed yyyy-MM-dd
                    // HH:mm:ss that AddRecord stores.
                    value = Encoding.Default.GetBytes(PushTime.ToString());
                    realNums = Math.Min(BytesNums, value.Length);
                    Array.Copy(value, 0, result, 0, realNums);
                    break;
                case "returned":
                    // An int gives four bytes, so a one-byte slot receives only the low byte: 1
                    // becomes 01.
                    value = BitConverter.GetBytes(Returned);
                    realNums = Math.Min(BytesNums, value.Length);
                    for (int i = 0; i < realNums; i++)
                    {
                        result[BytesNums - 1 - i] = value[i];
                    }
                    break;
                case "returntime":
                    value = Encoding.Default.GetBytes(ReturnTime.ToString());
                    realNums = Math.Min(BytesNums, value.Length);
                    Array.Copy(value, 0, result, 0, realNums);
                    break;

                case "taddr":
                    value = Encoding.Default.GetBytes(TruckAddr);
                    realNums = Math.Min(BytesNums, value.Length);
                    Array.Copy(value, 0, result, 0, realNums);
                    break;
                case "taddtime":
                    value = Encoding.Default.GetBytes(Date);
                    realNums = Math.Min(BytesNums, value.Length);
                    Array.Copy(value, 0, result, 0, realNums);
                    break;
                case "tcompany":
                    value = Encoding.Default.GetBytes(TruckCompany);
                    realNums = Math.Min(BytesNums, value.Length);
                    Array.Copy(value, 0, result, 0, realNums);
                    break;
                case "tno":
                    value = Encoding.Default.GetBytes(TruckNo);
                    realNums = Math.Min(BytesNums, value.Length);
                    Array.Copy(value, 0, result, 0, realNums);
                    break;
                case "todayno":
                    value = BitConverter.GetBytes(TodayNo);
                    realNums = Math.Min(BytesNums, value.Length);
                    for (int i = 0; i < realNums; i++)
                    {
                        result[BytesNums - 1 - i] = value[i];
                    }
                    break;

                case "user":
                    value = Encoding.Default.GetBytes(User);
                    realNums = Math.Min(BytesNums, value.Length);
                    Array.Copy(value, 0, result, 0, realNums);
                    break;

            }
            return result;
        }

        /// <summary>
        /// A struct constructor must assign every field. Text starts as empty strings, which encode
        /// to no bytes, so their slots stay zero; a CardRecord made without this constructor has
        /// null strings instead. Pos, Oilcode and Nums start at 1, and both times start at now.
        /// </summary>
        public CardRecord(int todayid)
        {
            this.ID = 0;
            TruckNo = "";
            DriverNo = "";
            Pos = 1;
            Oilcode = 1;
            Nums = 1;
            TodayNo = todayid;
            OrderNo = "";
            CardNo = "";
            Returned = 0;
            PushTime = DateTime.Now;
            ReturnTime = DateTime.Now;
            User = "";

            TruckCompany = "";
            TruckAddr = "";
            Date = "";
            DriverName = "";
            DriverAddr = "";
            DriverDate = "";
            DriverValid = "";
            DriverType = "";
            DriverAddTime = "";
        }
    }

}
