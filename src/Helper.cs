/*
 * Scores how far two SourceItems overlap by counting the 8 by 8 block keys they share, and packs
 * bits and values into the byte layouts used to store items. Compare builds the destination's
 * blobs and shadows on first use, so it changes the item it is given. SetBit and SetBit64 number
 * bits from the most significant end of each word. The GetBytes overloads write each value low
 * byte first.
 */
using System;
using System.Drawing.Imaging;
using System.Collections;
using System.Collections.Generic;
using ALRELIA.GP.GPMATCH.Imaging;

namespace ALRELIA.GP.GPMATCH.GPMATCH
{
    public class Helper
    {
        /// <summary>
        /// Orders pairs by their second byte; an array compared with itself gives 0.
        /// </summary>
        internal sealed class ArrayComparer : IComparer<byte[]>
        {
            public int Compare(byte[] x, byte[] y)
            {
                if (x == y)
                {
                    return 0;
                }
                return x[1].CompareTo(y[1]);
            }
        }

        public static ComparisonResult Compare(SourceItem srcItem, SourceItem destItem)
        {
            // An item with no shadows yet gets its blobs and shadows built here, at interpolation
            // level 0.
            if (destItem.shadowsList.Count == 0)
            {
                destItem.CalculateRects();
                destItem.CreateAllShadows(0);
            }
            ComparisonResult result = new ComparisonResult();
            result.NbBlocks_src = srcItem.AvgNbBlocks8;
            result.NbBlocks_dest = destItem.AvgNbBlocks8;

            int NbMatches = 0;
            // Each shared key counts once, whatever its pixel count. Source keys 5, 9 and 40
            // against destination keys 9 and 40 give 2 matches.
            foreach (int key in srcItem.scale8IntTable.Keys)
            {
                if (destItem.scale8IntTable.ContainsKey(key))
                {
                    NbMatches++;
                    result.matchIntTable.Add(key);
                }
            }

            result.NbMatches = NbMatches;
            // Rounded to the nearest percent in integers, e.g. 2 of 3 blocks gives 67. A zero block
            // count throws.
            result.Ratio_src = (NbMatches * 200 / result.NbBlocks_src + 1) / 2;
            result.Ratio_dest = (NbMatches * 200 / result.NbBlocks_dest + 1) / 2;
            // The larger ratio wins: 40 matches over 50 source blocks gives 80, and over 80
            // destination blocks gives 50, so the result is 80. The block counts come from
            // AvgNbBlocks8, not from the tables, so a ratio can pass 100, which is why it is
            // capped below.
            result.Match_Ratio = result.Ratio_src > result.Ratio_dest ? result.Ratio_src : result.Ratio_dest;
            // Folds the rotation into its distance from 0 and truncates it, so 350.6 gives 9 and
            // 90.4 gives 90.
            result.DestRotation = (int)(destItem.rotation < 180 ? destItem.rotation : 360 - destItem.rotation);
            if (result.Match_Ratio > 100)
                result.Match_Ratio = 100;
            return result;
        }

        public static void SetBit(int Pos, UInt32[] buf)
        {
            // Pos 33 gives word 1, bit 30, which is 0x40000000. A negative Pos gives index -1 and
            // throws.
            int index = (int)Math.Floor((double)Pos / 32);
            int bitPos = 31 - (Pos % 32);
            buf[index] |= (UInt32)1 << bitPos;
        }
        public static void SetBit64(int Pos, UInt64[] buf)
        {
            // Pos 70 gives word 1, bit 57. Block keys up to 4095 need 64 words.
            int index = (int)Math.Floor((double)Pos / 64);
            int bitPos = 63 - (Pos % 64);
            buf[index] |= (UInt64)1 << bitPos;
        }

        public static void FillShadow(Shadow shadow, Hashtable scale8IntTable)
        {
            // Only the presence of each key is recorded, not its count.
            foreach (int key in scale8IntTable.Keys)
            {
                SetBit64(key, shadow.bits);
            }
        }

        public unsafe static byte[] GetBytes(UInt64[] buf64)
        {
            // Each word is written low byte first, so 0x0102 becomes 02 01 00 00 00 00 00 00.
            byte[] result = new byte[buf64.Length * 8];
            fixed (UInt64* x = buf64)
            fixed (byte* y = result)
            {
                byte* tmpY = y;
                for (int i = 0; i < buf64.Length; i++)
                {
                    *tmpY = (byte)x[i];
                    *(tmpY + 1) = (byte)(x[i] >> 8);
                    *(tmpY + 2) = (byte)(x[i] >> 16);
                    *(tmpY + 3) = (byte)(x[i] >> 24);
                    *(tmpY + 4) = (byte)(x[i] >> 32);
                    *(tmpY + 5) = (byte)(x[i] >> 40);
                    *(tmpY + 6) = (byte)(x[i] >> 48);
                    *(tmpY + 7) = (byte)(x[i] >> 56);
                    tmpY += 8;
                }
            }
            return result;
        }

        public unsafe static byte[] GetBytes(UInt32[] buf32)
        {
            byte[] result = new byte[buf32.Length * 4];
            fixed (byte* y = result)
            {
                byte* tmpY = y;
                for (int i = 0; i < buf32.Length; i++)
                {
                    *tmpY = (byte)buf32[i];
                    *(tmpY + 1) = (byte)(buf32[i] >> 8);
                    *(tmpY + 2) = (byte)(buf32[i] >> 16);
                    *(tmpY + 3) = (byte)(buf32[i] >> 24);

                    tmpY += 4;
                }
            }
            return result;
        }

        public unsafe static byte[] GetBytes(GPBlob_Temp[] buf_blob)
        {
            // Uses three bytes per blob: the normalized radius, then the low and high bytes of
            // Weight. Higher Weight bits are dropped.
            byte[] result = new byte[buf_blob.Length * 3];
            fixed (byte* y = result)
            {
                byte* tmpY = y;
                for (int i = 0; i < buf_blob.Length; i++)
                {
                    *tmpY = buf_blob[i].Radius_normalized4;
                    *(tmpY + 1) = (byte)buf_blob[i].Weight;
                    *(tmpY + 2) = (byte)(buf_blob[i].Weight >> 8);
                    tmpY += 3;
                }
            }
            return result;
        }

        public unsafe static byte[] GetBytes(Shadow[] buf_shadow)
        {
            // Sized for 64 words, or 512 bytes, per shadow. This is the layout the stored-data
            // SourceItem constructor reads back with BitConverter on a little-endian machine.
            byte[] result = new byte[buf_shadow.Length * 8 * 64];
            fixed (byte* y = result)
            {
                byte* tmpY = y;
                for (int i = 0; i < buf_shadow.Length; i++)
                {
                    for (int k = 0; k < buf_shadow[i].bits.Length; k++)
                    {
                        *tmpY = (byte)buf_shadow[i].bits[k];
                        *(tmpY + 1) = (byte)(buf_shadow[i].bits[k] >> 8);
                        *(tmpY + 2) = (byte)(buf_shadow[i].bits[k] >> 16);
                        *(tmpY + 3) = (byte)(buf_shadow[i].bits[k] >> 24);
                        *(tmpY + 4) = (byte)(buf_shadow[i].bits[k] >> 32);
                        *(tmpY + 5) = (byte)(buf_shadow[i].bits[k] >> 40);
                        *(tmpY + 6) = (byte)(buf_shadow[i].bits[k] >> 48);
                        *(tmpY + 7) = (byte)(buf_shadow[i].bits[k] >> 56);
                        tmpY += 8;
                    }
                }
            }
            return result;
        }
    }
}
