using System;
using yvAddressBook_WAB;

// Counts the contacts in the file named by WAB_FILE_NAME whose birthday falls from 7 days before
// today to 30 days after it.
using (AddressBook book = new AddressBook())
{
    book.AddColumn(0x3001001F);
    book.AddColumn(0x3A420040);
    book.Set_DaysBefore(7);
    book.Set_DaysAfter(30);
    book.OpenWAB();
    Console.WriteLine($"Opened: {book.Opened()}, columns: {book.ColumnCount()}, contacts with a birthday in the window: {book.Count()}");
}
