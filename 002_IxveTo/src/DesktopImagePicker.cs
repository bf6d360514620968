/*
 * Shows the Windows open-file dialog by running a hidden PowerShell process, then reads the chosen
 * path from that process's standard output. TryPickImage blocks the calling thread until the
 * dialog closes. It returns true only when it has a path. It sets error only when PowerShell fails
 * or cannot start, so a cancel gives false with a null error.
 */
using System;
using System.Diagnostics;
using System.Text;

public static class DesktopImagePicker
{
    private const string DialogScript =
        "Add-Type -AssemblyName System.Windows.Forms; " +
        "$dialog = New-Object System.Windows.Forms.OpenFileDialog; " +
        "$dialog.Filter = 'Image files|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff|All files|*.*'; " +
        "if ($dialog.ShowDialog() -eq [System.Windows.Forms.DialogResult]::OK) { [Console]::Out.Write($dialog.FileName) }";

    // Opens the Windows file dialog through PowerShell and returns the chosen file
    public static bool TryPickImage(out string path, out string error)
    {
        path = null;
        error = null;

        try
        {
            Process process = new Process();
            process.StartInfo.FileName = "powershell.exe";
            // -EncodedCommand takes Base64 of UTF-16LE text, which is what Encoding.Unicode
            // produces, so the script's quotes, pipes and semicolons need no escaping.
            process.StartInfo.Arguments = "-NoProfile -NonInteractive -EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(DialogScript));
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.Start();

            // Standard output is read to the end before waiting for exit, and Trim drops any
            // trailing newline around the path.
            string output = process.StandardOutput.ReadToEnd().Trim();
            string errorOutput = process.StandardError.ReadToEnd();
            process.WaitForExit();

            if (process.ExitCode == 0 && !string.IsNullOrEmpty(output))
            {
                path = output;
                return true;
            }

            // A cancelled dialog writes nothing and exits with 0, so it skips this branch and
            // error stays null.
            if (process.ExitCode != 0 && !string.IsNullOrWhiteSpace(errorOutput))
            {
                error = "Windows file dialog failed: " + errorOutput.Trim();
            }
        }
        catch (Exception ex)
        {
            error = "Unable to open Windows file dialog: " + ex.Message;
        }

        return false;
    }
}
