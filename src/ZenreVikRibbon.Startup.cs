using System;
using System.Linq;
using System.Data.SQLite;

using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Interop.Excel;

using System.Windows.Forms;

using GeoAPI.Geometries;
using System.Net;
using System.Net.Http;
using Microsoft.Office.Tools.Excel;
using NetTopologySuite.Geometries;
using System.Threading.Tasks;
using Excel = Microsoft.Office.Interop.Excel;
using System.ComponentModel;
using ZenreVik.Forms;
using DotSpatial.Projections;

namespace ZenreVik
{
    public partial class ZenreVikRibbon : RibbonBase
    {
        /// <summary>
        /// Runs as the worker's DoWork, off the ribbon's thread. It settles the proxy first, builds
        /// the shared HttpClient on that proxy, then checks activation. It starts the message and
        /// version checks without waiting for them, so it can finish before they do.
        /// </summary>
        private void startupChecks(object sender, DoWorkEventArgs e)
        {

            if (GlobalVar.checkProxy)
            {
                try
                {
                    string proxy = Security.RegistrationCheck.setProxy(null);
                    string proxyAuth = Security.RegistrationCheck.setProxyAut(null);
                    if (proxy.Contains(";"))
                    {
                        // The stored value has the form "host;port", for example "host;8080",
                        // which gives WebProxy("host", 8080). A port that is not a number throws
                        // and is caught below, leaving DefaultWebProxy unchanged.
                        WebRequest.DefaultWebProxy = new WebProxy(proxy.Split(';')[0], Convert.ToInt32(proxy.Split(';')[1]));
                    }
                    else if (proxy.ToLower().Equals("def") || proxy.ToLower().Equals("true"))
                    {
                        // Matching is case-insensitive, so "DEF" and "True" also select the system
                        // proxy.
                        WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                    }
                    else
                    {
                        // Any other value, including an empty string, means no proxy.
                        WebRequest.DefaultWebProxy = null;
                    }


                    // Credentials are set only when a proxy object exists.
                    if (WebRequest.DefaultWebProxy != null)
                    {
                        if (proxyAuth.Contains(";"))
                        {
                            // The form is "user;password". Only the first two ';'-separated parts
                            // are used, so a password containing ';' is cut at it.
                            WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(proxyAuth.Split(';')[0], proxyAuth.Split(';')[1]);
                        }
                        else if (proxyAuth.ToLower().Equals("def") || proxyAuth.ToLower().Equals("true"))
                        {
                            WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
                        }
                        else
                        {
                            WebRequest.DefaultWebProxy.Credentials = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    tracer.Warn("startupChecks setProxy", ex.Message);
                };

            }

            // The single & evaluates both operands, so getOnlineServiceCode is read even when
            // checkProxy is already set. This fallback runs only when the proxy settings were not
            // applied above and the online code is -1.
            if (ZenreVik.Security.RegistrationCheck.getOnlineServiceCode == -1 & !GlobalVar.checkProxy)
            {
                GlobalVar.checkProxy = true;
                try
                {
                    WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                }
                catch (Exception ex)
                {
                    tracer.Warn("startupChecks setProxy", ex.Message);
                };

                if (Security.RegistrationCheck.getOnlineServiceCode > -1)
                {
                    // Storing "true" makes the first branch pick the system proxy on later runs,
                    // because it treats "true" like "def".
                    Security.RegistrationCheck.setProxy("true");
                }
            }

            // This must follow both proxy blocks so that HttpClient uses the final
            // DefaultWebProxy. With no proxy, UseProxy is false and requests go out directly.
            GlobalVar.httpClient = new HttpClient(new HttpClientHandler()
            {
                Proxy = WebRequest.DefaultWebProxy,
                UseProxy = WebRequest.DefaultWebProxy != null
            });

            // These defaults remain if a getter below throws.
            string id = "-99";
            string versie = "0";
            try
            {
                id = ZenreVik.Security.RegistrationCheck.getID;
            }
            catch { }
            try
            {
                versie = ZenreVik.Security.RegistrationCheck.getVersion;
            }
            catch { }
            try
            {
                // Show Activate button ?
                Task<bool> t = Task<bool>.Factory.StartNew(() => rc.isActivated(false, this));
                // Blocks this background thread until isActivated returns, so startupFinished does
                // not run before the activation state is known.
                Task.WaitAll(t);
                bool bRes = t.Result;
                btnActivate.Visible = !bRes;
                // Codes ending in "9" always show Activate. Code "0" shows it relabelled
                // "Upgrade".
                if (Security.RegistrationCheck.getServiceCode.EndsWith("9"))
                {
                    btnActivate.Visible = true;
                }
                else if (Security.RegistrationCheck.getServiceCode.Equals("0"))
                {
                    btnActivate.Visible = true;
                    btnActivate.Label = "Upgrade";
                }
            }
            catch (Exception ex)
            {
                tracer.Warn("startupChecks Activation", ex.Message);
            };

            // Check new Messages
            try
            {
                // The task is not awaited. An exception thrown inside it is not seen by this
                // catch, only a failure to start it.
                Task.Factory.StartNew(() =>
                {
                    string newMessage = rc.getMessage(id, versie);
                    // Turns literal backslash-n sequences in the message text into real line
                    // breaks.
                    newMessage = newMessage.Replace(@"\n", Environment.NewLine);
                    // An empty or whitespace-only message shows nothing.
                    if (newMessage.Trim().Length > 0)
                    {
                        // Shown on the ribbon's thread: this task's thread has no message loop.
                        mUiContext.Post(o =>
                        {
                            Notification tf = new Notification(newMessage, 10000);
                            tf.Show();
                        }, null);
                    }
                });
            }
            catch { }

            // Check new Version
            try
            {
                Task.Factory.StartNew(() =>
                {
                    // The reply is expected as "released|coming|downloadUrl". Fewer than three
                    // parts skips the whole check.
                    string sNewVersion = rc.getNewVersion(versie).Trim();
                    string[] aRes = sNewVersion.Split('|');
                    if (aRes.Length > 2)
                    {
                        string sVersionNumber = aRes[0];
                        string sPublishedVersion = aRes[1];

                        // Check for published version
                        Version vNewVersion = new Version(sVersionNumber);
                        Version vThisVersion = new Version(versie);
                        // Version compares component by component, not as text. For example, 2.10
                        // > 2.9 because 10 > 9.
                        if (vNewVersion > vThisVersion)
                        {
                            // The ribbon's controls are changed on the ribbon's thread.
                            mUiContext.Post(o =>
                            {
                                btnDownloadUpdate.Visible = true;
                                // Adds a new handler each time this runs.
                                btnDownloadUpdate.Click += delegate {
                                    Uri downloadUri;
                                    // Only absolute http or https addresses are opened. Anything
                                    // else makes the click do nothing.
                                    if (Uri.TryCreate(aRes[2].Trim(), UriKind.Absolute, out downloadUri)
                                        && (downloadUri.Scheme == Uri.UriSchemeHttps || downloadUri.Scheme == Uri.UriSchemeHttp))
                                    {
                                        System.Diagnostics.Process.Start(downloadUri.AbsoluteUri);
                                    }
                                };
                            }, null);

                        }

                        // Check for comming version (30 %)
                        if (DateTime.Now.Day % 3 == 0)
                        {
                            // Days 3, 6, …, 30 pass the Day % 3 test, which is 10 days in a 31-day
                            // month.
                            Version vComingVersion = new Version(sPublishedVersion);
                            if (vComingVersion > vThisVersion)
                            {
                                Notification tf = new Notification("A new version of ZenreVik is now available! Download the update at: ", "ZenreVik new version", "https://www.product-site.example/update", aRes[2], 10000);
                                tf.ShowDialog();
                            }
                        }
                    }
                });
            }
            catch { }

        }
        /// <summary>
        /// Runs after startupChecks ends. The worker raises this on the context captured by
        /// RunWorkerAsync. The order is: defaults first, then tiers by numeric service code, then
        /// one user- or suffix-specific block, then the "9" suffix last so that it wins.
        /// </summary>
        private void startupFinished(object sender, RunWorkerCompletedEventArgs e)
        {

            addBaseMapButtons();

            // Activate/Deactivate Buttons
            try
            {
                btnMapInfo.Visible = false;
                grpCalculations.Visible = true;
                btnCalcStats.Enabled = false;
                grpDrawing.Visible = false;
                btnFindLocation.Enabled = true;
                ebLocation.Enabled = true;
                btnReverseGeocode.Visible = false;
                btnCalcDrivetimes.Visible = false;

                btnThematic.Enabled = true;

                // Save Image
                btnSaveImage_2x.Enabled = true;
                btnSaveImage_4x.Enabled = true;


                btnSaveImage_8x.Visible = false;
                
                // PDF
                btnPDF_Layered_2x.Enabled = true;
                btnPDF_Regular_2x.Enabled = true;
                btnPDF_Layered_4x.Enabled = true;
                btnPDF_Regular_4x.Enabled = true;


                btnPDF_Layered_8x.Visible = false;
                btnPDF_Regular_8x.Visible = false;
                
                // Project
                btnSaveProject.Enabled = false;
                btnAddMapLayer.Enabled = false;
                grpProject.Visible = true;
                cbFindCountries.Visible = false;

                grpFind.Visible = true;

                //Selection

                btnSelectionType_SelectBox.Enabled = true;
                btnSelectionType_SelectPoly.Enabled = true;

                btnSelectionType_SelectBoundary.Enabled = true;
                btnSelectionType_SelectCircle.Enabled = false;
                btnSelectionType_SelectIsochrone.Enabled = false;
                btnSelectionType_SelectIsochroneWalk.Enabled = false;

                btnSelectionType_SelectIsochroneTransit.Visible = false;
                btnSelectionType_SelectIsochroneTransit.Enabled = false;

                btnCalcTravelOrder.Visible = false;
                btnCalcTravelMatrix.Visible = false;
                
                btnDrawingType_FreeLines.Visible = false;
                btnDrawingType_IsochroneCar.Enabled = false;
                btnDrawingType_IsochroneWalk.Enabled = false;

                // A null code converts to 0 and lands here. An empty or non-numeric code throws,
                // the catch below runs, and the buttons keep whatever was set before the throw.
                if (Convert.ToInt32(Security.RegistrationCheck.getServiceCode) < 10)
                {
                    btnThematic.Enabled = false;
                    btnSaveImage_2x.Enabled = false;
                    btnSaveImage_4x.Enabled = false;
                    ebLocation.Enabled = false;
                    btnFindLocation.Enabled = false;

                    btnPDF_Layered_Normal.Enabled = false;
                    btnPDF_Layered_2x.Enabled = false;
                    btnPDF_Regular_2x.Enabled = false;
                    btnPDF_Layered_4x.Enabled = false;
                    btnPDF_Regular_4x.Enabled = false;
                    btnSaveProject.Enabled = false;
                    btnAddMapLayer.Enabled = false;
                    btnSelectionType_SelectBox.Enabled = false;
                    btnSelectionType_SelectPoly.Enabled = false;
                    btnSelectionType_SelectBoundary.Enabled = false;
                    btnCalcStats.Enabled = false;
                }
                else if (Convert.ToInt32(Security.RegistrationCheck.getServiceCode) < 30 && !Convert.ToInt32(Security.RegistrationCheck.getServiceCode).Equals(10))
                {
                    btnThematic.Enabled = false;
                    btnSaveImage_2x.Enabled = false;
                    btnSaveImage_4x.Enabled = false;
                    btnFindLocation.Enabled = false;
                    btnPDF_Layered_Normal.Enabled = false;
                    btnPDF_Layered_2x.Enabled = false;
                    btnPDF_Regular_2x.Enabled = false;
                    btnPDF_Layered_4x.Enabled = false;
                    btnPDF_Regular_4x.Enabled = false;
                    btnSaveProject.Enabled = false;
                    btnAddMapLayer.Enabled = false;
                    btnSelectionType_SelectBox.Enabled = false;
                    btnSelectionType_SelectPoly.Enabled = false;
                    btnSelectionType_SelectBoundary.Enabled = false;
                    btnCalcStats.Enabled = false;
                }
                else if (Convert.ToInt32(Security.RegistrationCheck.getServiceCode) < 40 && !Convert.ToInt32(Security.RegistrationCheck.getServiceCode).Equals(10))
                {
                    btnThematic.Enabled = true;
                    btnSaveImage_2x.Enabled = false;
                    btnSaveImage_4x.Enabled = false;
                    btnFindLocation.Enabled = true;
                    btnPDF_Layered_Normal.Enabled = false;
                    btnPDF_Layered_2x.Enabled = false;
                    btnPDF_Regular_2x.Enabled = false;
                    btnPDF_Layered_4x.Enabled = false;
                    btnPDF_Regular_4x.Enabled = false;
                    btnSaveProject.Enabled = false;
                    btnAddMapLayer.Enabled = false;
                    btnSelectionType_SelectBox.Enabled = false;
                    btnSelectionType_SelectPoly.Enabled = false;
                    btnSelectionType_SelectBoundary.Enabled = false;
                    btnCalcStats.Enabled = false;
                }
                else if (Security.RegistrationCheck.getServiceCode.StartsWith("4") || Security.RegistrationCheck.getServiceCode.StartsWith("5") || Security.RegistrationCheck.getServiceCode.Equals("99") || Convert.ToInt32(Security.RegistrationCheck.getServiceCode).Equals(10))
                {
                    btnThematic.Enabled = true;
                    btnPDF_Layered_Normal.Enabled = true;
                    btnSaveProject.Enabled = true;
                    btnAddMapLayer.Enabled = true;
                    btnSelectionType_SelectCircle.Enabled = true;
                }
                // Code 10 additionally shows the 8x exports.
                if (Convert.ToInt32(Security.RegistrationCheck.getServiceCode).Equals(10))
                {
                    btnSaveImage_8x.Visible = true;
                    btnPDF_Layered_8x.Visible = true;
                    btnPDF_Regular_8x.Visible = true;
                }



                // Codes starting with "5" switch the geocoder and hide the Find group.
                if (Security.RegistrationCheck.getServiceCode.StartsWith("5"))
                {
                    GlobalVar.Geocoder = "Spectrum";
                    btnMapInfo.Visible = false;
                    grpFind.Visible = false;
                }
                // Only the first matching branch of this chain applies. A matching username with
                // versionOverride below 0 takes precedence over every suffix rule that follows.
                if (Security.RegistrationCheck.getUsername.EndsWith("vendor.example") && GlobalVar.versionOverride < 0)
                {
                    btnMapInfo.Visible = true;
                    btnSelectionType_SelectCircle.Enabled = true;
                    btnSelectionType_SelectIsochrone.Enabled = true;
                    btnSelectionType_SelectIsochroneWalk.Enabled = true;

                    btnSelectionType_SelectIsochroneTransit.Visible = true;
                    btnSelectionType_SelectIsochroneTransit.Enabled = true;

                    btnCalcTravelOrder.Visible = true;
                    btnCalcTravelMatrix.Visible = true;

                    btnDrawingType_FreeLines.Visible = true;
                    btnDrawingType_IsochroneCar.Enabled = true;
                    btnDrawingType_IsochroneWalk.Enabled = true;

                    btnCalcStats.Enabled = true;
                    grpDrawing.Visible = true;

                    btnReverseGeocode.Visible = true;
                    btnCalcDrivetimes.Visible = true;
                    btnSaveProject.Enabled = true;
                    btnAddMapLayer.Enabled = true;


                    btnSaveImage_8x.Visible = true;
                    btnPDF_Layered_8x.Visible = true;
                    btnPDF_Regular_8x.Visible = true;
                }
                else if (Security.RegistrationCheck.getServiceCode.EndsWith("1"))
                {
                    btnCalcStats.Enabled = true;
                    btnCalcDrivetimes.Visible = true;
                    btnSelectionType_SelectIsochrone.Enabled = false;
                    btnSelectionType_SelectIsochroneWalk.Enabled = false;
                    btnDrawingType_FreeLines.Visible = false;
                }
                else if (Security.RegistrationCheck.getServiceCode.EndsWith("2"))
                {
                    btnCalcStats.Enabled = true;
                    grpDrawing.Visible = true;
                    btnCalcDrivetimes.Visible = true;
                    btnSelectionType_SelectCircle.Enabled = true;
                    btnSelectionType_SelectIsochrone.Enabled = true;
                    btnSelectionType_SelectIsochroneWalk.Enabled = true;
                    btnDrawingType_FreeLines.Visible = false;
                    btnDrawingType_IsochroneCar.Enabled = true;
                    btnDrawingType_IsochroneWalk.Enabled = true;
                }
                else if (Security.RegistrationCheck.getServiceCode.Equals("43"))
                {
                    btnCalcStats.Enabled = true;
                    btnSelectionType_SelectCircle.Enabled = true;
                    btnSelectionType_SelectIsochrone.Enabled = true;
                    btnSelectionType_SelectIsochroneWalk.Enabled = true;
                    grpDrawing.Visible = true;
                    btnDrawingType_FreeLines.Visible = false;
                    btnDrawingType_IsochroneCar.Enabled = false;
                    btnDrawingType_IsochroneWalk.Enabled = false;
                }
                else if (Security.RegistrationCheck.getUsername.EndsWith("customer-a.example") || Security.RegistrationCheck.getUsername.EndsWith("customer-b.example"))
                {
                    btnSelectionType_SelectCircle.Enabled = true;
                    btnSelectionType_SelectIsochrone.Enabled = true;
                    btnSelectionType_SelectIsochroneWalk.Enabled = true;
                }
                else if (Security.RegistrationCheck.getUsername.ToLower().Equals("user@customer-c.example"))
                {
                    btnMapInfo.Visible = true;
                    btnSelectionType_SelectCircle.Enabled = true;
                    btnSelectionType_SelectIsochrone.Enabled = true;
                    btnSelectionType_SelectIsochroneWalk.Enabled = true;
                }
                else if (!Security.RegistrationCheck.getServiceCode.StartsWith("8") && !Security.RegistrationCheck.getServiceCode.StartsWith("7") && Security.RegistrationCheck.getUsername.ToLower().EndsWith("customer-d.example"))
                {
                    btnMapInfo.Visible = true;
                    btnCalcDrivetimes.Visible = true;
                }

                // Applied after the chain, independent of it. For example, "39" and "99" keep
                // statistics on but lose the 2x and 4x exports.
                if (Security.RegistrationCheck.getServiceCode.EndsWith("9"))
                {
                    btnCalcStats.Enabled = true;
                    btnSaveImage_2x.Enabled = false;
                    btnPDF_Layered_2x.Enabled = false;
                    btnPDF_Regular_2x.Enabled = false;
                    btnSaveImage_4x.Enabled = false;
                    btnPDF_Layered_4x.Enabled = false;
                    btnPDF_Regular_4x.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception leaves the ribbon with the buttons set so far.
                tracer.Warn("ZenreVikRibbon_Load  Registration Error", ex.Message);
            }

        }


        private ProjectionInfo mapProjection()
        {
            return (mapForm.mapProjection);
        }

        /// <summary>
        /// Handlers are attached before RunWorkerAsync so that completion is never missed.
        /// RunWorkerCompleted comes back on the context of the thread that calls this, so that
        /// thread decides where startupFinished touches the ribbon.
        /// </summary>
        internal void LoadButtons()
        {
            // given actions are done initially in a background thread after the form is loaded.

            try
            {
                // background work to improve ribbon load
                bw = new BackgroundWorker();
                bw.WorkerSupportsCancellation = true;
                bw.WorkerReportsProgress = true;
                bw.DoWork += new DoWorkEventHandler(startupChecks);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(startupFinished);

                // kick off the background thread. the thread is cancellable. 
                if (!bw.IsBusy)
                {
                    bw.RunWorkerAsync();
                }
            }
            catch { }

        }




    }
}
