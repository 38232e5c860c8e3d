/*
 * Tests the add-in's licence gating and its About and Help commands under xUnit. ModalWatch finds
 * the modal forms that are open, records them and closes them, so a test does not block on a
 * dialog. A test creates the watch before the AddIn and passes it an action that fills in or
 * clicks each dialog. While the add-in waits in a dialog's message loop, the watch's timer ticks:
 * it runs that action, stores the form's caption and texts in Seen, and closes any form still
 * showing. Reply clicks a button and records the text of the form's last label, and the tests
 * compare those texts with the expected refusals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ZenreVik.Tests
{
    /// <summary>Closes every modal dialog the add-in opens (after act), noting its caption and texts.</summary>
    internal sealed class ModalWatch : IDisposable
    {
        /// <summary>
        /// This is the WinForms timer, so Tick runs only while a message loop is pumping, such as
        /// the loop inside a modal dialog's ShowDialog; that is how it reaches dialogs while the
        /// add-in is blocked on them.
        /// </summary>
        readonly Timer timer = new Timer { Interval = 50 };
        /// <summary>
        /// Holds one "caption: texts" entry for each dialog handled, in the order the dialogs were
        /// found.
        /// </summary>
        internal readonly List<string> Seen = new List<string>();

        internal ModalWatch(Action<Form> act = null)
        {
            timer.Tick += (s, e) =>
            {
                // The timer is stopped during a pass because act or Close can pump a nested
                // message loop, which would otherwise re-enter this handler; it is restarted after
                // the pass.
                timer.Stop();
                // ToList takes a snapshot first, because closing a form changes
                // Application.OpenForms while the loop is still running.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                {
                    act?.Invoke(f);
                    Seen.Add(f.Text + ": " + Texts(f));
                    // act may already have closed the form through a button click, so only a form
                    // that is still visible and not disposed is closed here.
                    if (!f.IsDisposed && f.Visible)
                        f.Close();
                }
                timer.Start();
            };
            timer.Start();
        }

        static string Texts(Control c)
        {
            // Reads the non-public instance field msgbox_text when the control's type declares it;
            // when the field is absent the null adds nothing to the result.
            object msg = c.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(c);
            // Recurses depth-first, so each child's text is followed by the texts of its own
            // descendants.
            return msg + string.Join(" ", c.Controls.Cast<Control>().Select(x => x.Text + " " + Texts(x)));
        }

        /// <summary>
        /// Ampersand mnemonics are stripped before matching, so "&amp;Yes" matches "Yes"; First
        /// throws if no button carries that text.
        /// </summary>
        internal static void Click(Form f, string button) => f.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();

        public void Dispose() => timer.Dispose();
    }

    public class LicenceTests
    {
        static void Reply(Form f, string button, List<string> replies)
        {
            // The click runs first, then the form's last Label is read, which is where the tests
            // expect the resulting message to appear.
            ModalWatch.Click(f, button);
            replies.Add(f.Controls.OfType<Label>().Last().Text);
        }

        [Fact]
        public void J2_ActivationKeyIsRefused()
        {
            List<string> replies = new List<string>();
            // The watch is created before the AddIn, so dialogs raised while the AddIn is being
            // constructed are answered as well.
            using (new ModalWatch(f =>
            {
                f.Controls.OfType<TextBox>().Last().Text = "ZV-TEST-KEY";
                Reply(f, "Activate", replies);
            }))
            using (AddIn addIn = new AddIn(activated: false))
            {
                // Exactly one refusal was recorded during construction, before any ribbon button
                // was clicked.
                Assert.Single(replies);
                Assert.True(addIn.Ribbon.btnActivate.Visible);
                addIn.Ribbon.btnActivate.PerformClick();
                // Clicking Activate brings the dialog back; the key is refused a second time and
                // the button stays available.
                Assert.Equal(2, replies.Count);
                Assert.All(replies, r => Assert.StartsWith("Activation failed: The licence key 'ZV-TEST-KEY' is not registered", r));
                Assert.True(addIn.Ribbon.btnActivate.Visible);
                Assert.False(GlobalVar.ApplicationActivated);
                Assert.False(GlobalVar.ActivationChecked);
            }
        }

        [Fact]
        public void GatedJobsStopAtTheActivationDialog()
        {
            List<string> replies = new List<string>();
            using (ModalWatch watch = new ModalWatch(f =>
            {
                if (f is Controls.ActivationForm)
                {
                    Reply(f, "Trial", replies);
                    Reply(f, "Transfer", replies);
                }
            }))
            using (AddIn addIn = new AddIn(activated: false))
            {
                ZenreVikRibbon r = addIn.Ribbon;
                Microsoft.Office.Tools.Ribbon.RibbonControl[] gated = { r.btnAddMap, r.btnExcelData, r.btnThematic, r.btnHeatMap, r.btnClustering, r.btnSaveProject, r.btnAddMapLayer };
                // Dialogs seen during construction are cleared, so the count below covers only the
                // gated clicks.
                watch.Seen.Clear();
                foreach (Microsoft.Office.Tools.Ribbon.RibbonControl button in gated)
                    button.PerformClick();
                // Each gated button produced exactly one activation dialog and did nothing more.
                Assert.Equal(gated.Length, watch.Seen.Count);
                Assert.All(watch.Seen, t => Assert.StartsWith("Activate ZenreVik", t));
                // Each dialog yields the same two replies, and Distinct reduces them to one of
                // each, in order.
                Assert.Equal(new[] { "No trial available for this computer.", "License transfer refused." }, replies.Distinct());
                Assert.False(r.mapForm.Visible);
                Assert.Empty(r.mapForm.getMapBox().Map.Layers);
                Assert.False(GlobalVar.ApplicationActivated);
            }
        }

        [Fact]
        public void J3_AboutAndHelp()
        {
            using (AddIn addIn = new AddIn())
            using (ModalWatch watch = new ModalWatch())
            {
                addIn.Ribbon.btnAbout.PerformClick();
                string about = watch.Seen.Single();
                Assert.StartsWith("About ZenreVik: ZenreVik", about);
                Assert.Contains("Version " + Security.RegistrationCheck.getVersion, about);

                // Mono 6.8 refuses to shell-open an address (even with xdg-open installed); BROWSER keeps any opener from waiting.
                Environment.SetEnvironmentVariable("BROWSER", "true");
                // Record.Exception captures any throw instead of failing the test, so the outcome
                // can be checked for each runtime.
                Exception help = Record.Exception(() => addIn.Ribbon.btnHelp.PerformClick());
                // Type.GetType("Mono.Runtime") returns non-null only when running on Mono.
                if (Type.GetType("Mono.Runtime") == null)
                    Assert.Null(help);
                else
                    Assert.True(help is System.ComponentModel.Win32Exception && help.StackTrace.Contains("btnHelp_Click"), help?.ToString());
                // Help added no dialog, so About's entry is still the only one in Seen.
                Assert.Single(watch.Seen);
            }
        }
    }
}
