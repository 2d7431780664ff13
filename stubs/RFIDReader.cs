// Stand-in for the YOWO USB card reader's driver (a device): a simulated Mifare 1K card, written from ReadCard's calls.
// The card on the reader is the UID (8 hex digits) in card.txt in the working folder; no file or an empty one is no card.
// Each card keeps its 64 blocks of 16 bytes in <UID>.card; a new card has its UID in block 0 and the transport key
// FFFFFFFFFFFF in every sector trailer. Writes go only into the sector last authorised, never into block 0.
using System;
using System.IO;

namespace YOWORFID {
  public static class RFIDReader {
    static string sUid = "";
    static byte[] bCard;
    static int AuthSector = -1;

    public static int YW_USBHIDInitial() {
      return 1;
    }

    public static void YW_USBHIDFree() {
    }

    public static int YW_RequestCard(int ReaderID, int RequestType, ref ushort CardType) {
      AuthSector = -1;
      sUid = File.Exists("card.txt") ? File.ReadAllText("card.txt").Trim() : "";
      if (sUid == "") {
        return -1;
      }
      if (File.Exists(sUid + ".card")) {
        bCard = File.ReadAllBytes(sUid + ".card");
      } else {
        bCard = new byte[64 * 16];
        for (int i = 0; i < 4; i++) {
          bCard[i] = Convert.ToByte(sUid.Substring(i * 2, 2), 16);
          bCard[4] ^= bCard[i];
        }
        for (int s = 0; s < 16; s++) {
          byte[] bTrailer = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0x07, 0x80, 0x69, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
          Array.Copy(bTrailer, 0, bCard, (s * 4 + 3) * 16, 16);
        }
      }
      CardType = 0x0004;
      return 1;
    }

    public static int YW_AntiCollideAndSelect(int ReaderID, int PICC_Reqtype, ref byte CardMem, ref byte SNLen, byte[] SN) {
      if (sUid == "") {
        return -1;
      }
      Array.Copy(bCard, 0, SN, 0, 4);
      SNLen = 4;
      CardMem = 0x08;
      return 1;
    }

    public static int YW_KeyAuthorization(int ReaderID, int KeyMode, int BlockAddr, byte[] Key) {
      AuthSector = -1;
      if (sUid == "" || BlockAddr < 0 || BlockAddr > 63) {
        return -1;
      }
      int iTrailer = (BlockAddr / 4 * 4 + 3) * 16;
      for (int i = 0; i < 6; i++) {
        if (bCard[iTrailer + i] != Key[i]) {
          return -1;
        }
      }
      AuthSector = BlockAddr / 4;
      return 1;
    }

    public static int YW_WriteaBlock(int ReaderID, int BlockAddr, int LenData, byte[] pData) {
      if (BlockAddr <= 0 || BlockAddr > 63 || BlockAddr / 4 != AuthSector || LenData != 16) {
        return -1;
      }
      Array.Copy(pData, 0, bCard, BlockAddr * 16, 16);
      File.WriteAllBytes(sUid + ".card", bCard);
      return 1;
    }

    public static int YW_Buzzer(int ReaderID, int Time_ON, int Time_OFF, int Cycle) {
      return 1;
    }
  }
}
