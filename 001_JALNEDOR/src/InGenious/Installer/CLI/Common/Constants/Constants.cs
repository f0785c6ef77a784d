/*
 * Defines the installer's enums twice, in Common.Constants and in CLI.Constants, with the same
 * members in the same order. The two copies are distinct types, so moving a value between them
 * needs a cast through its integer.
 */
using JALNEDOR.InGenious.Installer.CLI.Constants;

namespace JALNEDOR.InGenious.Installer.CLI.Common.Constants
{
    public enum FileDetectionAction
    {
        ASK,
        DELETE,
        ALLOW
    };

    public enum ViolationType
    {
        CSC,
        MAL
    };
    
    public enum MessageBoxType
    {
        OKCANCEL,
        OK,
        YESNO
    }

    public enum ScanFrequency
    {
        DAILY,
        HOURLY,
        EVERY06HOURS,
        EVERY08HOURS,
        EVERY12HOURS
    };

    public enum ScanType
    {
        FULL,
        QUICK,
        FOLDER,
        FILE,
        SMART,
        INITIAL
    };

    public enum SettingsEnum
    {
        CoreSettings,
        Notifications,
        AdvanceSettings
    };
}

namespace JALNEDOR.InGenious.Installer.CLI.Constants
{
    public enum FileDetectionAction
    {
        ASK,
        DELETE,
        ALLOW
    };

    public enum ViolationType
    {
        CSC,
        MAL
    };

    public enum MessageBoxType
    {
        OKCANCEL,
        OK,
        YESNO
    }

    /// <summary>
    /// Values are implicit from 0, and UserPrefs saves these CLI.Constants enums as integers, so
    /// reordering or inserting members changes the meaning of stored settings.
    /// </summary>
    public enum ScanFrequency
    {
        DAILY,
        HOURLY,
        EVERY06HOURS,
        EVERY08HOURS,
        EVERY12HOURS
    };

    public enum ScanType
    {
        FULL,
        QUICK,
        FOLDER,
        FILE,
        SMART,
        INITIAL
    };

    public enum SettingsEnum
    {
        CoreSettings,
        Notifications,
        AdvanceSettings
    };
}
