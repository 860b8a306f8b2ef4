/*
 * Reports to the host whether a command is enabled, its check state and its caption; the caption
 * is marshaled as an inline buffer of 128 characters.
 */
using System.Runtime.InteropServices;

namespace IxroTor
{
    public struct TCommandEnabler
    {
        private int id;
        private bool enable;
        private int check;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        private string text;

        /// <summary>
        /// A new enabler starts disabled with Check at -1 and an empty caption.
        /// </summary>
        public TCommandEnabler(int Id)
        {
            enable = false;
            check = -1;
            id = Id;
            text = "";
        }

        public bool Enable
        {
            get { return enable; }
            set { enable = value; }
        }

        public int Check
        {
            get { return check; }
            set { check = value; }
        }

        public int Ident
        {
            get { return id; }
        }

        /// <summary>
        /// Both branches store the argument as given, so "" and any other string are kept
        /// unchanged, and the stored value is returned.
        /// </summary>
        public string SetText(string newtext)
        {
            if (newtext != "")
            {
                text = newtext;
            }
            else
            {
                text = "";
            }
            return text;
        }

        public string Text
        {
            get { return text; }
        }
    }

}
