/*
 * Exercises AddressBook against a tab-separated address-book file. Each test writes the file,
 * points the process-wide WAB_FILE_NAME variable at it before OpenWAB reads it, picks columns and
 * a day window, then checks Opened and Count. A contact counts when every requested date column
 * recurs inside the window.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using yvAddressBook_WAB;

public class AddressBookTests
{
    const uint PR_DISPLAY_NAME_W = 0x3001001F;
    const uint PR_EMAIL_ADDRESS_W = 0x3003001F;
    const uint PR_BIRTHDAY = 0x3A420040;

    // Writes an address-book file and points WAB_FILE_NAME at it; a birthday is given in days from
    // today, moved back 28 years so that only its month and day can match.
    static void WriteContacts(string header, params string[] contacts)
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, new[] { header }.Concat(contacts));
        Environment.SetEnvironmentVariable("WAB_FILE_NAME", path);
    }

    /// <summary>
    /// Example: Birthday(-3) is three days ago, 28 years earlier; only month and day are compared,
    /// so it recurs three days ago.
    /// </summary>
    static string Birthday(int days) => DateTime.Today.AddDays(days).AddYears(-28).ToString("yyyy-MM-dd");

    [Fact]
    public void AddColumnGivesEachNewTagTheNextIndex()
    {
        using AddressBook book = new AddressBook();
        Assert.Equal(0, book.AddColumn(PR_DISPLAY_NAME_W));
        Assert.Equal(1, book.AddColumn(PR_BIRTHDAY));
        Assert.Equal(0, book.AddColumn(PR_DISPLAY_NAME_W));
        Assert.Equal(2, book.ColumnCount());
    }

    [Fact]
    public void OpenWABCountsBirthdaysInTheWindow()
    {
        // With the window from 3 days back to 5 ahead, Before and After sit on its edges and
        // count, Outside does not, and Empty has no date, so the count is 2.
        WriteContacts("3001001F\t3A420040", "Before\t" + Birthday(-3), "After\t" + Birthday(5), "Outside\t" + Birthday(20), "Empty\t");
        using AddressBook book = new AddressBook();
        book.AddColumn(PR_DISPLAY_NAME_W);
        book.AddColumn(PR_BIRTHDAY);
        book.Set_DaysBefore(3);
        book.Set_DaysAfter(5);
        book.OpenWAB();
        Assert.Equal(1, book.Opened());
        Assert.Equal(2, book.Count());
        // OpenWab resets the count first, so reopening gives 2 again, not 4.
        book.OpenWAB();
        Assert.Equal(2, book.Count());
    }

    [Fact]
    public void WindowReachesNextYearsBirthday()
    {
        // Yesterday's birthday has passed this year, but next year's recurrence falls 364 or 365
        // days ahead, inside the 365-day window.
        WriteContacts("3A420040", Birthday(-1));
        using AddressBook book = new AddressBook();
        book.AddColumn(PR_BIRTHDAY);
        book.Set_DaysBefore(0);
        book.Set_DaysAfter(365);
        book.OpenWAB();
        Assert.Equal(1, book.Count());
    }

    [Fact]
    public void WithoutDateColumnEveryContactCounts()
    {
        WriteContacts("3001001F\t3003001F", "Ann\tann@example.org", "Bob\t");
        using AddressBook book = new AddressBook();
        book.AddColumn(PR_EMAIL_ADDRESS_W);
        book.OpenWAB();
        // No requested tag has type 0x0040, so no date is checked and both contacts count, even
        // Bob with no address.
        Assert.Equal(2, book.Count());
    }

    [Fact]
    public void MissingFileIsNotOpened()
    {
        // A fresh GUID names no file, so WABOpen fails and nothing is counted.
        Environment.SetEnvironmentVariable("WAB_FILE_NAME", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        using AddressBook book = new AddressBook();
        book.AddColumn(PR_BIRTHDAY);
        book.OpenWAB();
        Assert.Equal(0, book.Opened());
        Assert.Equal(0, book.Count());
    }

    [Fact]
    public void DisposeTwiceIsHarmless()
    {
        AddressBook book = new AddressBook();
        book.Dispose();
        book.Dispose();
    }
}
