/*
 * Helpers used by the installer, mostly driven by settings in StateService. They build a machine
 * ID by hashing the hardware profile GUID and the system volume serial with MD5. WMI queries
 * supply the OS, CPU, GPU, RAM and UUID values that TrackingService reports. Other helpers compute
 * progress intervals, create and remove desktop and Start Menu shortcuts, and detect a resume
 * launch from the command line. The rest fill placeholders in XML and create directories. Most
 * shortcut helpers catch their own failures so the install carries on, while
 * RemoveStartMenuShortcuts lets exceptions reach the caller.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.IO;
using System.Management;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using BrivoTra.Properties;

namespace BrivoTra.Services
{
    public static class UtilService
    {

        #region HW ID Generator

        /// <summary>
        /// Fills the HW_PROFILE_INFO buffer at the given pointer and returns false on failure.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetCurrentHwProfile(IntPtr lpHwProfileInfo);

        /// <summary>
        /// The ANSI variant; the volume serial is written into VolumeSerialNumber.
        /// </summary>
        [DllImport("kernel32", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern long GetVolumeInformationA(string PathName, StringBuilder VolumeNameBuffer, int VolumeNameSize, ref int VolumeSerialNumber, ref int MaximumComponentLength, ref int FileSystemFlags, StringBuilder FileSystemNameBuffer, int FileSystemNameSize);

        /// <summary>
        /// Copies the managed class into unmanaged memory, lets the API fill it and copies the
        /// result back. The finally block frees the buffer on both success and failure. Any error
        /// is rethrown as a plain Exception whose message is the original's full text, so the
        /// original exception type is not kept.
        /// </summary>
        private static HW_PROFILE_INFO ProfileInfo()
        {
            HW_PROFILE_INFO hwid = null;
            IntPtr ip = IntPtr.Zero;
            try
            {
                hwid = new HW_PROFILE_INFO();
                ip = Marshal.AllocHGlobal(Marshal.SizeOf(hwid));
                Marshal.StructureToPtr(hwid, ip, false);
                if (!GetCurrentHwProfile(ip))
                {
                    throw new Exception("Unable to get HW Profile!");
                }
                Marshal.PtrToStructure(ip, hwid);
                return hwid;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            finally
            {
                if (ip != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ip);
                }
            }
        }

        private static string GetVolumeSerial(string strDriveLetter)
        {
            int serNumInt = 0;
            int maxCompLenInt = 0;
            int VolFlagsInt = 0;
            StringBuilder VolLabel = new StringBuilder(256); // Label
            StringBuilder FSName = new StringBuilder(256); // File System Name

            // The return value is not checked; if the call fails, serNumInt stays 0 and "0" is
            // returned.
            GetVolumeInformationA(strDriveLetter + ":\\", VolLabel, VolLabel.Capacity, ref serNumInt, ref maxCompLenInt, ref VolFlagsInt, FSName, FSName.Capacity);

            // The serial is printed as a signed int, so a serial with its high bit set comes out
            // negative, for example 0x80000000 gives "-2147483648".
            return Convert.ToString(serNumInt);
        }

        /// <summary>
        /// Takes the drive letter from the first character of the system directory (C:\Windows
        /// gives "C"). It concatenates the profile GUID with that drive's serial and returns a
        /// 32-character lowercase MD5 hex string. It throws if the profile lookup fails.
        /// </summary>
        internal static string GenerateHWID()
        {
            HW_PROFILE_INFO hwProfileInfo = ProfileInfo();
            string CPUGUID = hwProfileInfo.szHwProfileGuid;
            string volSerial = GetVolumeSerial(Environment.SystemDirectory.Substring(0, 1));
            return MD5(CPUGUID + volSerial);
        }

        #endregion


        /// <summary>
        /// The shortcut relaunches this executable with --resume "path", which is the exact form
        /// IsResume parses. It is not rewritten if it already exists, and any failure is ignored.
        /// </summary>
        internal static void CreateResumeDesktopShortcut()
        {
            try
            {
                String fn = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\" + StateService.ResumeShortcutName + ".lnk";
                if (File.Exists(fn)) return;
                string ap = Environment.GetCommandLineArgs()[0];
                ShortcutService.CreateShortCut(fn, ap, "--resume \"" + StateService.LocalInstallPath + "\"");
            }
            catch { }
        }



        /// <summary>
        /// Returns the next multiple of the interval strictly above current. With an interval of
        /// 25, 0 gives 25, 24 gives 25 and 25 gives 50. An interval of 0 throws
        /// DivideByZeroException.
        /// </summary>
        internal static int GetNextDownloadProgress(int current)
        {
            return current + (StateService.TrackingDownloadProgress - (current % StateService.TrackingDownloadProgress));
        }



        /// <summary>
        /// Same arithmetic as GetNextDownloadProgress, using TrackingInstallProgress.
        /// </summary>
        internal static int GetNextInstallProgress(int current)
        {
            return current + (StateService.TrackingInstallProgress - (current % StateService.TrackingInstallProgress));
        }


        /// <summary>
        /// File.Delete does not throw for a missing file, so the catch only handles failures such
        /// as denied access.
        /// </summary>
        internal static void DeleteResumeDesktopShortcut()
        {
            try
            {
                File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\" + StateService.ResumeShortcutName + ".lnk");
            }
            catch
            {
                System.Diagnostics.Debug.WriteLine("# could not delete resume download shortcut");
            }
        }
        /// <summary>
        /// Uses the first result only, formatted as "Caption | Architecture", or "unknown" if the
        /// query returns nothing.
        /// </summary>
        internal static string GetOSVersions()
        {
            ManagementObjectSearcher Osc = new ManagementObjectSearcher("select Caption, OSArchitecture from Win32_OperatingSystem");
            foreach (ManagementObject queryObj in Osc.Get())
            {
                return queryObj["Caption"].ToString() +" | " + queryObj["OSArchitecture"].ToString();
            }
            return "unknown";
        }

        /// <summary>
        /// Total physical memory in bytes as a decimal string, or "0" if the query returns nothing.
        /// </summary>
        internal static string GetRAM()
        {
            ManagementObjectSearcher Osc = new ManagementObjectSearcher("select TotalPhysicalMemory from Win32_ComputerSystem");
            foreach (ManagementObject queryObj in Osc.Get())
            {
                return queryObj["TotalPhysicalMemory"].ToString();
            }
            return "0";
        }

        /// <summary>
        /// All video controller names joined by commas, for example "A,B" for two adapters, or an
        /// empty string if none exist.
        /// </summary>
        internal static string GetGPU()
        {
            String ret = "";
            ManagementObjectSearcher Osc = new ManagementObjectSearcher("select Name from Win32_VideoController");
            foreach (ManagementObject queryObj in Osc.Get())
            {
                ret += queryObj["Name"]+",";
            }
            return ret.TrimEnd(',');
        }


        /// <summary>
        /// All processor entries joined by commas, using the same scheme as GetGPU.
        /// </summary>
        internal static string GetCPU()
        {
            String ret = "";
            ManagementObjectSearcher Osc = new ManagementObjectSearcher("select Name from Win32_Processor");
            foreach (ManagementObject queryObj in Osc.Get())
            {
                ret += queryObj["Name"] + ",";
            }
            return ret.TrimEnd(',');
        }


        /// <summary>
        /// The first UUID returned, or "?" if the query returns nothing.
        /// </summary>
        internal static string GetUUID()
        {
            ManagementObjectSearcher Osc = new ManagementObjectSearcher("select UUID from Win32_ComputerSystemProduct");
            foreach (ManagementObject queryObj in Osc.Get())
            {
                return queryObj["UUID"].ToString();
            }
            return "?";
        }





        /// <summary>
        /// Hashes the UTF-8 bytes and writes each byte as two lowercase hex digits, giving a
        /// 32-character string.
        /// </summary>
        internal static string MD5(string str)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(str));

                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    builder.Append(hashBytes[i].ToString("x2"));
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Convert.ToInt32 rounds halves to even, so 12.5 gives 12 and 13.5 gives 14. A max of 0
        /// produces infinity or NaN, which makes it throw OverflowException.
        /// </summary>
        internal static int CalculatePercent(double current, double max) => Convert.ToInt32(current / max * 100);

        /// <summary>
        /// Does nothing if no name or target is set, or if the shortcut already exists. The target
        /// is relative to the install path, and TrimEnd avoids a doubled separator, so "C:\Games\"
        /// plus "bin\app.exe" gives "C:\Games\bin\app.exe".
        /// </summary>
        internal static void CreateDesktopShortcut()
        {
            try
            {
                if (StateService.CreateShortcutName == "" || StateService.CreateShortcutTarget == "") return;
                string fn = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\" + StateService.CreateShortcutName + ".lnk";
                if (File.Exists(fn)) return;
                string tp = StateService.LocalInstallPath.TrimEnd('\\') + "\\" + StateService.CreateShortcutTarget;
                ShortcutService.CreateShortCut(fn, tp, "");
            }
            catch { }
        }

        internal static void DeleteDesktopShortcut()
        {
            try
            {
                File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\" + StateService.CreateShortcutName + ".lnk");
            }
            catch
            {
                System.Diagnostics.Debug.WriteLine("# could not delete desktop shortcut");
            }
        }










        /// <summary>
        /// Places the shortcut in the app's own subfolder of the Start Menu root, creating the
        /// folder first; CreateDirectory does nothing if the folder already exists.
        /// </summary>
        internal static void CreateStartMenuShortcut()
        {
            try
            {
                if (StateService.CreateShortcutName == "" || StateService.CreateShortcutTarget == "") return;
                string tp = StateService.LocalInstallPath.TrimEnd('\\') + "\\" + StateService.CreateShortcutTarget;
                string appfolder = GetStartMenuSubFolder();
                if (File.Exists(appfolder + "\\" + StateService.CreateShortcutName + ".lnk")) return;
                Directory.CreateDirectory(appfolder);
                ShortcutService.CreateShortCut(appfolder + "\\" + StateService.CreateShortcutName + ".lnk", tp, "");
            }
            catch { System.Diagnostics.Debug.WriteLine("# failed creating start menu shortcut"); }
        }


        /// <summary>
        /// Same flow as CreateStartMenuShortcut, using the uninstall settings, so both shortcuts
        /// share one subfolder.
        /// </summary>
        internal static void CreateUninstallStartMenuShortcut()
        {
            try
            {
                if (StateService.CreateUninstallShortcutName == "" || StateService.CreateUninstallShortcutTarget == "") return;
                string tp = StateService.LocalInstallPath.TrimEnd('\\') + "\\" + StateService.CreateUninstallShortcutTarget;
                string appfolder = GetStartMenuSubFolder();
                if (File.Exists(appfolder + "\\" + StateService.CreateUninstallShortcutName + ".lnk")) return;
                Directory.CreateDirectory(appfolder);
                ShortcutService.CreateShortCut(appfolder + "\\" + StateService.CreateUninstallShortcutName + ".lnk", tp, "");
            }
            catch { System.Diagnostics.Debug.WriteLine("# failed creating start menu shortcut"); }
        }


        internal static void RemoveStartMenuShortcuts()
        {
            string rootpath = GetStartMenuRootFolder();
            var d = new DirectoryInfo(rootpath);
            var subdirs = d.GetDirectories();
            // When a group is set and holds no subfolder but this app's, the whole group folder is
            // removed. Otherwise only this app's subfolder goes, which leaves other entries in the
            // group, and the Start Menu itself when the group is empty.
            // GetDirectories throws if the root is missing, and nothing here catches it.
            if (StateService.AppStartmenuGroup != "" && subdirs.All(s => s.Name == StateService.AppName)) ShortcutService.DeleteShortCutFolder(rootpath);
            else
            {
                string subpath = GetStartMenuSubFolder();
                ShortcutService.DeleteShortCutFolder(subpath);
            }
        }
  


        /// <summary>
        /// The per-user Start Menu folder, extended by the group name when AppStartmenuGroup is
        /// set.
        /// </summary>
        private static string GetStartMenuRootFolder()
        {
            var root = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            var path = StateService.AppStartmenuGroup != "" ? Path.Combine(root, StateService.AppStartmenuGroup) : root;
            return path;
        }


        /// <summary>
        /// For example StartMenu\Group\AppName, or StartMenu\AppName when no group is set.
        /// </summary>
        private static string GetStartMenuSubFolder()
        {
            return Path.Combine(GetStartMenuRootFolder(), StateService.AppName);
        }


        internal static string GetCountryCode()
        {
            return System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        }


        /// <summary>
        /// Replaces {custom:key} tokens first, then {duid} and {hwuuid}. Because of this order, a
        /// custom value that contains "{duid}" is expanded as well. With ref=abc, "{custom:ref}"
        /// becomes "abc". GetUUID runs its WMI query on every call, even when the token is absent.
        /// </summary>
        internal static string XMLVarParse(string xml)
        {
            string res = xml;

            foreach(var pair in StateService.TrackingCustomValues)
            {
                res = res.Replace("{custom:" + pair.Key + "}", pair.Value);
            }


            res = res.Replace("{duid}", Resources.DUID);
            res = res.Replace("{hwuuid}",UtilService.GetUUID());

            return res;
        }



        /// <summary>
        /// Only an exact launch of the form "exe --resume path" counts, with the flag matched
        /// case-insensitively. Any other argument count returns false. On a match, it also sets
        /// LocalInstallPath and creates that directory if it is missing.
        /// </summary>
        internal static bool IsResume()
        {
            String[] args = Environment.GetCommandLineArgs();
            bool isResume = false;
            switch(args.Length){
                case 3:
                    if (String.Compare(args[1].ToLower(), "--resume") == 0)
                    {
                        // Only trailing quote characters are removed from the path.
                        StateService.LocalInstallPath = args[2].TrimEnd('"');
                        if (!Directory.Exists(StateService.LocalInstallPath))
                        {
                            Directory.CreateDirectory(StateService.LocalInstallPath);
                        }
                        isResume = true;
                    }
                    break;
            }

            return isResume;
        }

        /// <summary>
        /// Returns 0 both for a missing file and for any read failure, so callers cannot tell these
        /// apart from an empty file.
        /// </summary>
        internal static long GetLocalContentLength(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return 0;
                }
                FileInfo fi = new FileInfo(path);
                return fi.Length;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Splits the path on backslashes and creates each cumulative prefix in turn.
        /// "C:\a\b\f.txt" creates C:\a and C:\a\b and then returns true before the last part. A
        /// final part that contains a dot is always treated as a file, so a last folder named like
        /// "v1.2" is not created. Errors are logged and return false.
        /// </summary>
        internal static bool CreateDirectoryRecursively(string path)
        {
            try
            {
                string[] pathParts = path.Split('\\');

                for (int i = 0; i < pathParts.Length; i++)
                {
                    if (i == 0 && pathParts[i].Contains(":"))
                    {
                        // Turns "C:" into "C:\" so that later combines are rooted at the drive
                        // instead of being relative to the drive's current directory.
                        pathParts[i] = pathParts[i] + "\\";
                    }
                    else if (i == pathParts.Length - 1 && pathParts[i].Contains("."))
                        return true; //If the special folder ends in a file, the last item needs to be skipped

                    if (i > 0)
                        pathParts[i] = Path.Combine(pathParts[i - 1], pathParts[i]);

                    if (!Directory.Exists(pathParts[i]))
                        Directory.CreateDirectory(pathParts[i]);
                }

                return true;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Sequential ANSI layout matching the native structure; the field sizes of 39 and 80
        /// characters are fixed by that structure. GenerateHWID reads szHwProfileGuid.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class HW_PROFILE_INFO
        {
            [MarshalAs(UnmanagedType.U4)] public int dwDockInfo;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 39)] public string szHwProfileGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szHwProfileName;
        }

        [Flags]
        private enum DockInfo
        {
            DOCKINFO_DOCKED = 2,
            DOCKINFO_UNDOCKED = 1,
            DOCKINFO_USER_SUPPLIED = 4,
            DOCKINFO_USER_DOCKED = 5,
            DOCKINFO_USER_UNDOCKED = 6
        }

    }
}
