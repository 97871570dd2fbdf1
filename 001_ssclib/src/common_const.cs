/*
 * Holds the numeric and string codes that the report tools share: version parts with a build date,
 * file names and extensions, query result and server response codes, report file error codes,
 * selector codes, data type codes, several small enums, message group codes and phrase
 * identifiers. Everything here is a compile-time constant except the phrase identifiers, which are
 * static int fields. common_var uses these values: its path builders append the extensions,
 * FindReportByName returns the EC codes, initSscLib switches on versionType and
 * GetPhraseByResponseCode turns sr codes into phrase identifiers.
 */
using Microsoft.Win32;
namespace ssclib
{
	/// <summary>
	/// The const members are inlined into every assembly that uses them, so a changed value only
	/// takes effect in callers that are rebuilt; the static phrase fields are read at run time
	/// instead.
	/// </summary>
	public static class common_const
	{
	/// <summary>
	/// Версия 2.7.3.1
	/// </summary>
	public const ushort pvMajor = 2;
	/// <summary>
	/// VersionToSummary combines these four parts into one comparable number: 2, 7, 3, 1 become "2"
	/// + "7" + "03" + "001", which is 2703001.
	/// </summary>
	public const ushort pvMinor = 7;
	public const ushort pvRelease = 3;
	public const ushort pvBuild = 1;
	/// <summary>
	/// The version parts followed by day, month and year have the same layout that LoadVersion
	/// reads: four ushorts, two bytes, then one ushort, which is 12 bytes in all.
	/// </summary>
	public const byte pvDay = 06;
	public const byte pvMonth = 10;
	public const ushort pvYear = 2025;
	//
	public const string VARIABLE_FILE = "Variables.svrr";
	/// <summary>
	/// Neither file name carries a directory; callers must join it to a folder path themselves.
	/// </summary>
	public const string MESSAGES_FILE = "Messages.smgr";
	/// <summary>
	/// Both extensions include the leading dot, so GetReportFilePath and GetReportInfoFilePath
	/// append them directly to the report name without adding a separator.
	/// </summary>
	public const string EXT_REPORT = ".mrt";
	public const string EXT_REPORT_INFO = ".rin";
	// Query Result Codes
	public const ushort cqGetData = 1;
	/// <summary>
	/// Query result codes run from 1 to 12 with no gaps, and none of them shares a value with the
	/// server response codes, which start at 500.
	/// </summary>
	public const ushort cqBuildQueryError = 2;
	public const ushort cqActivateProject = 3;
	public const ushort cqReportNotFound = 4;
	public const ushort cqInfoFileNotFound = 5;
	public const ushort cqReportLoadError = 6;
	public const ushort cqReadVarValuesError = 7;
	public const ushort cqReadSourceDataError = 8;
	public const ushort cqReportRenderError = 9;
	public const ushort cqReportExportError = 10;
	public const ushort cqDocumentReady = 11;
	public const ushort cqDataProcTimeout = 12;
	// Server Response Codes
	public const ushort srNone = 0;
	/// <summary>
	/// Every server response code except srNone lies between 500 and 509. GetPhraseByResponseCode
	/// maps seven of them to phrase identifiers and returns -1 for srNone, srReportData,
	/// srKeepAlive and srBuildReport.
	/// </summary>
	public const ushort srProjectNotFound = 500;
	public const ushort srProjectNoActive = 501;
	public const ushort srReportData = 502;
	public const ushort srInvalidBeginTime = 503;
	public const ushort srInvalidEndTime = 504;
	public const ushort srInvalidInterval = 505;
	public const ushort srGetDataTimeout = 506;
	/// <summary>
	/// srKeepAlive has no case in GetPhraseByResponseCode, so passing it to that method returns -1.
	/// </summary>
	public const ushort srKeepAlive = 507;
	public const ushort srBuildReport = 508;
	public const ushort srInvalidMsgGroup = 509;
	// ошибки в файлах отчетов
	public const int EC_NONE = 0;
	/// <summary>
	/// FindReportByName returns EC_REPORT_EXISTS when the report file is present and EC_INFO_EXISTS
	/// when only the info file is present; otherwise it returns a literal 0, which equals EC_NONE.
	/// </summary>
	public const int EC_INFO_WRITE = 1;
	public const int EC_INFO_READ = 2;
	public const int EC_INFO_FILE_NOT_FOUND = 3;
	public const int EC_REPORT_FILE_NOT_FOUND = 4;
	public const int EC_REPORT_WRITE = 5;
	public const int EC_REPORT_EXISTS = 6;
	public const int EC_INFO_EXISTS = 7;
	public const int EC_REPORT_RENAME = 8;
	public const int EC_REPORT_READ = 9;

