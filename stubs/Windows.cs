// Stand-in for the Windows SDK types that Module1 names. Handles and the structures that Module1
// reaches only through pointers are empty; AddressBook's calls don't reach them.
#pragma warning disable CS0649

internal struct HINSTANCE__
{
}

internal struct HKEY__
{
}

internal struct HRSRC__
{
}

internal struct tagVARIANT
{
}

internal struct _RTL_CRITICAL_SECTION
{
}

internal struct _EXCEPTION_POINTERS
{
}

internal struct _s__ThrowInfo
{
}

internal struct _SYSTEMTIME
{
	public ushort wYear;
	public ushort wMonth;
	public ushort wDayOfWeek;
	public ushort wDay;
	public ushort wHour;
	public ushort wMinute;
	public ushort wSecond;
	public ushort wMilliseconds;
}

internal struct _FILETIME
{
	public uint dwLowDateTime;
	public uint dwHighDateTime;
}
