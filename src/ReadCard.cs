/*
 * Drives a USB HID RFID reader through the YOWORFID wrapper to read a card's serial number and
 * write field data into card blocks. OnlyGetCardNo and CreateNewCard open the reader connection
 * and free it on every path after opening it; WriteMultiBlock relies on a connection its caller
 * already opened. A write first authenticates with CardKeyOld, then falls back to CardKeyNew.
 * After that it writes up to three data blocks and rewrites the sector trailer with CardKeyNew as
 * both keys. CreateNewCard groups field layouts by starting block and hands each packed 48-byte
 * buffer to WriteMultiBlock.
 */
using System;
using System.Linq;

namespace DaldeLio {
  public struct stOil {
    public DateTime Date;
    public int Pos;
    public int Code;
    public int No;
    public uint Nums;

    /// <summary>
    /// Layout of the 16 bytes: 0-3 date digits, then Code, Pos and No as big-endian 16-bit values,
    /// Nums as big-endian 32 bits in 10-13, and 14-15 left zero. Bits above 16 in Code, Pos or No
    /// are dropped.
    /// </summary>
    public byte[] GetEntryCode() {
      byte[] bBuf = new byte[16];
      byte[] dt = ReadCard.GetBCD(this.Date);
      Array.Copy(dt, bBuf, dt.Length);
      bBuf[4] = (byte)((this.Code >> 8) & 0xff);
      bBuf[5] = (byte)(this.Code & 0xff);
      bBuf[6] = (byte)((this.Pos >> 8) & 0xff);
      bBuf[7] = (byte)(this.Pos & 0xff);
      bBuf[8] = (byte)((this.No >> 8) & 0xff);
      bBuf[9] = (byte)(this.No & 0xff);
      bBuf[10] = (byte)((this.Nums >> 24) & 0xff);
      bBuf[11] = (byte)((this.Nums >> 16) & 0xff);
      bBuf[12] = (byte)((this.Nums >> 8) & 0xff);
      bBuf[13] = (byte)((this.Nums >> 0) & 0xff);
      return bBuf;
    }

    public string GetEntryCodeString() {
      string sRet = Date.ToString("yyyyMMdd");
      // D2 pads to at least two digits but does not truncate, so values of 100 or more lengthen
      // the string.
      sRet += Code.ToString("D2");
      sRet += Pos.ToString("D2");
      sRet += No.ToString("D2");
      return sRet;
    }
  }

  public class ReadCard {
    public byte Sector = 1; // data sector
    byte[] InitialKey = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff }; // Initial Key
    int ReaderID = 1;
    byte[] CardKeyOld = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
    byte[] CardKeyNew = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
    byte[] CardNo = new byte[4];

    public stOil OilData = new stOil();

    public void UpdateKey(string sKey) {
      StrToHex(sKey, CardKeyNew);
    }

    /// <summary>
    /// Builds a sector trailer: key A in bytes 0-5, four fixed access bytes in 6-9, and key B in
    /// 10-15, both keys taken from CardKeyNew.
    /// </summary>
    private byte[] GetBlockKey() {
      byte[] aKey = new byte[16];
      Array.Clear(aKey, 0, 16);
      Array.Copy(CardKeyNew, 0, aKey, 0, 6);
      aKey[6] = 0xff;
      aKey[7] = 0x07;
      aKey[8] = 0x80;
      aKey[9] = 0x69;
      Array.Copy(CardKeyNew, 0, aKey, 10, 6);
      return aKey;
    }

    /// <summary>
    /// Each pair of decimal digits is parsed as hex, so the digits read the same in hex: the pair
    /// "12" becomes 0x12, not 12.
    /// </summary>
    public static byte[] GetBCD(DateTime dt) {
      byte[] sRet = new byte[4];
      string sDate = dt.ToString("yyyyMMdd");
      sRet[0] = Convert.ToByte(sDate.Substring(0, 2), 16);
      sRet[1] = Convert.ToByte(sDate.Substring(2, 2), 16);
      sRet[2] = Convert.ToByte(sDate.Substring(4, 2), 16);
      sRet[3] = Convert.ToByte(sDate.Substring(6, 2), 16);
      return sRet;
    }

