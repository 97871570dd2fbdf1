/*
 * Runs sscrep's report build end to end against a scripted data server on loopback. xUnit builds a
 * new ServiceTests for every test, so each test gets a fresh environment, a saved Demo/Daily
 * report from Begin to six hours later, and a connected tcpclient whose accepted socket is the
 * server side. A test sends a build frame and lets Program.ProcResponse handle it on a worker
 * task. It then reads sscrep's data request through fromClient, answers with records, and checks
 * the reply and the tables of queries.activeReport. ServiceExitTests instead runs sscrep's entry
 * point on its own thread to see it end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ssclib;
using sscrep;
using Xunit;

namespace tests
{
    // The test plays the data server: sscrep's Program.ProcResponse and queries answer it over loopback.
    public class ServiceTests : IDisposable
    {
        static readonly DateTime Begin = new DateTime(2026, 1, 1, 0, 0, 0);
        /// <summary>
        /// Port 0 lets the system pick a free port, which the constructor reads back for the
        /// client.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly tcpclient client;
        readonly Socket server;
        readonly BinaryReader fromClient;
        readonly string dir;

        public ServiceTests()
        {
            dir = TestEnv.Init();
            TestEnv.MakeReport("Demo", "Daily", Begin, Begin.AddHours(6)).Save();
            listener.Start();
            client = new tcpclient(((IPEndPoint)listener.LocalEndpoint).Port);
            client.Connect();
            server = listener.AcceptSocket();
            // Reads on fromClient fail after 10 s instead of hanging when the expected frame never
            // arrives.
            server.ReceiveTimeout = 10000;
            fromClient = new BinaryReader(new NetworkStream(server));
        }

        public void Dispose()
        {
            server.Close();
            client.Disconnect();
            listener.Stop();
        }

        /// <summary>
        /// Strings go through common_var.WriteStr, the same encoding sscrep reads with
        /// common_var.ReadStr.
        /// </summary>
        static void Str(BinaryWriter w, string text)
        {
            common_var.WriteStr(ref w, text);
        }

        void Send(ushort code, Action<BinaryWriter> payload)
        {
            MemoryStream data = new MemoryStream();
            payload(new BinaryWriter(data));
            MemoryStream frame = new MemoryStream();
            BinaryWriter w = new BinaryWriter(frame);
            // The length counts the 2-byte code plus the payload but not itself. For example, a
            // 10-byte payload is announced as 12, and an empty one as 2.
            w.Write((int)data.Length + 2);
            w.Write(code);
            w.Write(data.ToArray());
            server.Send(frame.ToArray());
        }

        // Sends a build request and lets sscrep process it as its main loop does.
        Task RequestBuild(string report, int[] formats, Action<BinaryWriter> varParams = null)
        {
            Send(common_const.srBuildReport, w =>
            {
                // 5 is the request number. sscrep returns it in cqDocumentReady, and the export
                // test finds it in the file name doneRep5.txt.
                w.Write(5);
                Str(w, "Demo");
                Str(w, report);
                w.Write(new byte[] { 2, 2, 2, 2, 2, 2, 255 });
                w.Write(0);
                w.Write((byte)2);
                w.Write(formats.Length);
                Array.ForEach(formats, w.Write);
                w.Write(0);
                // With no variable parameters the count is 0. Otherwise varParams writes the count
                // and the entries itself.
                if (varParams == null)
                    w.Write(0);
                else
                    varParams(w);
            });
            // ProcResponse keeps running through the data exchange, so it runs on a task while the
            // test thread plays the server. It takes the client by ref, hence the local copy.
            return Task.Run(() =>
            {
                tcpclient c = client;
                Program.ProcResponse(ref c);
            });
        }

        // Reads sscrep's data request and answers it with the given report variables and data blocks.
        void AnswerData(Action<BinaryWriter> vars, params (int source, int link, Action<BinaryWriter> records)[] blocks)
        {
            // sscrep's requests put the code first and then a size that counts 4 bytes more than
            // the body after it, so size - 4 bytes are skipped.
            Assert.Equal(common_const.cqGetData, fromClient.ReadUInt16());
            fromClient.ReadBytes(fromClient.ReadInt32() - 4);
            Send(common_const.srReportData, w =>
            {
                // A null vars sends a count of 0 report variables.
                if (vars == null)
                    w.Write(0);
                else
                    vars(w);
                foreach (var block in blocks)
                {
                    MemoryStream records = new MemoryStream();
                    block.records(new BinaryWriter(records));
                    // The block size 17 + records covers the type byte (1), the source index (4),
                    // the link (4) and the long records length (8) written before the records.
                    w.Write(17 + (int)records.Length);
                    w.Write((byte)1);
                    w.Write(block.source);
                    w.Write(block.link);
                    w.Write(records.Length);
                    w.Write(records.ToArray());
                }
            });
        }

        /// <summary>
        /// One change record is 20 bytes: value, OLE time and quality. Periodic records add a
        /// leading row index.
        /// </summary>
        static Action<BinaryWriter> Change(double value, DateTime time, uint quality)
        {
            return w =>
            {
                w.Write(value);
                w.Write(time.ToOADate());
                w.Write(quality);
            };
        }

        DataTable Table(string source)
        {
            return queries.activeReport.FindSourceByName(source).SourceTable;
        }

        /// <summary>
        /// The build task is awaited only after the reply is read, so the table checks that follow
        /// see the finished report.
        /// </summary>
        void ExpectDocumentReady(Task build)
        {
            Assert.Equal(common_const.cqDocumentReady, fromClient.ReadUInt16());
            Assert.Equal("Demo", ReadStr());
            Assert.Equal("Daily", ReadStr());
            Assert.Equal(5, fromClient.ReadInt32());
            Assert.True(build.Wait(10000));
        }

        string ReadStr()
        {
            BinaryReader reader = fromClient;
            return common_var.ReadStr(ref reader);
        }

        [Fact]
        public void PeriodicSourceCellsHoldTheServersValues()
        {
            Task build = RequestBuild("Daily", new int[0]);
            // Block for source 0, link 1. Each record holds a row index, the value 10 + row, a
            // time row + 1 hours after Begin, and quality 192.
            AnswerData(null, (0, 1, w =>
            {
                for (int row = 0; row < 6; row++)
                {
                    w.Write(row);
                    w.Write(10.0 + row);
                    w.Write(Begin.AddHours(row + 1).ToOADate());
                    w.Write(192u);
                }
            }));
            ExpectDocumentReady(build);

            DataTable hourly = Table("Hourly");
            // The six-hour report gives six hourly rows, each filled through its index with the
            // record's time and value.
            Assert.Equal(6, hourly.Rows.Count);
            for (int row = 0; row < 6; row++)
            {
                Assert.Equal(Begin.AddHours(row + 1), hourly.Rows[row]["Время"]);
                Assert.Equal(10.0 + row, hourly.Rows[row]["Temperature"]);
            }
        }

        [Fact]
        public void TimestampArgumentPutsTheTimeIntoANumberColumn()
        {
            report rep = TestEnv.MakeReport("Demo", "Daily", Begin, Begin.AddHours(6));
            // The changed report is saved over the one the constructor saved, since sscrep loads
            // the report from its file.
            rep.FindSourceByName("Hourly").FindLinkByColumnName("Temperature").Argument = (byte)common_const.TCfgArgument.argTimestamp;
            rep.Save();
            Task build = RequestBuild("Daily", new int[0]);
            AnswerData(null, (0, 1, w =>
            {
                w.Write(0);
                w.Write(10.0);
                w.Write(Begin.AddHours(1).ToOADate());
                w.Write(192u);
            }));
            ExpectDocumentReady(build);

            // With argTimestamp, the cell holds the record's time as an OLE date number instead of
            // the value 10.0.
            Assert.Equal(Begin.AddHours(1).ToOADate(), Table("Hourly").Rows[0]["Temperature"]);
        }

        [Fact]
        public void SplitValuesAreReadWholeAndACutAnswerIsAnError()
        {
            // Checks tcpclient's own reads. The 4-byte length goes first, then the 8 text bytes in
            // two sends 300 ms apart, and ReadStr must wait for all of them.
            byte[] text = System.Text.Encoding.UTF8.GetBytes("Report 7");
            server.Send(BitConverter.GetBytes(text.Length));
            server.Send(text, 3, SocketFlags.None);
            Task.Delay(300).ContinueWith(t => server.Send(text, 3, text.Length - 3, SocketFlags.None));
            Assert.Equal("Report 7", client.ReadStr());

            server.Send(new byte[] { 10, 0, 0, 0, 0xFB, 0x01 });    // announces 10 bytes, sends 2
            server.Close();
            // The frame claims 10 bytes, but only 2 arrive before the socket closes. GetAnswer
            // runs on a task so that a hang fails the 10 s wait, and it must report Error.
            Task<tcpclient.operationResult> answer = Task.Run(() => client.GetAnswer());
            Assert.True(answer.Wait(10000));
            Assert.True(answer.Result.Error);
        }

        [Fact]
        public void DataRequestCarriesVariablesLinksAndSources()
        {
            Task build = RequestBuild("Daily", new int[0]);
            Assert.Equal(common_const.cqGetData, fromClient.ReadUInt16());
            int size = fromClient.ReadInt32();
            BinaryReader request = new BinaryReader(new MemoryStream(fromClient.ReadBytes(size - 4)));
            Assert.Equal(new[] { "Demo", "Daily" }, new[] { common_var.ReadStr(ref request), common_var.ReadStr(ref request) });
            // There are four report variables. Begin carries two true flags and then its OLE date
            // as ASCII text after a length byte. The next variable, read in the same shape, is
            // skipped.
            Assert.Equal(4, request.ReadInt32());
            Assert.Equal("Begin", common_var.ReadStr(ref request));
            Assert.True(request.ReadBoolean() && request.ReadBoolean());
            Assert.Equal(Begin.ToOADate().ToString("0.##########"), System.Text.Encoding.ASCII.GetString(request.ReadBytes(request.ReadByte())));
            common_var.ReadStr(ref request);
            request.ReadBytes(2);
            request.ReadBytes(request.ReadByte());
            Assert.Equal("Interval", common_var.ReadStr(ref request));
            // Interval's flags are true then false, and its value comes as the string 3600.
            Assert.True(request.ReadBoolean() && !request.ReadBoolean());
            Assert.Equal("3600", common_var.ReadStr(ref request));
            Assert.Equal("Setpoint", common_var.ReadStr(ref request));
            Assert.False(request.ReadBoolean() && request.ReadBoolean());
            common_var.ReadStr(ref request);
            // One report-level link follows: project variable 3 for Setpoint, as in the saved
            // report.
            Assert.Equal(1, request.ReadInt32());
            Assert.Equal(3L, request.ReadInt64());
            Assert.Equal("Setpoint", common_var.ReadStr(ref request));
            Assert.False(request.ReadBoolean());
            // Three sources follow. Hourly names its Begin, End and Interval parameters and its
            // type ST_PERIODIC, then 1+8+8+4 = 21 bytes of further settings are skipped.
            Assert.Equal(3, request.ReadInt32());
            Assert.Equal(new[] { "Hourly", "Begin", "End", "Interval" }, new[] { common_var.ReadStr(ref request), common_var.ReadStr(ref request), common_var.ReadStr(ref request), common_var.ReadStr(ref request) });
            Assert.Equal(0, request.ReadInt32());
            Assert.Equal(common_const.ST_PERIODIC, request.ReadByte());
            request.ReadBytes(1 + 8 + 8 + 4);
            Assert.False(request.ReadBoolean());
            // Two columns follow: the time column with no link, then Temperature linked to project
            // variable 1.
            Assert.Equal(2, request.ReadInt32());
            Assert.False(request.ReadBoolean());
            Assert.Equal("Время", common_var.ReadStr(ref request));
            Assert.True(request.ReadBoolean());
            Assert.Equal(1, request.ReadInt32());
            Assert.Equal(1L, request.ReadInt64());
            Assert.Equal("Temperature", common_var.ReadStr(ref request));
            // No data answer is sent; the server side is closed instead, and the build gets up to
            // 10 s.
            server.Close();
            build.Wait(10000);
        }

        [Fact]
        public void OnChangeSourceKeepsChangesInTheRange()
        {
            Task build = RequestBuild("Daily", new int[0]);
            // Block for source 1, link 1. Only the changes at 2 h (0) and 4 h (1) become rows; the
            // three other changes, labelled below, leave none.
            AnswerData(null, (1, 1, w =>
            {
                Change(1, Begin.AddHours(-1), 192)(w);      // the starting state
                Change(0, Begin.AddHours(2), 192)(w);
                Change(0, Begin.AddHours(2.5), 192)(w);     // the same value again
                Change(7, Begin.AddHours(3), 32)(w);        // bad quality
                Change(1, Begin.AddHours(4), 192)(w);
            }));
            ExpectDocumentReady(build);

            DataTable changes = Table("Changes");
            Assert.Equal(2, changes.Rows.Count);
            Assert.Equal(Begin.AddHours(2), changes.Rows[0]["Время"]);
            Assert.Equal(0.0, changes.Rows[0]["Pump"]);
            Assert.Equal(Begin.AddHours(4), changes.Rows[1]["Время"]);
            Assert.Equal(1.0, changes.Rows[1]["Pump"]);
        }

        [Fact]
        public void MessagesSourceGetsTheServersMessages()
        {
            Task build = RequestBuild("Daily", new int[0]);
            // Block for source 2, link 0, carrying one message with start time, text, object name
            // and end time among its fields.
            AnswerData(null, (2, 0, w =>
            {
                w.Write(Begin.AddHours(1).ToOADate());
                w.Write((byte)2);
                Str(w, "High temperature");
                w.Write(102);
                w.Write(2);
                Str(w, "Boiler");
                w.Write(Begin.AddHours(1.5).ToOADate());
                w.Write(0.0);
                Str(w, "");
            }));
            ExpectDocumentReady(build);

            DataRow message = Table("Events").Rows[0];
            Assert.Equal(Begin.AddHours(1), message["Время"]);
            Assert.Equal("High temperature", message["Текст сообщения"]);
            Assert.Equal("Boiler", message["Объект"]);
            // The duration is end minus start: 1.5 h − 1 h = 30 minutes.
            Assert.Equal(TimeSpan.FromMinutes(30), message["Длительность"]);
        }

        [Fact]
        public void VariableParametersOverrideTheReportVariables()
        {
            // Two overrides: End as a date of type etDT, and Setpoint with type byte 0 as text.
            Task build = RequestBuild("Daily", new int[0], w =>
            {
                w.Write(2);
                w.Write((byte)common_const.reportVarTypeEnum.etDT);
                Str(w, "End");
                w.Write(Begin.AddHours(3).ToOADate());
                w.Write((byte)0);
                Str(w, "Setpoint");
                Str(w, "42");
            });
            // The server also sends Setpoint as 22. The request's 42 wins and is stored as the
            // double 42.0.
            AnswerData(w =>
            {
                w.Write(1);
                w.Write(true);
                Str(w, "Setpoint");
                w.Write(common_const.DT_DOUBLE);
                Str(w, "22");
            });
            ExpectDocumentReady(build);

            Assert.Equal(42.0, queries.activeReport.FindVariableByName("Setpoint").ValueObject);
            Assert.Equal(Begin.AddHours(3), queries.activeReport.FindVariableByName("End").ValueObject);
        }

        [Fact]
        public void ExportWritesTheRequestedFormatAndRepliesDocumentReady()
        {
            Task build = RequestBuild("Daily", new[] { (int)common_const.reportExportFormatEnum.efText });
            AnswerData(null, (0, 1, w =>
            {
                w.Write(2);
                w.Write(12.5);
                w.Write(Begin.AddHours(3).ToOADate());
                w.Write(192u);
            }));
            ExpectDocumentReady(build);

            // The text export lands in the project folder under common_var.pthProgramData, named
            // after request number 5, with time and value separated by a tab.
            string exported = File.ReadAllText(common_var.pthProgramData + "Demo\\doneRep5.txt");
            Assert.Contains("2026-01-01 03:00:00\t12.5", exported);
        }

        [Fact]
        public void MissingOrBrokenReportFilesGetTheirReplies()
        {
            // Each of these requests fails before any data is asked for, so the task is waited on
            // first and its reply read afterwards.
            RequestBuild("Absent", new int[0]).Wait(10000);
            // No report file: the reply carries the project and the report file path.
            Assert.Equal(common_const.cqReportNotFound, fromClient.ReadUInt16());
            Assert.Equal("Demo", ReadStr());
            Assert.Equal(common_var.GetReportFilePath("Demo", "Absent"), ReadStr());

            File.WriteAllText(common_var.GetReportFilePath("Demo", "Absent"), "not a report");
            RequestBuild("Absent", new int[0]).Wait(10000);
            // A report file but no info file: the reply's second string is the info file path.
            Assert.Equal(common_const.cqInfoFileNotFound, fromClient.ReadUInt16());
            ReadStr();
            Assert.Equal(common_var.GetReportInfoFilePath("Demo", "Absent"), ReadStr());

            File.WriteAllText(common_var.GetReportInfoFilePath("Demo", "Absent"), "");
            RequestBuild("Absent", new int[0]).Wait(10000);
            Assert.Equal(common_const.cqReportLoadError, fromClient.ReadUInt16());
            ReadStr();
            ReadStr();
            // Both files are present but unreadable: cqReportLoadError carries 9, the code
            // report.Load returns for this case.
            Assert.Equal(9, fromClient.ReadInt32());
        }
    }

    public class ServiceExitTests
    {
        [Fact]
        public void ServiceLeavesWhenTheServersMutexIsGone()
        {
            TestEnv.Init();
            // The service is expected to keep running while these two named mutexes exist, and to
            // leave once they are disposed and its socket closes.
            Mutex serverMutex = new Mutex(false, @"Global\85D3C4F0-60F9-4497-B9C5-EE14133DAEC9");
            Mutex reportServerMutex = new Mutex(false, @"Global\438BB32F-85FF-4232-9694-00B7C27CB5B3");
            // Port 8754 is fixed because the entry point connects there itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 8754);
            listener.Start();
            Thread service = new Thread(() => typeof(queries).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }));
            service.Start();
            Socket server = listener.AcceptSocket();
            // Only one connection is needed, so the listener stops after accepting it.
            listener.Stop();
            server.Send(new byte[] { 2, 0, 0, 0, 0xFB, 0x01 });     // ping (507)
            Thread.Sleep(300);
            // After a ping and 300 ms, the service must still be running.
            Assert.True(service.IsAlive);

            serverMutex.Dispose();
            reportServerMutex.Dispose();
            server.Close();
            Assert.True(service.Join(10000));
            // Leaving because the mutexes are gone sets the private static Program.ExitCode to 1.
            Assert.Equal(1, typeof(Program).GetField("ExitCode", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        }
    }
}
