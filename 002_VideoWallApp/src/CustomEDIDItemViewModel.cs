/*
 * Represents one custom EDID slot: a fixed index, a display name, a chosen file, and the file's
 * bytes as two-digit uppercase hex strings. Assigning FileName loads the file at once, reading
 * .bin files as raw bytes and .hex files as text tokens, and only then raises the change
 * notification. The save and upload commands post this item so the handler can read its name,
 * index and data.
 */
using Utility;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace VideoWallApp
{
    public class CustomEDIDItemViewModel : BaseViewModel
    {
        private string m_strCustomName = string.Empty;
        private string m_strFileName = string.Empty;

        private Utility.RelayCommand m_oSaveCommand;
        private Utility.RelayCommand m_oUploadCommand;

        /// <summary>
        /// Starts as 256 null entries; a load replaces it with an array sized to the file.
        /// </summary>
        private string[]  m_arEdidData = new string[256];

        public CustomEDIDItemViewModel(int index) : base()
        {
            this.Index = index;
        }

        /// <summary>
        /// Fixed at construction; CustomEDIDViewModel numbers its items from 1.
        /// </summary>
        public int Index { get; private set; }
        public string CustomName
        {
            get { return m_strCustomName; }
            set
            {
                if (m_strCustomName == value) return;
                m_strCustomName = value;
                OnPropertyChanged("CustomName");
            }
        }

        public string FileName
        {
            get { return m_strFileName; }
            set
            {
                if (m_strFileName == value) return;
                m_strFileName = value;
                // Loading runs inside the setter, so a read error or a token that is not hex
                // throws from here, and no notification is raised.
                OpenEdidFile(value);
                OnPropertyChanged("FileName");
            }
        }

        public Utility.RelayCommand SaveCommand
        {
            get
            {
                if (null == m_oSaveCommand)
                {
                    m_oSaveCommand = new Utility.RelayCommand();
                    m_oSaveCommand.CanExecuteAction = (obj) => { return true; };
                    m_oSaveCommand.ExecuteAction = (obj) => {
                        PostEvent(UI_CMD.SAVE_EDID_NAME, this);
                    };
                }
                return m_oSaveCommand;
            }
        }

        public Utility.RelayCommand UploadCommand
        {
            get
            {
                if (null == m_oUploadCommand)
                {
                    m_oUploadCommand = new Utility.RelayCommand();
                    m_oUploadCommand.CanExecuteAction = (obj) => { return true; };
                    m_oUploadCommand.ExecuteAction = (obj) => {
                        PostEvent(UI_CMD.UPLOAD_EDID_FILE, this);
                    };
                }
                return m_oUploadCommand;
            }
        }

        public string[] EdidData
        {
            get { return m_arEdidData; }
            // Assigning directly raises no change notification.
            set { m_arEdidData = value; }
        }


        private void OpenBinFile(string path)
        {
            byte[] arBytes = File.ReadAllBytes(path);
            string[] arHex = new string[arBytes.Length];
            for (int k=0; (k<arBytes.Length); k++)
            {
                // Each byte becomes exactly two uppercase digits, e.g. 10 becomes "0A".
                arHex[k] = string.Format("{0:X2}", arBytes[k]);
            }
            m_arEdidData = arHex;
        }

        private void OpenHexFile(string path)
        {
            // Tokens may be split by spaces, commas or line breaks. A comment runs from // to the
            // end of its line and is dropped before the split.
            string[] arHex = Utility.Common.SplitString(Regex.Replace(File.ReadAllText(path), "//.*", string.Empty), new char[] { ' ', ',', '\r', '\n' });
            string[] arData = new string[arHex.Length];
            int nIndex = 0;
            for (int k = 0; (k < arHex.Length); k++)
            {
                if (arHex[k].StartsWith("//")) continue; //comment
                // Tokens are parsed as base 16 and rewritten in the same two-digit form, so "a" is
                // stored as "0A".
                arData[nIndex++] = string.Format("{0:X2}", Convert.ToInt32(arHex[k], 16));
            }
            // Trims the unused tail left by any skipped tokens.
            Array.Resize<string>(ref arData, nIndex);
            m_arEdidData = arData;
        }


        private void OpenEdidFile(string path)
        {
            // A missing or nonexistent path keeps the data that was loaded before.
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            // Clearing acts on the current array, so a file with neither extension leaves that
            // array cleared rather than replaced.
            Array.Clear(m_arEdidData, 0, m_arEdidData.Length);
            var ext = Path.GetExtension(path);
            // The extension check ignores case, as the dialog's filter does.
            if (ext.Equals(".bin", StringComparison.OrdinalIgnoreCase)) OpenBinFile(path);                     
            else if (ext.Equals(".hex", StringComparison.OrdinalIgnoreCase)) OpenHexFile(path);
        }
    }
}
