/*
 * Tests the certificate dialogs by answering them from within the test. Answer is armed before the
 * call that opens a dialog and polls every 200 ms for the newest modal form. When one is open, the
 * given action reads controls found by name and clicks a button, which closes the dialog and lets
 * the blocked call return. Select builds a two-certificate collection and checks the title and
 * message before choosing rows, so one helper covers single, multiple and cancelled selection.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ZalroRio.Tests
{
    /// <summary>
    /// Runs under Xvfb; a timer on the dialog's own thread answers it.
    /// </summary>
    public class DialogTests
    {
        /// <summary>
        /// Must be called before the code that opens the dialog, since ShowDialog blocks. The
        /// Windows Forms timer ticks in the modal dialog's message loop on the same thread, so the
        /// action may touch the form directly.
        /// </summary>
        private static void Answer(Action<Form> answer)
        {
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                // Before the dialog opens there is no modal form, and the tick simply waits for
                // the next one. LastOrDefault picks the most recently opened modal form.
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (form == null)
                    return;
                // Stopped before the action runs, so each Answer handles exactly one dialog.
                timer.Stop();
                answer(form);
            };
            timer.Start();
        }

        private static T Control<T>(Form form, string name) where T : Control
        {
            // Searches nested controls too, because the buttons sit inside a panel. Single fails
            // the test unless exactly one control has the name.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static Certificates Two()
        {
            var certificates = new Certificates();
            certificates.Add(TestData.Import("user.pem"));
            certificates.Add(TestData.Import("other.pem"));
            return certificates;
        }

        private static ICertificates Select(bool multiple, Action<ListView> choose, string button)
        {
            Answer(form =>
            {
                Assert.Equal("Choose", form.Text);
                Assert.Equal("for signing", Control<Label>(form, "message").Text);
                choose(Control<ListView>(form, "certificates"));
                Control<Button>(form, button).PerformClick();
            });
            // Blocks until the answer clicks a button. Two adds user.pem and then other.pem, so
            // row 0 is user.pem and row 1 is other.pem.
            return Two().Select("Choose", "for signing", multiple);
        }

        [Fact]
        public void DisplayShowsTheCertificateAndCloses()
        {
            string shown = null;
            Answer(form =>
            {
                shown = Control<TextBox>(form, "details").Text;
                Control<Button>(form, "ok").PerformClick();
            });

            TestData.Import("user.pem").Display();

            Assert.Contains("Subject: O=ZalroRio, CN=ZalroRio User", shown);
            Assert.Contains("Serial number: 1A2B3C", shown);
            Assert.Contains("Thumbprint: BBE83D33675AB43D49A880AB6B35DE5863C370FA", shown);
        }

        [Fact]
        public void SelectReturnsTheChosenCertificates()
        {
            // Row 1 is other.pem, so its serial 4D5E comes back.
            var one = Select(false, list => list.Items[1].Selected = true, "ok");
            Assert.Equal(1, one.Count);
            Assert.Equal("4D5E", one.Item(0).SerialNumber);

            var two = Select(true, list => { list.Items[0].Selected = true; list.Items[1].Selected = true; }, "ok");
            Assert.Equal(2, two.Count);

            // Cancel returns an empty collection even though a row is selected.
            var none = Select(true, list => list.Items[0].Selected = true, "cancel");
            Assert.Equal(0, none.Count);
        }
    }
}
