/*
 * Each Warn or ErrorLog call first forwards the base and message to RegistrationCheck.setError,
 * then, while cErrorMessage is true, creates the folder if needed, deletes the log once it exceeds
 * 1 MiB, and appends one timestamped line. The two methods differ only in the "warn" or "error"
 * tag. The file is opened and closed on every call, so no handle stays open between calls.
 */
using System;
using System.IO;

namespace ZenreVik.Helpers
{
    /// <summary>
    /// Writes warnings and errors to ZenreVik\Error.log under the user's roaming AppData folder.
    /// Every failure is swallowed, so logging never throws to the caller.
    /// </summary>
    class Tracer
    {
        /// <summary>
        /// Nothing in this class changes it, so the file steps always run.
        /// </summary>
        bool cErrorMessage = true;
        /// <summary>
        /// Replace strips a "file:\" prefix if one appears in the path.
        /// </summary>
        private string sPathName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZenreVik\\Error.log").Replace(@"file:\", "");
        private string sFolderName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZenreVik\\").Replace(@"file:\", "");

        /// <summary>
        /// These are static, computed once when the type is first used, so sErrorTime holds that
        /// day rather than the day of each call.
        /// </summary>
        static string sYear = DateTime.Now.Year.ToString();
        static string sMonth = DateTime.Now.Month.ToString();
        static string sDay = DateTime.Now.Day.ToString();

        /// <summary>
        /// One-digit month or day gets a leading zero: month "3" and day "7" give year + "03" +
        /// "07", while "12" stays as is.
        /// </summary>
        string sErrorTime = sYear +
                                  (sMonth.Length > 1 ? sMonth :
                                                        "0" + sMonth) +
                                  (sDay.Length > 1 ? sDay :
                                                      "0" + sDay);

        internal void Warn(string sErrBase, string sErrMsg)
        {
            #region Error Log 
            try
            {
                // Runs before the cErrorMessage check, and its exceptions are swallowed, so a
                // failure there does not block the file write.
                ZenreVik.Security.RegistrationCheck.setError(sErrBase, sErrMsg);
            }
            catch
            {
            }
            if (cErrorMessage)
            {
                #region Create Folder
                try
                {
                    if (!Directory.Exists(sFolderName))
                    {
                        Directory.CreateDirectory(sFolderName);
                    }
                }
                catch
                {
                }
                #endregion
                #region Activate Error-Tracer
                try
                {
                    // 1048576 bytes is 1 MiB; the whole log is deleted rather than trimmed, so all
                    // older entries are lost at once.
                    if (File.Exists(sPathName) && new FileInfo(sPathName).Length > 1048576)
                    {
                        File.Delete(sPathName);
                    }
                    // Append mode creates the file if missing; if it cannot be opened, for example
                    // while another process holds it, the line is silently lost.
                    using (StreamWriter sw = new StreamWriter(sPathName, true))
                    {
                        // Uses the current culture's short date and long time formats, so the
                        // stamp text varies with locale.
                        string stamp = DateTime.Now.ToShortDateString().ToString()
                                                    + " " + DateTime.Now.ToLongTimeString().ToString() +
                                                    " warn ==> ";

                        // Line shape is stamp, then base, then " ;  ", then message.
                        sw.WriteLine(stamp + sErrBase + " ;  " + sErrMsg);
                        sw.Flush();
                    }
                }
                catch
                {
                }
                #endregion
            }
            #endregion
        }
        /// <summary>
        /// Same sequence as Warn, tagged "error" instead of "warn".
        /// </summary>
        internal void ErrorLog(string sErrBase, string sErrMsg)
        {
            #region Error Log 
            try
            {
                ZenreVik.Security.RegistrationCheck.setError(sErrBase, sErrMsg);
            }
            catch
            {
            }
            if (cErrorMessage)
            {
                #region Create Folder
                try
                {
                    if (!Directory.Exists(sFolderName))
                    {
                        Directory.CreateDirectory(sFolderName);
                    }
                }
                catch
                {
                }
                #endregion
                #region Activate Error-Tracer
                try
                {
                    if (File.Exists(sPathName) && new FileInfo(sPathName).Length > 1048576)
                    {
                        File.Delete(sPathName);
                    }
                    using (StreamWriter sw = new StreamWriter(sPathName, true))
                    {
                        string stamp = DateTime.Now.ToShortDateString().ToString()
                                                    + " " + DateTime.Now.ToLongTimeString().ToString() +
                                                    " error ==> ";

                        sw.WriteLine(stamp + sErrBase + " ;  " + sErrMsg);
                        sw.Flush();
                    }
                }
                catch
                {
                }
                #endregion
            }
            #endregion
        }

    }
}
