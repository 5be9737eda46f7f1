/*
 * Drives the program end to end. The Window fixture starts the real form on its own STA thread
 * against a local socket that plays the alarm centre. WindowTests, run in name order, acts as a
 * panel on DevPort and checks the acknowledgement, what reaches the centre, the labels and the
 * logs. All steps share one window, one resend queue and one centre, so each relies on the ones
 * before it: Step1 needs the centre not yet listening, and Step7 closes the window. Parallel runs
 * are switched off for the same reason, and CID5Tests checks the event code table on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RalteTec.Models;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCaseOrderer("RalteTec.Tests.ByName", "Tests")]

namespace RalteTec.Tests
{
    /// <summary>
    /// Runs a class's tests in name order: the window's tests share one window, so the resend
    /// comes first and the close last.
    /// </summary>
    public class ByName : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            // The comparison is by string, so a Step10 test would sort before Step2.
            return testCases.OrderBy(c => c.TestMethod.Method.Name);
        }
    }

    /// <summary>
    /// Starts the window once, in a new working folder whose blacklist holds 6666 (expires
    /// tomorrow) and 7777 (expired yesterday), with the alarm centre's port bound but not yet
    /// listening. Controls touched from another thread throw, as under a Windows debugger.
    /// </summary>
    public class Window : IDisposable
    {
        public Form1 Form;
        public string AcAtStart;
        private readonly Socket centre = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        private readonly StringBuilder received = new StringBuilder();
        private Socket connection;

        public Window()
        {
            // A fresh folder per run means the blacklist database and the log folders start empty;
            // the tests read Blacklist.db, Log and ErrorLog relative to it.
            string folder = Path.Combine(Path.GetTempPath(), "sia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            // Seeding has to happen before the form starts, because Form1_Load reads the blacklist
            // only once.
            using (var db = new ORMContext())
            {
                db.Blacklist.Add(new Blacklist { Account = "6666", Expire = DateTime.Now.AddDays(1) });
                db.Blacklist.Add(new Blacklist { Account = "7777", Expire = DateTime.Now.AddDays(-1) });
                db.SaveChanges();
            }
            // A bound socket that is not listening refuses connections, so the program's first
            // connect fails. That gives AcAtStart its cross and makes Step1's line land in the
            // resend queue.
            centre.Bind(new IPEndPoint(IPAddress.Loopback, ushort.Parse(Define.ForwardPort)));
            // With this set, any control touched off its own thread throws
            // InvalidOperationException, which shows up code that skips Invoke.
            Control.CheckForIllegalCrossThreadCalls = true;
            var shown = new ManualResetEventSlim();
            // Application.Run owns this thread, so the form's controls belong to it; the tests
            // reach them through Form.Invoke.
            var ui = new Thread(() =>
            {
                Form = new Form1();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            // Shown fires after Form1_Load has returned, so by then the connect attempt and the
            // listener have both run.
            Assert.True(shown.Wait(60000));
            // The label is read now, before Listen, to keep the status from the failed first
            // connect.
            AcAtStart = (string)Form.Invoke(new Func<string>(() => Define.lbAc.Text));
        }

        /// <summary>
        /// The alarm centre comes up, keeps what it receives and takes the next connection when one
        /// ends.
        /// </summary>
        public void Listen()
        {
            // The accept loop takes a new connection each time one ends, so the program's
            // reconnect after Drop is received. The connection field always holds the latest one.
            centre.Listen(1);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        connection = centre.Accept();
                        var buffer = new byte[4096];
                        int count;
                        while ((count = connection.Receive(buffer)) > 0)
                            lock (received)
                                received.Append(Encoding.ASCII.GetString(buffer, 0, count));
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The alarm centre ends the program's connection.
        /// </summary>
        public void Drop()
        {
            // Sending FIN gives the program end of stream, which the stub client sees as a
            // zero-byte Receive followed by OnClose with SocketOperation.Close.
            connection.Shutdown(SocketShutdown.Send);
        }

        public string Received
        {
            get { lock (received) return received.ToString(); }
        }

        public bool WaitFor(string text)
        {
            // Polls for up to 10 seconds and returns false on timeout instead of throwing.
            return SpinWait.SpinUntil(() => Received.Contains(text), 10000);
        }

        public void Dispose()
        {
            // Step7 has already closed the form, so Close is skipped then. Closing centre ends the
            // accept thread through its caught exception.
            if (!Form.IsDisposed)
                Form.Invoke(new Action(Form.Close));
            centre.Close();
        }
    }

    public class WindowTests : IClassFixture<Window>
    {
        private readonly Window window;

        public WindowTests(Window window)
        {
            this.window = window;
        }

        private static byte[] Report(string account, string bracket)
        {
            return Encoding.ASCII.GetBytes("\n" + "8C9E0052" + "\"ADM-CID\"0001R0L0#" + account + "[" + bracket + "]_10:00:00,12-13-2026" + "\r");
        }

        /// <summary>
        /// A panel sends one chunk to DevPort and reads the reply; empty when it is disconnected.
        /// </summary>
        private static byte[] Panel(byte[] chunk)
        {
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                socket.ReceiveTimeout = 10000;
                socket.Connect(IPAddress.Loopback, ushort.Parse(Define.DevPort));
                socket.Send(chunk);
                var buffer = new byte[512];
                // A Receive of 0 bytes, when the program closes without replying, gives an empty
                // array. If the program neither replies nor closes, the 10-second ReceiveTimeout
                // throws SocketException.
                return buffer.Take(socket.Receive(buffer)).ToArray();
            }
        }

        private static string DailyLog()
        {
            DateTime now = DateTime.Now;
            // Month and day carry no leading zeros, matching the folder-per-year daily file the
            // tests expect.
            return File.ReadAllText(Path.Combine("Log", now.ToString("yyyy"), now.Year + "-" + now.Month + "-" + now.Day + ".txt"));
        }

        private static string ErrorLog()
        {
            DateTime now = DateTime.Now;
            string path = Path.Combine("ErrorLog", now.ToString("yyyy"), now.Year + "-" + now.Month + ".txt");
            // Gives "" while the monthly file does not exist, so Step4's polling does not throw
            // before the first error is written.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        [Fact]
        public void Step1_ResendDeliversTheFailedLineOnceTheCentreListens()
        {
            // The centre is not listening yet, so the panel still gets a reply while the converted
            // line goes to QueueReSend. Peek below checks it without removing it.
            Assert.NotEmpty(Panel(Report("5555", "5555|1130 01 015")));
            Assert.True(SpinWait.SpinUntil(() => Define.QueueReSend.Count > 0, 2000));
            Assert.Equal("5011 185555E13001015\x14", Encoding.ASCII.GetString(Define.QueueReSend.Peek()));
            window.Listen();
            // Only after Listen can the ReSend thread deliver the queued line.
            Assert.True(window.WaitFor("5011 185555E13001015\x14"));
        }

        [Fact]
        public void Step2_StartShowsTheListenerAndCentreStatus()
        {
            Func<string, bool> acShows = text => SpinWait.SpinUntil(() => Define.lbAc.Text == text, 5000);
            Assert.Equal("Alarm Center ✖️", window.AcAtStart);
            Assert.Contains("error code:", DailyLog());
            Assert.Equal("SIA listen ✔️", Define.lbSia.Text);
            Assert.True(acShows("Alarm Center ✔️"));
            // Runs on the UI thread because starting a server sets lbSia directly, and the label
            // is read right after without waiting.
            window.Form.Invoke(new Action(() => new TcpServer(0).Start()));
            Assert.Equal("SIA listen ✖️", Define.lbSia.Text);

            // After the drop the label must show the cross; the next report still arrives through
            // a new connection taken by Listen's loop.
            window.Drop();
            Assert.True(acShows("Alarm Center ✖️"));
            Panel(Report("2468", "2468|1130 01 015"));
            Assert.True(window.WaitFor("5011 182468E13001015\x14"));
            Assert.True(acShows("Alarm Center ✔️"));
        }

        [Fact]
        public void Step3_ReportIsAcknowledgedAndWrongSizedOrUnframedChunksAreDisconnected()
        {
            byte[] ack = Panel(Report("1111", "1111|1130 01 015"));
            // The ack is LF, two CRC bytes, four hex length digits, body, CR. For an ack of n
            // bytes, Skip(7) and Take(n - 8) leave exactly the body.
            byte[] body = ack.Skip(7).Take(ack.Length - 8).ToArray();
            string text = Encoding.ASCII.GetString(ack);
            Assert.Equal("\n", text.Substring(0, 1));
            // The length is four lowercase hex digits, so a 50-byte body gives "0032".
            Assert.Equal("00" + body.Length.ToString("x2"), text.Substring(3, 4));
            Assert.Matches("^\"ACK\"0001R0L0#000001\\[\\]_\\d\\d:\\d\\d:\\d\\d,\\d\\d-\\d\\d-\\d{4}\r$", text.Substring(7));
            ushort crc = Define.CRC16_2(body, body.Length);
            // The CRC of the body is sent high byte first.
            Assert.Equal(new[] { (byte)(crc >> 8), (byte)crc }, ack.Skip(1).Take(2));
            // 0xBB3D is the standard check value of CRC-16/ARC for "123456789", which confirms the
            // polynomial and the zero start value.
            Assert.Equal(0xBB3D, Define.CRC16_2(Encoding.ASCII.GetBytes("123456789"), 9));

            // Chunks of 19 or 201 zero bytes, and a report missing its final CR, each get the
            // connection closed with no reply.
            Assert.Empty(Panel(new byte[19]));
            Assert.Empty(Panel(new byte[201]));
            byte[] report = Report("1111", "1111|1130 01 015");
            Assert.Empty(Panel(report.Take(report.Length - 1).ToArray()));
        }

        [Fact]
        public void Step4_ReportsAreConvertedAndForwarded()
        {
            Panel(Report("1234", "1234|1130 01 015"));
            // A 1130 report yields a line with R350 and zeros followed by the E130 line, and a
            // 3130 report yields R130, as the CID5 table maps it.
            Assert.True(window.WaitFor("5011 181234R35000000\x14" + "5011 181234E13001015\x14"));
            Panel(Report("1234", "1234|3130 01 015"));
            Assert.True(window.WaitFor("5011 181234E13001015\x14" + "5011 181234R13001015\x14"));

            string before = window.Received;
            // With '#' replaced by '*', nothing is forwarded; the one-second wait gives a wrong
            // line time to show up.
            Panel(Encoding.ASCII.GetBytes(Encoding.ASCII.GetString(Report("1234", "1234|1130 01 015")).Replace('#', '*')));
            Thread.Sleep(1000);
            Assert.Equal(before, window.Received);

            // A bracket holding only the account cannot be converted, and its bytes appear in the
            // error log as spaced hex from PrintBytes.
            byte[] lacking = Report("1234", "1234");
            Panel(lacking);
            Assert.True(SpinWait.SpinUntil(() => ErrorLog().Contains(Define.PrintBytes(lacking)), 5000));
        }

        [Fact]
        public void Step5_BlacklistedAccountIsDroppedAndExpiredOneForwarded()
        {
            Assert.True(File.Exists("Blacklist.db"));
            string before = window.Received;
            // A blacklisted account is still acknowledged but never forwarded.
            Assert.NotEmpty(Panel(Report("6666", "6666|1130 01 015")));
            Thread.Sleep(1000);
            Assert.Equal(before, window.Received);
            // 7777 expired yesterday, so Form1_Load left it out of Define.Blacklist and its report
            // is forwarded.
            Panel(Report("7777", "7777|1130 01 015"));
            Assert.True(window.WaitFor("5011 187777E13001015\x14"));
        }

        [Fact]
        public void Step6_EventsShowInTheWindowAndTheDailyLog()
        {
            // Called from the test thread; PrintEvent uses BeginInvoke, so the cross-thread check
            // does not throw. The later Form.Invoke is queued behind that append, so the text is
            // already there.
            Define.PrintEvent("event log check");
            Assert.Contains("event log check", (string)window.Form.Invoke(new Func<string>(() => Define.tbEvent.Text)));
            Assert.Contains("event log check", DailyLog());
        }

        [Fact]
        public void Step7_ClosingStopsTheListenerAndTheCentreConnection()
        {
            // Close runs Form1_FormClosing, which stops the listener; a new panel connect is then
            // refused with SocketException.
            window.Form.Invoke(new Action(window.Form.Close));
            Assert.Equal("Alarm Center ✖️", Define.lbAc.Text);
            Assert.Throws<SocketException>(() => Panel(Report("1234", "1234|1130 01 015")));
        }
    }

    public class CID5Tests
    {
        [Fact]
        public void InitFillsTheEventCodeTable()
        {
            // Init must run before EventCodeList is read; here code 3130 must map to R, 130 and
            // the name "Burglary restore".
            CID5.Init();
            EventInfo info = CID5.EventCodeList.Single(e => e.TorralorCode == "3130");
            Assert.Equal("R130 Burglary restore", info.EventType + info.EventCode + " " + info.TorralorName);
        }
    }
}
