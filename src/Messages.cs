/*
 * Declares message codes with explicit, gapped numeric values, plus an empty enum for log
 * messages.
 */
namespace BelneVel.HMI {
    public enum Messages {
        /// <summary>
        /// Explicit values keep each code fixed even if members are reordered.
        /// </summary>
        ReInitializationInProgress = 1,
        StartProcessFailed = 11,
        LoadPlugInFailed = 12,
        UnkownPlugIn = 13,
        CommandFailed = 14,
        SoftKeyBarInvalid = 15,
        ConfigFileNotFound = 16,
        CrossLogSavedOk = 17,
        CrossLogClearedOk = 18,
        PowerOnFinished = 40
    }
    public enum LogMessages {
    }
}
