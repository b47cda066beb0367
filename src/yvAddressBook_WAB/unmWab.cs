using System;
using System.Runtime.InteropServices;
using yvAddressBook_WAB;

namespace yvAddressBook_WAB
{
    internal unsafe struct unmPropTagArray
    {
        public int UBound;
        public fixed uint Tags[101];
    }

    internal struct unmRowArray
    {
        public int UBound;
    }

    /// <summary>
    /// The native block behind an AddressBook. Module1 reaches it by offset: the text at 0, the
    /// column tags at 4 to 412, mode, options and dates at 412 to 452, the result at 452, the column
    /// count again at 456 and the flag at 460.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct unmWab
    {
        [FieldOffset(4)]
        public unmPropTagArray unmColumns;

        [FieldOffset(460)]
        public byte mbOpened;

        [FieldOffset(464)]
        public int miDaysBefore;

        [FieldOffset(468)]
        public int miDaysAfter;

        [FieldOffset(472)]
        public unmRowArray mrows;

        [FieldOffset(480)]
        public nint mhAdrBook;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Opens the address book and counts the contacts whose date columns all recur (month and
    /// day) within the window from miDaysBefore days before today to miDaysAfter days after it.
    /// </summary>
    internal unsafe static void OpenWab(unmWab* h)
    {
        Module1.CloseWab(h);
        h->mrows.UBound = 0;
        if (AdrBook.WABOpen(out AdrBook adrBook) < 0)
        {
            h->mbOpened = 0;
            return;
        }
        h->mbOpened = 1;
        h->mhAdrBook = (nint)GCHandle.Alloc(adrBook);
        uint[] tags = new uint[h->unmColumns.UBound];
        for (int i = 0; i < tags.Length; i++)
        {
            tags[i] = h->unmColumns.Tags[i];
        }
        DateTime from = DateTime.Today.AddDays(-h->miDaysBefore);
        DateTime to = DateTime.Today.AddDays(h->miDaysAfter);
        foreach (object[] row in adrBook.QueryRows(tags))
        {
            bool inWindow = true;
            for (int i = 0; i < tags.Length; i++)
            {
                if ((tags[i] & 0xFFFF) == 0x0040)
                {
                    inWindow &= row[i] is DateTime date && Module1.RecursWithin(date, from, to);
                }
            }
            if (inWindow)
            {
                h->mrows.UBound++;
            }
        }
    }

    internal static bool RecursWithin(DateTime date, DateTime from, DateTime to)
    {
        for (int year = from.Year; year <= to.Year; year++)
        {
            if (date.Day <= DateTime.DaysInMonth(year, date.Month))
            {
                DateTime recurrence = new DateTime(year, date.Month, date.Day);
                if (recurrence >= from && recurrence <= to)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Destroys the block in place: releases the address book that the last OpenWAB left open.
    /// </summary>
    internal unsafe static void CloseWab(unmWab* h)
    {
        if (h->mhAdrBook != 0)
        {
            GCHandle.FromIntPtr(h->mhAdrBook).Free();
            h->mhAdrBook = 0;
        }
    }
}
