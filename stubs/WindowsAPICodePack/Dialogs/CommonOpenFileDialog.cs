// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog: picks a file, handing on
// to the WinForms OpenFileDialog.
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
        /// The picked file, after ShowDialog returned Ok.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new OpenFileDialog { InitialDirectory = InitialDirectory ?? string.Empty })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    FileName = dialog.FileName;
                    return CommonFileDialogResult.Ok;
                }
            }
            return CommonFileDialogResult.Cancel;
        }
    }
}