	/// <summary>
	/// These three codes are bytes starting at 0, unlike the int ST_ menu codes further down that
	/// start at 1. ST_PERIODIC and ST_NOW both equal 1, so a value is only meaningful together with
	/// the group it came from.
	/// </summary>
	public const byte ST_ON_CHANGE = 0;
	public const byte ST_PERIODIC = 1;
	public const byte ST_MESSAGES = 2;

	/// <summary>
	/// Byte codes 0 to 2 that choose whether a value, a timestamp or a quality is taken.
	/// </summary>
	public const byte ART_VALUE = 0;
	public const byte ART_TIMESTAMP = 1;
	public const byte ART_QUALITY = 2;

	// Empty rows actions
	public const int ERA_TRIM_BEGINEND = 0;
	/// <summary>
	/// The default action, ERA_TRIM_BEGINEND, has the value 0, so a zero-initialised field selects
	/// it.
	/// </summary>
	public const int ERA_NO_DELETE = 1;
	public const int ERA_TRIM_ALL = 2;

	// Menu functions
	public const int ST_NOW = 1;
	/// <summary>
	/// The menu function codes run from 1 to 14 with no gaps. Because they start at 1, a value of 0
	/// matches no code in this group.
	/// </summary>
	public const int ST_LAST = 2;
	public const int ST_FIRST = 3;
	public const int ST_AVERAGE = 4;
	public const int ST_MIN = 5;
	public const int ST_MAX = 6;
	public const int ST_INTEGRAL = 7;
	public const int ST_INTERPOLATION = 8;
	public const int ST_TIME_ON = 9;
	public const int ST_TIME_OFF = 10;
	public const int ST_COUNT_ON = 11;
	public const int ST_COUNT_OFF = 12;
	public const int ST_DIFFERENCE_EXACT = 13;
	public const int ST_DIFFERENCE = 14;

	// Data Types
	public const int DT_NONE = (0);
	/// <summary>
	/// Data type codes run from DT_NONE at 0 to DT_STRING at 12. The parentheses around each value
	/// do not change it.
	/// </summary>
	public const int DT_BOOLEAN = (1);
	public const int DT_BYTE = (2);
	public const int DT_WORD = (3);
	public const int DT_SHORTINT = (4);
	public const int DT_SMALLINT = (5);
	public const int DT_INTEGER = (6);
	public const int DT_LONGWORD = (7);
	public const int DT_INT64 = (8);
	public const int DT_SINGLE = (9);
	public const int DT_DOUBLE = (10);
	public const int DT_DATETIME = (11);
	public const int DT_STRING = (12);

	/// <summary>
	/// The members start at 1, so the default value 0 of this enum matches no name.
	/// common_var.appType stays at that unnamed value until initSscLib assigns it.
	/// </summary>
	public enum appTypeEnum
	{
		aptReports = 1,
		aptSscLib = 2,
		aptSscRep = 3,
		aptSscRepView = 4
	}

	// Message box buttons
	public enum mbButtonsType
	{
		/// <summary>
		/// No values are given, so the members number 0 to 4 in declaration order; reordering or
		/// inserting a member changes the stored numbers of the members after it.
		/// </summary>
		mbbOKCancel,
		mbbOK,
		mbbExitCancel,
		mbbYesNo,
		mbbYesNoCancel
	}

	// Message Box icons
	public enum mbIconType
	{
		/// <summary>
		/// The members also number implicitly from 0, so mbiQuestion is the default value.
		/// </summary>
		mbiQuestion,
		mbiInfo,
		mbiError,
		mbiWarning
	}

	/// <summary>
	/// initSscLib reads a different registry value name for vtHASP, vtDemo64 and vtDemoTime to fill
	/// common_var.pthData; ssClient and Free read no registry and keep the application folder.
	/// vtHASP is 0, so an unassigned field of this type selects it.
	/// </summary>
	public enum versionType
	{
		vtHASP,
		vtDemo64,
		vtDemoTime,
		ssClient,
		Free
	}

