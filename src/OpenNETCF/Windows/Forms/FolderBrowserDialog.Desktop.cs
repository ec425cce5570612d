/*
 * On the desktop, the OpenNETCF folder browser hands its work to a wrapper around the WinForms
 * FolderBrowserDialog. RunDialog ignores the owner handle it is given and reports true only when
 * the answer is OK.
 */
using System;
using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
    public partial class FolderBrowserDialog
    {
        private InnerFolderBrowserDialog m_dialog;

        protected override bool RunDialog(IntPtr hwndOwner)
        {
            return m_dialog.ShowDialog() == DialogResult.OK;
        }

        /// <summary>
        /// The desktop folder browser that each call is passed on to.
        /// </summary>
        private class InnerFolderBrowserDialog
        {
            /// <summary>
            /// The inner dialog is created with the wrapper and lasts its whole life; only the
            /// wrapper's Dispose releases it.
            /// </summary>
            private System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            public DialogResult ShowDialog()
            {
                return dialog.ShowDialog();
            }

            public void Reset()
            {
                dialog.Reset();
            }

            public string SelectedPath
            {
                get { return dialog.SelectedPath; }
                set { dialog.SelectedPath = value; }
            }

            public void Dispose()
            {
                dialog.Dispose();
            }
        }
    }
}
