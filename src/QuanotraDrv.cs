/*
 * Sends sales and cash-register commands to a fiscal cash register through a native serial-port
 * library, and is exposed to COM callers. IncarcaSetari fills the port, speed, timeout and licenta
 * fields from settings, and AddFisierLaComenzi reads a text file into the comenzi list, one line
 * per entry. TrimiteComenzi then configures and opens the port and asks the register for its
 * identity. It compares the ten-character serial in the reply with the string GetCod derives from
 * licenta, and only on a match turns each semicolon-separated line into a fixed-width request for
 * __Execute. Every device method runs its own configure, open and close sequence on the static
 * native functions. Failures are appended to erori.log by LogError instead of being thrown, and
 * replies beginning with E are turned into text by GetErrorCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Threading;

namespace Quanotra
{
    /// <summary>
    ///  ClaseDriverFiscal QuanotraLib
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("QuanotraLib.QuanotraDrv")]
    [ComVisible(true)]
    public class QuanotraDrv
    {
        [DllImportAttribute(DLLfile)]//Declarare functie din dll
        public static extern bool __Active();
        [DllImportAttribute(DLLfile)]//Declarare functie din dll
        public static extern void __Close();

        /// <summary>
        /// Every native import in this class names this library, so it has to be a constant to be
        /// usable inside the DllImport attributes.
        /// </summary>
        private const string DLLfile = "pp7device.dll";
        [DllImportAttribute(DLLfile)]//Declarare functie din dll
        public static extern void __Config(Int32 TimeOut, Int32 RetryCount, Int32 BaudRate, string CommName);
        [DllImportAttribute(DLLfile)]//Declarare functie din dll
        public static extern Int32 __DownLoadDepartment(string filename);
        [DllImportAttribute(DLLfile)]//Declarare functie din dll
        public static extern Int32 __Execute(Int32 Id, Int32 Count, string txt, Byte[] receivetxt);
        [DllImportAttribute(DLLfile)]//Declarare functie din dll
        public static extern void __Open();

        [DllImportAttribute(DLLfile)]//Declarare functie din dll
        public static extern bool __Testcommunication();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetLastError();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int FormatMessage(int dwFlags, string lpSource,
            int dwMessageId, int dwLanguageId, StringBuilder lpBuffer,
            int nSize, string[] Arguments);

        /// <summary>
        /// Stays empty in the shown code.
        /// </summary>
        List<string> erori = new List<string>();
        /// <summary>
        /// Maps integer codes to message text and is filled once, in the constructor; reply codes
        /// received from the register are translated by GetErrorCode's switch, not by this map.
        /// </summary>
        Dictionary<int, string> diclist = new Dictionary<int, string>();

        /// <summary>
        /// These defaults stand until IncarcaSetari or the public properties replace them, and each
        /// is passed to __Config at the start of every device method.
        /// </summary>
        private string comPort = "COM1";
        private int viteza = 9600;
        private string ecrNo = "";
        private int timeout = 4000;
        /// <summary>
        /// This is the retry count passed to __Config; no settings key or property changes it.
        /// </summary>
        private int nrIncercari = 2;
        /// <summary>
        /// Computed once, when the object is created, from the host application's startup folder;
        /// the Fisier property can point it elsewhere before AddFisierLaComenzi is called.
        /// </summary>
        private string fisier = Application.StartupPath + "\\cashfile.inp";
        /// <summary>
        /// Filled from the Licenta settings key; TrimiteComenzi strips spaces and dashes from it
        /// before passing it to GetCod.
        /// </summary>
        private string licenta = "";

        private string identificator = "1";
        private string parola = "000";
        /// <summary>
        /// idCode and idSerial are overwritten from the register's identity reply on every
        /// TrimiteComenzi call.
        /// </summary>
        private string idCode = "";
        private string idSerial = "";
        /// <summary>
        /// COM activation through the ProgId needs this public parameterless constructor; besides
        /// filling diclist, it creates setari and comenzi, which IncarcaSetari and
        /// AddFisierLaComenzi use without a null check.
        /// </summary>
        public QuanotraDrv()
        {
            // Dictionary.Add throws on a duplicate key, so each code may appear only once in this
            // list.
            diclist.Add(101, "invalid end of command 0x0D");
            diclist.Add(102, "invalid model of cash register (byte 1 and 2)");
            diclist.Add(103, "invalid number of cash register (byte 3,4 и 5)");
            diclist.Add(104, "wrong counter of commands (byte 6)");
            diclist.Add(105, "wrong check sum (control sum 1 or 2)");
            diclist.Add(106, "error with sale or void");
            diclist.Add(107, "error with discount or surcharge");
            diclist.Add(108, "error with payment – payment different from cash with a larger sum than the total on the receipt");
            diclist.Add(109, "error with payment – zero sum");
            diclist.Add(110, "error with payment – invalid format of the sum (the first part>99 999 999 or the decimal part is greater than 99)");
            diclist.Add(111, "invalid command or command that cannot be implemented");
            diclist.Add(112, "the cash register is busy");
            diclist.Add(113, "the cash register is on sale (pay or all void)");
            diclist.Add(114, "the cash register is on pay (pay)");


            diclist.Add(1, "Refuse this function");
            diclist.Add(2, "Clerk not yet login or login error");
            diclist.Add(3, "Digit Input Error");
            diclist.Add(4, "Clerk No. invalid");
            diclist.Add(5, "Quantity invalid");
            diclist.Add(6, "Prohibit to correct");
            diclist.Add(7, "Prohibit discount");
            diclist.Add(8, "Prohibit +%");
            diclist.Add(9, "Prohibit -%");
            diclist.Add(10, "Prohibit void");
            diclist.Add(11, "Press Price key invalid");
            diclist.Add(12, "Press FC key invalid");
            diclist.Add(13, "Communicate with FTP fail");
            diclist.Add(14, "Prohibit to press cash key");
            diclist.Add(15, "Prohibit to press credit key");
            diclist.Add(16, "Prohibit to press check key");
            diclist.Add(17, "Please clear account");
            diclist.Add(18, "Password error");
            diclist.Add(19, "Set time error");
            diclist.Add(20, "Input barcode Error");
            diclist.Add(21, "Input date error");
            diclist.Add(22, "write FLASH error");
            diclist.Add(23, "Prohibit to print daily report");
            diclist.Add(24, "60 PLU at 1 receipt at most");
            diclist.Add(25, "No hardware reset");
            diclist.Add(26, "barcode not yet downloaded");
            diclist.Add(27, "Download PLU file change");
            diclist.Add(28, "Waste book area full");
            diclist.Add(29, "Password error");
            diclist.Add(30, "Daily report not be cleared");
            diclist.Add(31, "PLU area will be full");
            diclist.Add(32, "Input data error");
            diclist.Add(33, "This clerk No. existed");
            diclist.Add(34, "Clerk memory space full");
            diclist.Add(35, "Invalid weight");
            diclist.Add(36, "ECR is on sale");
            diclist.Add(37, "Cash in drawer overflows");
            diclist.Add(38, "Super password error");
            diclist.Add(39, "Cash in drawer is not enough");
            diclist.Add(40, "R/A Amount overflows");
            diclist.Add(41, "P/O Amount overflows");
            diclist.Add(42, "PLU is not found");
            diclist.Add(43, "Sale price invalid");
            diclist.Add(44, "Price error");
            diclist.Add(45, "PLU report overflows");
            diclist.Add(46, "Fiscal ID must be 2 characters");
            diclist.Add(47, "Fiscal ID & code have been set");
            diclist.Add(48, "Fiscal code invalid");
            diclist.Add(49, "Tax ID Format error");
            diclist.Add(50, "Tax ID has been set");
            diclist.Add(51, "Tax ID error");
            diclist.Add(52, "Writing fiscal memory failed");
            diclist.Add(53, "Tax rate invalid");
            diclist.Add(54, "Dept space is full");
            diclist.Add(55, "Tax rate space is full");
            diclist.Add(56, "Fiscal code error");
            diclist.Add(57, "Fiscal menory full");
            diclist.Add(58, "write fiscal memory error (in Z report)");
            diclist.Add(59, "ECR isn't in Fiscal mode");
            diclist.Add(60, "SALE OPERATION ALREADY STARTED");
            diclist.Add(61, "FM READ ONLY");
            diclist.Add(62, "Printer No paper");
            diclist.Add(63, "Printer 1 No paper");
            diclist.Add(64, "Printer 2 No paper");

            diclist.Add(65, "Member Card input error");
            diclist.Add(66, "Plomp Command error");
            diclist.Add(67, "Pay Credit error");
            diclist.Add(68, "HARDWARE RESET ERROR");
            diclist.Add(69, "Plu Recycle error");
            diclist.Add(70, "Recycle Index error");
            diclist.Add(71, "Recycle Unit Price error");
            diclist.Add(72, "Function error in Recycle mode");
            diclist.Add(73, "No set fis code & num");
            diclist.Add(74, "No set tax id");
            diclist.Add(75, "No set tax rate");
            diclist.Add(76, "FISCAL MEMORY WAS EXCHANGE");
            diclist.Add(77, "Header can't be setted in fiscal mode");
            diclist.Add(78, "Head message aren't setted ok");
            diclist.Add(79, "No FM or address or data bus short");
            diclist.Add(80, "Price dot isn't setted ok");
            diclist.Add(81, "Smartcard/Magnetic card/Paypass not valid");
            diclist.Add(82, "Card limit insufficient");
            diclist.Add(83, "Error in connection with the host");
            diclist.Add(84, "System malfunction");
            diclist.Add(85, "Authorization error");

            // These two objects must exist before any other method runs, because IncarcaSetari,
            // AddFisierLaComenzi and TrimiteComenzi all dereference them directly.
            setari = new SetariDict();
            comenzi = new List<string>();
        }

        /// <summary>
        /// Holds the raw lines of the command file in file order; TrimiteComenzi sends them in this
        /// same order.
        /// </summary>
        private List<string> comenzi;

        /// <summary>
        /// Returns false if the file cannot be read. Because the list is cleared first and
        /// ReadAllLines reads the whole file before anything is added, a failed read leaves the
        /// list empty rather than holding a mix of old and new lines.
        /// </summary>
        public bool AddFisierLaComenzi()
        {
            bool reusit = true;
            try
            {
                comenzi.Clear();

                string[] lines = File.ReadAllLines(fisier);

                // Every line is kept, including blank lines and lines with unknown prefixes;
                // TrimiteComenzi skips any line that matches none of its prefixes.
                foreach (string s in lines)
                {
                    comenzi.Add(s);
                }
            }
            catch (Exception)
            {
                reusit = false;
            }
            return reusit;
        }

        /// <summary>
        /// Takes the CodeBase of the executing assembly, converts that URI to a local path and
        /// returns its directory, which is the folder of this library rather than of the host
        /// process.
        /// </summary>
        public static string GetProcessFolder()
        {
            return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
        }


        /// <summary>
        /// Supplies the key-to-value lookup through its Dictionar member, which IncarcaSetari
        /// reads.
        /// </summary>
        SetariDict setari;
        /// <summary>
        /// Returns false only if loading or reading the settings throws. In that case, fields
        /// already assigned before the exception keep their new values and the rest keep their old
        /// ones.
        /// </summary>
        public bool IncarcaSetari()
        {
            bool reusit = true;
            try
            {
                setari.LoadFrom("setari.ini");

                if (setari.Dictionar.ContainsKey("Port"))
                    comPort = setari.Dictionar["Port"];

                // A missing Viteza key falls back to the default text, but a present, non-numeric
                // value makes TryParse set viteza to 0 rather than keep 9600.
                string vitezastr = "9600";
                if (setari.Dictionar.ContainsKey("Viteza"))
                    vitezastr = setari.Dictionar["Viteza"];
                int.TryParse(vitezastr, out viteza);

                // The same rule applies to the timeout: a missing key gives 4000, while a value
                // that will not parse leaves timeout at 0.
                string timeoutstr = "4000";
                if (setari.Dictionar.ContainsKey("Timeout"))
                    timeoutstr = setari.Dictionar["Timeout"];
                int.TryParse(timeoutstr, out timeout);

                if (setari.Dictionar.ContainsKey("Identificator"))
                    identificator = setari.Dictionar["Identificator"];
                if (setari.Dictionar.ContainsKey("Parola"))
                    parola = setari.Dictionar["Parola"];
                // TryGetValue assigns null to licenta when the key is absent, so a settings file
                // without Licenta clears any earlier value.
                setari.Dictionar.TryGetValue("Licenta", out licenta);
            }
            catch (Exception)
            {
                reusit = false;
            }
            return reusit;
        }

        public enum TipPlata
        {
            Cash,
            Card,
            TichetMasa
        }

        /// <summary>
        /// Appends one line in the form "date time - operatie -&gt; eroare" to erori.log. Any
        /// failure while writing, such as a locked or read-only file, is shown in a message box
        /// instead of propagating, so logging never throws to the caller.
        /// </summary>
        public static void LogError(string operatie, string eroare)
        {
            try
            {
                string inLocatie = Path.Combine(SetariDict.GetProcessFolder(), "erori.log");

                List<String> lines = new List<string>();

                lines.Add(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - " + operatie + " -> " + eroare);

                File.AppendAllLines(inLocatie, lines);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Returns true only when the port reports active and the communication test also succeeds.
        /// When the port is not active, the test call is skipped and false is returned after
        /// closing.
        /// </summary>
        public bool TestComm()
        {
            bool reusit = false;
            try
            {
                QuanotraDrv.__Config(timeout, nrIncercari, viteza, comPort);

                QuanotraDrv.__Open();

                reusit = QuanotraDrv.__Active();
                if (reusit)
                {
                    reusit = QuanotraDrv.__Testcommunication();
                }

                QuanotraDrv.__Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                reusit = false;
                return reusit;
            }

            return reusit;
        }

        /// <summary>
        /// Returns the ten characters at offsets 4 to 13 of the identity reply, or an empty string
        /// when the port is not active, the reply is an error, or an exception occurs.
        /// </summary>
        public string GetIdSerial()
        {
            string codSerie = "";
            try
            {
                QuanotraDrv.__Config(timeout, nrIncercari, viteza, comPort);

                QuanotraDrv.__Open();

                if (QuanotraDrv.__Active())
                {
                    // The reply length is not passed back, so the whole 512-byte buffer is
                    // decoded. Unused bytes become NUL characters, which keeps the string long
                    // enough for the fixed offsets read below.
                    Byte[] dateRaspuns = new byte[512];

                    // This identity request uses id 17 with no payload; a non-1 result is logged,
                    // but the buffer is still decoded.
                    int success = QuanotraDrv.__Execute(17, 0, "", dateRaspuns);

                    if (success != 1)
                        LogError("", "Info request - " + success.ToString());

                    string txtResp = System.Text.Encoding.UTF8.GetString(dateRaspuns);

                    if (txtResp.StartsWith("E"))
                    {
                        // Replace removes every E in the reply, not just the first, and the next
                        // three characters are taken as the code; for example, a reply starting
                        // "E042" gives "042", which GetErrorCode maps to "PLU is not found".
                        string strErr = txtResp.Replace("E", "").Substring(0, 3);

                        string errDesc = GetErrorCode(strErr);

                        LogError("", "Eroare : " + errDesc);
                    }
                    else
                    {
                        codSerie = txtResp.Substring(4, 10);
                    }
                }

                QuanotraDrv.__Close();
            }
            catch (Exception e)
            {
                MessageBox.Show ( e.Message);
                return "";
            }
            return codSerie;
        }

        /// <summary>
        /// Returns the result code of the last __Execute call made, or 0 when the port never became
        /// active or an exception stopped the loop. The command lines are sent only after the
        /// identity check has passed.
        /// </summary>
        public int TrimiteComenzi()
        {
            // Every command line is split on semicolons, with the prefix before the first one
            // selecting the branch below.
            char[] SplitChars = { ';' };

            int success = 0;

            // This label is prefixed to log entries and is updated only by the branches that set
            // it; the ST, F, X and Z lines are logged under the label of the last line that did
            // set it.
            string operation = "";

            __Config(timeout, nrIncercari, viteza, comPort);

            QuanotraDrv.__Open();
            // The two pauses run before the port is queried and before any request is sent.
            Thread.Sleep(200);

            var activ = QuanotraDrv.__Active();
            Thread.Sleep(100);

            if (activ)
            {
                byte[] dateRaspuns = new byte[512];

                success = QuanotraDrv.__Execute(17, 0, "", dateRaspuns);
                if (success != 1)
                    LogError(operation, "Info request - " + success.ToString());

                // The identity reply is checked only when the request itself returned 1; a non-1
                // result is logged and leaves activ unchanged.
                if (success == 1)
                {
                    string txtResp = System.Text.Encoding.UTF8.GetString(dateRaspuns);

                    if (txtResp.StartsWith("E"))
                    {
                        string strErr = txtResp.Replace("E", "").Substring(0, 3);

                        string errDesc = GetErrorCode(strErr);

                        LogError(operation, "Eroare : " + errDesc);

                        // An error reply to the identity request stops all command lines from
                        // being sent, but the port is still closed below.
                        activ = false;
                    }
                    else
                    {
                        string licentaAux = licenta.Replace(" ", "").Replace("-", "");
                        // GetCod returns one character fewer than its input, so licenta must hold
                        // eleven characters once spaces and dashes are removed for its result to
                        // match a ten-character serial.
                        string licentaDecriptata = GetCod(licentaAux);

                        // The code is taken from offsets 2 to 3, the serial from offsets 4 to 13,
                        // and a single status character from offset 37 of the identity reply.
                        idCode = txtResp.Substring(2, 2);
                        idSerial = txtResp.Substring(4, 10);

                        string QuanotraStatus = txtResp.Substring(37, 1);

                        if (!String.IsNullOrEmpty(idCode) && !String.IsNullOrEmpty(idSerial))
                        {
                            if (idSerial.Length == 10)
                            {
                                // A serial whose first character is NUL (0) or a space (32) is
                                // treated as unset and replaced with ten zeros, so blank and
                                // zero-filled serials compare the same way below.
                                int primulCaracter = idSerial[0];
                                if (primulCaracter == 0 || primulCaracter == 32)
                                    idSerial = "0000000000";
                            }

                            if (idSerial.Length == 10 && idSerial != "0000000000")
                            {
                                // Only a real serial is written to seriecasa.txt, overwriting the
                                // file each time.
                                File.WriteAllText(Application.StartupPath + @"\seriecasa.txt", idSerial);
                            }

                            // Any mismatch blocks sending. The messages below are shown only when
                            // the register has a real serial, so an unset serial fails silently
                            // unless GetCod's result is itself ten zeros.
                            if (licentaDecriptata != idSerial)
                                activ = false;

                            if (licentaDecriptata != idSerial && idSerial != "0000000000")
                            {
                                activ = false;
                                MessageBox.Show("Seria fiscala este:" + idSerial);
                                MessageBox.Show("Seria din licenta:" + licentaDecriptata);
                                LogError(operation, "Licenta invalida!");
                                MessageBox.Show("Licenta invalida!");
                            }
                        }
                    }
                }

            }

            if (activ)
            {
                try
                {
                    // Counts the sale and void requests that returned 1; the count is not part of
                    // the return value.
                    int nrCom = 0;
                    foreach (string comanda in comenzi)
                    {
                        // A sale line has the form S;name;quantity;price;department. A line with
                        // fewer than five fields throws on the index below, and the catch at the
                        // end abandons all remaining lines.
                        if (comanda.StartsWith("S;"))
                        {
                            operation = "S";

                            string[] prod = comanda.Split(SplitChars);

                            string numeProduc = prod[1];

                            // Names longer than 24 characters are cut to 24 here and padded back
                            // to exactly 24 with spaces further down.
                            if (numeProduc.Length > 24)
                                numeProduc = numeProduc.Substring(0, 24);

                            string cant = prod[2];
                            double cantitate = 0.0;

                            string pret = prod[3];
                            double valoare = 0.0;

                            string sectie = prod[4];
                            int secNumber = 1;

                            // Each check runs only if the previous one passed, and each logs its
                            // own message, so a single bad field produces at most the messages for
                            // that field.
                            bool conversie = true;

                            if (conversie)
                            {
                                conversie = Double.TryParse(cant, out cantitate);

                                if (!conversie)
                                    LogError(operation, "Quantity in incorrect format");
                            }

                            if (conversie)
                            {
                                // When the price text does not parse, TryParse sets valoare to 0,
                                // so the positive-price check below also fires and logs a second
                                // message for the same line.
                                conversie = Double.TryParse(pret, out valoare);

                                if (!conversie)
                                    LogError(operation, "Price in incorrect format");

                                // A zero or negative price rejects the line before anything is
                                // sent.
                                if (valoare <= 0.0)
                                {
                                    conversie = false;

                                    LogError(operation, "Price must be positive");
                                }
                            }

                            if (conversie)
                            {
                                conversie = int.TryParse(sectie, out secNumber);

                                if (!conversie)
                                    LogError(operation, "Department in incorrect format");
                            }

                            if (conversie)
                            {

                                // The parsed numbers are used only for validation. The request
                                // carries the quantity, price and department text as written in
                                // the file, right-aligned in fixed-width fields.
                                while (numeProduc.Length < 24)
                                    numeProduc += " ";

                                while (cant.Length < 9)
                                    cant = " " + cant;

                                while (pret.Length < 10)
                                    pret = " " + pret;

                                // For example, S;Apa;1;350;1 gives eight spaces and "1", seven
                                // spaces and "350", then "1", then "Apa" followed by 21 spaces,
                                // then thirteen zeros: 9+10+1+24+13 = 57 characters. The
                                // department is not padded, so a two-digit department shifts every
                                // later field by one.
                                string comandaQuanotra = cant + pret + sectie + numeProduc + "0000000000000";

                                byte[] dateRaspuns = new byte[255];

                                // Sale requests go out under id 17's neighbour id 8, with the
                                // payload length as Count; a non-1 result is logged and the loop
                                // moves on to the next line.
                                success = QuanotraDrv.__Execute(8, comandaQuanotra.Length, comandaQuanotra, dateRaspuns);
                                if (success != 1)
                                    LogError(operation, "Sale fail - " + success.ToString());
                                else
                                    nrCom++;

                                string txtResp = System.Text.Encoding.UTF8.GetString(dateRaspuns);

                                // A failed request can still leave an E reply in the buffer, which
                                // is translated and logged separately from the result code.
                                if (txtResp.StartsWith("E"))
                                {
                                    string strErr = txtResp.Replace("E", "").Substring(0, 3);

                                    string errDesc = GetErrorCode(strErr);

                                    LogError(operation, "Eroare : " + errDesc);
                                }
                            }
                        }
                        else if (comanda.StartsWith("V;"))
                        {
                            operation = "V";

                            string[] prod = comanda.Split(SplitChars);

                            string numeProduc = prod[1];

                            if (numeProduc.Length > 24)
                                numeProduc = numeProduc.Substring(0, 24);

                            string cant = prod[2];
                            double cantitate = 0.0;

                            string pret = prod[3];
                            double valoare = 0.0;

                            string sectie = prod[4];
                            int secNumber = 1;

                            bool conversie = true;

                            if (conversie)
                            {
                                conversie = Double.TryParse(cant, out cantitate);

                                if (!conversie)
                                    LogError(operation, "Quantity in incorrect format");
                            }

                            if (conversie)
                            {
                                conversie = Double.TryParse(pret, out valoare);

                                if (!conversie)
                                    LogError(operation, "Price in incorrect format");

                                if (valoare <= 0.0)
                                {
                                    conversie = false;

                                    LogError(operation, "Price must be positive");
                                }
                            }

                            if (conversie)
                            {
                                conversie = int.TryParse(sectie, out secNumber);

                                if (!conversie)
                                    LogError(operation, "Department in incorrect format");
                            }

                            if (conversie)
                            {

                                while (numeProduc.Length < 24)
                                    numeProduc += " ";

                                while (cant.Length < 9)
                                    cant = " " + cant;

                                while (pret.Length < 10)
                                    pret = " " + pret;

                                string comandaQuanotra = cant + pret + sectie + numeProduc + "0000000000000";

                                byte[] dateRaspuns = new byte[255];

                                success = QuanotraDrv.__Execute(9, comandaQuanotra.Length, comandaQuanotra, dateRaspuns);
                                if (success != 1)
                                    LogError(operation, "Sale fail - " + success.ToString());
                                else
                                    nrCom++;

                                string txtResp = System.Text.Encoding.UTF8.GetString(dateRaspuns);

                                if (txtResp.StartsWith("E"))
                                {
                                    string strErr = txtResp.Replace("E", "").Substring(0, 3);

                                    string errDesc = GetErrorCode(strErr);

                                    LogError(operation, "Eroare : " + errDesc);
                                }
                            }
                        }
                        else if (comanda.StartsWith("D;"))
                        {
                            operation = "D";

                            string[] discData = comanda.Split(SplitChars);
                            string discount = "";
                            double discAmmount = 0.0;

                            string discType = "0";
                            int discNo = 0;

                            // With the three-field form, the type text stays "0".
                            if (discData.Length == 3)
                            {
                                discount = discData[1];
                            }

                            if (discData.Length == 4)
                            {
                                discType = discData[1];
                                discount = discData[2];
                            }

                            bool conversie = true;

                            if (conversie)
                            {
                                conversie = Double.TryParse(discount, out discAmmount);

                                if (!conversie)
                                    LogError(operation, "Discount ammount in incorrect format");
                            }
                            else
                                LogError(operation, "Discount fail");

                            if (conversie)
                            {
                                // The type must parse as an integer, but the text itself is what
                                // gets sent.
                                conversie = int.TryParse(discType, out discNo);

                                if (!conversie)
                                    LogError(operation, "Discount type in incorrect format");
                            }

                            // The amount is left-padded with zeros to at least four characters;
                            // for example, 50 becomes "0050", and the payload begins "0" + "0050"
                            // followed by the fixed word and its trailing spaces.
                            while (discount.Length < 4)
                                discount = "0" + discount;

                            if (conversie)
                            {
                                byte[] dateRaspuns = new byte[255];
                                string discQuanotra = discType + discount + "discount                        ";

                                success = QuanotraDrv.__Execute(10, discQuanotra.Length, discQuanotra, dateRaspuns);
                                if (success != 1)
                                    LogError(operation, "Discount fail - " + success.ToString());

                                string txtResp = System.Text.Encoding.UTF8.GetString(dateRaspuns);

                                if (txtResp.StartsWith("E"))
                                {
                                    string strErr = txtResp.Replace("E", "").Substring(0, 3);

                                    string errDesc = GetErrorCode(strErr);

                                    LogError(operation, "Eroare : " + errDesc);
                                }

                            }
                        }
                        else if (comanda.StartsWith("DV;"))
                        {
                            operation = "DV";

                            string[] discData = comanda.Split(SplitChars);
                            string amount = discData[1];

                            double discAmmount = 0.0;

                            bool conversie = true;

                            if (conversie)
                            {
                                conversie = Double.TryParse(amount, out discAmmount);

                                if (!conversie)
                                    LogError(operation, "Cash entry ammount in incorrect format");
                                else
                                    discAmmount /= 100;
                            }

                            if (conversie)
                            {
                                // The amount is right-aligned in ten characters and then prefixed
                                // with "0", giving an eleven-character payload; for example, 1500
                                // becomes "0" + six spaces + "1500".
                                while (amount.Length < 10)
                                    amount = " " + amount;

                                byte[] dateRaspuns = new byte[255];
                                amount = "0" + amount;

                                success = QuanotraDrv.__Execute(79, amount.Length, amount, dateRaspuns);
                                if (success != 1)
                                    LogError(operation, "DV fail - " + success.ToString());

                                string txtResp = System.Text.Encoding.UTF8.GetString(dateRaspuns);

                                if (txtResp.StartsWith("E"))
                                {
                                    string strErr = txtResp.Replace("E", "").Substring(0, 3);

                                    string errDesc = GetErrorCode(strErr);

                                    LogError(operation, "Eroare : " + errDesc);
                                }
                            }
                        }
                        else if (comanda.StartsWith("ST;"))
                        {
                            byte[] dateRaspuns = new byte[512];

                            success = QuanotraDrv.__Execute(16, 0, "", dateRaspuns);
                            if (success != 1)
                                LogError(operation, "Subtotal fail - " + success.ToString());
                        }
                        else if (comanda.StartsWith("P;"))
                        {
                            operation = "P";

                            string[] paymData = comanda.Split(SplitChars);
                            string tip = paymData[1];

                            string amount = paymData[2];
                            int tipP = 0;
                            double amntP = 0.0;

                            bool conversie = true;

                            if (conversie)
                            {
                                conversie = int.TryParse(tip, out tipP);

                                if (!conversie)
                                    LogError(operation, "Payment type in incorrect format");
                            }

                            if (conversie)
                            {
                                conversie = Double.TryParse(amount, out amntP);

                                if (!conversie)
                                    LogError(operation, "Payment ammount in incorrect format");
                                else
                                    amntP /= 100;
                            }

                            if (conversie)
                            {
                                // The amount is right-aligned in eleven characters after the type
                                // digit; for example, P;0;1500 sends "0" followed by seven spaces
                                // and "1500", twelve characters in all.
                                while (amount.Length < 11)
                                    amount = " " + amount;

                                byte[] dateRaspuns = new byte[255];

                                string paymQuanotra = tipP.ToString() + amount;

                                // Waits 100 ms before each payment request.
                                System.Threading.Thread.Sleep(100);

                                success = QuanotraDrv.__Execute(11, paymQuanotra.Length, paymQuanotra, dateRaspuns);
                                if (success != 1)
                                    LogError(operation, "Payment fail - " + success.ToString());

                                string txtResp = System.Text.Encoding.UTF8.GetString(dateRaspuns);

                                if (txtResp.StartsWith("E"))
                                {
                                    string strErr = txtResp.Replace("E", "").Substring(0, 3);

                                    string errDesc = GetErrorCode(strErr);

                                    LogError(operation, "Eroare : " + errDesc);
                                }
                            }
                        }
                        else if (comanda.StartsWith("I;"))
                        {
                            operation = "I";

                            string[] cashData = comanda.Split(SplitChars);
                            string amount = cashData[1];

                            double cashAmount = 0.0;

                            bool conversie = true;

                            if (conversie)
                            {
                                conversie = Double.TryParse(amount, out cashAmount);

                                if (!conversie)
                                    LogError(operation, "Cash entry ammount in incorrect format");
                                else
                                    cashAmount /= 100;
                            }

                            if (conversie)
                            {
                                while (amount.Length < 10)
                                    amount = " " + amount;

                                byte[] dateRaspuns = new byte[255];

                                success = QuanotraDrv.__Execute(13, amount.Length, amount, dateRaspuns);
                                if (success != 1)
                                    LogError(operation, "Cash entry fail - " + success.ToString());

                                string txtResp = System.Text.Encoding.UTF8.GetString(dateRaspuns);

                                if (txtResp.StartsWith("E"))
                                {
                                    string strErr = txtResp.Replace("E", "").Substring(0, 3);

                                    string errDesc = GetErrorCode(strErr);

                                    LogError(operation, "Eroare : " + errDesc);
                                }
                            }
                        }
                        else if (comanda.StartsWith("O;"))
                        {
                            operation = "O";

                            string[] cashData = comanda.Split(SplitChars);
                            string amount = cashData[1];

                            double cashAmount = 0.0;

                            bool conversie = true;

                            if (conversie)
                            {
                                conversie = Double.TryParse(amount, out cashAmount);

                                if (!conversie)
                                    LogError(operation, "Cash entry ammount in incorrect format");
                                else
                                    cashAmount /= 100;
                            }

                            if (conversie)
                            {
                                while (amount.Length < 10)
                                    amount = " " + amount;

                                byte[] dateRaspuns = new byte[255];

                                success = QuanotraDrv.__Execute(14, amount.Length, amount, dateRaspuns);
                                if (success != 1)
                                    LogError(operation, "Cash entry fail - " + success.ToString());

                                string txtResp = System.Text.Encoding.UTF8.GetString(dateRaspuns);

                                if (txtResp.StartsWith("E"))
                                {
                                    string strErr = txtResp.Replace("E", "").Substring(0, 3);

                                    string errDesc = GetErrorCode(strErr);

                                    LogError(operation, "Eroare : " + errDesc);
                                }
                            }
                        }
                        else if (comanda.StartsWith("F;"))
                        {

                            byte[] dateRaspuns = new byte[255];

                            string paymQuanotra = "0           ";

                            System.Threading.Thread.Sleep(500);

                            success = QuanotraDrv.__Execute(11, paymQuanotra.Length, paymQuanotra, dateRaspuns);
                            if (success != 1)
                                LogError(operation, "Close fail - " + success.ToString());
                        }
                        else if (comanda.StartsWith("X;"))
                        {
                            byte[] dateRaspuns = new byte[512];

                            success = QuanotraDrv.__Execute(4, 0, "", dateRaspuns);
                            if (success != 1)
                                LogError(operation, "Report X fail - " + success.ToString());
                        }
                        else if (comanda.StartsWith("Z;"))
                        {
                            byte[] dateRaspuns = new byte[512];

                            success = QuanotraDrv.__Execute(5, 0, "", dateRaspuns);
                            if (success != 1)
                                LogError(operation, "Report Z fail - " + success.ToString());

                        }
                        else if (comanda.StartsWith("T;"))
                        {
                            operation = "T";

                            string[] dataFooter = comanda.Split(SplitChars);

                            string footer = dataFooter[1];

                            if (footer.Length > 32)
                                footer = footer.Substring(0, 32);

                            while (footer.Length < 32)
                                footer += " ";

                            byte[] dateRaspuns = new byte[512];

                            success = QuanotraDrv.__Execute(70, footer.Length, footer, dateRaspuns);
                            string txtResp = System.Text.Encoding.UTF8.GetString(dateRaspuns);

                            if (txtResp.StartsWith("E"))
                            {
                                string strErr = txtResp.Replace("E", "").Substring(0, 3);

                                string errDesc = GetErrorCode(strErr);

                                LogError(operation, "Eroare : " + errDesc);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogError("Err", e.Message);
                    success = 0;
                }
            }

            // Runs whether or not anything was sent. An exception thrown before the loop's try,
            // such as from a null licenta, propagates and skips this close.
            QuanotraDrv.__Close();

            return success;
        }

        /// <summary>
        /// Expects the three digits after the E of a reply, zero-padded, for example "007". Any
        /// other text, including codes above 113, returns an empty string, so the logged line then
        /// ends with "Eroare : " and nothing after it.
        /// </summary>
        private string GetErrorCode(string codeErr)
        {

            string QuanotraErr;

            switch (codeErr)
            {
                case "001": { QuanotraErr = "Refuse this command"; break; }
                case "002": { QuanotraErr = "Clerk not yet login or login error"; break; }
                case "003": { QuanotraErr = "There are some wrong char in the Data"; break; }
                case "004": { QuanotraErr = "Clerk No. invalid"; break; }
                case "005": { QuanotraErr = "Quantity input error"; break; }
                case "006": { QuanotraErr = "Data length is not as expected"; break; }
                case "007": { QuanotraErr = "Prohibit discount"; break; }
                case "008": { QuanotraErr = "Prohibit +%"; break; }
                case "009": { QuanotraErr = "Prohibit -%"; break; }
                case "010": { QuanotraErr = "Prohibit void       "; break; }
                case "011": { QuanotraErr = "Press Price key invalid"; break; }
                case "012": { QuanotraErr = "Press FC key invalid"; break; }
                case "013": { QuanotraErr = "Communicate with FTP fail"; break; }
                case "014": { QuanotraErr = "Prohibit to press cash key"; break; }
                case "015": { QuanotraErr = "Prohibit to press credit key"; break; }
                case "016": { QuanotraErr = "Prohibit to press check key"; break; }
                case "017": { QuanotraErr = "Ecr can''t enter ''S'' or ''SET'' mode before Z report"; break; }
                case "018": { QuanotraErr = "Password error"; break; }
                case "019": { QuanotraErr = "set time error"; break; }
                case "020": { QuanotraErr = "Input barcode Error    "; break; }
                case "021": { QuanotraErr = "set date error"; break; }
                case "022": { QuanotraErr = "write flash error"; break; }
                case "023": { QuanotraErr = "Prohibit to print daily report"; break; }
                case "024": { QuanotraErr = "sales item over 60 records in one receipt"; break; }
                case "025": { QuanotraErr = "No hardware reset"; break; }
                case "026": { QuanotraErr = "barcode not yet downloaded"; break; }
                case "027": { QuanotraErr = "NAND FLASH not exist or defective"; break; }
                case "028": { QuanotraErr = "NAND FLASH full"; break; }
                case "029": { QuanotraErr = "Password error"; break; }
                case "030": { QuanotraErr = "Z-report should be generated immediately "; break; }
                case "031": { QuanotraErr = "PLU area will be full"; break; }
                case "032": { QuanotraErr = "Input data error"; break; }
                case "033": { QuanotraErr = "Same clerk error"; break; }
                case "034": { QuanotraErr = "Clerk memory space full"; break; }
                case "035": { QuanotraErr = "FTP weight error"; break; }
                case "036": { QuanotraErr = "ECR is on sale"; break; }
                case "037": { QuanotraErr = "Cash in drawer overflows"; break; }
                case "038": { QuanotraErr = "Super password error"; break; }
                case "039": { QuanotraErr = "Cash in drawer is not enough"; break; }
                case "040": { QuanotraErr = "R/A Amount overflows"; break; }
                case "041": { QuanotraErr = "P/O Amount overflows"; break; }
                case "042": { QuanotraErr = "PLU is not found"; break; }
                case "043": { QuanotraErr = "Sale price invalid"; break; }
                case "044": { QuanotraErr = "Item total error"; break; }
                case "045": { QuanotraErr = "PLU report overflows"; break; }
                case "046": { QuanotraErr = "Fiscal code len error"; break; }
                case "047": { QuanotraErr = "Fiscal code & num error"; break; }
                case "048": { QuanotraErr = "Fiscal code invalid"; break; }
                case "049": { QuanotraErr = "Tax format error"; break; }
                case "050": { QuanotraErr = "Tax ID error             "; break; }
                case "051": { QuanotraErr = "Tax ID error"; break; }
                case "052": { QuanotraErr = "Writing fiscal memory failed"; break; }
                case "053": { QuanotraErr = "Tax rate invalid"; break; }
                case "054": { QuanotraErr = "Department is not found"; break; }
                case "055": { QuanotraErr = "Tax rate space is full"; break; }
                case "056": { QuanotraErr = "Fiscal code error"; break; }
                case "057": { QuanotraErr = "Fiscal menory full"; break; }
                case "058": { QuanotraErr = "write fiscal memory error (in Z report)"; break; }
                case "059": { QuanotraErr = "Data in Fiscal memory error"; break; }
                case "060": { QuanotraErr = "SALE OPERATION ALREADY STARTED      "; break; }
                case "061": { QuanotraErr = "FM READ ONLY"; break; }
                case "062": { QuanotraErr = "Printer No paper"; break; }
                case "063": { QuanotraErr = "Printer 1 No paper"; break; }
                case "064": { QuanotraErr = "Printer 2 No paper"; break; }
                case "065": { QuanotraErr = "no set TAX ID"; break; }
                case "066": { QuanotraErr = "Now in fiscal mode"; break; }
                case "067": { QuanotraErr = "Pay Credit error"; break; }
                case "068": { QuanotraErr = "HARDWARE RESET ERROR"; break; }
                case "069": { QuanotraErr = "RecycleFlag=1 but no match record in recycle table"; break; }
                case "070": { QuanotraErr = "nput recycle index error               "; break; }
                case "071": { QuanotraErr = "input recycle price error"; break; }
                case "072": { QuanotraErr = "function error in recycle mode"; break; }
                case "073": { QuanotraErr = "No set fis code"; break; }
                case "074": { QuanotraErr = "No set Tax Id           "; break; }
                case "075": { QuanotraErr = "No set tax rate"; break; }
                case "076": { QuanotraErr = "FISCAL MEMORY WAS EXCHANGE               "; break; }
                case "077": { QuanotraErr = "CR can''t be setted head message in fiscal mode"; break; }
                case "078": { QuanotraErr = "head message aren''t setted ok when ECR is entered fiscal mode"; break; }
                case "079": { QuanotraErr = "no fiscal memory or address or data bus short"; break; }
                case "080": { QuanotraErr = "price dot isn''t setted ok when ECR is entered fiscal mode               "; break; }
                case "081": { QuanotraErr = "Smartcard/Magnetic card/Paypass not valid"; break; }
                case "082": { QuanotraErr = "Card limit insufficient"; break; }
                case "083": { QuanotraErr = "rror in connection with the host"; break; }
                case "084": { QuanotraErr = "System malfunction"; break; }
                case "085": { QuanotraErr = "Authorization error"; break; }
                case "086": { QuanotraErr = "press [SAVE] error"; break; }
                case "087": { QuanotraErr = "save record full(only 3 records)"; break; }
                case "088": { QuanotraErr = "press [RECALL] error"; break; }
                case "089": { QuanotraErr = "press [CARD] error"; break; }
                case "090": { QuanotraErr = "Write Nand Flash error     "; break; }
                case "091": { QuanotraErr = "FM data error"; break; }
                case "092": { QuanotraErr = "FM no connection"; break; }
                case "093": { QuanotraErr = "RRCODESUM s/w checksum error"; break; }
                case "094": { QuanotraErr = "FISCAL NUMBER WAS EXCHANGE"; break; }
                case "095": { QuanotraErr = "PLU PRICE IS SMALLER THAN ITAMT"; break; }
                case "096": { QuanotraErr = "Low battery or short-circuit for RAM"; break; }
                case "097": { QuanotraErr = "Nand flash no find"; break; }
                case "098": { QuanotraErr = "UPS communication error"; break; }
                case "099": { QuanotraErr = "NandFlash Data Error"; break; }
                case "100": { QuanotraErr = "Test Eprom Times Over        "; break; }
                case "101": { QuanotraErr = "NOW IS TIDY UP PLU STOCK"; break; }
                case "102": { QuanotraErr = "PLU PRICE EXCEED LIMIT"; break; }
                case "103": { QuanotraErr = "DATA LENGTH ERROR"; break; }
                case "104": { QuanotraErr = "LOGIN SET MODE FIRST"; break; }
                case "105": { QuanotraErr = "LOGIN S MODE FIRST"; break; }
                case "106": { QuanotraErr = "RECEIPT IS NOT OPEN"; break; }
                case "107": { QuanotraErr = "CR CHECK SUM ERROR         "; break; }
                case "108": { QuanotraErr = "FTP file for upload permission denied"; break; }
                case "109": { QuanotraErr = "FTP upload require unestablished"; break; }
                case "110": { QuanotraErr = "FTP data transmit lost               "; break; }
                case "111": { QuanotraErr = "FTP data link close incorrect"; break; }
                case "112": { QuanotraErr = "FTP download require unestablished"; break; }
                case "113": { QuanotraErr = "FTP data download break"; break; }

                default: { QuanotraErr = ""; break; }
            }
            return QuanotraErr;
        }

        /// <summary>
        /// Produces a string one character shorter than its input. The first character must be a
        /// digit, whose value is subtracted from every following character's code together with a
        /// fixed per-position amount for positions 1 to 10; characters from position 11 onward are
        /// copied unchanged.
        /// </summary>
        internal string GetCod(string strAmestecat)
        {
            String result = "";

            try
            {
                // Subtracting 48, the code of '0', turns a digit character into its value; the
                // round trip through ToString and Parse keeps the same number.
                int i = strAmestecat[0] - 48;

                int iLen = int.Parse(i.ToString());
                StringBuilder sb = new StringBuilder();
                int sume;
                for (int ind = 1; ind < strAmestecat.Length; ind++)
                {
                    // For example, with input "3X", i is 3, and position 1 gives 88 ('X') - 3 - 3
                    // = 82, so the result is "R".
                    int sum = (int)strAmestecat[ind];

                    switch (ind)
                    {

                        case 1:
                            sume = sum - iLen - 3;
                            break;
                        case 2:
                            sume = sum - iLen - 5;
                            break;
                        case 3:
                            sume = sum - iLen - 9;
                            break;
                        case 4:
                            sume = sum - iLen - 3;
                            break;
                        case 5:
                            sume = sum - iLen - 2;
                            break;
                        case 6:
                            sume = sum - iLen - 1;
                            break;
                        case 7:
                            sume = sum - iLen - 8;
                            break;
                        case 8:
                            sume = sum - iLen - 7;
                            break;
                        case 9:
                            sume = sum - iLen - 4;
                            break;
                        case 10:
                            sume = sum - iLen - 6;
                            break;
                        default:
                            sume = sum;
                            break;

                    }
                    // ConvertFromUtf32 throws for a negative or surrogate value, which can happen
                    // when a character's code is smaller than the amount subtracted.
                    string converted = char.ConvertFromUtf32(sume);
                    sb.Append(converted);

                }
                result = sb.ToString();
            }
            catch (Exception e)
            {

                LogError("Get cod quanotra", e.Message);
            }

            return result;
        }

        /// <summary>
        /// Appends '0' characters until the string reaches iLen characters; a string already that
        /// long or longer is returned unchanged.
        /// </summary>
        private string FillRight20(string s, int iLen)
        {

            while (s.Length < iLen)
            {
                s += "0";
            }
            return s;
        }

        /// <summary>
        /// Read by the next device method through __Config; changing it does not affect a port that
        /// is already open.
        /// </summary>
        public string ComPort
        {
            get { return comPort; }
            set { comPort = value; }
        }
        public int Viteza
        {
            get { return viteza; }
            set { viteza = value; }
        }

        /// <summary>
        /// Changing this path takes effect only at the next AddFisierLaComenzi call; comenzi keeps
        /// its current lines until then.
        /// </summary>
        public string Fisier
        {
            get { return fisier; }
            set { fisier = value; }
        }

        /// <summary>
        /// Read by TrimiteComenzi at its identity check, so a new value applies to the next send; a
        /// null value makes that call throw before the port is closed.
        /// </summary>
        public string Licenta
        {
            get { return licenta; }
            set { licenta = value; }
        }
    }
}
