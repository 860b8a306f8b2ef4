/*
 * Entry points a host calls to create a task and to describe its single panel and buttons.
 * CreatePanTask extracts native helper files, checks installed .NET versions, has the user choose
 * a certificate, registers an assembly resolver and then builds a MyTask, returning its
 * identifier. Embedded binaries are Rijndael-decrypted with a key derived from their file name and
 * then Deflate-decompressed, either to disk (OtherLoadLibrary) or straight into memory
 * (MyLoadLibrary, reached through AppDomain_AssemblyResolve). The static fields are process-wide
 * state shared by every call, so later calls reuse the cached certificates, the chosen certificate
 * and the task list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Principal;
using IxroTor.Properties;
namespace IxroTor
{
    public static class ExpTask
    {
        /// <summary>
        /// Created on the first successful CreatePanTask and only appended to here;
        /// utsExpPanAction.utsDeleteAction scans it to find the task owning a deleted action.
        /// </summary>
        public static List<MyTask> ListMyTask = null;
        /// <summary>
        /// Set to the ASKI subfolder of the user's temp path once a certificate is available;
        /// ConsoleOO2PDF.exe is extracted there.
        /// </summary>
        public static string TempDirectory = string.Empty;
        public static string DllDirectory = string.Empty;
        public static string MainDllDirectory = string.Empty;
        /// <summary>
        /// Cache of the certificate store contents, filled once; it stays null when the store was
        /// empty, so the store is read again on a later call.
        /// </summary>
        public static X509Certificate2[] certs = null;
        public static X509Certificate2 cert = null;
        /// <summary>
        /// True once the certificate choice has run in this process; reset to false only when the
        /// user cancels the selection dialog, so the next call asks again.
        /// </summary>
        public static bool selectedCert = false;
        public static bool TestConnection = false;
        /// <summary>
        /// Set when a created MyTask reports Empty; from then on CreatePanTask skips all
        /// certificate and task work and always returns IntPtr.Zero.
        /// </summary>
        public static bool Empty = false;
        /// <summary>
        /// Makes CheckFramework run at most once per process, whatever its outcome.
        /// </summary>
        public static bool Checked = false;

        public static int GetInterfaceVersion()
        {
            return 0;
        }

        public static IntPtr CreatePanTask(IntPtr aMapDoc, ref TASKPARM aParm, String aPathName)
        {
            // Progress marker (1 to 9) shown in the error message, so a failure can be placed in
            // the sequence of steps below.
            Int32 i = 0;
            try
            {
                DllDirectory = Application.StartupPath;
                // The three native files are extracted next to the executable before anything
                // else; a false result (only when a file is missing and the user is not an
                // administrator) ends creation.
                if (!OtherLoadLibrary(Path.Combine(DllDirectory, "PConvert.dll"), Resources.PConvert_dll)) return IntPtr.Zero;
                if (!OtherLoadLibrary(Path.Combine(DllDirectory, "gpc.dll"), Resources.gpc_dll)) return IntPtr.Zero;
                if (!OtherLoadLibrary(Path.Combine(DllDirectory, "msvcr71.dll"), Resources.msvcr71_dll)) return IntPtr.Zero;
                i = 1;
                if (!Checked)
                {
                    Checked = true;
                    if (!CheckFramework()) return IntPtr.Zero;
                }
                i = 2;
                if (!Empty)
                {
                    if (!selectedCert)
                    {
                        // The certificate store is read only while the cache is null, and
                        // selectedCert is set before the outcome is known, so an empty store leads
                        // to the "not found" message now and to the "not chosen" message below on
                        // later calls.
                        if (certs == null) certs = ExistsAndValidationCert();
                        selectedCert = true;
                        if (certs != null)
                        {
                            cert = null;
                            // The stored ENGINE value is matched against each certificate's
                            // Subject string, not a thumbprint; the first equal Subject wins.
                            Object thumbprint = GetSetting("ENGINE");
                            if (thumbprint != null)
                            {
                                String sCert = thumbprint.ToString();
                                if (!String.IsNullOrEmpty(sCert))
                                {
                                    foreach (X509Certificate2 d in certs)
                                    {
                                        if (d.Subject.Equals(sCert))
                                        {
                                            cert = d;
                                            break;
                                        }
                                    }
                                }
                                // A stored value that matches no current certificate is deleted,
                                // so the dialog is shown now and the stale choice is not looked up
                                // again.
                                if (cert == null) SetSetting("ENGINE", null);
                            }
                            if (cert == null)
                            {
                                using (FrmSelectCertEngine frmSelectCertEngine = new FrmSelectCertEngine(certs))
                                {
                                    if (frmSelectCertEngine.ShowDialog() == DialogResult.OK)
                                    {
                                        cert = frmSelectCertEngine.Cert;
                                    }
                                    else
                                    {
                                        // Cancelling clears selectedCert so the next CreatePanTask
                                        // shows the dialog again instead of failing on a null
                                        // cert.
                                        selectedCert = false;
                                        return IntPtr.Zero;
                                    }
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("ЭЦП Кадастрового инженера не найдено, работа завершена");
                            return IntPtr.Zero;
                        }
                    }
                    // Reached on every call after the first choice; cert can only be null here
                    // when the store was empty or no certificate was set.
                    if (cert == null)
                    {
                        MessageBox.Show("ЭЦП Кадастрового инженера не выбрана, работа завершена");
                        return IntPtr.Zero;
                    }
                    i = 3;
                    // Removing the handler before adding it keeps exactly one subscription,
                    // however many times CreatePanTask reaches this point.
                    System.AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(AppDomain_AssemblyResolve);
                    System.AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AppDomain_AssemblyResolve);
                    i = 4;
                    // GetTempPath ends with a directory separator, so appending "ASKI" gives a
                    // subfolder of the temp directory.
                    TempDirectory = Path.Combine(new String[] { Path.GetTempPath() + "ASKI" });
                    if (!Directory.Exists(TempDirectory)) Directory.CreateDirectory(TempDirectory);
                    // The return value is ignored: this file is not one of the three names that
                    // need administrator rights, so the call only extracts it when absent.
                    OtherLoadLibrary(Path.Combine(TempDirectory, "ConsoleOO2PDF.exe"), Resources.ConsoleOO2PDF_exe);
                    i = 5;
                    // Directory of the assembly that holds this code, which can differ from
                    // Application.StartupPath used for the native files.
                    MainDllDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    i = 6;
                    MyTask curTask = new MyTask(aMapDoc, aParm, aPathName);
                    i = 7;
                    // Only a non-empty task is kept and exposed to the host through its
                    // identifier; an empty one is disposed and blocks all later creation through
                    // the Empty flag.
                    if (curTask != null && !curTask.Empty)
                    {
                        if (ListMyTask == null)
                        {
                            ListMyTask = new List<MyTask>();
                        }
                        ListMyTask.Add(curTask);
                        i = 8;
                        return curTask.GetTaskIdent();
                    }
                    else
                    {
                        Empty = true;
                        i = 9;
                        if (curTask != null) curTask.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception in the steps above is reported with the last step number reached,
                // the message and the failing method, and the host then gets IntPtr.Zero.
                MessageBox.Show(String.Format("CreatePanTask{0}: {1} - {2}", i, e.Message, e.TargetSite));
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Функция возвращает наименование задачи.
        /// </summary>
        public static String userGetTaskName(Int32 alanguage)
        {
            return "модуль АС-КИ";
        }

        /// <summary>
        /// Функция возвращает имя задачи. Сделана для унификации собирания строк (Unicode).
        /// </summary>
        public static StringBuilder userGetTaskNameUn(Int32 alanguage)
        {
            return new StringBuilder(userGetTaskName(alanguage));
        }

        /// <summary>
        /// Функция возвращает число страниц, описываемых данной задачей. 
        /// Для одностраничных вариантов задачи она должна всегда возвращать 1.
        /// </summary>
        /// <returns></returns>
        public static Int32 userGetPanelCount()
        {
            // A single panel, so apanel is ignored in every panel function below.
            return 1;
        }

        /// <summary>
        /// Данная функция возвращает имя задачи.
        /// </summary>
        /// <param name="apanel"></param>
        /// <param name="alanguage"></param>
        /// <returns></returns>
        public static String userGetPanelName(Int32 apanel, Int32 alanguage)
        {
            return userGetTaskName(alanguage);
        }

        /// <summary>
        /// Функция возвращает имя задачи.
        /// </summary>
        public static StringBuilder userGetPanelNameUn(Int32 apanel, Int32 alanguage)
        {
            return userGetTaskNameUn(alanguage);
        }

        /// <summary>
        /// функция возвращает количество кнопок, принадлежащих данной странице.
        /// </summary>
        /// <param name="apanel"></param>
        /// <returns></returns>
        public static Int32 userGetPanelButtonCount(Int32 apanel)
        {
            // The button count is the length of MyTask's identifier table; the host's button
            // numbers are 1-based against it.
            return MyTask.MainButtonArray.Length;
        }

        /// <summary>
        /// Функция возвращает идентификатор строки,
        /// которая назовет данную кнопку.
        /// </summary>
        /// <param name="anumber"></param>
        /// <param name="apanel"></param>
        /// <returns></returns>
        public static Int32 userGetPanelButtonResID(Int32 anumber, Int32 apanel)
        {
            // Button numbers start at 1: anumber 1 reads element 0, and anumber 0 or one past the
            // count throws IndexOutOfRangeException.
            return MyTask.MainButtonArray[anumber - 1];
        }

        /// <summary>
        /// Функция возвращает имя кнопки панели. 
        /// Если имя представляет из себя путь к файлу с растровой картинкой, 
        /// то имя трактуется как растровое изображение предоставляемой функции.
        /// </summary>
        public static String userGetPanelButtonName(Int32 anumber, Int32 apanel, Int32 alanguage)
        {
            // Uses the same 1-based number against the names table, so the names and identifier
            // tables are read at matching positions.
            return MyTask.MainButtonArrayName[anumber - 1];
        }

        /// <summary>
        /// Отличается только типом возвращаемого значения.
        /// </summary>
        public static StringBuilder userGetPanelButtonNameUn(Int32 anumber, Int32 apanel, Int32 alanguage)
        {
            return new StringBuilder(MyTask.MainButtonArrayName[anumber - 1]);
        }

        //Функция для получения настроек приложения (SOFTWARE/AS-KI)
        private static Object GetSetting(String SettingName)
        {
            // The key is opened read-only under HKEY_LOCAL_MACHINE; null is returned when either
            // the key or the named value is absent.
            Microsoft.Win32.RegistryKey rkSites = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\AS-KI");
            if (rkSites != null)
            {
                Object o = rkSites.GetValue(SettingName, null);
                rkSites.Close();
                return o;
            }
            return null;
        }

        //Функция для записи данных в реестр
        public static void SetSetting(String SettingName, Object Setting)
        {
            // CreateSubKey opens the key for writing and creates it if missing.
            Microsoft.Win32.RegistryKey rkSites = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\AS-KI");
            // A null Setting deletes the value instead of writing it, with throwOnMissingValue
            // false so a missing value is not an error; types other than string, Int32 and byte[]
            // are written with the Unknown kind.
            if (Setting != null)
            {
                Microsoft.Win32.RegistryValueKind kind = Microsoft.Win32.RegistryValueKind.Unknown;
                if (Setting.GetType() == typeof(String)) kind = Microsoft.Win32.RegistryValueKind.String;
                if (Setting.GetType() == typeof(Int32)) kind = Microsoft.Win32.RegistryValueKind.DWord;
                if (Setting.GetType() == typeof(byte[])) kind = Microsoft.Win32.RegistryValueKind.Binary;
                rkSites.SetValue(SettingName, Setting, kind);
            }
            else
                rkSites.DeleteValue(SettingName, false);
            rkSites.Close();
        }

        //эта функция выполняется, когда .NET не находит требуемую библиотеку
        //таким спобом мы экономим место в exe-файле, т.к. dll-библиотеки будут загружаться по мере необходимости
        private static Assembly AppDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Nothing is resolved until a certificate has been chosen; returning null lets the
            // runtime report the load failure as usual.
            if (cert != null && !String.IsNullOrEmpty(args.Name))
            {
                string s1 = args.Name.Split(new char[] { ',' })[0].Trim();
                // The second comma part is usually "Version=x.x.x.x"; versions are matched by
                // substring, and a simple name gives an empty one.
                string s2 = (args.Name + ",").Split(new char[] { ',' })[1].Trim();
                if (s1.Equals("MainDll") && s2.Contains(Assembly.GetExecutingAssembly().GetName().Version.ToString())) return MyLoadLibrary(s1, Resources.MainDll_dll);
                if (s1.Equals("CryptDll") && s2.Contains("2.0.0.2")) return MyLoadLibrary(s1, Resources.CryptDll_dll);
                if (s1.Equals("HeshKey") && s2.Contains("2.0.0.3")) return MyLoadLibrary(s1, Resources.HeshKey_dll);
                if (s1.Equals("AODL") && s2.Contains("2.0.0.6")) return MyLoadLibrary(s1, Resources.AODL_dll);
                // These libraries are loaded for any requested version.
                if (s1.Equals("DotNetZip")) return MyLoadLibrary(s1, Resources.DotNetZip_dll, false);
                if (s1.Equals("ICSharpCode.SharpZipLib")) return MyLoadLibrary(s1, Resources.ICSharpCode_SharpZipLib_dll, false);
                if (s1.Equals("Devart.Data")) return MyLoadLibrary(s1, Resources.Devart_Data_dll, false);
                if (s1.Equals("Devart.Data.MySql")) return MyLoadLibrary(s1, Resources.Devart_Data_MySql_dll, false);
                if (s1.Equals("Proj4Net") && s2.Contains("1.0.0.0")) return MyLoadLibrary(s1, Resources.Proj4Net_dll, false);
                if (s1.Equals("GeoAPI") && s2.Contains("1.7.3.0")) return MyLoadLibrary(s1, Resources.GeoAPI_dll, false);
                if (s1.Equals("Newtonsoft.Json") && s2.Contains("7.0.0.0")) return MyLoadLibrary(s1, Resources.Newtonsoft_Json_dll, false);
            }
            return null;
        }

        /// <summary>
        /// Writes the decrypted, decompressed resource to fileName only when the file is absent and
        /// bytes are given; otherwise it does nothing and returns true.
        /// </summary>
        private static bool OtherLoadLibrary(String fileName, byte[] BytesDll)
        {
            if (!File.Exists(fileName) && BytesDll != null)
            {
                // The three native files go into the application's startup directory, so their
                // extraction requires the Administrator role; other files are written without this
                // check.
                if (fileName.Contains("PConvert.dll") || fileName.Contains("gpc.dll") || fileName.Contains("msvcr71.dll"))
                {
                    WindowsPrincipal pricipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                    if (!pricipal.IsInRole(WindowsBuiltInRole.Administrator))
                    {
                        MessageBox.Show("Запустите программу от имени администратора");
                        return false;
                    }
                }
                using (RijndaelManaged aesManaged = new RijndaelManaged())
                {
                    aesManaged.BlockSize = 128;
                    aesManaged.Mode = CipherMode.ECB;
                    // The key and IV are both the 16-byte value mkey derives from the file name
                    // without extension, e.g. "gpc" for gpc.dll, so each resource must have been
                    // encrypted under that same name.
                    aesManaged.IV = aesManaged.Key = mkey(Path.GetFileNameWithoutExtension(fileName));
                    using (FileStream fs = new FileStream(fileName, FileMode.Create))
                    {
                        using (MemoryStream ms = new MemoryStream(BytesDll))
                        {
                            using (CryptoStream cs = new CryptoStream(ms, aesManaged.CreateDecryptor(), CryptoStreamMode.Read))
                            {
                                using (System.IO.Compression.DeflateStream gs = new System.IO.Compression.DeflateStream(cs, System.IO.Compression.CompressionMode.Decompress))
                                {
                                    using (BinaryReader sr = new BinaryReader(gs))
                                    {
                                        // The decompressed length is not known in advance, so
                                        // bytes are read one by one until ReadByte throws; any
                                        // exception from the reader, end of stream included, ends
                                        // the loop.
                                        List<byte> b = new List<byte>();
                                        while (true)
                                        {
                                            try
                                            {
                                                b.Add(sr.ReadByte());
                                            }
                                            catch
                                            {
                                                break;
                                            }
                                        }
                                        // FileMode.Create means a partially written file would be
                                        // left on disk if decryption or decompression throws
                                        // before this point.
                                        fs.Write(b.ToArray(), 0, b.Count);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the bytes as they are, without decryption, and only when the file does not
        /// already exist.
        /// </summary>
        public static void OtherSaveFile(String fileName, byte[] BytesDll)
        {
            if (!File.Exists(fileName) && BytesDll != null)
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    fs.Write(BytesDll, 0, BytesDll.Length);
                }
            }
        }

        //этот метод загружает dll
        private static Assembly MyLoadLibrary(string fileName, byte[] BytesDll, bool test = true)
        {
            // fileName is the simple assembly name, so the key here comes from names such as
            // "CryptDll"; a null resource gives null and the runtime's usual load failure.
            if (BytesDll != null)
            {
                using (RijndaelManaged aesManaged = new RijndaelManaged())
                {
                    aesManaged.BlockSize = 128;
                    aesManaged.Mode = CipherMode.ECB;
                    aesManaged.IV = aesManaged.Key = mkey(fileName);
                    using (MemoryStream ms = new MemoryStream(BytesDll))
                    {
                        using (CryptoStream cs = new CryptoStream(ms, aesManaged.CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            using (System.IO.Compression.DeflateStream gs = new System.IO.Compression.DeflateStream(cs, System.IO.Compression.CompressionMode.Decompress))
                            {
                                using (BinaryReader sr = new BinaryReader(gs))
                                {
                                    List<byte> b = new List<byte>();
                                    while (true)
                                    {
                                        try
                                        {
                                            b.Add(sr.ReadByte());
                                        }
                                        catch
                                        {
                                            break;
                                        }
                                    }
                                    // The assembly is loaded from the in-memory image, so nothing
                                    // is written to disk for managed libraries.
                                    return System.Reflection.Assembly.Load(b.ToArray());
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        
        //это ключ для шифрования-дешифрования, он может быть любой длины, но надо, чтобы он отличался в скомпилированном приложении
        private static byte[] mkey(string skey)
        {
            // Folds the UTF-8 bytes of skey into 16 bytes by XOR at position i mod 16; a name of
            // up to 16 bytes is copied and zero-padded, and byte 17 is XORed onto byte 1.
            byte[] key = System.Text.Encoding.UTF8.GetBytes(skey);
            byte[] iv = new byte[16];
            for (int i = 0; i < key.Length; i++)
            {
                iv[i % 16] = (byte)(iv[i % 16] ^ (key[i]));
            }
            return iv;
        }

        private static X509Certificate2[] ExistsAndValidationCert()
        {
            // The single-argument constructor opens the current user's Personal store.
            X509Store my = new X509Store(StoreName.My);
            try
            {
                my.Open(OpenFlags.ReadOnly);
                List<X509Certificate2> certs = new List<X509Certificate2>();
                X509Certificate2Enumerator enmerator = my.Certificates.GetEnumerator();
                while (enmerator.MoveNext())
                {
                    X509Certificate2 curCert = enmerator.Current;
                    certs.Add(curCert);
                }
                // Every certificate in the store is returned without any filtering; an empty store
                // gives null, which CreatePanTask treats as "not found".
                return certs.Count > 0 ? certs.ToArray() : null;
            }
            finally
            {
                my.Close();
            }
        }

        private static bool CheckFramework()
        {
            // First requires the v3.5 setup key with Install equal to 1; if the key is absent or
            // the value differs, a download page is opened in the browser and false is returned.
            const string full35 = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5";
            Microsoft.Win32.RegistryKey ndp35 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(full35);
            if (ndp35 != null)
            {
                if ((int)ndp35.GetValue("Install") != 1)
                {
                    System.Diagnostics.Process.Start("https://www.microsoft.com/ru-ru/download/details.aspx?id=21");
                    return false;
                }
            }
            else
            {
                System.Diagnostics.Process.Start("https://www.microsoft.com/ru-ru/download/details.aspx?id=21");
                return false;
            }
            // The v4 key is looked up under four paths in order (v4.0 Client, v4.0 Full, v4
            // Client, v4 Full) and the first one that exists is used.
            const string client4 = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4.0\Client";
            Microsoft.Win32.RegistryKey full4 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(client4);
            if (full4 == null)
            {
                const string full4c = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4.0\Full";
                full4 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(full4c);
                if (full4 == null)
                {
                    const string client4c = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client";
                    full4 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(client4c);
                    if (full4 == null)
                    {
                        const string full4cl = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
                        full4 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(full4cl);
                    }
                }
            }
            // The found v4 key must also have Install equal to 1; otherwise the v4 download page
            // is opened and false is returned.
            if (full4 != null)
            {
                if ((int)full4.GetValue("Install") != 1)
                {
                    System.Diagnostics.Process.Start("http://www.microsoft.com/ru-ru/download/details.aspx?id=17718");
                    return false;
                }
            }
            else
            {
                System.Diagnostics.Process.Start("http://www.microsoft.com/ru-ru/download/details.aspx?id=17718");
                return false;
            }
            return true;
        }
    }
}
