/*
 * Keeps this installation's license state as values under one current-user registry subkey and
 * exchanges it with a registration web service. Activation reads the stored day marker, service
 * code and client id, then asks the service for the expiry date and the current date. If needed,
 * it re-registers using the machine's user, domain, name, fingerprint and public IP. The static
 * getters read single registry values back for the rest of the program. The quota, token, message
 * and error calls all send the stored client id with a "version|ExcelVersion" string. Most methods
 * swallow exceptions, log them through the tracer, and return a default such as 0, "", "-1", "-99"
 * or a sentinel date, so callers must treat those defaults as failure.
 */
using System;
using System.Collections.Generic;
using System.Deployment.Application;
using System.IO;
using System.Net;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.CSharp;
using System.Data;

namespace ZenreVik.Security
{
    /// <summary>
    /// Holds no instance state: all shared data lives in the registry subkey, the static token
    /// cache and GlobalVar, so separate instances see the same values.
    /// </summary>
    class RegistrationCheck
    {
        /// <summary>
        /// Subkey under HKEY_CURRENT_USER used by every read and write in the class. It holds dval,
        /// id, tp, sv, user, appid, gc, bm, proxy and proxyAut.
        /// </summary>
        static string baseKey = @"SOFTWARE\\Microsoft\\FES\\1.0";

        /// <summary>
        /// Maps the stored dval to a registration state. A dval of 0 or a missing value gives 0, 1
        /// gives 1, and anything above 1 gives 100. isActivated treats only results above 99 as
        /// registered.
        /// </summary>
        internal int CheckProductRegistration()
        {
            // Makes sure the subkey exists first, so OpenSubKey below returns null only in unusual
            // cases.
            CheckForOrMakeRegKey();
            int ReturnValue = 0;
            Helpers.Tracer tracer = new Helpers.Tracer();
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                {
                    if (key != null)
                    {
                        // Convert.ToInt32 turns a missing (null) value into 0, and a negative
                        // number matches no branch, so both leave ReturnValue at 0. Example: a
                        // stored dval of 45 gives 100.
                        int IntVal = Convert.ToInt32(key.GetValue("dval"));
                        //Checking performed on an another day
                        if (IntVal == 0) ReturnValue = 0;
                        //Checking already performed today
                        else if (IntVal == 1) ReturnValue = 1;
                        else if (IntVal > 1) ReturnValue = 100;
                    }
                    else ReturnValue = 0;
                }
            }
            catch (Exception Ee)
            {
                tracer.Warn("reg error", Ee.Message);
            }

            return ReturnValue;
        }

        /// <summary>
        /// Returns "true" when the stored registration is still valid or the server registers the
        /// installation. Otherwise it returns the server's raw status, or "ConnectionError"/"Error"
        /// when the call threw. Every failed path resets dval to 0.
        /// </summary>
        internal string ActivateProductRegistration(string strUsername, string strAppID)
        {
            string Status = "";
            CheckForOrMakeRegKey();
            bool boolActivationCheck = false;
            Helpers.Tracer tracer = new Helpers.Tracer();

            string strComputerID = "";
            string strComputerDomain = "";
            string strComputerName = "";
            string strFingerprint = "";
            string strIP = "";
            string strUserVersion = "";
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                {
                    if (key != null)
                    {
                        // Defaults of "0" stand in when dval or sv is missing, because ToString on
                        // a null value throws and the empty catch keeps whatever was already
                        // assigned.
                        string iniR = "0"; string sv = "0";
                        try
                        {
                            iniR = key.GetValue("dval").ToString();
                            sv = key.GetValue("sv").ToString();
                        }
                        catch { }

                        // Re-registration is forced when dval is below 2, when the stored service
                        // code ends in 9 but the requested app id is not "Evaluation", or when sv
                        // is "0" but the app id is not "Free". Example: dval 120, sv "99", app id
                        // "Pro" re-registers, while sv "40" goes on to the expiry check. A
                        // non-numeric dval throws here and falls through the outer catch to
                        // registration.
                        if (Convert.ToInt32(iniR) < 2 || (sv.EndsWith("9") == true && strAppID.Equals("Evaluation") == false) || (sv.Equals("0") == true && strAppID.Equals("Free") == false))
                        {
                            boolActivationCheck = false;
                        }
                        else
                        {
                            // Passing true asks the server to log this use. A failed lookup
                            // returns the sentinel 2/2/2 or 1/1/1, and both compare as earlier
                            // than any real date, so they fail the check below.
                            DateTime expireDate = getExpireDate(true);
                            DateTime serverDate = DateTime.Now;
                            using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
                            {
                                try
                                {
                                    // If the server date cannot be fetched, the local clock is
                                    // used instead.
                                    serverDate = RegServ.GetCurrentDate();
                                }
                                catch (Exception)
                                {
                                }
                            }
                            // Returns straight away without contacting the registration service,
                            // so a valid license is not re-registered on every call.
                            if (expireDate > serverDate)
                            {
                                boolActivationCheck = true;
                                return "true";
                            }
                            else boolActivationCheck = false;
                        }
                    }
                    else boolActivationCheck = false;
                }
            }
            catch (Exception Ee)
            {
                tracer.Warn("reg error", Ee.Message);
            }
            if (boolActivationCheck == false)
            {
                //Outside activation use: only during registration of same account      

                strComputerID = SystemInformation.UserName.ToString();
                strComputerDomain = SystemInformation.UserDomainName.ToString() + "\\" + strComputerID;
                strComputerName = SystemInformation.ComputerName.ToString();
                strFingerprint = FingerPrint.Value();
                strIP = getIP_HTML();
                // The IP text is cut to at most 30 characters before it is sent.
                if (strIP.Length > 30) strIP = strIP.Substring(0, 30);
                // The same "application version|ExcelVersion" format is sent by every server call
                // in this class.
                strUserVersion = getVersion + "|" + GlobalVar.ExcelVersion;

                using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
                {
                    try
                    {
                        // The application name argument is a fixed string. The returned Status is
                        // parsed below.
                        Status = RegServ.RegisterInstallation(strComputerDomain, strComputerName, "ZenreVik", strUsername, strUserVersion, strAppID, strFingerprint, strIP);
                    }
                    catch (Exception Ee)
                    {
                        tracer.Warn("reg error", Ee.Message);
                        // A WebException maps to "ConnectionError" and any other exception maps to
                        // "Error". dval is reset so the next check starts unregistered.
                        if (Ee is WebException && Status == "") Status = "ConnectionError";
                        else if (Status == "") Status = "Error";
                        CreateKeyAndSetValue(-1);
                    }
                }
                //Server variabele Status retouneert: registered by server; soort registratie:
                if (Status.Contains(";"))
                {
                    // A successful reply has at least three semicolon-separated integers: client
                    // id, type and service code. Example: "123;5;40" stores id 123, tp 5 and sv
                    // 40. A non-integer part throws, and this section has no catch of its own.
                    string[] arrStatus = Status.Split(';');
                    if (arrStatus.Length > 2)
                    {
                        int ServiceCode = Convert.ToInt32(arrStatus[2]);

                        // Writes all six values and sets dval to today's day of year, which marks
                        // the installation as registered for CheckProductRegistration.
                        CreateKeyAndSetValue(Convert.ToInt32(arrStatus[0]), Convert.ToInt32(arrStatus[1]), ServiceCode, strUsername, strAppID);
                        // Service code 20 needs a country, so the country dialog opens modally
                        // before "true" is returned.
                        if (ServiceCode == 20)
                        {
                            //Ask customer country for ServiceType 20
                            Forms.CountrySelect countrySelect = new Forms.CountrySelect();
                            countrySelect.ShowDialog();
                        }
                        return "true";
                    }
                    else
                    {
                        // A reply with a semicolon but fewer than three parts counts as a refusal:
                        // dval is reset and the raw text goes back to the caller.
                        CreateKeyAndSetValue(-1);
                        return Status;
                    }
                }
                // Any reply without a semicolon, including the error strings set in the catch,
                // also resets dval before Status is returned.
                CreateKeyAndSetValue(-1);
            }

