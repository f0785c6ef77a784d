/*
 * Enumerations of settings and message choices. Only FileDetectionAction fixes its numbers; the
 * others number from zero in declaration order, so reordering their members changes their numeric
 * values.
 */
namespace JALNEDOR.FileSecure.Installer.CLI.Constants
{
    public enum FileDetectionAction
    {
        ASK = 0,
        DELETE = 1,
        ALLOW = 2
    }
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
    }

    public enum ScanType
    {
        FULL,
        QUICK,
        FOLDER,
        FILE,
        SMART,
        INITIAL
    }

    public enum SettingsEnum {CoreSettings, Notifications, AdvanceSettings};

    public enum ViolationType { CSC, MAL };
}
