/*
 * Lets the user pick an install folder and checks that folder against the space the download
 * needs. The box starts at a path built from StateService defaults. ValidatePath then refreshes
 * content lengths and compares StateService.TotalRemoteContainerLength with the free space WMI
 * reports for the volume holding the path, turning the border red when the check fails. Picking a
 * folder in the dialog resets the border and validates again, and other code reads the result
 * through GetSelectedPath.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Management;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using BrivoTra;
using BrivoTra.Services;
using System.Windows.Ink;

namespace BrivoTra.Controls
{
    /// <summary>
    /// Interaction logic for FOD_PathSelector.xaml
    /// </summary>
    public partial class FOD_PathSelector : UserControl
    {
        public FOD_PathSelector()
        {            
            InitializeComponent();

            // Design-time rendering shows fixed English text instead of calling ResourceService.
            if (!(LicenseManager.UsageMode == LicenseUsageMode.Designtime))
            {
                WhereText.Text = ResourceService.GetString("Choose download path");
                ChangeText.Text = ResourceService.GetString("Change download location");
            }
            else
            {
                WhereText.Text = "Where would you like to save the installer?";
                ChangeText.Text = "Change save location";
            }
            InstallPath.Text = GetDefaultPath();
            ValidatePath();
        }
        
        private string GetDefaultPath()
        {
            if (StateService.DefaultInstallParentPath != null)
            {
                return System.IO.Path.Combine(StateService.DefaultInstallParentPath, StateService.DefaultInstallPath);
            }
            // This fixed path is used when no parent path is configured;
            // StateService.DefaultInstallPath is then ignored.
            return "C:\\GarrezaGames\\Ironsight";
        }

        private void ChangeText_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void ChangeText_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        internal bool ValidatePath()
        {
            try
            {
                // A known local install path replaces the box contents, including a folder the
                // user has just picked in the dialog.
                if (StateService.LocalInstallPath != null)
                {
                    InstallPath.Text = StateService.LocalInstallPath;
                }

                DownloadService.CollectContentLengths(false);

                ulong SpaceNeeded = CalculateNeededSpace();

                // A path on no matching volume reports 0 free bytes, so it fails here whenever any
                // space is needed.
                if (SpaceNeeded > GetFreeSpaceOfPathInBytes(InstallPath.Text))
                {
                    ShowError();
                    ErrorText.Text = "Not enough disk space!";

                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                // Any exception, for example from the WMI query or a parse, only reddens the
                // border and reports the path as invalid.
                ShowError(); 
                return false;
            }
        }

        private ulong CalculateNeededSpace()
        {         
            return (ulong)StateService.TotalRemoteContainerLength;
        }

        private void ChangeText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ErrorText.Text = "";
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = ResourceService.GetString("Choose download path");
            dlg.ShowDialog();
            // A cancelled dialog gives an empty SelectedPath; the previous path is kept, and only
            // an empty box is flagged.
            if (dlg.SelectedPath == "")
            {
                if (InstallPath.Text == "") 
                { 
                    ShowError(); 
                } 
                else 
                {
                
                }
            }
            else 
            {
                // The border goes back to black first, so ValidatePath can turn it red again if
                // the new folder fails.
                BoxOutline.BorderBrush = new SolidColorBrush(Colors.Black);
                InstallPath.Text = dlg.SelectedPath;
                ValidatePath();
                
            }
        }

        private void ShowError()
        {
            BoxOutline.BorderBrush = new SolidColorBrush(Colors.Red);
        }

        public string GetSelectedPath() 
        { 
            return InstallPath.Text;
        }

        public static ulong GetFreeSpaceOfPathInBytes(string path)
        {
            ulong FreeBytesAvailable = 0;
            int MountPoint = 0;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_Volume");
            foreach (ManagementObject queryObj in searcher.Get())
            {
                // Volumes with DriveType 0 or 1 are skipped.
                if (uint.Parse(queryObj["DriveType"].ToString()) > 1)
                {
                    if (queryObj["Name"] == null) continue;
                    // The longest volume name that prefixes the path wins, so a volume mounted in
                    // a folder beats the drive root. For "D:\Games\X", a volume named "D:\Games\"
                    // (9 characters) replaces the match on "D:\" (3 characters).
                    if (path.StartsWith(queryObj["Name"].ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        int Compare = queryObj["Name"].ToString().Length;
                        if (((MountPoint == 0) || (Compare > MountPoint)) && (queryObj["FreeSpace"] != null))
                        {                            
                            FreeBytesAvailable = ulong.Parse(queryObj["FreeSpace"].ToString());
                            MountPoint = queryObj["Name"].ToString().Length;
                        }
                    }
                }
            }
            if (MountPoint > 0) return FreeBytesAvailable;
            
            return 0;
        }
    }
}
