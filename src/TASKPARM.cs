/*
 * Parameters the host passes to CreatePanTask, laid out for interop with HelpName marshaled as an
 * ANSI string pointer and the other strings kept as raw pointers; Init sets Language to 1 and
 * clears everything else.
 */
using System;
using System.Runtime.InteropServices;

namespace IxroTor
{
    public struct TASKPARM
    {
        public Int32 Language;
        public Int32 Resource;
        [MarshalAs(UnmanagedType.LPStr)]
        public string HelpName;
        public IntPtr IniName;
        public IntPtr PathShell;
        public IntPtr ApplicationName;
        public IntPtr Handle;
        public void Init()
        {
            Language = 1;
            Resource = 0;
            HelpName = String.Empty;
            IniName = IntPtr.Zero;
            PathShell = IntPtr.Zero;
            ApplicationName = IntPtr.Zero;
            Handle = IntPtr.Zero;
        }
    }



}
