/*
 * Tests Form1 by reaching its private fields, controls and Click handlers through reflection, on
 * the xUnit thread that creates and shows the form. A WinForms timer on that thread closes every
 * other open form and records its text, so handlers that show message boxes or the save dialog
 * return instead of blocking. Start copies what Get Start sets up once its dialog returns OK, then
 * the test sends UDP datagrams or TCP messages to loopback and pumps messages until the worker's
 * text shows up. The log file on disk and the Tb_Generic text are then checked against the sent
 * codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// WinForms on two threads at once hangs under Mono.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GCSDK.Tests {

    /// <summary>
    /// Drives Form1 as the program joins it. Receiving starts as b_gcstart_Click does once its
    /// modal save dialog returns OK; message boxes are answered by a timer on the test thread.
    /// </summary>
    public class Form1Tests : IDisposable {
        /// <summary>
        /// Binding flags for every reflection lookup here, since all Form1 members used are private
        /// instance ones.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Controls Get Start disables while receiving; AssertInputsEnabled expects the "t_addr"
        /// ones to follow chkViewAll separately.
        /// </summary>
        private static readonly String[] Inputs =
            { "b_gcstart", "t_addr1", "t_addr2", "t_addr3", "t_addr4", "Tb_Port", "Cb_Protocol", "chkViewAll" };

        private readonly Form1 form = new Form1();
        /// <summary>
        /// This timer only ticks while the test thread pumps messages, either in PumpUntil or in
        /// the loop of a modal dialog opened by a handler.
        /// </summary>
        private readonly System.Windows.Forms.Timer dialogCloser = new System.Windows.Forms.Timer();
        private readonly List<String> messages = new List<String>();
        /// <summary>
        /// GetTempFileName creates the empty file; every Start appends to it, so a test that starts
        /// twice reads the lines of both runs.
        /// </summary>
        private readonly String logPath = Path.GetTempFileName();
        private readonly int port;
        private FileStream log;
        private Thread worker;

        public Form1Tests()
        {
            form.Show();
            dialogCloser.Interval = 50;
            // The snapshot via ToList is needed because closing a dialog removes it from
            // Application.OpenForms during the loop.
            dialogCloser.Tick += (sender, e) => {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList()) {
                    FieldInfo text = dialog.GetType().GetField("msgbox_text", Private);
                    // Dialogs with a private msgbox_text field report that; any other form reports
                    // its caption.
                    messages.Add(text == null ? dialog.Text : (String)text.GetValue(dialog));
                    dialog.Close();
                }
            };
            dialogCloser.Start();

            // Binding to port 0 lets the system pick a free port, which is released at once and
            // reused by every Start and send in this test.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }

        public void Dispose()
        {
            // Stop is pressed only when a worker is still set, so the thread does not outlive the
            // test.
            if (!form.IsDisposed && Field<Thread>("m_th") != null) {
                Click("b_gcstop");
            }
            dialogCloser.Dispose();
            form.Dispose();
            File.Delete(logPath);
        }

        [Fact]
        public void Udp_CodeAfterGC_IsLoggedToFileAndTextBox()
        {
            Start("UDP", "127.0.0.1", false);
            SendUdp("127.0.0.1", "GC", "E101");
            PumpUntil(() => Shown.Contains("E101"));
            Stop();

            Assert.Equal(new[] { "E101" }, LoggedCodes());
            // The text box must begin with the start banner followed by exactly the first logged
            // line, so both outputs show the same line.
            Assert.StartsWith("Event Code Get Start\r\n" + LoggedLines()[0] + "\r\n", Shown);
        }

        [Fact]
        public void Udp_LogsOnlyCodesAfterGCFromTheTarget_UnlessViewAll()
        {
            Start("UDP", "127.0.0.2", false);
            // Sent without a preceding "GC", so it is not expected in the log.
            SendUdp("127.0.0.2", "E200");
            // Follows "GC" but comes from an address other than the target, so it is expected only
            // when chkViewAll is checked.
            SendUdp("127.0.0.1", "GC", "E201");
            SendUdp("127.0.0.2", "GC", "E202");
            PumpUntil(() => Shown.Contains("E202"));
            Stop();

            Start("UDP", "127.0.0.2", true);
            SendUdp("127.0.0.1", "GC", "E203");
            SendUdp("127.0.0.2", "GC", "E204");
            PumpUntil(() => Shown.Contains("E204"));
            Stop();

            // The log holds both runs: E202 from the first run, and E203 from the second because
            // view-all accepts other senders.
            Assert.Equal(new[] { "E202", "E203", "E204" }, LoggedCodes());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Udp_SameCodeWithinOneSecond_IsLoggedOnce(bool viewAll)
        {
            Start("UDP", "127.0.0.1", viewAll);
            // Waiting for the first 300 ms of a second keeps the two E300 datagrams in the same
            // clock second.
            PumpUntil(() => DateTime.Now.Millisecond < 300);
            // Aims at about 50 ms into the next second: at 12:00:00.120 this gives 12:00:01.120
            // minus 70 ms, that is 12:00:01.050.
            DateTime nextSecond = DateTime.Now.AddSeconds(1).AddMilliseconds(50 - DateTime.Now.Millisecond);
            SendUdp("127.0.0.1", "GC", "E300", "GC", "E300");
            PumpUntil(() => DateTime.Now >= nextSecond);
            SendUdp("127.0.0.1", "GC", "E300", "GC", "E301");
            PumpUntil(() => Shown.Contains("E301"));
            Stop();

            // One E300 from the first second, one from the next, then E301; the repeated E300
            // within the first second is dropped.
            Assert.Equal(new[] { "E300", "E300", "E301" }, LoggedCodes());
        }

        [Fact]
        public void Tcp_MessageWithRlsOrPie_IsLogged()
        {
            Start("TCP", "127.0.0.1", false);
            SendTcp("RLS 01");
            // Holds neither "RLS" nor "PIE", so it is not expected in the log.
            SendTcp("OTHER 02");
            SendTcp("PIE 03 and a text that runs past thirty bytes");
            SendTcp("PIE 04");
            PumpUntil(() => Shown.Contains("PIE 04"));
            Stop();

            // The long PIE message is expected in the log with its full text.
            Assert.Equal(new[] { "RLS 01", "PIE 03 and a text that runs past thirty bytes", "PIE 04" }, LoggedCodes());
        }

        [Fact]
        public void Stop_ClosesTheLogAndUnlocksTheInputs()
        {
            Start("UDP", "127.0.0.1", false);
            SendUdp("127.0.0.1", "GC", "E400");
            PumpUntil(() => Shown.Contains("E400"));
            Stop();

            // After Stop the text box ends with the last code followed by the stop banner.
            Assert.EndsWith("E400\r\nEvent Code Get Stop\r\n", Shown);
            Assert.Equal(new[] { "E400" }, LoggedCodes());
            Assert.Null(Field<Thread>("m_th"));
            Assert.False(Field<Control>("b_gcstop").Enabled);
            AssertInputsEnabled(true);

            // Because view-all stays checked, after Stop the address fields must remain disabled
            // while the rest are enabled.
            Start("TCP", "127.0.0.1", true);
            Stop();
            AssertInputsEnabled(false);
        }

        [Fact]
        public void GetStart_RejectsBadAddressOrPort_AndReadsLeadingZerosAsDecimal()
        {
            SetText("t_addr1", "127");
            SetText("t_addr2", "0");
            SetText("t_addr3", "");
            SetText("t_addr4", "1");
            SetText("Tb_Port", port.ToString());
            // Each rejected click shows two message boxes in turn, which the timer closes and
            // records in order.
            Click("b_gcstart");
            SetText("t_addr3", "256");
            Click("b_gcstart");
            SetText("t_addr3", "0");
            // 65536 is one past the largest port number, so only the port is rejected here.
            SetText("Tb_Port", "65536");
            Click("b_gcstart");

            Assert.Equal(new[] { "Empty Third Address.", "IP Address incorrect",
                                 "Enter 0-255 @Third Address", "IP Address incorrect",
                                 "Port number incorrect" }, messages);

            // Accepted fields reach the save dialog, which the timer cancels; "010" is decimal.
            SetText("Tb_Port", port.ToString());
            SetText("t_addr4", "010");
            // View-all is checked only during the click and unchecked after, because
            // AssertInputsEnabled(true) below needs the address fields enabled.
            Field<CheckBox>("chkViewAll").Checked = true;
            Click("b_gcstart");
            Field<CheckBox>("chkViewAll").Checked = false;

            Assert.Equal(IPAddress.Parse("127.0.0.10"), Field<IPAddress>("ipaddr"));
            // Cancelling the save dialog must leave no worker and restore the inputs.
            Assert.Null(Field<Thread>("m_th"));
            Assert.False(Field<Control>("b_gcstop").Enabled);
            AssertInputsEnabled(true);
        }

        [Theory]
        [InlineData("UDP")]
        [InlineData("TCP")]
        public void PortInUse_StartFailsAndClosesTheLog(String protocol)
        {
            bool udp = protocol == "UDP";
            using (var holder = new Socket(AddressFamily.InterNetwork, udp ? SocketType.Dgram : SocketType.Stream,
                                           udp ? ProtocolType.Udp : ProtocolType.Tcp)) {
                // ExclusiveAddressUse has to be set before Bind; it keeps the form's socket from
                // sharing the port.
                holder.ExclusiveAddressUse = true;
                holder.Bind(new IPEndPoint(IPAddress.Any, port));
                // Start waits for the failure text instead of the start banner, since the worker
                // cannot bind.
                Start(protocol, "127.0.0.1", false, "Get Start Failed. Try Again.");
            }

            // The worker must end by itself within five seconds after the bind failure, having
            // closed the log and shown one message box.
            Assert.True(worker.Join(5000));
            Assert.False(log.CanWrite);
            Assert.Equal(new[] { "Port error. Change port." }, messages);
        }

        [Fact]
        public void AddressAndPortFieldsTakeOnlyDigits_AndViewAllLocksTheAddress()
        {
            // OnKeyPress is protected, so it is invoked through reflection to run each field's
            // KeyPress handlers as a typed key would.
            MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", Private);
            foreach (String name in new[] { "t_addr1", "t_addr2", "t_addr3", "t_addr4", "Tb_Port" }) {
                foreach (char key in "09\b/:a.") {
                    var args = new KeyPressEventArgs(key);
                    onKeyPress.Invoke(Field<Control>(name), new object[] { args });
                    // Digits and backspace pass through; '/' and ':' sit just outside '0'-'9', and
                    // 'a' and '.' are also refused by setting Handled.
                    Assert.Equal(!Char.IsDigit(key) && key != '\b', args.Handled);
                }
            }

            var viewAll = Field<CheckBox>("chkViewAll");
            viewAll.Checked = true;
            AssertInputsEnabled(false);
            viewAll.Checked = false;
            AssertInputsEnabled(true);
        }

        [Theory]
        [InlineData("UDP")]
        [InlineData("TCP")]
        public void ClosingTheFormWhileReceiving_EndsTheWorkerAndClosesTheLog(String protocol)
        {
            Start(protocol, "127.0.0.1", false);
            if (protocol == "UDP") {
                SendUdp("127.0.0.1", "GC", "E500");
            } else {
                SendTcp("RLS 500");
            }
            PumpUntil(() => Shown.Contains("500"));

            // Closing the form must stop the worker before Close returns, since IsAlive is checked
            // right after.
            form.Close();

            Assert.False(worker.IsAlive);
            Assert.False(log.CanWrite);
            if (protocol == "TCP") {
                // The listener is stopped, so the port can be taken again.
                var again = new TcpListener(IPAddress.Any, port);
                again.Start();
                again.Stop();
            }
        }

        /// <summary>
        /// GetField returns null for a wrong name, so a misspelled field fails the test with an
        /// exception.
        /// </summary>
        private T Field<T>(String name)
        {
            return (T)typeof(Form1).GetField(name, Private).GetValue(form);
        }

        private void SetField(String name, object value)
        {
            typeof(Form1).GetField(name, Private).SetValue(form, value);
        }

        private void SetText(String name, String text)
        {
            Field<Control>(name).Text = text;
        }

        private void Click(String button)
        {
            // Calls the handler directly with a null sender, on the test thread, so any modal
            // dialog it opens runs until the timer closes it.
            typeof(Form1).GetMethod(button + "_Click", Private).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        private String Shown {
            get { return Field<Control>("Tb_Generic").Text; }
        }

        /// <summary>
        /// What Get Start does: lock the inputs, then, once the save dialog returns OK, open the log
        /// in append mode and run the protocol's worker on m_th.
        /// </summary>
        private void Start(String protocol, String target, bool viewAll, String started = "Event Code Get Start")
        {
            // The text fields are bypassed: target and port go straight into ipaddr and m_rport.
            Field<CheckBox>("chkViewAll").Checked = viewAll;
            Field<ComboBox>("Cb_Protocol").SelectedItem = protocol;
            foreach (String name in Inputs) {
                Field<Control>(name).Enabled = false;
            }
            SetField("ipaddr", IPAddress.Parse(target));
            SetField("m_rport", port);
            log = new FileStream(logPath, FileMode.Append, FileAccess.Write);
            SetField("m_fstream", log);
            String receiver = protocol == "UDP" ? "RecUdpData" : "RecTcpData";
            // Binds the private receive method by name to this form instance as the thread's entry
            // point.
            worker = new Thread((ThreadStart)Delegate.CreateDelegate(typeof(ThreadStart), form, receiver));
            SetField("m_th", worker);
            worker.Start();
            Field<Control>("b_gcstop").Enabled = true;
            // Returns only after the worker has written the expected banner line, so sends after
            // this reach a bound socket.
            PumpUntil(() => Shown.EndsWith(started + "\r\n"));
        }

        /// <summary>Presses Stop; the worker must have ended and closed the log.</summary>
        private void Stop()
        {
            Click("b_gcstop");
            // Relies on the Stop handler having joined the worker and closed the stream before it
            // returns.
            Assert.False(worker.IsAlive);
            Assert.False(log.CanWrite);
        }

        /// <summary>Get Start and the inputs are enabled, the address fields only when asked.</summary>
        private void AssertInputsEnabled(bool addressFields)
        {
            // Address fields must match the argument; every other input must be enabled.
            Assert.All(Inputs, name => Assert.Equal(addressFields || !name.StartsWith("t_addr"), Field<Control>(name).Enabled));
        }

        /// <summary>Runs the test thread's message loop, so the worker's Invoke calls arrive.</summary>
        private void PumpUntil(Func<bool> done)
        {
            // Five-second deadline; the last check reruns done() so the failure message carries
            // the current text box.
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!done() && DateTime.Now < end) {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done(), "timed out; text box: " + Shown);
        }

        private void SendUdp(String from, params String[] datagrams)
        {
            // Binding the client to the given address makes it the datagram's source; every
            // 127.x.x.x address is loopback.
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Parse(from), 0))) {
                // Each string goes as its own datagram, so "GC" and the code arrive separately.
                foreach (String datagram in datagrams) {
                    byte[] bytes = Encoding.ASCII.GetBytes(datagram);
                    client.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, port));
                }
            }
        }

        private void SendTcp(String message)
        {
            // Each message uses a new connection that closes after the write.
            using (var client = new TcpClient("127.0.0.1", port)) {
                byte[] bytes = Encoding.ASCII.GetBytes(message);
                client.GetStream().Write(bytes, 0, bytes.Length);
            }
        }

        private String[] LoggedLines()
        {
            // FileShare.ReadWrite lets the log be read while the form's stream may still hold it
            // open for writing.
            using (var reader = new StreamReader(new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) {
                return reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>The code of each log line, which must read "[timestamp]:code".</summary>
        private String[] LoggedCodes()
        {
            return LoggedLines().Select(line => {
                // Expects a bracketed day name, two-digit day, month word, four-digit year and
                // time, then "]:"; the group captures the rest of the line.
                Match match = Regex.Match(line, @"^\[\w+, \d\d \w+ \d{4} \d\d:\d\d:\d\d\]:(.*)$");
                Assert.True(match.Success, line);
                return match.Groups[1].Value;
            }).ToArray();
        }
    }
}
