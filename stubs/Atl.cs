// Stand-in for what Module1 names from ATL: its types are reached only through pointers, and the
// strings (CStringT, CSimpleStringT) point at string data laid out as Module1 uses it: length at 4,
// capacity at 8, references at 12, characters at 16. AddressBook's calls don't reach them.
using System.Runtime.InteropServices;
using ATL;

namespace ATL
{
	internal struct CStringData
	{
	}

	internal struct IAtlStringMgr
	{
	}

	internal struct CRegKey
	{
	}

	internal struct CHandle
	{
	}

	internal struct CComVariant
	{
	}

	internal struct CComBSTR
	{
	}

	internal struct CComCriticalSection
	{
	}

	internal struct CAtlException
	{
	}

	internal struct CAtlBaseModule
	{
	}

	internal struct CAtlReleaseManagedClassFactories
	{
	}

	internal struct ATLSTRINGRESOURCEIMAGE
	{
	}

	internal struct CStringT
	{
	}

	internal struct CSimpleStringT
	{
	}
}

internal partial class Module1
{
	/// <summary>
	/// Raises a failed HRESULT as an exception.
	/// </summary>
	internal static void AtlThrow(int hr)
	{
		throw Marshal.GetExceptionForHR(hr);
	}

	/// <summary>
	/// Allocates string data for nChars characters and a terminator, holding one reference.
	/// </summary>
	internal unsafe static CStringData* AllocStringData(int nChars)
	{
		CStringData* data = (CStringData*)Module1.@new((uint)(16 + (nChars + 1) * 2));
		*(int*)data = 0;
		*(int*)((nint)data + 4) = 0;
		*(int*)((nint)data + 8) = nChars;
		*(int*)((nint)data + 12) = 1;
		*(ushort*)Module1.GetStringData(data) = 0;
		return data;
	}

	/// <summary>
	/// Copies the characters of pData into new string data with room for nChars.
	/// </summary>
	internal unsafe static CStringData* CopyStringData(CStringData* pData, int nChars)
	{
		int nLength = *(int*)((nint)pData + 4);
		CStringData* data = Module1.AllocStringData(nChars);
		Module1.CopyCharacters((ushort*)Module1.GetStringData(data), (uint)(nChars + 1), (ushort*)Module1.GetStringData(pData), nLength + 1);
		*(int*)((nint)data + 4) = nLength;
		return data;
	}

	internal unsafe static void SetStringLength(CSimpleStringT* h, int nLength)
	{
		*(int*)((nint)Module1.GetData(h) + 4) = nLength;
		*(ushort*)((nint)Module1.GetChars(h) + nLength * 2) = 0;
	}

	/// <summary>
	/// Sets the string to nLength characters of pszSrc.
	/// </summary>
	internal unsafe static void SetString(CSimpleStringT* h, ushort* pszSrc, int nLength)
	{
		ushort* buffer = Module1.PrepareBuffer(h, nLength);
		Module1.CopyCharacters(buffer, (uint)nLength, pszSrc, nLength);
		Module1.SetStringLength(h, nLength);
	}

	/// <summary>
	/// Appends nLength characters of pszSrc to the string.
	/// </summary>
	internal unsafe static void Append(CSimpleStringT* h, ushort* pszSrc, int nLength)
	{
		int oldLength = *(int*)((nint)Module1.GetData(h) + 4);
		int newLength = Module1.AddChecked(oldLength, nLength);
		ushort* buffer = Module1.PrepareBuffer(h, newLength);
		Module1.CopyCharacters((ushort*)((nint)buffer + oldLength * 2), (uint)nLength, pszSrc, nLength);
		Module1.SetStringLength(h, newLength);
	}

	/// <summary>
	/// Assigns a copy of strSrc to the string.
	/// </summary>
	internal unsafe static void AssignString(CSimpleStringT* h, CSimpleStringT* strSrc)
	{
		Module1.SetString(h, Module1.GetChars(strSrc), *(int*)((nint)Module1.GetData(strSrc) + 4));
	}

	/// <summary>
	/// Shares string data: one more reference to it, or a copy when it is locked.
	/// </summary>
	internal unsafe static CStringData* CloneData(CStringData* pData)
	{
		if (Module1.IsStringDataLocked(pData))
		{
			return Module1.CopyStringData(pData, *(int*)((nint)pData + 4));
		}
		Module1.AddRefStringData(pData);
		return pData;
	}

	/// <summary>
	/// Constructs the string from nLength characters of pch.
	/// </summary>
	internal unsafe static void ConstructString(CSimpleStringT* h, ushort* pch, int nLength, IAtlStringMgr* pStringMgr)
	{
		CStringData* data = Module1.AllocStringData(nLength);
		*(int*)data = (int)pStringMgr;
		Module1.Attach(h, data);
		Module1.SetString(h, pch, nLength);
	}

	/// <summary>
	/// Forks the string: moves its characters into data of its own with room for nLength, and
	/// drops its reference to the old data.
	/// </summary>
	internal unsafe static void Fork(CSimpleStringT* h, int nLength)
	{
		CStringData* old = Module1.GetData(h);
		CStringData* data = Module1.CopyStringData(old, nLength);
		if (Module1.InterlockedDecrement((int*)((nint)old + 12)) <= 0)
		{
			Module1.delete(old);
		}
		Module1.Attach(h, data);
	}

	/// <summary>
	/// Grows the string's buffer to nLength characters.
	/// </summary>
	internal unsafe static void Reallocate(CSimpleStringT* h, int nLength)
	{
		Module1.Fork(h, nLength);
	}

	/// <summary>
	/// Loads string resource nID of hInstance into the string; 0 when it has none.
	/// </summary>
	internal unsafe static int LoadStringResource(CStringT* h, HINSTANCE__* hInstance, uint nID)
	{
		ATLSTRINGRESOURCEIMAGE* image = Module1.FindStringResourceImage(hInstance, nID);
		if (image == null)
		{
			return 0;
		}
		Module1.SetString((CSimpleStringT*)h, (ushort*)((nint)image + 2), *(ushort*)image);
		return 1;
	}

	/// <summary>
	/// The module's resource instance when it holds string nID, else null.
	/// </summary>
	internal unsafe static HINSTANCE__* FindResourceInstance(uint nID, ushort wLanguage)
	{
		HINSTANCE__* hInstance = (HINSTANCE__*)Marshal.GetHINSTANCE(typeof(Module1).Module);
		return Module1.FindStringResourceImage(hInstance, nID, wLanguage) != null ? hInstance : null;
	}

	/// <summary>
	/// Finds string id in its loaded block of 16: each entry is a length word followed by that
	/// many characters.
	/// </summary>
	internal unsafe static ATLSTRINGRESOURCEIMAGE* GetStringResourceImage(HINSTANCE__* hInstance, HRSRC__* hResource, uint id)
	{
		byte* block = (byte*)Module1.LockResource(Module1.LoadResource(hInstance, hResource));
		if (block == null)
		{
			return null;
		}
		byte* end = block + Module1.SizeofResource(hInstance, hResource);
		byte* image = block;
		for (uint n = id & 15; n > 0 && image < end; n--)
		{
			image += 2 + *(ushort*)image * 2;
		}
		return image < end && *(ushort*)image != 0 ? (ATLSTRINGRESOURCEIMAGE*)image : null;
	}

	// Exit callbacks: the string manager, the class factories and the module hold nothing to
	// release here.
	internal static void StringManagerExit()
	{
	}

	internal static void ReleaseFactoriesExit()
	{
	}

	internal static void CleanupExit()
	{
	}
}