    public string GetCardNo() {
      return HexToStr(CardNo, 4);
    }

    private static bool ConnectYOWOReader() {
      return YOWORFID.RFIDReader.YW_USBHIDInitial() > 0;
    }

    private static void DisConnectYOWOReader() {
      YOWORFID.RFIDReader.YW_USBHIDFree();
    }

    /// <summary>
    /// Writes Length/2 bytes, and an odd trailing character is ignored. HexArr must hold that many
    /// bytes.
    /// </summary>
    public static int StrToHex(string hexStr, byte[] HexArr) {
      int len = hexStr.Length / 2;
      for (int i = 0; i < len; i++) {
        HexArr[i] = Convert.ToByte(hexStr.Substring(i * 2, 2), 16);
      }
      return len;
    }

    public static String HexToStr(byte[] HexArr, int ArrLen) {
      string sStr = "";
      for (int i = 0; i < ArrLen; i++) {
        sStr += HexArr[i].ToString("X2");
      }
      return sStr;
    }

    /// <summary>
    /// The byte sum wraps modulo 256. For example, Sector 1 with card bytes 0x10, 0x20, 0x30 and
    /// 0x40 gives 0xA1, so each 0xFF key byte becomes 0x5E.
    /// </summary>
    private void CalcNewKey() {
      byte sum = Sector;
      for (int i = 0; i < 4; i++) {
        sum += CardNo[i];
      }
      for (int i = 0; i < 6; i++) {
        CardKeyNew[i] = (byte)(InitialKey[i] ^ sum);
      }
    }

    private string RequestCardNo() {
      ushort ReaderType = 0;
      byte SerialNumLen = 0;
      byte bRet = 0;
      byte[] bBuf = new byte[10];
      // 0x52 is the request mode passed to the reader. A negative result means no card answered,
      // and an empty string tells callers to stop.
      if (YOWORFID.RFIDReader.YW_RequestCard(ReaderID, 0x52, ref ReaderType) < 0) {  // try RA cards
        return "";
      }
      if (YOWORFID.RFIDReader.YW_AntiCollideAndSelect(ReaderID, 0x01, ref bRet, ref SerialNumLen, bBuf) < 0) {
        return "";
      }
      // Only the first four serial bytes are kept for key derivation, while the returned string
      // covers the full serial length.
      Array.Copy(bBuf, 0, CardNo, 0, 4);

      return HexToStr(bBuf, SerialNumLen);
    }

    /// <summary>
    /// 0x60 selects key A authentication on the given block.
    /// </summary>
    private bool TryDefaultKey(int Block =1) {
      return YOWORFID.RFIDReader.YW_KeyAuthorization(ReaderID, 0x60, Block, CardKeyOld) > 0;
    }
    private bool TryNewKey(int Block = 1) {
      return YOWORFID.RFIDReader.YW_KeyAuthorization(ReaderID, 0x60, Block, CardKeyNew) > 0;
    }

    public string OnlyGetCardNo(bool beep = true) {
      string sRet = "";

      if (!ConnectYOWOReader()) {
        return sRet;
      }
      sRet = RequestCardNo();
      if (sRet != "") {
        if (beep) {
          YOWORFID.RFIDReader.YW_Buzzer(ReaderID, 5, 0, 1);
        }
      }
      DisConnectYOWOReader();
      return sRet;
    }
    //Each sector has 4 blocks.
    //  Block0 Block1 Block2 Sector Trailer 
    private int GetKeyBlock(int BlockID) {
      // Integer division rounds down to the sector start. For example, block 5 gives 5/4*4+3 = 7.
      return BlockID / 4 * 4 + 3;
    }

