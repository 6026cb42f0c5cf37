/*
 * Creates .lnk or .url shortcuts and deletes shortcut folders by writing a short VBScript to a
 * temporary file, running it and waiting for it to exit. Every value placed in a script is wrapped
 * in double quotes, with any inner quotes doubled. Failures while running the script are only
 * written to debug output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace BrivoTra.Services {
    public static class ShortcutService {
        #region PublicFuncs
        /// <summary>
        /// The shortcut's working directory is the target's folder and its icon is the target's
        /// first icon. The extension check is case-insensitive because the extension is upper-cased
        /// first.
        /// </summary>
        public static void CreateShortCut(string nPath, string nTarget, string arguments) {
            string extension = Path.GetExtension(nPath).ToUpper();

            if (extension != ".LNK" && extension != ".URL") {
                throw new ArgumentException("The path of the shortcut must have the extension .lnk or .url.");
            }

            string Script = string.Format(@"Dim WSHShell
                Set WSHShell = WScript.CreateObject({0}WScript.Shell{0})
                Dim Shortcut
                Set Shortcut = WSHShell.CreateShortcut({0}{1}{0})
                Shortcut.TargetPath = {0}{2}{0}
                Shortcut.WorkingDirectory = {0}{3}{0}
                Shortcut.Arguments = {0}{4}{0}
                Shortcut.IconLocation = {0}{2},0{0}
                Shortcut.Save", "\"", EscapeVBString(nPath), EscapeVBString(nTarget), EscapeVBString(Path.GetDirectoryName(nTarget)), EscapeVBString(arguments));
            ExecuteVBScript(Script);
        }
        /// <summary>
        /// Only logs when the folder is missing; otherwise the script deletes it with
        /// FileSystemObject.DeleteFolder.
        /// </summary>
        public static void DeleteShortCutFolder(string shortcutFolder) {
            if (Directory.Exists(shortcutFolder))
            {
                string Script = string.Format(@"Dim WSHShell
                Sub DeleteAFolder(folder)
                    Dim fso
                    Set fso = CreateObject({0}Scripting.FileSystemObject{0})
                    fso.DeleteFolder(folder)
                End Sub
                DeleteAFolder({0}{1}{0})", "\"", EscapeVBString(shortcutFolder));
                ExecuteVBScript(Script);
            } else {
                Debug.WriteLine("# Shortcut folder does not exist");
            }
        }
        #endregion
        #region Helper Functions
        /// <summary>
        /// Doubles each double quote, so My "App" becomes My ""App"" inside a VBScript string
        /// literal; null passes through unchanged.
        /// </summary>
        private static string EscapeVBString(string value)
        {
            return value == null ? value : value.Replace("\"", "\"\"");
        }

        /// <summary>
        /// Gives the temp file a .vbs extension, writes the script, starts the file by name, waits
        /// for it to exit, and then deletes it.
        /// </summary>
        private static void ExecuteVBScript(string Script)
        {
            try {
                string tempFile = Path.GetTempFileName();
                // tempFile += ".vbs" is evaluated as the second argument, so the file is moved to
                // the new name and the variable keeps that name.
                File.Move(tempFile, tempFile += ".vbs");
                // Encoding.Unicode writes UTF-16 with a byte order mark.
                File.WriteAllText(tempFile, Script, Encoding.Unicode);

                Process process = new Process();

                process.StartInfo.FileName = tempFile;

                process.Start();
                process.WaitForExit();
                File.Delete(tempFile);
            }
            catch (Exception exception)
            {
                Debug.WriteLine("# Exception in VBScript: " + exception.Message);
            }
        }
        #endregion
    }
}
