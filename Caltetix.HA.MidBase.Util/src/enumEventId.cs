/// <summary>
/// Gives names to numeric event identifiers for disk, process, script, parameter and settings-file
/// conditions. The values fall into three bands: about 3.22 billion, 2.15 billion and 1.07 billion.
/// The uint base is required because most values exceed int.MaxValue (2147483647); for example,
/// 2147504005 would not fit in int.
/// </summary>
public enum enumEventId : uint
{
	/// <summary>
	/// The highest band holds error conditions such as resource, exception, WMI and file-reading
	/// failures.
	/// </summary>
	DiskResourceError = 3221245832u,
	SystemResourceError = 3221245831u,
	ProcessResourceError = 3221245830u,
	/// <summary>
	/// The middle band holds warnings, mostly for missing keys and invalid or out-of-range settings
	/// and parameters.
	/// </summary>
	OptionKeyNothing = 2147504005u,
	MainKeyNothing = 2147504004u,
	DriveTypeIsIllegal = 2147504003u,
	MountpointIsIllegal = 2147504002u,
	DeleteMountpointInDiskCapacityList = 2147504001u,
	WarningCheckIsOverThanTotalDiskSize = 2147504000u,
	NoticeCheckIsOverThanTotalDiskSize = 2147503999u,
	WarningCheckIsLarge = 2147503998u,
	WarningCheckIsSmall = 2147503997u,
	DiskCapacityAnalyzeIntervalIsLarge = 2147503996u,
	DiskCapacityAnalyzeIntervalIsSmall = 2147503995u,
	/// <summary>
	/// The lowest band, the only one below int.MaxValue, holds success and progress events for
	/// script runs and process stops.
	/// </summary>
	SuccessOperationEvent = 1073762170u,
	ScriptComplete = 1073762169u,
	ScriptExecute = 1073762168u,
	AlreadyStopped = 1073762167u,
	ProcessStopExecute = 1073762166u,
	ExistInDenyList = 1073762165u,
	NotExistInAllowList = 1073762164u,
	KeyValueNotFound = 2147503987u,
	ParameterIsMinus = 2147503986u,
	ParameterIsZero = 2147503985u,
	ScriptTimeOut = 2147503984u,
	ScriptFileTooLong = 2147503983u,
	StoppingProcess = 2147503982u,
	CanNotStopProcess = 2147503981u,
	DriveParameterChangeDefault = 2147503980u,
	SpecifiedDriveLetterNotExist = 2147503979u,
	ParameterIsEmpty = 2147503978u,
	ParameterIsInvaidFormat = 2147503977u,
	FileNameIsIllegal = 2147503976u,
	ScriptExecIsEmpty = 2147503975u,
	ScriptNotFound = 2147503974u,
	FilePathIsTooLong = 2147503973u,
	PathNotFound = 2147503972u,
	PathIsTooLong = 2147503971u,
	AnalyzeIntervalIsLarge = 2147503970u,
	AnalyzeIntervalIsSmall = 2147503969u,
	ParameterIsLarge = 2147503968u,
	ParameterIsSmall = 2147503967u,
	ParameterIsIllegal = 2147503966u,
	HaSrmAnalyzeKeyNothing = 2147503965u,
	AllKeyNothing = 2147503964u,
	SGFileIsIllegalParameter = 2147503963u,
	/// <summary>
	/// These _warn members have _error counterparts in the highest band, so the same file condition
	/// can be reported at either severity.
	/// </summary>
	ItFailedInReadingFile_warn = 2147503962u,
	FileNotFound_warn = 2147503961u,
	SettingFileIsIllegal = 2147503960u,
	ScriptStartWin32Exception = 3221245783u,
	ScriptStartException = 3221245782u,
	ProcessKillException = 3221245781u,
	WMIErr = 3221245780u,
	FailedSRM = 3221245779u,
	UnexpectedErrorOccurred = 3221245778u,
	CannotReadIModule = 3221245777u,
	ItFailedInReadingFile_error = 3221245776u,
	FileNotFound_error = 3221245775u,
	FailedGetInstallFolder = 3221245774u,
	FailedReadingSGFile = 3221245773u
}
