// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog: picks a file or a folder,
// handing on to the WinForms OpenFileDialog or FolderBrowserDialog.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2
    }

    public class CommonOpenFileDialog
    {
        public string InitialDirectory { get; set; }

        public bool IsFolderPicker { get; set; }

        /// <summary>
        /// The picked file or folder, after ShowDialog returned Ok.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog { InitialDirectory = InitialDirectory ?? string.Empty })
                {
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        FileName = dialog.SelectedPath;
                        return CommonFileDialogResult.Ok;
                    }
                }
            }
            else
            {
                using (var dialog = new OpenFileDialog { InitialDirectory = InitialDirectory ?? string.Empty })
                {
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        FileName = dialog.FileName;
                        return CommonFileDialogResult.Ok;
                    }
                }
            }
            return CommonFileDialogResult.Cancel;
        }
    }
}
