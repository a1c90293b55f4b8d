/*
 * Holds one power command as editable text, together with the channel it is sent over. The text is
 * either space-separated two-digit hex bytes or plain text. UseHex and UseAscii are kept opposite:
 * each setter stores its own field first and then sets the other, so the other setter's equality
 * guard ends the exchange. The side being turned on converts Command through the shared code page.
 * The settings window's key handlers read CommandLength and MaxLength to cap input; those two and
 * Format raise no change notifications of their own.
 */
using System;
using System.Linq;
using System.Text;

namespace VideoWallApp
{
    public class AutoPowerCmdViewModel : BaseViewModel
    {
        private POWER_CTRL_TYPE m_eSelCtrlType = POWER_CTRL_TYPE.RS232;
        private string m_strCommand = string.Empty;
        private bool m_bUseHex = true;
        private bool m_bUseAscii = false;

        public POWER_CTRL_TYPE SelCtrlType
        {
            get { return m_eSelCtrlType; }
            set
            {
                if (m_eSelCtrlType == value) return;
                m_eSelCtrlType = value;
                OnPropertyChanged("SelCtrlType");
            }
        }

        public string Command
        {
            get { return m_strCommand; }
            set
            {
                if (m_strCommand == value) return;
                m_strCommand = value;
                OnPropertyChanged("Command");
            }
        }

        /// <summary>
        /// Counts bytes in hex mode as the tokens between spaces, so "41 42 4" gives 3, and counts
        /// characters in text mode.
        /// </summary>
        public int CommandLength
        {
            get
            {
                if (string.IsNullOrEmpty(Command)) return 0;
                if (UseHex)
                {
                    return Utility.Common.SplitString(m_strCommand, new char[] { ' ' }).Length;
                }
                else
                {
                    return Command.Length;
                }
            }
        }

        /// <summary>
        /// Byte limit for each channel; any type not listed here falls back to the LAN limit of
        /// 256.
        /// </summary>
        public int MaxLength
        {
            get
            {
                switch(SelCtrlType)
                {
                    case POWER_CTRL_TYPE.LAN:
                        return 256;
                    case POWER_CTRL_TYPE.RS232:
                        return 48;
                    case POWER_CTRL_TYPE.KEY:
                        return 16;
                    default:
                        return 256;
                }
            }
        }

        public bool UseHex
        {
            get { return m_bUseHex; }
            set
            {
                if (m_bUseHex == value) return;
                m_bUseHex = value;
                // The field is already set, so when the opposite setter calls back into this one,
                // it stops at the guard above.
                UseAscii = !value;
                if (value)
                {
                    // Switching to hex rewrites the text as bytes, e.g. "AB" becomes "41 42".
                    Command = AsciiToHex(m_strCommand);
                }
                OnPropertyChanged("UseHex");
            }
        }

        public bool UseAscii
        {
            get { return m_bUseAscii; }
            set
            {
                if (m_bUseAscii == value) return;
                m_bUseAscii = value;
                UseHex = !value;
                if (value)
                {
                    // Switching to text decodes the hex bytes back into characters.
                    Command = HexToAscii(m_strCommand);
                }
                OnPropertyChanged("UseAscii");
            }
        }

        public string Format
        {
            get
            {
                if (UseHex) return "hex";
                return "ascii";
            }
        }

        private string HexToAscii(string hex)
        {
            if (string.IsNullOrEmpty(hex)) return string.Empty;
            string[] arHex = Utility.Common.SplitString(hex, new char[] { ' ' });
            byte[] arAscii = new byte[arHex.Length];
            for (int k = 0; (k < arHex.Length); k++)
            {
                // Each token is parsed as base 16 and Convert throws on a token that is not hex;
                // "4" becomes byte 0x04.
                arAscii[k] = (byte)Convert.ToInt32(arHex[k], 16);
            }
            return Encoding.GetEncoding(CodePage).GetString(arAscii);
        }

        private string AsciiToHex(string ascii)
        {
            if (string.IsNullOrEmpty(ascii)) return string.Empty;
            byte[] arAscii = Encoding.GetEncoding(CodePage).GetBytes(ascii);
            string[] arHex = new string[arAscii.Length];
            for (int k = 0; (k < arAscii.Length); k++)
            {
                arHex[k] = string.Format("{0:X2}", arAscii[k]);
            }
            // The result is cut to MaxLength bytes, e.g. text that encodes to 60 bytes keeps only
            // the first 48 on RS232.
            return string.Join(" ", arHex.Take(MaxLength));
        }

        public int CodePage
        {
            // HexToAscii and AsciiToHex both encode and decode with this one code page.
            get { return ConnLib.UdpBase.ANSI_CODEPAGE; }
        }
    }
}