            return Status;
        }

        /// <summary>
        /// Stores the numeric country code as tp, then reports it to the server under the stored
        /// client id. Returns the server's answer, or false when there is no id or the call fails.
        /// </summary>
        internal bool setProductType(string CountryCode)
        {
            bool returnValue = false;
            CheckForOrMakeRegKey();
            Helpers.Tracer tracer = new Helpers.Tracer();
            string clientCode = "";
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                {
                    if (key != null)
                    {
                        // The id is read before tp is written, so a non-numeric CountryCode that
                        // throws on the next line still leaves clientCode set and the server call
                        // still happens.
                        clientCode = key.GetValue("id").ToString();
                        key.SetValue("tp", Convert.ToInt32(CountryCode));
                    }
                    else clientCode = "";
                }
            }
            catch (Exception Ee)
            {
                tracer.Warn("reg error", Ee.Message);
            }
            if (clientCode.Trim().Length > 0)
            {
                using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
                {
                    try
                    {
                        returnValue = RegServ.SetCountry(clientCode, CountryCode);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Opens the subkey with write access, or creates it when absent. The handle is released
        /// straight away because every caller reopens the key itself.
        /// </summary>
        private void CheckForOrMakeRegKey()
        {
            Helpers.Tracer tracer = new Helpers.Tracer();
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(baseKey);
                }
                key.Close();
                key.Dispose();
            }
            catch (Exception Ee)
            {
                tracer.Warn("reg error", Ee.Message);
            }

        }

        /// <summary>
        /// Failure form: only dval is set to 0. The stored id, type, service, user and app id are
        /// left in place.
        /// </summary>
        static private void CreateKeyAndSetValue(int intVal)
        {
            CreateKeyAndSetValue(intVal, -1, -1, "", "");
        }

        /// <summary>
        /// Writes nothing if the subkey is missing, since it only opens the key. Callers run
        /// CheckForOrMakeRegKey first.
        /// </summary>
        static private void CreateKeyAndSetValue(int intVal, int typeVal, int serviceVal, string strUsername, string strAppID)
        {
            Helpers.Tracer tracer = new Helpers.Tracer();
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                {
                    if (key != null)
                    {
                        // Any non-negative client id is treated as a successful registration, and
                        // -1 selects the reset branch.
                        if (intVal > -1)
                        {
                            // dval is the day of year, 1 to 366, and CheckProductRegistration maps
                            // any value above 1 to registered.
                            key.SetValue("dval", DateTime.Now.DayOfYear);
                            key.SetValue("id", intVal);
                            key.SetValue("tp", typeVal);
                            key.SetValue("sv", serviceVal);
                            key.SetValue("user", strUsername);
                            key.SetValue("appid", strAppID);
                        }
                        else
                        {
                            key.SetValue("dval", 0);
                        }
                    }
                }
            }
            catch (Exception Ee)
            {
                tracer.Warn("reg error", Ee.Message);
            }
        }
        /// <summary>
        /// Fetches the public IP from the CheckIP setting URL and strips a leading "Current IP
        /// Address:" label. Unlike getIP_HTML, it has no try, so network errors reach the caller.
        /// </summary>
        protected string getIP()
        {
            string externalip = "";
            using (WebResponse response = WebRequest.Create(Properties.Settings.Default.RegistrationCheck_CheckIP).GetResponse())
                using (StreamReader stream = new StreamReader(response.GetResponseStream()))
                {
                    externalip = stream.ReadToEnd().Replace("Current IP Address:", "").Trim();
                }
                
            return Helpers.Functions.RemoveSpecialCharacters(externalip);//remove non ascii characters
        }

        /// <summary>
        /// Downloads the public IP as plain text from the IcanHazIP setting URL. Any exception
        /// leaves the text empty before the character filter runs.
        /// </summary>
        protected static string getIP_HTML()
        {
            string externalip = "";
            try
            {
                using (WebClient wc = new WebClient())
                {
                    externalip = wc.DownloadString(Properties.Settings.Default.RegistrationCheck_IcanHazIP);
                }
            }
            catch { }
            return Helpers.Functions.RemoveSpecialCharacters(externalip);//remove non ascii characters
        }

        /// <summary>
        /// Returns the ClickOnce deployed version when the application is network-deployed, and the
        /// executing assembly's version otherwise. Any exception gives "".
        /// </summary>
        static internal string getVersion
        {
            get
            {
                string retval = "";
                //Get version from ClickOnce or AssemblyInformation (CIAT)
                try
                {
                    // A null result means the app is not network-deployed or ClickOnce could not
                    // load, and both cases fall back to the assembly version.
                    Version v = clickOnceVersion();
                    if (v != null)
                    {
                        retval = string.Format("{0}.{1}.{2}.{3}", v.Major, v.Minor, v.Build, v.Revision);
                    }
                    else
                    {
                        retval = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    }
                }
                catch { }
                return retval;
            }
        }

        // The ClickOnce lookup is kept apart: a runtime without ClickOnce (Mono) fails to load it.
        static Version clickOnceVersion()
        {
            try { return deployedVersion(); }
            catch (TypeLoadException) { return null; }
        }

        /// <summary>
        /// NoInlining keeps ApplicationDeployment inside this method. The JIT then compiles it only
        /// when it is first called, so a missing type surfaces as a TypeLoadException inside
        /// clickOnceVersion's try.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static Version deployedVersion()
        {
            return ApplicationDeployment.IsNetworkDeployed ? ApplicationDeployment.CurrentDeployment.CurrentVersion : null;
        }

        /// <summary>
        /// Returns the stored sv as text, or "-1" when the key or value is missing. A
        /// GlobalVar.versionOverride of 0 or more replaces the stored value.
        /// </summary>
        static internal string getServiceCode
        {
            get
            {
                string returnValue = "-1";
                Helpers.Tracer tracer = new Helpers.Tracer();
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                    {
                        if (key != null)
                        {
                            returnValue = key.GetValue("sv").ToString();
                        }
                        else returnValue = "-1";
                    }
                }
                catch (Exception Ee)
                {
                    tracer.Warn("reg error", Ee.Message);
                }
                // The override is checked after the registry read, so it wins even when the read
                // failed.
                if (GlobalVar.versionOverride > -1) return GlobalVar.versionOverride.ToString();
                return returnValue;
            }
        }
        
        /// <summary>
        /// Returns the raw stored tp value, or "" when it is missing or the read fails.
        /// </summary>
        internal string getCountryCode
        {
            get
            {
                string countryCode = "";
                Helpers.Tracer tracer = new Helpers.Tracer();
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                    {
                        if (key != null)
                        {
                            countryCode = key.GetValue("tp").ToString();
                        }
                        else countryCode = "";
                    }
                }
                catch (Exception Ee)
                {
                    tracer.Warn("reg error", Ee.Message);
                }
                return countryCode;
            }
        }

        /// <summary>
        /// Turns the stored tp into an ISO3 code using the embedded pipe-delimited country table,
        /// matching on its GAUL_CODE column.
        /// </summary>
        internal string getCountryISOCode
        {
            get
            {
                string countryCode = "";
                Helpers.Tracer tracer = new Helpers.Tracer();
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                    {
                        if (key != null)
                        {
                            countryCode = key.GetValue("tp").ToString();
                            List<string> listErrors = new List<string>();
                            DataTable dscountries = Helpers.Csv.DataSetGet(Properties.Resources.ISOCountries, "|", out listErrors);
                            // With several matching rows the last one wins. With no match the raw
                            // tp value is returned unchanged, for example "5" stays "5".
                            foreach(DataRow dr in dscountries.Select("GAUL_CODE = '" + countryCode + "'"))
                            {
                                countryCode = dr["ISO3"].ToString();
                            }
                        }
                        else countryCode = "";
                    }
                }
                catch (Exception Ee)
                {
                    tracer.Warn("reg error", Ee.Message);
                }
                return countryCode;
            }
        }

        /// <summary>
        /// Like getCountryISOCode, but returns the LISTNAME_EN column, and returns "" instead of
        /// the raw code when no row matches.
        /// </summary>
        static internal string getCountryName
        {
            get
            {
                string countryCode = "";
                Helpers.Tracer tracer = new Helpers.Tracer();
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                    {
                        if (key != null)
                        {
                            string CC = key.GetValue("tp").ToString();
                            List<string> listErrors = new List<string>();
                            DataTable dscountries = Helpers.Csv.DataSetGet(Properties.Resources.ISOCountries, "|", out listErrors);
                            foreach (DataRow dr in dscountries.Select("GAUL_CODE = '" + CC + "'"))
                            {
                                countryCode = dr["LISTNAME_EN"].ToString();
                            }
                        }
                        else countryCode = "";
                    }
                }
                catch (Exception Ee)
                {
                    tracer.Warn("reg error", Ee.Message);
                }
                return countryCode;
            }
        }
        /// <summary>
        /// Reads and writes the stored "gc" string. The getter returns "" when the value is absent.
        /// </summary>
        static internal string geocodeCountryName
        {
            get
            {
                string geocodeCountry = "";
                Helpers.Tracer tracer = new Helpers.Tracer();
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                    {
                        if (key != null)
                        {
                            if (key.GetValue("gc") != null) geocodeCountry = key.GetValue("gc").ToString();

                        }
                        else geocodeCountry = "";
                    }
                }
                catch (Exception Ee)
                {
                    tracer.Warn("reg error", Ee.Message);
                }
                return geocodeCountry;
            }
            // A null value makes SetValue throw, which is caught and logged, so the stored value
            // stays unchanged.
            set
            {
                Helpers.Tracer tracer = new Helpers.Tracer();
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("gc", value);
                        }
                    }
                }
                catch (Exception Ee)
                {
                    tracer.Warn("reg error", Ee.Message);
                }
            }
        }

        /// <summary>
        /// Reads and writes the stored "bm" string, with the same missing-value and null handling
        /// as geocodeCountryName.
        /// </summary>
        static internal string baseMap
        {
            get
            {
                string basemap = "";
                Helpers.Tracer tracer = new Helpers.Tracer();
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                    {
                        if (key != null)
                        {
                            if (key.GetValue("bm") != null) basemap = key.GetValue("bm").ToString();

                        }
                        else basemap = "";
                    }
                }
                catch (Exception Ee)
                {
                    tracer.Warn("reg error", Ee.Message);
                }
                return basemap;
            }
            set
            {
                Helpers.Tracer tracer = new Helpers.Tracer();
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                    {
                        if (key != null)
                        {
                            key.SetValue("bm", value);
                        }
                    }
                }
                catch (Exception Ee)
                {
                    tracer.Warn("reg error", Ee.Message);
                }
            }
        }

        /// <summary>
        /// Decides whether a geocode result's country is allowed for the license's service code. It
        /// returns false when either code is null or no rule matches.
        /// </summary>
        internal bool CheckValidGeoResult(string GeoISOcode, string AppISOcode, int Servicecode)
        {
            bool returncheck = false;
            try
            {
                if (GeoISOcode != null && AppISOcode != null)
                {
                    // The rules are checked by the leading digit of the code's text. Codes
                    // starting 3, 4, 5, 7 or 8, and any code of 89 or more, accept every country.
                    // Example: 43 passes, 25 and 0 fail, and -1 fails because its text starts with
                    // "-".
                    if (Servicecode.ToString().StartsWith("3")) returncheck = true;//Spectrum    
                    else if (Servicecode.ToString().StartsWith("4")) returncheck = true;//MBI    
                    else if (Servicecode.ToString().StartsWith("5")) returncheck = true;
                    else if (Servicecode >= 89) returncheck = true;
                    else if (Servicecode.ToString().StartsWith("8")) returncheck = true;//Pro 
                    else if (Servicecode.ToString().StartsWith("7")) returncheck = true;//Geoscape
                    else if (Servicecode == 20 && GeoISOcode.Equals(AppISOcode, StringComparison.CurrentCultureIgnoreCase)) returncheck = true;//Only selected country;
                    else if (Servicecode == 10)
                    {
                        // Code 10 accepts only the Netherlands. "NL" is compared with case, while
                        // "NLD" ignores case.
                        if (GeoISOcode.Equals("NL", StringComparison.CurrentCulture) || GeoISOcode.Equals("NLD", StringComparison.CurrentCultureIgnoreCase)) returncheck = true;//Only NL    
                    }
                }
            }
            catch { }

            return returncheck;
        }

        /// <summary>
        /// Returns the stored "user" value, or "" when missing.
        /// </summary>
        static internal string getUsername
        {
            get
            {
                string returnValue = "";
                Helpers.Tracer tracer = new Helpers.Tracer();
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                    {
                        if (key != null)
                        {
                            returnValue = key.GetValue("user").ToString();
                        }
                        else returnValue = "";
                    }
                }
                catch (Exception Ee)
                {
                    tracer.Warn("reg error", Ee.Message);
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Returns the stored "appid" value, or "" when missing.
        /// </summary>
        static internal string getKey
        {
            get
            {
                string returnValue = "";
                Helpers.Tracer tracer = new Helpers.Tracer();
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                    {
                        if (key != null)
                        {
                            returnValue = key.GetValue("appid").ToString();
                        }
                        else returnValue = "";
                    }
                }
                catch (Exception Ee)
                {
                    tracer.Warn("reg error", Ee.Message);
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Asks the server for the license expiry of the stored client id. logUse is passed through
        /// so the server can count the lookup as a use.
        /// </summary>
        static internal DateTime getExpireDate(bool logUse)
        {
            string clientCode = "";
            DateTime returnValue = new DateTime(1, 1, 1);
            Helpers.Tracer tracer = new Helpers.Tracer();
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                {
                    if (key != null)
                    {
                        // A missing id throws here, skipping the server call, so the method
                        // returns the 1/1/1 default. isActivated reads that date as "never
                        // licensed" and shows no expiry message.
                        clientCode = key.GetValue("id").ToString();
                    }
                    else clientCode = "";
                }
                string strUserVersion = RegistrationCheck.getVersion + "|" + GlobalVar.ExcelVersion;
                using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
                {
                    try
                    {
                        returnValue = RegServ.GetValidDate(clientCode, strUserVersion, logUse);
                    }
                    catch (Exception)
                    {
                        // 2/2/2 is the sentinel for a failed service call. isActivated compares
                        // against it to show the connection error.
                        returnValue = new DateTime(2, 2, 2);
                    }
                }
            }
            catch (Exception Ee)
            {
                tracer.Warn("reg error", Ee.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Turns the stored service code into a display label. For example, 40 gives "Pro", 99, 89
        /// and 79 give "Evaluation", 20 gives the stored country name, and unlisted codes such as
        /// 45 give "No License".
        /// </summary>
        static internal string getServiceType
        {
            get
            {
                // If sv is missing, this text or the "" below fails the integer conversion and is
                // returned as is, and the override is skipped.
                string returnValue = "Not yet activated";
                Helpers.Tracer tracer = new Helpers.Tracer();
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                    {
                        if (key != null)
                        {
                            returnValue = key.GetValue("sv").ToString();
                        }
                        else returnValue = "";
                    }
                }
                catch (Exception Ee)
                {
                    tracer.Warn("reg error", Ee.Message);
                }
                try
                {
                    int sv = Convert.ToInt32(returnValue);
                    // The override applies only after a successful conversion of the stored value.
                    if (GlobalVar.versionOverride > -1) sv = GlobalVar.versionOverride;
                    if (sv == 99 || sv == 89 || sv == 79) returnValue = "Evaluation";
                    else if (sv == 80) returnValue = "MBI World";
                    else if (sv == 70) returnValue = "Geoscape World";
                    else if (sv == 50) returnValue = "Spectrum World";
                    else if (sv == 40) returnValue = "Pro";
                    else if (sv == 41) returnValue = "Mobility Standard";
                    else if (sv == 42) returnValue = "Mobility Pro";
                    else if (sv == 43) returnValue = "Advanced";
                    else if (sv == 30) returnValue = "Standard";
                    else if (sv == 20) returnValue = RegistrationCheck.getCountryName;
                    else if (sv == 10) returnValue = "PDOK";
                    else if (sv == 0) returnValue = "Free";
                    else returnValue = "No License";
                }
                catch
                {
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Asks the server for the current service code of the stored client id and writes it back
        /// to sv. Returns -1 when the call fails, unless versionOverride is set.
        /// </summary>
        static internal int getOnlineServiceCode
        {
            get
            {
                string clientCode = "";
                int serviceCode = -1;
                Helpers.Tracer tracer = new Helpers.Tracer();
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                    {
                        if (key != null)
                        {
                            clientCode = key.GetValue("id").ToString();
                        }
                        else clientCode = "";
                    }
                    string strUserVersion = RegistrationCheck.getVersion + "|" + GlobalVar.ExcelVersion;
                    using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
                    {
                        try
                        {
                            // sv is updated only after GetService returns, so a failed call leaves
                            // the old stored code.
                            serviceCode = RegServ.GetService(clientCode);
                            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                            {
                                if (key != null)
                                {
                                    key.SetValue("sv", serviceCode);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception Ee)
                {
                    tracer.Warn("reg error", Ee.Message);
                }
                if (GlobalVar.versionOverride > -1) return GlobalVar.versionOverride;
                return serviceCode;
            }
        }

        /// <summary>
        /// Returns the stored client id, or "-99" when it is missing. getMessage treats "-99" as
        /// "no id".
        /// </summary>
        static internal string getID
        {
            get
            {
                string returnValue = "-99";
                Helpers.Tracer tracer = new Helpers.Tracer();
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                    {
                        if (key != null)
                        {
                            returnValue = key.GetValue("id").ToString();
                        }
                        else returnValue = "-99";
                    }
                }
                catch (Exception Ee)
                {
                    tracer.Warn("reg error", Ee.Message);
                }
                return returnValue;
            }
        }

#pragma warning disable
        /// <summary>
        /// Session token cached for every caller in the process, with TokenEnd holding its expiry.
        /// </summary>
        public static string Token { get; private set; }
        private static DateTime TokenEnd { get; set; }
#pragma warning restore
        /// <summary>
        /// Returns the cached token unless online is true or the token is empty or within a minute
        /// of expiring. Otherwise it fetches a new one with the stored user, app id and client id
        /// plus the machine details.
        /// </summary>
        static internal string getToken(bool online = false)
        {
            try
            {
                // Example: a token ending in 30 seconds is refreshed, and one ending in five
                // minutes is reused.
                if (!online && string.IsNullOrEmpty(RegistrationCheck.Token) == false && RegistrationCheck.TokenEnd > DateTime.Now.AddMinutes(1.0)) return RegistrationCheck.Token;
                //Outside activation use: only during registration of same account      
                string strComputerID = SystemInformation.UserName.ToString();
                string strComputerDomain = SystemInformation.UserDomainName.ToString() + "\\" + strComputerID;
                string strComputerName = SystemInformation.ComputerName.ToString();
                string strFingerprint = FingerPrint.Value();
                string strIP = getIP_HTML();
                if (strIP.Length > 30) strIP = strIP.Substring(0, 30);
                string strUserVersion = RegistrationCheck.getVersion + "|" + GlobalVar.ExcelVersion;
                string Client = getUsername;
                string akey = getKey;
                string aid = getID;
                using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
                {
                    try
                    {
                        string result = RegServ.GetToken2(strComputerDomain, strComputerName, "ZenreVik", Client, strUserVersion, akey, strFingerprint, strIP, aid);
                        if (!string.IsNullOrEmpty(result))
                        {
                            // "token;expiry" sets both parts, with the expiry parsed by
                            // Convert.ToDateTime. A reply without a semicolon is given a two-hour
                            // lifetime from now.
                            if (result.Contains(";"))
                            {
                                string[] aToken = result.Split(';');
                                Token = aToken[0];
                                TokenEnd = Convert.ToDateTime(aToken[1]);
                            }
                            else
                            {
                                Token = result;
                                TokenEnd = DateTime.Now.AddHours(2.0);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch { }
            // On an empty reply or a failed call, the previous Token is returned, which may be
            // null.
            return Token;
        }
        /// <summary>
        /// Fetches the server message for key and version. A key of "-99", getID's missing-id
        /// value, is replaced by the machine fingerprint. Any failure gives "".
        /// </summary>
        internal string getMessage(string key, string version)
        {
            string message = "";
            if (key == "-99") key = FingerPrint.Value();
            using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
            {
                try
                {
                    message = RegServ.GetMessage(key, version);
                }
                catch (Exception)
                {
                    message = "";
                }
            }
            return message;
        }

        /// <summary>
        /// Returns the server's update text for the fixed app name only when its trimmed length is
        /// over 10. Shorter replies, null or a failed call give "".
        /// </summary>
        internal string getNewVersion(string version)
        {
            string newVersion = "";
            using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
            {
                try
                {
                    string srvVersion = RegServ.GetUpdateApp("ZenreVik");
                    if (srvVersion.Trim().Length > 10) newVersion = srvVersion;
                }
                catch (Exception)
                {
                    newVersion = "";
                }
            }

            return newVersion;
        }

        /// <summary>
        /// Decides whether the application may run, updating GlobalVar.ExpireDate and
        /// ApplicationActivated. With showActivationDialog it may show messages and the activation
        /// form, and it reloads the ribbon buttons on success.
        /// </summary>
        internal bool isActivated(bool showActivationDialog, ZenreVikRibbon er)
        {
            // The cached answer is used only after a check that showed the dialog, because the
            // last line sets ActivationChecked to false for silent checks.
            if (GlobalVar.ActivationChecked) return GlobalVar.ApplicationActivated;


            int productReg = CheckProductRegistration();
            // The dialog flag doubles as getExpireDate's logUse, so only interactive checks are
            // logged as use.
            GlobalVar.ExpireDate = getExpireDate(showActivationDialog);
            DateTime serverDate = DateTime.Now;
            using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
            {
                try
                {
                    serverDate = RegServ.GetCurrentDate();
                }
                catch (Exception)
                {
                    //Use clientside date
                }
            }
            // Active means dval above 1 (productReg 100) and an expiry later than the server date,
            // or the local date when the server is unreachable.
            if (productReg > 99 && GlobalVar.ExpireDate > serverDate)
            {
                GlobalVar.ApplicationActivated = true;
                //Check for notification
                try
                {
                    // The warning window is 14 days, or 5 days for service codes ending in 9.
                    // Example: expiry 10 days away warns for sv 40 but not for sv 99.
                    if ((serverDate.AddDays(14) >= GlobalVar.ExpireDate && getServiceCode.EndsWith("9") == false) //Check if expire day is less then 2 weeks away
                        || (serverDate.AddDays(5) >= GlobalVar.ExpireDate && getServiceCode.EndsWith("9") == true))
                    {
                        string message = "Your license will expire soon, extend or upgrade your license to continue the use of ZenreVik.";
                        message = message.Replace(@"\n", Environment.NewLine);//Replace new line (as \n) in string by Environment.newline
                        if (message.Trim().Length > 0)
                        {
                            // The notification runs on a task, so this check does not wait for the
                            // form to close.
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                using (Forms.Notification notificationForm = new Forms.Notification(message, 5000))
                                {
                                    notificationForm.ShowDialog();
                                }
                            });
                        }
                    }
                }
                catch { }
            }
            else
            {
                // 2/2/2 means getExpireDate's service call failed. The connection error is shown
                // only in interactive mode, and the activation form is skipped.
                if (GlobalVar.ExpireDate == new DateTime(2, 2, 2))
                {
                    if (showActivationDialog) MessageBox.Show("Application is unable to connect to the server, please check your internet settings.", "Connection error", MessageBoxButtons.OK);
                    GlobalVar.ApplicationActivated = false;
                }
                else
                {
                    // The expired message is suppressed for the 1/1/1 date, which getExpireDate
                    // returns when no client id is stored.
                    if (productReg == 1 || GlobalVar.ExpireDate <= serverDate)
                    {
                        if (GlobalVar.ExpireDate != new DateTime(1, 1, 1))
                        {
                            if (showActivationDialog) MessageBox.Show("Your license has expired. Buy a new license at our webshop or enter your new key if you already have one.", "License expired", MessageBoxButtons.OK);
                        }
                    }
                    // Example: dval 0 after a failed registration, with a future expiry, shows no
                    // message but still opens the activation form here.
                    if (showActivationDialog)
                    {
                        using (Controls.ActivationForm actForm = new Controls.ActivationForm())
                        {
                            actForm.ShowDialog();
                            // The form's _result becomes the activation state and, being true,
                            // also marks the check as done.
                            GlobalVar.ApplicationActivated = actForm._result;
                            GlobalVar.ActivationChecked = GlobalVar.ApplicationActivated;
                            if (actForm._result) 
                            {
                                try 
                                {
                                    // Errors while reloading the ribbon buttons are ignored, so a
                                    // successful activation still returns true.
                                    er.LoadButtons();
                                } catch { }
                            }
                        }
                    }
                    else GlobalVar.ApplicationActivated = false;
                }
            }
            // Only interactive checks are cached, so the next silent call queries the registry and
            // server again.
            GlobalVar.ActivationChecked = showActivationDialog ? GlobalVar.ApplicationActivated : false;
            return GlobalVar.ApplicationActivated;
        }
        /// <summary>
        /// Sends newGeocodes for the stored client id and returns the server's count. A missing id
        /// or any failure returns 0, which callers cannot tell apart from a real 0.
        /// </summary>
        internal static int getGeocodes(int newGeocodes)
        {
            string clientCode = "";
            int returnValue = 0;
            Helpers.Tracer tracer = new Helpers.Tracer();
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                {
                    if (key != null)
                    {
                        clientCode = key.GetValue("id").ToString();
                    }
                    else clientCode = "";
                }
                string strUserVersion = getVersion + "|" + GlobalVar.ExcelVersion;
                using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
                {
                    try
                    {
                        returnValue = RegServ.GetGeocodes(clientCode, strUserVersion, newGeocodes);
                    }
                    catch (Exception)
                    {
                        returnValue = 0;
                    }
                }
            }
            catch (Exception Ee)
            {
                tracer.Warn("reg error", Ee.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Same pattern as getGeocodes, calling the service's GetExportGeocodes.
        /// </summary>
        internal static int getSavedGeocodes(int newGeocodes)
        {
            string clientCode = "";
            int returnValue = 0;
            Helpers.Tracer tracer = new Helpers.Tracer();
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                {
                    if (key != null)
                    {
                        clientCode = key.GetValue("id").ToString();
                    }
                    else clientCode = "";
                }
                string strUserVersion = getVersion + "|" + GlobalVar.ExcelVersion;
                using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
                {
                    try
                    {
                        returnValue = RegServ.GetExportGeocodes(clientCode, strUserVersion, newGeocodes);
                    }
                    catch (Exception)
                    {
                        returnValue = 0;
                    }
                }
            }
            catch (Exception Ee)
            {
                tracer.Warn("reg error", Ee.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the server's GetMaxGeocodes value for the stored client id, or 0 on any failure.
        /// </summary>
        internal static int getMaxGeocodes()
        {
            string clientCode = "";
            int returnValue = 0;
            Helpers.Tracer tracer = new Helpers.Tracer();
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                {
                    if (key != null)
                    {
                        clientCode = key.GetValue("id").ToString();
                    }
                    else clientCode = "";
                }
                string strUserVersion = getVersion + "|" + GlobalVar.ExcelVersion;
                using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
                {
                    try
                    {
                        returnValue = RegServ.GetMaxGeocodes(clientCode, strUserVersion);
                    }
                    catch (Exception)
                    {
                        returnValue = 0;
                    }
                }
            }
            catch (Exception Ee)
            {
                tracer.Warn("reg error", Ee.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the server's GetMaxExportGeocodes value for the stored client id, or 0 on any
        /// failure.
        /// </summary>
        internal static int getMaxSavedGeocodes()
        {
            string clientCode = "";
            int returnValue = 0;
            Helpers.Tracer tracer = new Helpers.Tracer();
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                {
                    if (key != null)
                    {
                        clientCode = key.GetValue("id").ToString();
                    }
                    else clientCode = "";
                }
                string strUserVersion = getVersion + "|" + GlobalVar.ExcelVersion;
                using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
                {
                    try
                    {
                        returnValue = RegServ.GetMaxExportGeocodes(clientCode, strUserVersion);
                    }
                    catch (Exception)
                    {
                        returnValue = 0;
                    }
                }
            }
            catch (Exception Ee)
            {
                tracer.Warn("reg error", Ee.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Sends newRoutes for the stored client id and returns the server's GetRouting count, or 0
        /// on any failure.
        /// </summary>
        internal static int getRoutes(int newRoutes)
        {
            string clientCode = "";
            int returnValue = 0;
            Helpers.Tracer tracer = new Helpers.Tracer();
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                {
                    if (key != null)
                    {
                        clientCode = key.GetValue("id").ToString();
                    }
                    else clientCode = "";
                }
                string strUserVersion = getVersion + "|" + GlobalVar.ExcelVersion;
                using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
                {
                    try
                    {
                        returnValue = RegServ.GetRouting(clientCode, strUserVersion, newRoutes);
                    }
                    catch (Exception)
                    {
                        returnValue = 0;
                    }
                }
            }
            catch (Exception Ee)
            {
                tracer.Warn("reg error", Ee.Message);
            }
            return returnValue;
        }
        
        /// <summary>
        /// Sends newPlots for the stored client id and returns the server's GetPlots count, or 0 on
        /// any failure.
        /// </summary>
        internal static int getPlots(int newPlots)
        {
            string clientCode = "";
            int returnValue = 0;
            Helpers.Tracer tracer = new Helpers.Tracer();
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                {
                    if (key != null)
                    {
                        clientCode = key.GetValue("id").ToString();
                    }
                    else clientCode = "";
                }
                string strUserVersion = getVersion + "|" + GlobalVar.ExcelVersion;
                using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
                {
                    try
                    {
                        returnValue = RegServ.GetPlots(clientCode, strUserVersion, newPlots);
                    }
                    catch (Exception)
                    {
                        returnValue = 0;
                    }
                }
            }
            catch (Exception Ee)
            {
                tracer.Warn("reg error", Ee.Message);
            }
            return returnValue;
        }
        
        /// <summary>
        /// Reports an error title and message to the server under the stored client id. Nothing is
        /// sent when the id is missing, and every exception is swallowed.
        /// </summary>
        internal static void setError(string title, string message)
        {
            string clientCode = "";
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                {
                    if (key != null)
                    {
                        clientCode = key.GetValue("id").ToString();
                    }
                    else clientCode = "";
                }
                string strUserVersion = getVersion + "|" + GlobalVar.ExcelVersion;
                using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
                {
                    try
                    {
                        // Uses the async form of the call, and the method does not wait for a
                        // result.
                        RegServ.setErrorAsync(clientCode, strUserVersion, title, message);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// With null it only reads the stored "proxy" value. Otherwise it stores the argument first
        /// and returns what was read back, so setProxy("x") returns "x". Returns "" when absent or
        /// on error.
        /// </summary>
        internal static string setProxy(string useProxy = null)
        {
            string returnValue = "";
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                {
                    if (key != null)
                    {
                        if (useProxy != null) key.SetValue("proxy", useProxy);
                        if (key.GetValue("proxy") != null) returnValue = key.GetValue("proxy").ToString();
                    }
                    else returnValue = "";
                }
            }
            catch
            {
            }
            return returnValue;
        }
        
        /// <summary>
        /// Same read/write pattern as setProxy, using the "proxyAut" value.
        /// </summary>
        internal static string setProxyAut(string useProxy = null)
        {
            string returnValue = "";
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(baseKey, true))
                {
                    if (key != null)
                    {
                        if (useProxy != null) key.SetValue("proxyAut", useProxy);
                        if (key.GetValue("proxyAut") != null) returnValue = key.GetValue("proxyAut").ToString();
                    }
                    else returnValue = "";
                }
            }
            catch
            {
            }
            return returnValue;
        }

        /// <summary>
        /// Asks the server for the trial state of this machine. Only the reply "ValidTrial" gives
        /// true, and "NoTrial", "EvaluationExpired", a failed call or any other text give false.
        /// </summary>
        internal static bool getTrialStatus()
        {
            bool returnValue = false;
            Helpers.Tracer tracer = new Helpers.Tracer();
            string serverStatus = "";
            try
            {
                string strComputerID = SystemInformation.UserName.ToString();
                string strComputerDomain = SystemInformation.UserDomainName.ToString() + "\\" + strComputerID;
                string strComputerName = SystemInformation.ComputerName.ToString();
                string strFingerprint = FingerPrint.Value();
                using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
                {
                    try
                    {
                        serverStatus = RegServ.GetTrial(strComputerDomain, strComputerName, "ZenreVik", strFingerprint);
                    }
                    catch (Exception)
                    {
                        serverStatus = "Error";
                    }
                }
                if (serverStatus == "NoTrial") returnValue = false;
                else if (serverStatus == "ValidTrial") returnValue = true;
                else if (serverStatus == "EvaluationExpired") returnValue = false;
                else if (serverStatus == "Error") returnValue = false;
                else returnValue = false;
            }
            catch (Exception Ee)
            {
                tracer.Warn("getTrialStatus error", Ee.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Asks the server to move the stored license to this machine. Returns true only when the
        /// reply is exactly "Success".
        /// </summary>
        internal static bool TransferLicense()
        {
            bool returnValue = false;
            Helpers.Tracer tracer = new Helpers.Tracer();
            string serverStatus = "";
            string clientCode = "";
            string clientId = "";
            string username = "";
            string key = "";
            try
            {
                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(baseKey, true))
                {
                    if (regKey != null)
                    {
                        // If id, user or appid is missing, ToString on null throws, the outer
                        // catch logs it, and false is returned without contacting the server.
                        clientCode = regKey.GetValue("id").ToString();
                        clientId = regKey.GetValue("user").ToString();
                        key = regKey.GetValue("appid").ToString();
                    }
                    else
                    {
                        clientCode = "";
                        clientId = "";
                    }
                }
                
                string strUserVersion = getVersion+"|"+GlobalVar.ExcelVersion;
                
                string strComputerID = SystemInformation.UserName.ToString();
                string strComputerDomain = SystemInformation.UserDomainName.ToString() + "\\" + strComputerID;
                string strComputerName = SystemInformation.ComputerName.ToString();
                string strFingerprint = FingerPrint.Value();
                string strIP = getIP_HTML();
                if (strIP.Length > 30) strIP = strIP.Substring(0, 30);
                using (RegisterInstallation.Service RegServ = new RegisterInstallation.Service())
                {
                    try
                    {
                        serverStatus = RegServ.TransferLicense(strComputerDomain, strComputerName, "ZenreVik", clientId, strUserVersion, key, strFingerprint, strIP, clientCode);
                    }
                    catch (Exception Ee)
                    {
                        // The connection and error labels only prevent the "Success" match, so
                        // every failure returns false.
                        if (Ee is System.Net.WebException && serverStatus == "") serverStatus = "ConnectionError";
                        else if (serverStatus == "") serverStatus = "Error";
                    }
                }

                if (serverStatus.Equals("Success"))
                {
                    return true;
                }
                else return false;
            }
            catch (Exception Ee)
            {
                tracer.Warn("TransferLicense error", Ee.Message);
            }
            return returnValue;
        }
    }
}
