/*
 * Wraps a native address-book structure that lives in unmanaged memory and forwards opening,
 * column and date-range calls to native helper functions that act on it. The constructor allocates
 * and zero-fills the structure, the other methods read or write its fields through the pointer,
 * and Dispose closes and frees it.
 */
using System;
using System.Runtime.InteropServices;



namespace yvAddressBook_WAB
{
    public class AddressBook : IDisposable
    {
        unsafe private unmWab* m_unmWab;
        private ValueType mDateTo;
        private ValueType mDateFrom;

        unsafe public AddressBook()
        {
            unmWab* wab = (unmWab*)Module1.@new((uint)sizeof(unmWab));
            *wab = default(unmWab);
            m_unmWab = wab;
        }

        unsafe private void ReleaseWab()
        {
            unmWab* wab = m_unmWab;
            if (wab != null)
            {
                Module1.CloseWab(wab);
                Module1.delete(wab);
            }
        }
        unsafe public void OpenWAB()
        {
            Module1.OpenWab(m_unmWab);
        }
        unsafe public int AddColumn(uint AbPropTag)
        {
            return Module1.GetOrAddPropTagIndex(m_unmWab, AbPropTag);
        }
        unsafe public int ColumnCount()
        {
            return m_unmWab->unmColumns.UBound;
        }
        unsafe public int Count()
        {
            return m_unmWab->mrows.UBound;
        }
        unsafe public byte Opened()
        {
            return m_unmWab->mbOpened;
        }
        unsafe public void Set_DaysBefore(int date_in)
        {
            m_unmWab->miDaysBefore = date_in;
        }
        unsafe public void Set_DaysAfter(int date_in)
        {
            m_unmWab->miDaysAfter = date_in;
        }
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Native cleanup runs only on explicit disposal, so a call with false frees nothing.
            if (disposing)
            {
                unmWab* wab = m_unmWab;
                if (wab != null)
                {
                    Module1.CloseWab(wab);
                    Module1.delete(wab);
                    // Clearing the pointer makes a second Dispose skip both the close and the
                    // delete.
                    m_unmWab = null;
                }
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