    public bool WriteMultiBlock(byte[] data, int BlockBegin, int BlockNums) {
      string sCardNo;
      int iRet=0;
      sCardNo = RequestCardNo();
      if (sCardNo == "") {
        return false;
      }
      // A fresh request/select of the card comes before the second authentication attempt with
      // CardKeyNew.
      if (!TryDefaultKey(BlockBegin)) {
        sCardNo = RequestCardNo();
        if (sCardNo == "") {
          return false;
        }
        if (!TryNewKey(BlockBegin)) {
          return false;
        }
      }

      byte[] HexBuf = new byte[16];
      Array.Copy(data, 0, HexBuf, 0, 16);
      iRet = YOWORFID.RFIDReader.YW_WriteaBlock(ReaderID, BlockBegin, 16, HexBuf);
      if (iRet <= 0) {
        return false;
      }
      //Block 2
      if (BlockNums >= 2) {
        // Refuses to overwrite the trailer as data. For example, BlockBegin 6 with two blocks
        // stops here, after block 6 has already been written.
        if ((BlockBegin + 1) % 4 == 3) {
          return false;
        }
        Array.Copy(data, 16, HexBuf, 0, 16);
        iRet = YOWORFID.RFIDReader.YW_WriteaBlock(ReaderID, BlockBegin + 1, 16, HexBuf);
        if (iRet <= 0) {
          return false;
        }
      }
      //block 3
      if (BlockNums == 3) {
        if ((BlockBegin + 2) % 4 == 3) {
          return false;
        }
        Array.Copy(data, 32, HexBuf, 0, 16);
        iRet = YOWORFID.RFIDReader.YW_WriteaBlock(ReaderID, BlockBegin + 2, 16, HexBuf);
        if (iRet <= 0) {
          return false;
        }
      }

      //Key
      iRet = YOWORFID.RFIDReader.YW_WriteaBlock(ReaderID, GetKeyBlock(BlockBegin), 16, GetBlockKey());
      if (iRet <= 0) {
        return false;
      }
      return true;
    }
    //Return false when Create Card Failed
    public bool CreateNewCard(CardRecord cr, FieldProp [] fp) {
      string sCardNo;
      byte[] data = new byte[16*3];

      // A null layout counts as success without touching the reader.
      if (fp == null) {
        return true;
      }
      if (!ConnectYOWOReader()) {
        return false;
      }
      sCardNo = RequestCardNo();
      if (sCardNo == "") {
        DisConnectYOWOReader();
        return false;
      }

      int iBlock = 0, iByteBegin, iByteNums;
      foreach (var kv in fp.GroupBy(u=>u.BlockBegin)) {
        iBlock = Convert.ToInt32(kv.Key);
        int iBlockNums = 0;
        // Each group starts from a zeroed buffer, so bytes that no field covers are written as
        // zero.
        Array.Clear(data,0,16*3);
        foreach (var cfp in kv) {
          iByteBegin = Convert.ToInt32(cfp.ByteBegin);
          iByteNums = Convert.ToInt32(cfp.ByteNums);
          // The group writes as many blocks as its largest BlockNums.
          iBlockNums = Math.Max(iBlockNums, Convert.ToInt32(cfp.BlockNums));
          byte[] srcData = cr.GetBytes(cfp.FieldName, iByteNums);
          Array.Copy(srcData, 0, data, iByteBegin, iByteNums);
        }
        if (!WriteMultiBlock(data, iBlock, iBlockNums)) {
          // A distinct buzzer pattern signals failure, and the remaining groups are not written.
          YOWORFID.RFIDReader.YW_Buzzer(ReaderID, 1, 1, 3);
          DisConnectYOWOReader();
          return false;
        }
      }
      YOWORFID.RFIDReader.YW_Buzzer(ReaderID, 5, 0, 1);
      DisConnectYOWOReader();
      return true;
    }
  }
}
