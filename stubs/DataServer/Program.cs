/*
 * Stand-in for the data server that commands sscrep (the real one is a host program that cannot be
 * had here). It holds the two named mutexes sscrep checks, listens on 127.0.0.1:8754, sends one
 * build request taken from its command line, answers sscrep's data request from small CSV files
 * (a variable archive and a messages list), prints sscrep's reply and the exported files, and
 * exits. The wire format is the one in PROTOCOL.md. Every processing type is answered with the
 * archive's value at the row's time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ssclib;

namespace DataServer
{
    class Record
    {
        public long VarId;
        public DateTime Time;
        public double Value;
        public uint Quality;
    }

    class Message
    {
        public DateTime Time, Recovered, Confirmed;
        public byte Type;
        public int Id, Group;
        public string Text, Object, User;
    }

    class Program
    {
        static readonly string[] DateFormats = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm", "yyyy-MM-dd" };
        static string Project = "Demo", ReportName = "Daily";
        static int RepId = 1;
        static readonly List<int> Formats = new List<int>();
        static readonly List<string[]> SourceParams = new List<string[]>();
        static readonly List<KeyValuePair<string, object>> VarParams = new List<KeyValuePair<string, object>>();   // a DateTime or text
        static List<Record> Archive = new List<Record>();
        static List<Message> Messages = new List<Message>();

        static int Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--project": Project = value; break;
                    case "--report": ReportName = value; break;
                    case "--id": RepId = int.Parse(value); break;
                    case "--format": Formats.Add(int.Parse(value)); break;
                    case "--var":
                        string text = value.Substring(value.IndexOf('=') + 1);
                        bool isDate = DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date);
                        VarParams.Add(new KeyValuePair<string, object>(value.Substring(0, value.IndexOf('=')), isDate ? date : text));
                        break;
                    case "--source": SourceParams.Add(value.Split(',')); break;
                    case "--archive": Archive = ReadCsv(value).Select(f => new Record { VarId = long.Parse(f[0]), Time = ParseDate(f[1]), Value = double.Parse(f[2], CultureInfo.InvariantCulture), Quality = uint.Parse(f[3]) }).OrderBy(r => r.Time).ToList(); break;
                    case "--messages": Messages = ReadCsv(value).Select(f => new Message { Time = ParseDate(f[0]), Type = byte.Parse(f[1]), Text = f[2], Id = int.Parse(f[3]), Group = int.Parse(f[4]), Object = f[5], Recovered = ParseDate(f[6]), Confirmed = ParseDate(f[7]), User = f[8] }).ToList(); break;
                    default: Console.WriteLine("Unknown option " + args[i]); return 2;
                }
            }

            common_var.initSscLib(common_const.versionType.ssClient, common_const.appTypeEnum.aptSscLib);
            common_var.Log = new log("DataServer-log.txt", false);
            using Mutex serverMutex = new Mutex(false, @"Global\85D3C4F0-60F9-4497-B9C5-EE14133DAEC9");
            using Mutex reportServerMutex = new Mutex(false, @"Global\438BB32F-85FF-4232-9694-00B7C27CB5B3");
            TcpListener listener = new TcpListener(IPAddress.Loopback, 8754);
            listener.Start();
            Console.WriteLine("Waiting for sscrep on 127.0.0.1:8754 ...");
            using TcpClient client = listener.AcceptTcpClient();
            listener.Stop();
            DateTime started = DateTime.Now;
            NetworkStream stream = client.GetStream();
            BinaryReader reader = new BinaryReader(stream);

            Console.WriteLine("Build request " + RepId + ": project " + Project + ", report " + ReportName);
            Send(stream, common_const.srBuildReport, BuildRequest());
            ushort code = reader.ReadUInt16();
            if (code == common_const.cqGetData)
            {
                int size = reader.ReadInt32();
                BinaryReader request = new BinaryReader(new MemoryStream(reader.ReadBytes(size - 4)));
                Send(stream, common_const.srReportData, Answer(request));
                code = reader.ReadUInt16();
            }
            return PrintReply(code, reader, started);
        }

        static IEnumerable<string[]> ReadCsv(string path)
        {
            return File.ReadAllLines(path).Where(l => l.Trim() != "" && !l.StartsWith("#")).Select(l => l.Split(','));
        }

        static DateTime ParseDate(string text)
        {
            if (text == "")
                return DateTime.FromOADate(0);
            return DateTime.ParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        static double ReadTextDouble(BinaryReader reader)
        {
            string text = Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadByte()));
            return double.Parse(text.Replace(',', '.'), CultureInfo.InvariantCulture);
        }

        static void Send(NetworkStream stream, ushort code, byte[] payload)
        {
            MemoryStream frame = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(frame);
            writer.Write(payload.Length + 2);
            writer.Write(code);
            writer.Write(payload);
            stream.Write(frame.ToArray());
        }

        static byte[] BuildRequest()
        {
            MemoryStream data = new MemoryStream();
            BinaryWriter w = new BinaryWriter(data);
            w.Write(RepId);
            common_var.WriteStr(ref w, Project);
            common_var.WriteStr(ref w, ReportName);
            w.Write(new byte[] { 2, 2, 2, 2, 2, 2, 255 });    // export options and image quality: defaults
            w.Write(0);                                         // image resolution: default
            w.Write((byte)2);                                   // RTF text as image: default
            w.Write(Formats.Count);
            Formats.ForEach(w.Write);
            w.Write(SourceParams.Count);
            foreach (string[] p in SourceParams)
            {
                byte type = byte.Parse(p[1]);
                w.Write(type);
                common_var.WriteStr(ref w, p[0]);
                w.Write(ParseDate(p[2]).ToOADate());
                w.Write(ParseDate(p[3]).ToOADate());
                w.Write(type == 1 && p.Length > 4 ? long.Parse(p[4]) : 0L);
                w.Write(type == 2 && p.Length > 4 ? long.Parse(p[4]) : common_const.MSGG_ALL);
                w.Write(type == 2 && p.Length > 5 ? byte.Parse(p[5]) : (byte)0);
                common_var.WriteStr(ref w, type == 2 && p.Length > 6 ? p[6] : "");
            }
            w.Write(VarParams.Count);
            foreach (KeyValuePair<string, object> p in VarParams)
            {
                w.Write(p.Value is DateTime ? (byte)common_const.reportVarTypeEnum.etDT : (byte)0);
                common_var.WriteStr(ref w, p.Key);
                if (p.Value is DateTime)
                    w.Write(((DateTime)p.Value).ToOADate());
                else
                    common_var.WriteStr(ref w, (string)p.Value);
            }
            return data.ToArray();
        }

        // The data answer (502) to sscrep's data request (code 1).
        static byte[] Answer(BinaryReader r)
        {
            common_var.ReadStr(ref r);
            common_var.ReadStr(ref r);
            Dictionary<string, object> vars = new Dictionary<string, object>();
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string name = common_var.ReadStr(ref r);
                if (r.ReadBoolean())
                    vars[name] = r.ReadBoolean() ? DateTime.FromOADate(ReadTextDouble(r)) : common_var.ReadStr(ref r);
            }
            foreach (KeyValuePair<string, object> p in VarParams)
                vars[p.Key] = p.Value;

            MemoryStream data = new MemoryStream();
            BinaryWriter w = new BinaryWriter(data);
            List<KeyValuePair<string, Record>> linked = new List<KeyValuePair<string, Record>>();
            count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                long id = r.ReadInt64();
                string name = common_var.ReadStr(ref r);
                r.ReadBoolean();
                Record latest = Archive.LastOrDefault(a => a.VarId == id);
                if (latest != null)
                    linked.Add(new KeyValuePair<string, Record>(name, latest));
            }
            w.Write(linked.Count);
            foreach (KeyValuePair<string, Record> v in linked)
            {
                w.Write(true);
                common_var.WriteStr(ref w, v.Key);
                w.Write(common_const.DT_DOUBLE);
                common_var.WriteStr(ref w, v.Value.Value.ToString(CultureInfo.InvariantCulture));
            }

            count = r.ReadInt32();
            for (int s = 0; s < count; s++)
            {
                string name = common_var.ReadStr(ref r);
                string beginName = common_var.ReadStr(ref r), endName = common_var.ReadStr(ref r), intervalName = common_var.ReadStr(ref r);
                r.ReadInt32();
                byte type = r.ReadByte();
                r.ReadByte();
                r.ReadInt64();
                r.ReadInt64();
                r.ReadInt32();
                DateTime from = (DateTime)vars[beginName], to = (DateTime)vars[endName];
                long interval = type == 1 ? long.Parse(Convert.ToString(vars[intervalName], CultureInfo.CurrentCulture)) : 60;
                if (r.ReadBoolean())
                {
                    from = DateTime.FromOADate(ReadTextDouble(r));
                    to = DateTime.FromOADate(ReadTextDouble(r));
                    if (type == 1)
                        interval = r.ReadInt64();
                    if (type == 2)
                    {
                        r.ReadInt64();
                        r.ReadByte();
                        common_var.ReadStr(ref r);
                    }
                }
                Console.WriteLine("Source " + name + " from " + from + " to " + to + (type == 1 ? ", interval " + interval : ""));
                int columns = r.ReadInt32();
                for (int c = 0; c < columns; c++)
                {
                    if (!r.ReadBoolean())
                    {
                        common_var.ReadStr(ref r);
                        continue;
                    }
                    int colNum = r.ReadInt32();
                    long varId = r.ReadInt64();
                    common_var.ReadStr(ref r);
                    r.ReadBoolean();
                    r.ReadByte();
                    r.ReadInt32();
                    if (type == 1)
                        WriteBlock(w, s, colNum, rec => Periodic(rec, varId, from, to, interval));
                    else if (type == 0)
                        WriteBlock(w, s, colNum, rec => OnChange(rec, varId, from, to));
                }
                if (type == 2)
                    WriteBlock(w, s, 0, rec => MessagesIn(rec, from, to));
            }
            return data.ToArray();
        }

        static void WriteBlock(BinaryWriter w, int sourceNum, int linkNum, Action<BinaryWriter> records)
        {
            MemoryStream recordData = new MemoryStream();
            records(new BinaryWriter(recordData));
            w.Write(1 + 4 + 4 + 8 + (int)recordData.Length);
            w.Write((byte)1);
            w.Write(sourceNum);
            w.Write(linkNum);
            w.Write(recordData.Length);
            w.Write(recordData.ToArray());
        }

        // One record per row of the time split that sscrep makes, through its own source.FillTableByTime.
        static void Periodic(BinaryWriter w, long varId, DateTime begin, DateTime end, long interval)
        {
            if (interval <= 0 && interval != -1)
                interval = Math.Max(1, Convert.ToInt64((end - begin).TotalSeconds));
            source split = new source(null, "", "", "", "", 0, common_const.ST_PERIODIC, 0, 0, 0) { SourceTable = new DataTable() };
            split.SourceTable.Columns.Add("Время", typeof(DateTime));
            split.FillTableByTime(ref split, begin, end, interval);
            for (int row = 0; row < split.SourceTable.Rows.Count; row++)
            {
                DateTime rowTime = (DateTime)split.SourceTable.Rows[row][0];
                Record value = Archive.LastOrDefault(a => a.VarId == varId && a.Time <= rowTime);
                if (value == null)
                    continue;
                w.Write(row);
                w.Write(value.Value);
                w.Write(rowTime.ToOADate());
                w.Write(value.Quality);
            }
        }

        // The archive records in the range, with the last one before it as the starting state.
        static void OnChange(BinaryWriter w, long varId, DateTime from, DateTime to)
        {
            Record before = Archive.LastOrDefault(a => a.VarId == varId && a.Time < from);
            foreach (Record a in Archive.Where(a => a.VarId == varId && (a == before || (a.Time >= from && a.Time <= to))))
            {
                w.Write(a.Value);
                w.Write(a.Time.ToOADate());
                w.Write(a.Quality);
            }
        }

        static void MessagesIn(BinaryWriter w, DateTime from, DateTime to)
        {
            foreach (Message m in Messages.Where(m => m.Time >= from && m.Time <= to))
            {
                w.Write(m.Time.ToOADate());
                w.Write(m.Type);
                common_var.WriteStr(ref w, m.Text);
                w.Write(m.Id);
                w.Write(m.Group);
                common_var.WriteStr(ref w, m.Object);
                w.Write(m.Recovered.ToOADate());
                w.Write(m.Confirmed.ToOADate());
                common_var.WriteStr(ref w, m.User);
            }
        }

        // Prints sscrep's final reply; for a ready document also the files it exported.
        static int PrintReply(ushort code, BinaryReader r, DateTime started)
        {
            string project = common_var.ReadStr(ref r);
            string second = common_var.ReadStr(ref r);
            switch (code)
            {
                case common_const.cqDocumentReady:
                    Console.WriteLine("sscrep: document ready, project " + project + ", report " + second + ", id " + r.ReadInt32());
                    string prefix = common_var.pthProgramData + Project + "\\" + "doneRep" + RepId + ".";
                    foreach (string file in Directory.GetFiles(Path.GetDirectoryName(prefix)).Where(f => f.StartsWith(prefix) && File.GetLastWriteTime(f) >= started.AddSeconds(-1)))
                        Console.WriteLine("exported: " + file);
                    return 0;
                case common_const.cqReportNotFound:
                    Console.WriteLine("sscrep: error 4, report file not found: " + second);
                    break;
                case common_const.cqInfoFileNotFound:
                    Console.WriteLine("sscrep: error 5, report info file not found: " + second);
                    break;
                case common_const.cqReportLoadError:
                case common_const.cqDataProcTimeout:
                    Console.WriteLine("sscrep: error " + code + ", report " + second + ", code " + r.ReadInt32());
                    break;
                default:
                    Console.WriteLine("sscrep: error " + code + ", report " + second + ": " + common_var.ReadStr(ref r));
                    break;
            }
            return 1;
        }
    }
}
