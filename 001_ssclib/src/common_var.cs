/*
 * Holds process-wide state and helpers for the report tools. initSscLib must run first: it records
 * the application and version type, reads the data folder from the registry for that version type,
 * turns the project and received-data folders into absolute paths and creates the language object.
 * The path helpers, FindReportByName and LoadProjectVersion build on those folder fields. The
 * remaining helpers read and write length-prefixed strings, OLE dates, text-encoded doubles and
 * embedded memory streams from binary files, and they share currentSummary, currentProjectVersion
 * and currentVariablesList with their callers.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

namespace ssclib
{
    public static class common_var
    {
	public static bool appClosed;
	public static log Log;
	public static lang Lang;
	
	public static common_const.appTypeEnum appType;
	public static common_const.versionType versionType;

	public static int ActiveWindowCount = 0;
	public static string stiLangFilePath;		// language file path
	public static string pthData;
	public static string pthProgramData;
	public static string pthDirectoryApp;
	/// <summary>
	/// pthProjects and pthReceived start as relative names and become absolute only when initSscLib
	/// prepends pthData; calling it a second time would prepend pthData again.
	/// </summary>
	public static string pthProjects = "Projects\\";
	public static string pthReceived = "Received\\";
	public static bool isWine = false;
	public static int currentSummary;
	/// <summary>
	/// LoadProjectVersion resets this to 0 and leaves it at 0 when Project.spr is missing or fails
	/// before the version is parsed.
	/// </summary>
	public static int currentProjectVersion = 0;
	/// <summary>
	/// FindProjectVariableByID walks this list without a null check, so it has to be assigned
	/// before that method is called.
	/// </summary>
	public static List<variable> currentVariablesList;

	/// <summary>
	/// Until initSscLib runs, pthData equals the application folder. isWine depends only on whether
	/// the grdwine.mark file sits in that folder.
	/// </summary>
	static common_var()
	{
		pthDirectoryApp = AppDomain.CurrentDomain.BaseDirectory;
		pthData = pthDirectoryApp;
		pthProgramData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ElroBex 2\";
		isWine = File.Exists(pthDirectoryApp + @"grdwine.mark");
	}

	public static void initSscLib(common_const.versionType vt, common_const.appTypeEnum _appType)
	{
		appType = _appType;
		versionType = vt;
		switch (versionType)
		{
			case common_const.versionType.vtHASP:
				// Registry.GetValue returns the supplied default, pthDirectoryApp, when the named
				// value is absent from the key, and null when the key itself is absent.
				pthData = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\ElroBex", "DataPath", pthDirectoryApp) ?? pthDirectoryApp;
				break;
			case common_const.versionType.vtDemo64:
				pthData = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\ElroBex", "DataPathDemo64", pthDirectoryApp) ?? pthDirectoryApp;
				break;
			case common_const.versionType.vtDemoTime:
				pthData = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\ElroBex", "DataPathTime", pthDirectoryApp) ?? pthDirectoryApp;
				break;
		}
		// Collapses any number of trailing backslashes into exactly one, so "D:\Data\\" and
		// "D:\Data" both become "D:\Data\" before the relative folders are appended.
		pthData = pthData.TrimEnd(new Char[] { '\\' }) + "\\";
		pthProjects = pthData + pthProjects;
		pthReceived = pthData + pthReceived;

		Lang = new lang();
	}

	/// <summary>
	/// Returns AName only when that column exists and is of type DateTime. When AFirst is true it
	/// falls back to "Timestamp" and then "Час"; the recursive calls pass false, so the chain stops
	/// after these two. For example, a string column named "Time" with a DateTime "Timestamp"
	/// column returns "Timestamp".
	/// </summary>
	public static DataColumn FindTimeColumn(DataTable ATable, string AName, bool AFirst)
	{
		DataColumn vResColumn = ATable.Columns[AName];
		if ((vResColumn != null) && (vResColumn.DataType != typeof(DateTime)))
			vResColumn = null;
		if (AFirst)
		{
			if (vResColumn == null)
				vResColumn = FindTimeColumn(ATable, "Timestamp", false);
			if (vResColumn == null)
				vResColumn = FindTimeColumn(ATable, "Час", false);		// обратная совместимость со старыми файлами
		}
		return vResColumn;
	}

	/// <summary>
	/// Returns -1 when no suitable column exists; otherwise it returns the position of the column
	/// that FindTimeColumn chose, which may be a fallback column rather than AName.
	/// </summary>
	public static int FindTimeColumnIndex(DataTable ATable, string AName, bool AFirst)
	{
		DataColumn vTimeColumn = FindTimeColumn(ATable, AName, AFirst);
		if (vTimeColumn == null)
			return -1;
		return ATable.Columns.IndexOf(vTimeColumn);
	}

	public static string GetProjectPath(string AProjectName)
	{
		return pthProjects + AProjectName;
	}

	public static string GetReportsPath(string AProjectName)
	{
		return pthProjects + AProjectName + "\\Reports\\";
	}

	public static string GetReportFilePath(string AProjectName, string AReportName)
	{
		// Names that contain the marker substring are looked up in Libraries\Reports under the
		// application folder, and AProjectName is then ignored. All other names resolve inside the
		// project's Reports folder.
		if (AReportName.IndexOf("_F3BDE4AC9B70C15DF69620284_") > -1)
			return pthDirectoryApp + "Libraries\\Reports\\" + AReportName + common_const.EXT_REPORT;
		else
			return GetReportsPath(AProjectName) + AReportName + common_const.EXT_REPORT;

	}

	public static string GetReportInfoFilePath(string AProjectName, string AReportName)
	{
		if (AReportName.IndexOf("_F3BDE4AC9B70C15DF69620284_") > -1)
			return pthDirectoryApp + "Libraries\\Reports\\" + AReportName + common_const.EXT_REPORT_INFO;
		else
			return GetReportsPath(AProjectName) + AReportName + common_const.EXT_REPORT_INFO;
	}

	/// <summary>
	/// The report file is checked before the info file, so when both exist the result is
	/// EC_REPORT_EXISTS.
	/// </summary>
	public static int FindReportByName(string AProjectName, string AReportName)
	{
		if (System.IO.File.Exists(GetReportFilePath(AProjectName, AReportName)))
			return common_const.EC_REPORT_EXISTS;
		if (System.IO.File.Exists(GetReportInfoFilePath(AProjectName, AReportName)))
			return common_const.EC_INFO_EXISTS;
		return 0;
	}

	public static variable FindProjectVariableByID(long AID)
	{
		for (int i = 0; i < currentVariablesList.Count; i++)
			if (currentVariablesList[i].ID == AID)
				return currentVariablesList[i];
		return null;
	}

	public static int VersionToSummary(ushort major, ushort minor, ushort release, ushort build)
	{
		string build_s = build.ToString();
		if (build_s.Length == 1) build_s = "00" + build_s;
		else if (build_s.Length == 2) build_s = "0" + build_s;
		string release_s = release.ToString();
		if (release_s.Length == 1) release_s = "0" + release_s;
		return Convert.ToInt32(major.ToString() + minor.ToString() + release_s + build_s);
	}

	public static string LoadVersion(ref BinaryReader AReader)
	{
		ushort major = AReader.ReadUInt16();
		ushort minor = AReader.ReadUInt16();
		ushort release = AReader.ReadUInt16();
		ushort build = AReader.ReadUInt16();
		byte day = AReader.ReadByte();
		byte month = AReader.ReadByte();
		ushort year = AReader.ReadUInt16();
		currentSummary = VersionToSummary(major, minor, release, build);
		return major.ToString() + "." + minor.ToString() + "." + release.ToString() + "." + build.ToString();
	}

	public static void LoadProjectVersion(string AProjectName)
	{
		currentProjectVersion = 0;
		string vProjectFileName = GetProjectPath(AProjectName) + @"\Project.spr";
		if (!File.Exists(vProjectFileName))
			return;
		
		BinaryReader projectReader = null;
		try
		{
			projectReader = new BinaryReader(File.OpenRead(vProjectFileName));

			// The 8-byte date at the start of Project.spr is read only to reach the four version
			// parts that follow it.
			ReadDelphiDateTime(ref projectReader);

			ushort major = projectReader.ReadUInt16();
			ushort minor = projectReader.ReadUInt16();
			ushort release = projectReader.ReadUInt16();
			ushort build = projectReader.ReadUInt16();

			currentProjectVersion = VersionToSummary(major, minor, release, build);
		}
		catch
		{ }
		finally
		{
			projectReader?.Close();
		}
	}

	/// <summary>
	/// The Int32 prefix counts bytes of UTF-8 data. A prefix of zero or less reads nothing more and
	/// returns "".
	/// </summary>
	public static string ReadStr(ref BinaryReader AReader)
	{
		int vLength = AReader.ReadInt32();
		if (vLength > 0)
		{
			byte[] vTmpData = AReader.ReadBytes(vLength);
			return Encoding.UTF8.GetString(vTmpData, 0, vTmpData.Length);
		}
		return "";
	}

	public static string ReadStrUnicode(ref BinaryReader AReader)
	{
		int vLength = AReader.ReadInt32();
		if (vLength > 0)
		{
			// Here the prefix counts UTF-16 characters, so twice that many bytes are read.
			byte[] vTmpData = AReader.ReadBytes(vLength * 2);
			return Encoding.Unicode.GetString(vTmpData, 0, vTmpData.Length);
		}
		return "";
	}

	// Delphi: TMemoryStream
	public static BinaryReader ReadMemoryStream(ref BinaryReader reader)
	{
		// step records how far the method got, so a wrapped exception shows which stage failed. A
		// length of zero or less returns null, and callers must handle that null.
		int length = 0;
		byte step = 0;
		try
		{
			length = reader.ReadInt32();
			step = 1;
			if (length > 0)
			{
				step = 2;
				byte[] data = reader.ReadBytes(length);
				step = 3;
				MemoryStream ms = new MemoryStream(data);
				step = 4;
				ms.Position = 0;
				step = 5;
				BinaryReader result = new BinaryReader(ms);
				step = 6;
				return result;
			}
			else return null;
		}
		catch (Exception e)
		{
			throw new Exception("ReadMemoryStream exception, step = " + step + ", len = " + length + ", msg = " + e.Message, e);
		}
	}

	public static double ReadDelphiDouble(ref BinaryReader reader)
	{
		try
		{
			string s = ReadDelphiStr(ref reader);
			// Commas are turned into dots before the invariant parse, so "3,5" gives 3.5. Any
			// failure, including running past the end of the stream, returns 0.
			return Double.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture);
		}
		catch
		{
			return 0;
		}
	}

	public static string ReadDelphiStr(ref BinaryReader reader)
	{
		int length = reader.ReadInt32();
		if (length > 0)
		{
			byte[] data = reader.ReadBytes(length);
			return System.Text.Encoding.UTF8.GetString(data);
		}
		else return "";
	}

	public static DateTime ReadDelphiDateTime(ref BinaryReader reader)
	{
		// The 8-byte double is interpreted as an OLE Automation date.
		return DateTime.FromOADate(reader.ReadDouble());
	}

	/// <summary>
	/// Writes the same Int32 byte-length prefix followed by UTF-8 bytes that ReadStr and
	/// ReadDelphiStr read; an empty string produces only a zero prefix.
	/// </summary>
	public static void WriteStr(ref BinaryWriter AWriter, string AStr)
	{
		byte[] data = System.Text.Encoding.UTF8.GetBytes(AStr);
		Int32 length = data.Length;
		AWriter.Write(length);
		if (length > 0)
		{
			AWriter.Write(data);
		}
	}

	public static bool CheckMutex(string AGUID)
	{
		bool isUnique;
		try
		{
			// The mutex is closed straight away, so this call only tests whether another handle
			// already holds the name and does not keep the name reserved.
			new System.Threading.Mutex(false, AGUID, out isUnique).Close();
		}
		catch (System.Threading.WaitHandleCannotBeOpenedException)
		{
			isUnique = true;
		}
		catch (System.UnauthorizedAccessException)
		{
			// When access to an existing mutex is denied, it is counted as already present, so the
			// method returns true.
			isUnique = false;
		}

		return !isUnique;
	}


	/// <summary>
	/// Response codes without a case, such as srKeepAlive or srNone, return -1.
	/// </summary>
	public static int GetPhraseByResponseCode(int code)
	{
		int result = -1;
		switch (code)
		{
			case common_const.srGetDataTimeout:
				result = common_const.phServerHasCanceledReportGeneration;
				break;
			case common_const.srProjectNotFound:
				result = common_const.phProjectNotFoundOnServer;
				break;
			case common_const.srProjectNoActive:
				result = common_const.phProjectNotRunningOnServer;
				break;
			case common_const.srInvalidBeginTime:
				result = common_const.phInvalidStartTime;
				break;
			case common_const.srInvalidEndTime:
				result = common_const.phInvalidEndTime;
				break;
			case common_const.srInvalidInterval:
				result = common_const.phInvalidInterval;
				break;
			case common_const.srInvalidMsgGroup:
				result = common_const.phInvalidMsgGroup;
				break;
		}
		return result;
	}
    }
}
