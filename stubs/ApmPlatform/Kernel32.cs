// Stand-in for the Windows kernel32 CreateFile that Apm3SaveData calls: it opens the file with .NET's own file API; the flags are Windows cache hints and are not used.
using System;
using System.IO;
using Microsoft.Win32.SafeHandles;

public static class Kernel32
{
	public static SafeFileHandle CreateFile(string FileName, FileAccess dwDesiredAccess, FileShare dwShareMode, IntPtr lpSecurityAttributes, FileMode dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile)
	{
		return File.OpenHandle(FileName, dwCreationDisposition, dwDesiredAccess, dwShareMode);
	}
}