	// Link processing types (the ST_ menu codes)
	public enum TCfgProcessingType
	{
		ptExactValue = 1, ptLastValue = 2, ptFirstValue = 3, ptAverage = 4, ptMinValue = 5, ptMaxValue = 6, ptIntegral = 7,
		ptInterpolation = 8, ptOnTimer = 9, ptOffTimer = 10, ptOnCounterValue = 11, ptOffCounterValue = 12,
		ptDifferenceAccurate = 13, ptDifference = 14
	}

	// Link arguments (the ART_ codes)
	public enum TCfgArgument
	{
		argValue = 0, argTimestamp = 1, argQuality = 2
	}

	// Types of the variable parameters in a build request
	public enum reportVarTypeEnum
	{
		etDT = 1
	}

	// Export formats of a build request
	public enum reportExportFormatEnum
	{
		efNone, efPDF, efHTML, efHTML5, efWord2007, efExcel2007, efExcelXML, efText, efCSV, efDBF, efXPS, efPpt2007, efMDC, efJSON
	}

	// TCP commands between the report service and the data server, on the cq and sr codes
	public enum tcpCommand : ushort
	{
		cmdServerGoingDown = srNone,
		cmdSendReportData = srReportData,
		cmdPing = srKeepAlive,
		cmdBuildReport = srBuildReport,
		cmdRequestGetReportData = cqGetData,
		cmdGetReportDataBuildError = cqBuildQueryError,
		cmdGetReportDataFileNotFound = cqReportNotFound,
		cmdGetReportDataInfoFileNotFound = cqInfoFileNotFound,
		cmdGetReportDataReportLoadError = cqReportLoadError,
		cmdGetReportDataReadVarValuesError = cqReadVarValuesError,
		cmdGetReportDataReadDataSourcesError = cqReadSourceDataError,
		cmdGetReportDataReportRenderError = cqReportRenderError,
		cmdGetReportDataReportExportError = cqReportExportError,
		cmdReportDataDone = cqDocumentReady,
		cmdProcReportDataTimeout = cqDataProcTimeout
	}

	// Message group
	public const int MSGG_ALL = (-1);
	/// <summary>
	/// All message group codes are negative. They run from -1 to -7 and then jump to -1000 and
	/// -1001.
	/// </summary>
	public const int MSGG_LIMITS = (-2);
	public const int MSGG_USERS = (-3);
	public const int MSGG_ACTIONS = (-4);
	public const int MSGG_CLIENTS = (-5);
	public const int MSGG_PROJECT = (-6);
	public const int MSGG_SAFETY = (-7);
	/// <summary>
	/// MSGG_UNCONFIRMED and MSGG_ACTIVE lie far apart from the -1 to -7 range, so range checks
	/// written for that range will not include them.
	/// </summary>
	public const int MSGG_UNCONFIRMED = (-1000);
	public const int MSGG_ACTIVE = (-1001);

