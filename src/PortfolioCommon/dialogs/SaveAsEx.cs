/*
 * Wraps a SaveFileDialog so that the chosen name gets a default extension and the overwrite
 * question is asked about that final name. construct configures the dialog and hooks FileOk.
 * FileName applies the extension rule each time it is read, and the FileOk handler reads it to
 * check for an existing file. With the parameterless constructor, no extension is ever appended.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;

namespace PortfolioCommon.dialogs
{
    public class SaveAsEx
    {
        /// <summary>
        /// Appends the extension only while the first filter is selected, since SaveFileDialog
        /// filter indexes start at 1.
        /// </summary>
        public SaveAsEx(string auto_append_extension)
        {
            construct();
            m_def_filter_index = 1;
            m_def_extension = auto_append_extension;
        }
        public SaveAsEx(int _filter_index_for_check, string auto_append_extension)
        {
            construct();
            m_def_filter_index = _filter_index_for_check;
            m_def_extension = auto_append_extension;
        }

        public SaveAsEx()
        {
            construct();
            m_def_filter_index = -1;
            m_def_extension = null;
        }

        public DialogResult ShowDialog()
        {
            return m_save_file_dialog.ShowDialog();
        }

        public String Filter
        {
            get
            {
                return m_save_file_dialog.Filter;
            }
            set
            {
                m_save_file_dialog.Filter = value;
            }
        }

        public String FileName
        {
            get
            {
                return AutoAddExtension(m_save_file_dialog.FileName);
            }
            set
            {
                m_save_file_dialog.FileName = value;
            }
        }

        public int FilterIndex
        {
            get
            {
                return m_save_file_dialog.FilterIndex;
            }
            set
            {
                m_save_file_dialog.FilterIndex = value;
            }
        }

        public String AutoAppendExtension
        {
            get
            {
                return m_def_extension;
            }
            set
            {
                m_def_extension = value;
            }
        }

        /// <summary>
        /// Appends the extension when one is set, the selected filter is the configured one and the
        /// name does not already end with it in any letter case, e.g. "report" becomes "report" plus
        /// the extension.
        /// </summary>
        private String AutoAddExtension(String FileName)
        {
            // Path.GetExtension returns the extension with its dot, so an extension configured
            // without a leading dot never matches and is always appended. E.g. with .csv,
            // report.txt becomes report.txt.csv.
            if (m_def_extension != null
                && m_def_filter_index == m_save_file_dialog.FilterIndex
                && !String.Equals(Path.GetExtension(FileName), m_def_extension, StringComparison.OrdinalIgnoreCase) )
            {   return FileName + m_def_extension;
            }
            else
            {   return FileName;
            }
        }

        private void construct()
        {
            m_save_file_dialog = new System.Windows.Forms.SaveFileDialog();
            // With the built-in overwrite prompt off, OnFileDlgOK is the only place that asks, and
            // it checks the name after AutoAddExtension.
            m_save_file_dialog.AddExtension = true;
            m_save_file_dialog.SupportMultiDottedExtensions = true;
            m_save_file_dialog.OverwritePrompt = false;
            m_save_file_dialog.FileOk += OnFileDlgOK;
        }

        /// <summary>
        /// Runs when the user confirms a name. Answering No sets Cancel, which keeps the dialog
        /// open for another name; Yes, or a name with no existing file, lets the dialog close.
        /// </summary>
        private void OnFileDlgOK(object sender, CancelEventArgs e)
        {
            String _np_filename = FileName;
            if (File.Exists(_np_filename))
            {
                String _str_question = "File " + _np_filename + " already exists.\nDo replace it?";
                if(DialogResult.No == ProductPathInfo.ProductPathInfo.MessageBox(_str_question, MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
                {   e.Cancel = true;
                }
            }
        }

        private SaveFileDialog m_save_file_dialog;
        private String m_def_extension;

        private readonly int m_def_filter_index = -1;           // index of filter for which extension would be 
                                                                // append to filename    
    }
}
