/*
 * Holds the installer's settings as process-wide static properties, loads them from an INI file,
 * writes them back, and starts or stops a Windows service found by display name. LoadUserPrefs
 * reads the file named by its argument through IniHelper and also sets SettingsFilePath.
 * SaveUserPrefs reads and rewrites the file at SettingsFilePath, so it does nothing until that
 * path is set. Booleans are stored as text such as True, enums as their integer values, and dates
 * and numbers in the current culture's format. Because the state is static, every caller shares
 * one copy.
 */
using JALNEDOR.InGenious.Installer.CLI.Constants;
using JALNEDOR.InGenious.Installer.CLI.Utility;
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace JALNEDOR.InGenious.Installer.CLI.AppPreferences
{
    public static class UserPrefs
    {
        public static string Username { get; set; }

        public static bool ScheduledScan { get; set; }
        public static bool RealtimeScan { get; set; }
        public static ScanFrequency ScanFrequency { get; set; }
        public static DateTime DailyScanTime { get; set; }
        /// <summary>
        /// Persisted under DATA/START_TIME rather than under a key of its own name, both when
        /// loading and when saving.
        /// </summary>
        public static DateTime ScanEndTime { get; set; }

        public static ScanType ScanType { get; set; }

        public static bool EnableEmailAlert { get; set; }
        public static bool EnableTextAlert { get; set; }
        public static bool ScheduleBaselineScan { get; set; }
        public static bool TriggerTextAlertForSuspiciousFiles { get; set; }
        public static bool TriggerEmailAlertForSuspiciousFiles { get; set; }
        public static bool ShowClearedFiles { get; set; }
        public static string AlertEmailAddress { get; set; }
        public static string SuspicionAlertEmailAddress { get; set; }
        public static string AlertPhoneNumber { get; set; }
        public static string SuspicionAlertPhoneNumber { get; set; }

        public static string CompanyId { get; set; }

        public static bool DeleteFile { get; set; }

        /// <summary>
        /// Stored in the INI file as the enum's integer: ASK is 0, DELETE 1, ALLOW 2.
        /// </summary>
        public static FileDetectionAction InfectionDetectionAction { get; set; }
        public static FileDetectionAction SuspicionDetectionAction { get; set; }
        /// <summary>
        /// Parsed and written with the current culture's number format.
        /// </summary>
        public static double InfectionDetectionThreshold { get; set; }
        public static double SuspicionDetectionThreshold { get; set; }

        public static string SettingsFilePath { get; set; }
        public static string ConfigFilePath { get; set; }

        public static bool IsUserChangeAbleSettings { get; set; }

        /// <summary>
        /// Returns true only if every key was read and converted. On the first exception it logs to
        /// the console and returns false, so properties assigned before the failure keep their new
        /// values and the rest stay unchanged.
        /// </summary>
        public static bool LoadUserPrefs(string settingsFilePath)
        {
            bool result = true;
            try
            {
                // SettingsFilePath is built from the program files folder, not from
                // settingsFilePath, so a later save targets that location even if this call read
                // another file. Because it is set before the read, it changes even when the read
                // fails.
                SettingsFilePath = Constants.Utility.GetProgramFilesFolder() + Common.Constants.AppConstants.CONFIG_INI_FILE_PATH;
                var data = IniHelper.ReadIniFromFile(settingsFilePath);

                AlertEmailAddress = data["DATA"]["EMAIL_ADDRESS"];
                AlertPhoneNumber = data["DATA"]["PHONE_NUMBER"];
                SuspicionAlertEmailAddress = data["DATA"]["SUSPICION_ALERT_EMAIL_ADDRESS"];
                SuspicionAlertPhoneNumber = data["DATA"]["SUSPICION_ALERT_PHONE_NUMBER"];
                CompanyId = data["DATA"]["COMPANY_ID"];

                InfectionDetectionThreshold = Convert.ToDouble(data["DATA"]["INFECTED_THRESHOLD"]);
                SuspicionDetectionThreshold = Convert.ToDouble(data["DATA"]["MESSAGE_THRESHOLD"]);

                // START_TIME fills ScanEndTime; a null value becomes DateTime.MinValue.
                ScanEndTime = Convert.ToDateTime(data["DATA"]["START_TIME"]);

                // Convert.ToBoolean accepts True or False in any letter case. A null value gives
                // false, and any other text throws.
                IsUserChangeAbleSettings = Convert.ToBoolean(data["SETTINGS"]["USER_CHANGE_ABLE_SETTINGS"]);

                ScheduledScan = Convert.ToBoolean(data["SETTINGS"]["SCHEDULED_SCAN"]);

                RealtimeScan = Convert.ToBoolean(data["SETTINGS"]["REALTIME_SCAN"]);
                // Integers are cast to enums without a range check: SCAN_FREQUENCY 3 becomes
                // EVERY08HOURS, while 9 yields an undefined ScanFrequency value rather than an
                // error.
                ScanFrequency = (ScanFrequency)Convert.ToInt32(data["SETTINGS"]["SCAN_FREQUENCY"]);
                DailyScanTime = Convert.ToDateTime(data["SETTINGS"]["DAILY_SCAN_TIME"]);
                ScanType = (ScanType)Convert.ToInt32(data["SETTINGS"]["SCAN_TYPE"]);
                InfectionDetectionAction = (FileDetectionAction)Convert.ToInt32(data["SETTINGS"]["INFECTED_FILE_DETECTION_ACTION"]);
                SuspicionDetectionAction = (FileDetectionAction)Convert.ToInt32(data["SETTINGS"]["SUSPICIOUS_FILE_DETECTION_ACTION"]);
                DeleteFile = Convert.ToBoolean(data["MALWARE"]["DELETE_FILE"]);
                EnableEmailAlert = Convert.ToBoolean(data["SETTINGS"]["SEND_EMAIL"]);
                EnableTextAlert = Convert.ToBoolean(data["SETTINGS"]["SEND_TEXT"]);
                ScheduleBaselineScan = Convert.ToBoolean(data["SETTINGS"]["SCHEDULE_BASELINE_SCAN"]);
                TriggerEmailAlertForSuspiciousFiles = Convert.ToBoolean(data["SETTINGS"]["TRIGGER_EMAIL_ALERT_FOR_SUSPICIOUS_FILES"]);
                TriggerTextAlertForSuspiciousFiles = Convert.ToBoolean(data["SETTINGS"]["TRIGGER_TEXT_ALERT_FOR_SUSPICIOUS_FILES"]);
                ShowClearedFiles = Convert.ToBoolean(data["SETTINGS"]["SHOW_CLEARED_FILES"]);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Couldn't load User Preferences from " + settingsFilePath + ": " + ex.Message);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns false when SettingsFilePath is blank, when IniHelper.WriteToFile reports
        /// failure, or when anything throws. In the last case nothing is logged.
        /// </summary>
        public static bool SaveUserPrefs()
        {
            bool result = true;
            try
            {
                if (string.IsNullOrWhiteSpace(SettingsFilePath))
                {
                    return false;
                }

                // The file is read first so the write starts from its current content and only the
                // keys assigned below are replaced.
                var data = IniHelper.ReadIniFromFile(SettingsFilePath);

                data["DATA"]["EMAIL_ADDRESS"] = AlertEmailAddress;
                data["DATA"]["PHONE_NUMBER"] = AlertPhoneNumber;
                data["DATA"]["SUSPICION_ALERT_EMAIL_ADDRESS"] = SuspicionAlertEmailAddress;
                data["DATA"]["SUSPICION_ALERT_PHONE_NUMBER"] = SuspicionAlertPhoneNumber;
                data["DATA"]["COMPANY_ID"] = CompanyId;
                data["DATA"]["INFECTED_THRESHOLD"] = Convert.ToString(InfectionDetectionThreshold);
                data["DATA"]["MESSAGE_THRESHOLD"] = Convert.ToString(SuspicionDetectionThreshold);
                data["DATA"]["START_TIME"] = Convert.ToString(ScanEndTime);

                data["SETTINGS"]["USER_CHANGE_ABLE_SETTINGS"] = Convert.ToString(IsUserChangeAbleSettings);
                data["SETTINGS"]["SCHEDULED_SCAN"] = Convert.ToString(ScheduledScan);
                data["SETTINGS"]["REALTIME_SCAN"] = Convert.ToString(RealtimeScan);
                // Enums are written as integers, mirroring the casts in LoadUserPrefs; SMART is
                // written as 4.
                data["SETTINGS"]["SCAN_FREQUENCY"] = Convert.ToString(Convert.ToInt32(ScanFrequency));
                data["SETTINGS"]["DAILY_SCAN_TIME"] = Convert.ToString(DailyScanTime);
                data["SETTINGS"]["SCAN_TYPE"] = Convert.ToString(Convert.ToInt32(ScanType));
                data["SETTINGS"]["INFECTED_FILE_DETECTION_ACTION"] = Convert.ToString(Convert.ToInt32(InfectionDetectionAction));
                data["SETTINGS"]["SUSPICIOUS_FILE_DETECTION_ACTION"] = Convert.ToString(Convert.ToInt32(SuspicionDetectionAction));
                data["MALWARE"]["DELETE_FILE"] = Convert.ToString(DeleteFile);
                data["SETTINGS"]["SEND_EMAIL"] = Convert.ToString(EnableEmailAlert);
                data["SETTINGS"]["SEND_TEXT"] = Convert.ToString(EnableTextAlert);
                data["SETTINGS"]["SCHEDULE_BASELINE_SCAN"] = Convert.ToString(ScheduleBaselineScan);
                data["SETTINGS"]["TRIGGER_EMAIL_ALERT_FOR_SUSPICIOUS_FILES"] = Convert.ToString(TriggerEmailAlertForSuspiciousFiles);
                data["SETTINGS"]["TRIGGER_TEXT_ALERT_FOR_SUSPICIOUS_FILES"] = Convert.ToString(TriggerTextAlertForSuspiciousFiles);
                data["SETTINGS"]["SHOW_CLEARED_FILES"] = Convert.ToString(ShowClearedFiles);

                if(!IniHelper.WriteToFile(SettingsFilePath, data))
                {
                    Console.WriteLine("Couldn't save User Preferences in config.ini");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// With start true, it starts the matching service if that service is paused or stopped, or
        /// moving to either state. With false, it stops the service if it is running or starting,
        /// then kills a process found by name. Returns true also when no service matches or when
        /// the status needs no change.
        /// </summary>
        public static bool StartIngeniousService(bool start)
        {
            try
            {
                if (start)
                {
                    // GetServices returns a snapshot, so Status reflects the state at enumeration
                    // time. The display-name comparison is ordinal and case-sensitive.
                    var serviceController = ServiceController.GetServices().FirstOrDefault(s => s.DisplayName == "CalneRel InGenious");

                    if (serviceController != null)
                    {
                        if (serviceController.Status == ServiceControllerStatus.Paused ||
                            serviceController.Status == ServiceControllerStatus.PausePending ||
                            serviceController.Status == ServiceControllerStatus.Stopped ||
                            serviceController.Status == ServiceControllerStatus.StopPending)
                        {
                            serviceController.Start();
                        }
                    }
                }
                else
                {
                    var serviceController = ServiceController.GetServices().FirstOrDefault(s => s.DisplayName == "CalneRel InGenious");

                    if (serviceController != null)
                    {
                        if (serviceController.Status == ServiceControllerStatus.Running ||
                            serviceController.Status == ServiceControllerStatus.StartPending ||
                            serviceController.Status == ServiceControllerStatus.ContinuePending)
                        {
                            // Stop sends the request without waiting for Stopped. The kill that
                            // follows ends only the first process returned with that name.
                            serviceController.Stop();

                            var process = Process.GetProcessesByName("FileChangeNotifierWindowsService").FirstOrDefault();
                            process?.Kill();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from either branch also kills that process before the method
                // reports false.
                var process = Process.GetProcessesByName("FileChangeNotifierWindowsService").FirstOrDefault();
                process?.Kill();
                return false;
            }

            return true;
        }
    }
}
