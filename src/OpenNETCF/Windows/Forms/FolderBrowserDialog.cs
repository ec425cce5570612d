/*
 * Wraps an inner folder-browser dialog created in the constructor, forwarding showing, reset, the
 * selected path and disposal to it.
 */
using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
    public partial class FolderBrowserDialog : CommonDialog
    {
        public FolderBrowserDialog()
        {
            m_dialog = new InnerFolderBrowserDialog();
        }

        public DialogResult ShowDialog()
        {
            // Returns the inner dialog's result unchanged.
            return m_dialog.ShowDialog();
        }

        public override void Reset()
        {
            m_dialog.Reset();
        }

        public string SelectedPath
        {
            get { return m_dialog.SelectedPath; }
            set { m_dialog.SelectedPath = value; }
        }

        public void Dispose()
        {
            m_dialog.Dispose();
        }
    }
}
