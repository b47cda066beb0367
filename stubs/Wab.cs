// Stand-in for the Windows Address Book (wab32.dll), which these machines lack. On Windows the
// registry names the address-book file; here the environment variable WAB_FILE_NAME does. The file
// is tab-separated text: the first line holds the property tags of its columns in hex, each later
// line one contact; a date column's (property type 0x0040) values are yyyy-MM-dd.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

internal class AdrBook
{
	private readonly uint[] columns;

	private readonly List<string[]> contacts = new List<string[]>();

	private AdrBook(string[] lines)
	{
		columns = Array.ConvertAll(lines[0].Split('\t'), tag => Convert.ToUInt32(tag.Trim(), 16));
		for (int i = 1; i < lines.Length; i++)
		{
			if (lines[i].Length != 0)
			{
				contacts.Add(lines[i].Split('\t'));
			}
		}
	}

	/// <summary>
	/// Opens the address book: 0 (S_OK), or E_FAIL when WAB_FILE_NAME is unset or names no file.
	/// </summary>
	internal static int WABOpen(out AdrBook lppAdrBook)
	{
		string fileName = Environment.GetEnvironmentVariable("WAB_FILE_NAME");
		lppAdrBook = null;
		if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
		{
			return -2147467259;
		}
		lppAdrBook = new AdrBook(File.ReadAllLines(fileName));
		return 0;
	}

	/// <summary>
	/// One row a contact, holding the values of the given tags in their order: a DateTime for a
	/// date column, a string otherwise, null where the contact or the file has none.
	/// </summary>
	internal List<object[]> QueryRows(uint[] tags)
	{
		List<object[]> rows = new List<object[]>();
		foreach (string[] contact in contacts)
		{
			object[] row = new object[tags.Length];
			for (int i = 0; i < tags.Length; i++)
			{
				int column = Array.IndexOf(columns, tags[i]);
				if (column >= 0 && column < contact.Length && contact[column].Length != 0)
				{
					string value = contact[column];
					row[i] = (tags[i] & 0xFFFF) == 0x0040 ? DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture) : value;
				}
			}
			rows.Add(row);
		}
		return rows;
	}
}
