/*
 * Writes test install packages as zip files: each package method passes Build a service entry
 * path, its assembly title, and pairs of entry paths and text contents. Build emits an empty
 * dynamic assembly carrying that title into a throwaway folder, zips it together with the text
 * entries, and deletes the folder. DamageLastEntry then edits a finished zip in place.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Reflection.Emit;

namespace Installers.Tests
{
    /// <summary>
    /// Small install packages in the layout the installers extract: the folders and files the code
    /// copies or points at, and a service executable whose AssemblyTitle names the service.
    /// </summary>
    public static class Packages
    {
        public const string ConfigIni = "[DATA]\nEMAIL_ADDRESS=\nCOMPANY_ID=\n[SETTINGS]\nUSER_CHANGE_ABLE_SETTINGS=False\nSCAN_TYPE=0\n[MALWARE]\nDELETE_FILE=False\n";

        public static void InGenious(string zipPath) => Build(zipPath, "InGenious Service/CalneRel InGenious.exe", "CalneRel InGenious",
            "Configs/config.ini", ConfigIni,
            "AllScanConfig/allscan.cfg", "scan=all",
            "InGenious App/JALNEDOR.InGenious.exe", "app",
            "InGenious App/Custom Scripts/HealthCheck.ps1", "param($common) Write-Output $common",
            "logo.ico", "icon");

        public static void FileSecure(string zipPath) => Build(zipPath, "JALNEDOR.FileSecure.App.exe", "CalneRel FileSecure",
            "Configs/filesecure.ini", "[FILESECURE]",
            "JALNEDOR.FileSecure.UIApp.exe", "ui",
            "JALNEDOR.FileSecure.EncryptApp.exe", "encrypt",
            "JALNEDOR.FileSecure.DecryptApp.exe", "decrypt",
            "lock-128.ico", "icon",
            "logo.ico", "icon");

        /// <summary>
        /// Damages a package: its last entry is marked as compressed with BZip2, which the installers
        /// can't read, so that the entries before it extract and it does not.
        /// </summary>
        public static void DamageLastEntry(string zipPath)
        {
            byte[] zip = File.ReadAllBytes(zipPath);
            // Scans back from the end for the ZIP central-directory header signature. The first
            // header found this way belongs to the last entry, and offset 10 within it is the
            // compression-method field, which is set to 12.
            int entry = zip.Length - 4;
            while (BitConverter.ToUInt32(zip, entry) != 0x02014b50)
                entry--;
            zip[entry + 10] = 12;
            File.WriteAllBytes(zipPath, zip);
        }

        /// <summary>
        /// files holds entry path and content alternately, so it needs an even count; Create mode
        /// needs zipPath not to exist yet.
        /// </summary>
        private static void Build(string zipPath, string serviceEntry, string serviceTitle, params string[] files)
        {
            // A unique folder per call keeps the saved assemblies of different builds apart.
            string serviceFolder = Path.Combine(Path.GetDirectoryName(zipPath), "service-" + Guid.NewGuid());
            Directory.CreateDirectory(serviceFolder);
            string serviceFile = Path.GetFileName(serviceEntry);
            var name = new AssemblyName(Path.GetFileNameWithoutExtension(serviceFile));
            // The assembly has no types. DefineVersionInfoResource builds the Win32 version
            // resource from the assembly's attributes, so the title also appears in the file's
            // version information.
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, serviceFolder);
            builder.SetCustomAttribute(new CustomAttributeBuilder(
                typeof(AssemblyTitleAttribute).GetConstructor(new[] { typeof(string) }), new object[] { serviceTitle }));
            builder.DefineVersionInfoResource();
            builder.DefineDynamicModule(name.Name, serviceFile);
            builder.Save(serviceFile);

            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(Path.Combine(serviceFolder, serviceFile), serviceEntry);
                for (int i = 0; i < files.Length; i += 2)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(files[i]).Open()))
                        writer.Write(files[i + 1]);
                }
            }
            Directory.Delete(serviceFolder, true);
        }
    }
}
