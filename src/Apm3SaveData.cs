/*
 * Saves and loads settings text as .json files in the application root folder that the ApmDll
 * system call reports. Save and Load build the full path, then hand off to WriteToDisk and
 * ReadToDisk. WriteToDisk first creates or empties the file through a native CreateFile call
 * opened with write-through and no-buffering flags, closes that handle, then writes the text with
 * a StreamWriter. Read and write errors are logged and swallowed, and a failed read returns an
 * empty string.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Security.AccessControl;
using UnityEngine;

/// <summary>
/// コイン情報等を保存する必要がある場合はこのスクリプトに保存するスクリプトを記述する
/// プラットフォーム別に記述してあります。
/// </summary>
public class Apm3SaveData : SingletonMonoBehaviour<Apm3SaveData>
{
    const uint FILE_FLAG_NO_BUFFERING = 0x20000000;
    const uint FILE_FLAG_WRITE_THROUGH = 0x80000000;

	const int SECTOR_SIZE = 512;
	/// <summary>
	/// Win32 CreateFile entry point; here its handle is only used to make sure the file exists and
	/// is empty before the managed write.
	/// </summary>
	static SafeFileHandle CreateFile(
		string FileName,
		[MarshalAs(UnmanagedType.U4)] FileAccess dwDesiredAccess,
		[MarshalAs(UnmanagedType.U4)] FileShare dwShareMode,
		IntPtr lpSecurityAttributes,
		[MarshalAs(UnmanagedType.U4)] FileMode dwCreationDisposition,
		uint dwFlagsAndAttributes,
		IntPtr hTemplateFile
		) => Kernel32.CreateFile(FileName, dwDesiredAccess, dwShareMode, lpSecurityAttributes, dwCreationDisposition, dwFlagsAndAttributes, hTemplateFile);

	// Use this for initialization
	void Start () {
	
    }
	
    // Update is called once per frame
    void Update () {
	
	}

    /// <summary>
    /// Only logs the root path and whether the system reports a develop or release build; it
    /// changes no state.
    /// </summary>
    public void Init()
    {
        string dev = ApmDll.ApmSystem.IsDevelop() ? "DEVELOP" : "RELEASE";
        string appPath = Apm3Util.GetIntptrString(ApmDll.ApmSystem.GetAppRootPath());
        Apm3Debug.AddLog("SAVEDATA:" + appPath + " developFlag:" + dev);
    }

    /// <summary>
    /// セーブフォルダー内部にかかれるファイルパスを取得
    /// </summary>
    /// <param name="file_name"></param>
    /// <returns></returns>
    string GetFilePath(string file_name)
    {
        // The file name is appended straight to the root path with no separator added, so the root
        // path must already end with one.
        return Apm3Util.GetIntptrString(ApmDll.ApmSystem.GetAppRootPath()) + file_name + ".json";
    }

    public string Load(string file_name)
    {
        return ReadToDisk(GetFilePath(file_name));
    }

	public void Save(string file_name, string write_str)
    {
        WriteToDisk(GetFilePath(file_name), write_str);
    }


	private static void CreateFilePapre(string fileNameToWrite)
	{
		// open the file handle
		SafeFileHandle handle = CreateFile(fileNameToWrite, FileAccess.ReadWrite, FileShare.None, IntPtr.Zero, FileMode.Create, FILE_FLAG_WRITE_THROUGH | FILE_FLAG_NO_BUFFERING, IntPtr.Zero);

		// and close it again, will ensure the file exist
		handle.Close();
	}

	/// <summary>
	/// Writes a string to a file on disk
	/// </summary>
	/// <param name="fileNameToWrite">File name to write.</param>
	/// <param name="stringToWrite">String to write.</param>
	public static void WriteToDisk(string fileNameToWrite, string stringToWrite)
	{
		// FileMode.Create here empties any existing file; the FileStream below opens with
		// OpenOrCreate, which does not truncate, so without this step a shorter save would leave
		// old bytes at the end.
		CreateFilePapre(fileNameToWrite);

		try
		{
			StreamWriter streamWriter = new StreamWriter(new FileStream(fileNameToWrite, FileMode.OpenOrCreate, FileAccess.ReadWrite));
			// WriteLine adds a line ending after the text, so a later Load returns the saved
			// string plus that line ending.
			streamWriter.WriteLine(stringToWrite);
			streamWriter.Close();
		}
		catch (Exception e)
		{
			Apm3Debug.AddLog("SaveW Error writing backup file to disk: " + e.ToString());
		}
	}

	public static string ReadToDisk(string fileNameToWrite)
	{
		string file = "";

		try
		{
			// OpenOrCreate means loading a name that does not exist creates an empty file and
			// returns "".
			StreamReader streamReader = new StreamReader(new FileStream(fileNameToWrite, FileMode.OpenOrCreate, FileAccess.ReadWrite));
			file = streamReader.ReadToEnd();
			streamReader.Close();
		}
		catch (Exception e)
		{
			Apm3Debug.AddLog("SaveR Error writing backup file to disk: " + e.ToString());
		}
        return file;
    }

}