	// Phrases
	public static int phEditorTitle = 1;
	/// <summary>
	/// Phrase identifiers run from 1 to 323 with no gaps or repeats, and a new phrase takes the
	/// next free number. They are static fields rather than const, so they can be reassigned at run
	/// time and cannot be used as case labels.
	/// </summary>
	public static int phProjects = 2;
	public static int phReports = 3;
	public static int phNewReport = 4;
	public static int phCreateReportHint = 5;
	public static int phReportName = 6;
	public static int phCreate = 7;
	public static int phRenameReport = 8;
	public static int phCreated = 9;
	public static int phVersion = 10;
	public static int phDelete = 11;
	public static int phChange = 12;
	public static int phMenu = 13;
	public static int phSources = 14;
	public static int phLinks = 15;
	public static int phVariables = 16;
	public static int phUpdate = 17;
	public static int phSave = 18;
	public static int phSaveAs = 19;
	public static int phToMainMenu = 20;
	public static int phDataSourceEditor = 21;
	public static int phSource = 22;
	public static int phType = 23;
	public static int phStart = 24;
	public static int phEnd = 25;
	public static int phInterval = 26;
	public static int phNewDataSource = 27;
	public static int phSourceName = 28;
	public static int phSourceType = 29;
	public static int phLayer = 30;
	public static int phStartVariable = 31;
	public static int phEndVariable = 32;
	public static int phIntervalVariable = 33;
	public static int phEmptyRows = 34;
	public static int phPeriodic = 35;
	public static int phByChange = 36;
	public static int phMain = 37;
	public static int phMinute = 38;
	public static int phHourly = 39;
	public static int phDaily = 40;
	public static int phHideAroundEdges = 41;
	public static int phShowAll = 42;
	public static int phHideAll = 43;
	public static int phFilters = 44;
	public static int phFilterType = 45;
	public static int phNoFilter = 46;
	public static int phByVariable = 47;
	public static int phAdd = 48;
	public static int phCombine = 49;
	public static int phEditDataSource = 50;
	public static int phEditLink = 51;
	public static int phEditSourceColumn = 52;
	public static int phApply = 53;
	public static int phWantDeleteSource = 54;
	public static int phWantDeleteLink = 55;
	public static int phLinkEditor = 56;
	public static int phColumn = 57;
	public static int phAssociatedHe = 58;
	public static int phAssociatedShe = 59;
	public static int phGet = 60;
	public static int phValue = 61;
	public static int phTimestamp = 62;
	public static int phQuality = 63;
	public static int phReportVariable = 64;
	public static int phProjectVariable = 65;
	public static int phLinkType = 66;
	public static int phColumnType = 67;
	public static int phProcessingType = 68;
	public static int phNormal = 69;
	public static int phDynamic = 70;
	public static int phVariableSelection = 71;
	public static int phSelectVariableHint = 72;
	public static int phColumnName = 73;
	public static int phHint = 74;
	public static int phExample = 75;
	public static int phLastValue = 76;
	public static int phFirstValue = 77;
	public static int phMinimum = 78;
	public static int phMaximum = 79;
	public static int phAverage = 80;
	public static int phIntegral = 81;
	public static int phInterpolation = 82;
	public static int phExact = 83;
	public static int phOnCount = 84;
	public static int phOffCount = 85;
	public static int phOnTime = 86;
	public static int phOffTime = 87;
	public static int phDifference = 88;
	public static int phDivisor = 89;
	public static int phExit = 90;
	public static int phWantExitHint = 91;
	public static int phSaveChanges = 92;
	public static int phSaveChangesToReport = 93;
	public static int phAddMultipleToSource = 94;
	public static int phName = 95;
	public static int phAddVariable = 96;
	public static int phBindToVariable = 97;
	public static int phAddToSource = 98;
	public static int phAddGroupToSource = 99;
	public static int phAssignName = 100;
	public static int phAlreadyExists = 101;
	public static int phVariableSameNameHint = 102;
	public static int phLinkTo = 103;
	public static int phLink = 104;
	public static int phSelectVariable = 105;
	public static int phNeedToSelectVariable = 106;
	public static int phWantReplaceLink = 107;
	public static int phVarAlreadyAssociated = 108;
	public static int phReplaceLinkNewOne = 109;
	public static int phAddColumnToSource = 110;
	public static int phAlreadyContainsColumn = 111;
	public static int phEnterNewName = 112;
	/// <summary>
	/// Phrases that come in pairs, such as phAssociatedHe and phAssociatedShe or phNotFoundHe and
	/// phNotFoundShe, have separate identifiers, so callers have to pick the variant themselves.
	/// </summary>
	public static int phConnectingToServer = 113;
	public static int phSubmittingRequest = 114;
	public static int phException = 115;
	public static int phUndefinedException = 116;
	public static int phWouldAddVariablesToReport = 117;
	public static int phAddMultipleVariables = 118;
	public static int phSelectDataSourceHint = 119;
	public static int phLinkTypeSourceHint = 120;
	public static int phGetValueHint = 121;
	public static int phDivisorHint = 122;
	public static int phClickToSeeHint = 123;
	public static int phVariableToBindHint = 124;
	public static int phLinkTypeVarHint = 125;
	public static int phInProgress = 126;
	public static int phEnterValue = 127;
	public static int phRun = 128;
	public static int phSelectProject = 129;
	public static int phSelectActive = 130;
	public static int phActiveColumnsHint = 131;
	public static int phSourceTypeHint = 132;
	public static int phLayersHint = 133;
	public static int phStartEndVarHint = 134;
	public static int phPeriodicHint = 135;
	public static int phCombineRowsHint = 136;
	public static int phRowsWithoutDataHint = 137;
	public static int phFilterHint = 138;
	public static int phVariableFilterHint = 139;
	public static int phPreviouslySavedReports = 140;
	public static int phGenerationByChangeHint = 141;
	public static int phEnableAll = 142;
	public static int phDisableAll = 143;
	public static int phPeriodicAdvancedHint = 144;
	public static int phRunProject = 145;
	public static int phProjectNotRunning = 146;
	public static int phActions = 147;
	public static int phEditSources = 148;
	public static int phEditLinks = 149;
	public static int phNotSelected = 150;
	public static int phNeedEnterVarName = 151;
	public static int phPleaseEnterName = 152;
	public static int phDynamicVarTypeHint = 153;
	public static int phInvalidDataType = 154;
	public static int phReadDataFromServer = 155;
	public static int phProjectFolderNotFound = 156;
	public static int phNotFoundShe = 157;
	public static int phAccessDenied = 158;
	public static int phFailedOpenVariableFile = 159;
	public static int phAccessError = 160;
	public static int phVarFileOpenHint = 161;
	public static int phReadError = 162;
	public static int phVariablesFileNotFound = 163;
	public static int phNotFoundHe = 164;
	public static int phFirstEnterReportName = 165;
	public static int phEnterAName = 166;
	public static int phReportAlreadyExists = 167;
	public static int phFailedCreateReportsDirectory = 168;
	public static int phError = 169;
	public static int phWantDeleteReport = 170;
	public static int phProject = 171;
	public static int phCreatedInOldVersion = 172;
	public static int phProjectNeedsUpdated = 173;
	public static int phNotLinkedYet = 174;
	public static int phNotSelectedHe = 175;
	public static int phNeedSelectDataSource = 176;
	public static int phPleaseSelectSource = 177;
	public static int phNeedEnterColumnName = 178;
	public static int phNotExistInReport = 179;
	public static int phSourceNotFound = 180;
	public static int phEditableColumnNotFound = 181;
	public static int phFailedRenameEditableColumn = 182;
	public static int phFailed = 183;
	public static int phSelectProjectVariable = 184;
	public static int phSelectReportVariable = 185;
	public static int phWantRemoveLink = 186;
	public static int phWantRemoveLinks = 187;
	public static int phData = 188;
	public static int phVariable = 189;
	public static int phSourceAlreadyExists = 190;
	public static int phEnterNameIntervalVariable = 191;
	public static int phVariablesMatch = 192;
	public static int phSelectDifferentVariablesStartEnd = 193;
	public static int phEnterNameEndVariable = 194;
	public static int phEnterNameStartVariable = 195;
	public static int phEnterNameDataSource = 196;
	public static int phEditableSourceNotFound = 197;
	public static int phInvalidName = 198;
	public static int phDataSourceReportNameError = 199;
	public static int phReportFolderNotFound = 200;
	public static int phReportAlreadyExistsReplace = 201;
	public static int phReplace = 202;
	public static int phEnabled = 203;
	public static int phStarting = 204;
	public static int phFailedStartProject = 205;
	public static int phSourceNotFoundInReport = 206;
	public static int phStartTimeCannotBeGreater = 207;
	public static int phEndTimeCannotBeGreater = 208;
	public static int phTimeRangeTooSmall = 209;
	public static int phSecFrom = 210;
	public static int phTo = 211;
	public static int phTimestampColumnNotFoundInSource = 212;
	public static int phSplitIntoLines = 213;
	public static int phSecTotalLines = 214;
	public static int phTimestampColumnWasNotFoundInactiveRows = 215;
	public static int phAll = 216;
	public static int phAtTheEdges = 217;
	public static int phDeletedBlankLines = 218;
	public static int phRemoved = 219;
	public static int phLinesLeft = 220;
	public static int phErrorWhileSendingResponseToServer = 221;
	public static int phRequestingDataForRreport = 222;
	public static int phFailedCreateFetchRequest = 223;
	public static int phErrorWhileSendingRequestToServer = 224;
	public static int phFailedProcessServerResponse = 225;
	public static int phServerRequestedBuildReport = 226;
	public static int phReportFile = 227;
	public static int phInfoReportFile = 228;
	public static int phInvalidRequestCode = 229;
	/// <summary>
	/// GetPhraseByResponseCode returns this identifier for srGetDataTimeout. The next few
	/// identifiers are the ones it returns for srProjectNotFound, srProjectNoActive and the three
	/// invalid time and interval codes.
	/// </summary>
	public static int phServerHasCanceledReportGeneration = 230;
	public static int phProjectNotFoundOnServer = 231;
	public static int phServerWasUnableReadCode = 232;
	public static int phProjectNotRunningOnServer = 233;
	public static int phInvalidStartTime = 234;
	public static int phInvalidEndTime = 235;
	public static int phInvalidInterval = 236;
	public static int phInvalidLayer = 237;
	public static int phReport = 238;
	public static int phCannotAcceptMultiLineValues = 239;
	public static int phFailedTranslateDateTimeVariable = 240;
	public static int phToStringErrorText = 241;
	public static int phSourceContains = 242;
	public static int phLinesButServerPassed = 243;
	public static int phForColumn = 244;
	public static int phLoaded = 245;
	public static int phRowsForColumn = 246;
	public static int phTotalRows = 247;
	public static int phErrorTimeColumnMissing = 248;
	public static int phDataFileForColumn = 249;
	public static int phDeletedSuccessfullyName = 250;
	public static int phFailedGetDataForColumn = 251;
	public static int phIsDynamicColumnHint = 252;
	public static int phColumnIsAssociatedProjectVariable = 253;
	public static int phArchivingProbablyNotEnabled = 254;
	public static int phMakeSureDatabaseParameters = 255;
	public static int phFileNotFound = 256;
	public static int phColumnWithName = 257;
	public static int phNotFoundInDataSource = 258;
	public static int phStartVariableNotFound = 259;
	public static int phEndVariableNotFound = 260;
	public static int phColumnLinkNotFound = 261;
	public static int phPerhapsIsCalculatedColumn = 262;
	public static int phInvalidDataSourceType = 263;
	public static int phDataRegisteredAndSynchronized = 264;
	public static int phReceivedDataFromServerForReport = 265;
	public static int phErrorReadingVariableValuesForReport = 266;
	public static int phErrorReadingDataSourcesForReport = 267;
	public static int phErrorWhileRenderingReport = 268;
	public static int phErrorWhileExportingReport = 269;
	public static int phBuiltWeTransferToServer = 270;
	public static int phExceptionWhileDeletingDataSource = 271;
	public static int phWriteErrorInfoFile = 272;
	public static int phSaveErrorMainFile = 273;
	public static int phMainReportFileNotFound = 274;
	public static int phInfoFileNotFound = 275;
	public static int phExceptionOccurredWhileLoadingMainFile = 276;
	public static int phCouldNotOpenInfoFile = 277;
	public static int phReadErrorWhileReadingInfoFile = 278;
	public static int phErrorDeletingFile = 279;
	public static int phPath = 280;
	public static int phFailedCopyMainFile = 281;
	public static int phFailedCopyInfoFile = 282;
	public static int phAlreadyExistsReport = 283;
	public static int phAlreadyExistsInfo = 284;
	public static int phAlreadyExistsFile = 285;
	public static int phRenameReportError = 286;
	public static int phServerStartedTooLong = 287;
	public static int phScadaServerNotRunning = 288;
	public static int phWaiting = 289;
	public static int phConnectToServer = 290;
	public static int phConnectionToServerEstablished = 291;
	public static int phShutdown = 292;
	public static int phViewReport = 293;
	public static int phYes = 294;
	public static int phNo = 295;
	public static int phCancel = 296;
	public static int phMessages = 297;
	public static int phDeleteSourcesConfirm = 298;
	public static int phAllMessages = 299;
	public static int phUnconfirmed = 300;
	public static int phActiveMessages = 301;
	public static int phUserActions = 302;
	public static int phBordersViolation = 303;
	public static int phUsers = 304;
	public static int phFailedOpenFile = 305;
	/// <summary>
	/// Identifiers 306 to 313 belong to the message group and message type selection. Their
	/// trailing comments give the phrase wording.
	/// </summary>
	public static int phSelectGroup = 306;			// Вид сообщений
	public static int phSelectMsgGroupHint = 307;	// Выберите вид сообщений для запроса.
	public static int phMsgType = 308;				// Тип сообщений
	public static int phMsgTypeHint = 309;			// Выберите тип сообщений...
	public static int phMsgGroup = 310;				// Служебные
	public static int phMsgGroupHint = 311;			// Выберите вид служебных сообщений для запроса.
	public static int phAlarmsOnly = 312;			// Только тревоги 
	public static int phWarningsOnly = 313;			// Только предупреждения
	
	/// <summary>
	/// GetPhraseByResponseCode returns this identifier for srInvalidMsgGroup.
	/// </summary>
	public static int phInvalidMsgGroup = 314;
	public static int phNeedSelectMsgGroup = 315;
	public static int phMessageText = 316;
	public static int phCompleted = 317;
	public static int phConfirmed = 318;
	public static int phConfirmedUser = 319;
	public static int phDuration = 320;
	public static int phMsgID = 321;
	public static int phGroupID = 322;
	/// <summary>
	/// 323 is the highest identifier, so the next phrase added would be 324.
	/// </summary>
	public static int phObject = 323;
	}
}
