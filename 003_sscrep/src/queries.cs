/*
 * Dispatches request codes from the server and runs a two-phase report build. A build request is
 * parsed into the static nr* fields. Its handler checks that the report and info files exist,
 * loads the shared activeReport, and sends a data request built from the source parameters. It
 * then blocks on the reply, which re-enters ProcRequest. The data message loads variable values
 * and source data, renders, and exports each requested format into a per-project folder. Elapsed
 * time is checked against one 120-second budget after each stage. Every outcome is answered with
 * one success command or one specific error command. Because job state is static, a new build
 * request overwrites the previous job's parameters.
 */
using ssclib;
using Stimulsoft.Base;
using Stimulsoft.Report;
using Stimulsoft.Report.Export;
using System;
using System.Collections.Generic;
using System.IO;


namespace sscrep
{
    public class queries
    {
        /// <summary>
        /// Job id from the build request. It names the export files doneRep&lt;id&gt; and is echoed
        /// back in cmdReportDataDone.
        /// </summary>
        static int nrRepId;
        /// <summary>
        /// Export format codes in the order they were received; each one is exported in turn.
        /// </summary>
        static List<int> nrFormats;
        /// <summary>
        /// Source parameters are written into the data request, while variable parameters are kept
        /// to decode variable values when the data arrives.
        /// </summary>
        static List<SourceParams> nrSourceParams;
        static List<VarParams> nrVarParams;
        static string nrProjectName, nrReportName;

        /// <summary>
        /// Switch options read as single bytes: 0 sets the export property to false, 1 sets it to
        /// true, and any other value leaves the library default untouched.
        /// </summary>
        static byte nrExportEachPageToSheet;
        static byte nrExportPageBreaks;
        static byte nrEditing;
        static byte nrUseOnePageHeaderAndFooter;
        static byte nrUsePageHeadersAndFooters;
        static byte nrRemoveEmptySpaceAtBottom;
        /// <summary>
        /// Image quality from 0 to 100 is rounded up to 25, 50, 75 or 100, and any value above 100
        /// keeps the library default. A resolution of 0 likewise keeps the default.
        /// </summary>
        static byte nrImageQuality;
        static byte nrExportRtfTextAsImage;
        static int nrImageResolution;

        public const int rfNone = (int)common_const.reportExportFormatEnum.efNone;
        public const int rfPDF = (int)common_const.reportExportFormatEnum.efPDF;
        public const int rfHTML = (int)common_const.reportExportFormatEnum.efHTML;
        public const int rfHTML5 = (int)common_const.reportExportFormatEnum.efHTML5;
        public const int rfWord2007 = (int)common_const.reportExportFormatEnum.efWord2007;
        public const int rfExcel2007 = (int)common_const.reportExportFormatEnum.efExcel2007;
        public const int rfExcelXML = (int)common_const.reportExportFormatEnum.efExcelXML;
        public const int rfText = (int)common_const.reportExportFormatEnum.efText;
        public const int rfCSV = (int)common_const.reportExportFormatEnum.efCSV;
        public const int rfDBF = (int)common_const.reportExportFormatEnum.efDBF;
        public const int rfXPS = (int)common_const.reportExportFormatEnum.efXPS;
        public const int rfPpt2007 = (int)common_const.reportExportFormatEnum.efPpt2007;
        public const int rfMDC = (int)common_const.reportExportFormatEnum.efMDC;
        public const int rfJSON = (int)common_const.reportExportFormatEnum.efJSON;

        /// <summary>
        /// Budget for the whole data phase, measured from the moment the data arrives rather than
        /// per stage. Each check runs only after a stage has finished, so a single stage can run
        /// past it.
        /// </summary>
        const int MaxProcDataTime = 120; //секунды

        /// <summary>
        /// Sent in the timeout message to say which stage overran: loading data, rendering, or an
        /// export.
        /// </summary>
        const int dptLoadDataTimeout = 1;
        const int dptRenderTimeout = 2;
        const int dptExportTimeout = 3;

        /// <summary>
        /// Created on the first build request that finds both files, then reused; later builds only
        /// change its names and reload it. It carries the report from the build request to the data
        /// message.
        /// </summary>
        public static report activeReport;

        public static void ProcRequest(ref tcpclient client, ushort code, ref BinaryReader data)
        {            
            switch (code)
            {
                // Ping and server-going-down both only run Program.CheckMutexes, so the process
                // ends when the server's mutexes vanish, not on the command itself.
                case (ushort)common_const.tcpCommand.cmdPing:
                    {
                        Program.CheckMutexes();
                        break;
                    }
                case (ushort)common_const.tcpCommand.cmdServerGoingDown:
                    {
                        Program.CheckMutexes();
                        break;
                    }
                case (ushort)common_const.tcpCommand.cmdBuildReport:
                    {
                        srBuildReportProc(ref client, ref data);
                        break;
                    }
                case (ushort)common_const.tcpCommand.cmdSendReportData:
                    {
                        // A data message that arrives before any build request created the report
                        // is logged and dropped, with no reply to the server.
                        if (activeReport == null)
                        {
                            common_var.Log.WriteStr("ProcRequest.srReportData error: active report is null!", false);
                        }
                        else
                        {
                            srReportDataProc(ref client, ref data);
                        }
                        break;
                    }
                default:
                    {
                        // Codes that have a phrase are logged in the current language; -1 marks a
                        // code with no phrase.
                        int resStrId = common_var.GetPhraseByResponseCode(code);
                        if (resStrId == -1)
                        {
                            common_var.Log.WriteStr("Unknown request, code = " + code.ToString(), true);
                        }
                        else
                        {
                            common_var.Log.WriteStr(common_var.Lang.Str(resStrId), true);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Reads an Int32 count, then that many records field by field in a fixed order that must
        /// match the sender. A count of 0 or less leaves an empty list. The list is replaced rather
        /// than appended to, so nothing carries over from an earlier job.
        /// </summary>
        private static void LoadSourceParams(ref BinaryReader data)
        {
            nrSourceParams = new List<SourceParams>();

            int cnt = data.ReadInt32();

            for (int i = 0; i < cnt; i++)
            {
                SourceParams sp = new SourceParams();

                sp.SourceType = data.ReadByte();
                sp.SourceName = common_var.ReadDelphiStr(ref data);
                sp.TimeFrom = common_var.ReadDelphiDateTime(ref data);
                sp.TimeTo = common_var.ReadDelphiDateTime(ref data);
                sp.Interval = data.ReadInt64();
                sp.MsgGroupId = data.ReadInt64();
                sp.MsgFilter = data.ReadByte();
                sp.MsgFindText = common_var.ReadDelphiStr(ref data);

                nrSourceParams.Add(sp);
            }
        }

        private static void LoadVarParams(ref BinaryReader data)
        {
            nrVarParams = new List<VarParams>();

            int cnt = data.ReadInt32();

            for (int i = 0; i < cnt; i++)
            {
                VarParams vp = new VarParams();

                vp.VarType = data.ReadByte();
                vp.VarName = common_var.ReadDelphiStr(ref data);

                // The value's wire type depends on VarType: an etDT variable carries a date-time
                // and every other type a string. A wrong type byte therefore shifts every later
                // read.
                if (vp.VarType == (byte)common_const.reportVarTypeEnum.etDT)
                {
                    vp.ValueDT = common_var.ReadDelphiDateTime(ref data);
                }
                else
                {
                    vp.Value = common_var.ReadDelphiStr(ref data);
                }

                nrVarParams.Add(vp);
            }
        }

        /// <summary>
        /// Each failure sends its own command and stops the build, so the data request is only sent
        /// when every step succeeds. A null reader returns without any reply.
        /// </summary>
        private static void srBuildReportProc(ref tcpclient client, ref BinaryReader data)
        {
            if (data == null)
            {
                return;
            }

            common_var.Log.WriteStr("---------------------------------", true);
            common_var.Log.WriteStr(common_var.Lang.Str(common_const.phServerRequestedBuildReport), true);

            // Fields are read strictly in wire order: id, two names, seven option bytes ending
            // with image quality, an Int32 resolution, one more byte, then the format list, source
            // and variable parameters. Reordering any read misaligns everything after it.
            nrRepId = data.ReadInt32();
            nrProjectName = common_var.ReadStr(ref data);
            nrReportName = common_var.ReadStr(ref data);
            nrExportEachPageToSheet = data.ReadByte();
            nrExportPageBreaks = data.ReadByte();
            nrEditing = data.ReadByte();
            nrUseOnePageHeaderAndFooter = data.ReadByte();
            nrUsePageHeadersAndFooters = data.ReadByte();
            nrRemoveEmptySpaceAtBottom = data.ReadByte();
            nrImageQuality = data.ReadByte();
            nrImageResolution = data.ReadInt32();
            nrExportRtfTextAsImage = data.ReadByte();

            // A count of 0 or less gives an empty format list. The data phase then reports the
            // document ready without writing any file.
            int fcnt = data.ReadInt32();

            nrFormats = new List<int>();

            for (int i = 0; i < fcnt; i++)
            {
                nrFormats.Add(data.ReadInt32());
            }

            LoadSourceParams(ref data);
            LoadVarParams(ref data);

            common_var.Log.WriteStr(common_var.Lang.Str(common_const.phProject) + ": " + nrProjectName + "; " + common_var.Lang.Str(common_const.phReport) + ": " + nrReportName + "; ", true);

            // The report file is checked before the info file. If either is missing, its command
            // is sent with the checked path and no data is requested.
            string rrFilePath = common_var.GetReportFilePath(nrProjectName, nrReportName);
            
            if (!System.IO.File.Exists(rrFilePath))
            {
                cqDoReportNotFound(ref client, rrFilePath);
                return;
            }

            string riFilePath = common_var.GetReportInfoFilePath(nrProjectName, nrReportName);

            if (!System.IO.File.Exists(riFilePath))
            {
                cqDoInfoFileNotFound(ref client, riFilePath);
                return;
            }

            if (activeReport == null)
            {
                activeReport = new report(nrProjectName, nrReportName);
            }

            activeReport.ProjectName = nrProjectName;
            activeReport.ReportName = nrReportName;

            // Any nonzero result from Load counts as an error, and the value itself is passed on
            // to the server.
            int rs = activeReport.Load();

            if (rs != 0)
            {
                cqDoReportLoadError(ref client, rs);
                return;
            }

            // This send is followed by a blocking read, so the data message is normally handled
            // further down this same call chain.
            cqDoGetReportData(ref client);
        }

        /// <summary>
        /// Variable values and then source data are read in that order from the same reader,
        /// followed by the render and one export per format. For example, a render that ends 121 s
        /// after procStart sends timeout code 2 and skips every export.
        /// </summary>
        private static void srReportDataProc(ref tcpclient client, ref BinaryReader AData)
        {                        
            common_var.Log.WriteStr(common_var.Lang.Str(common_const.phReceivedDataFromServerForReport) + " " + nrReportName + ".", true);

            DateTime procStart = DateTime.Now;
            
            try
            {
                // Decoding relies on nrVarParams from the build request, so the count and types
                // the server sends must match it.
                activeReport.LoadVarValues(ref AData, nrVarParams);
            }
            catch (Exception e)
            {
                cqDoReadVarValuesError(ref client, e.Message);
                return;
            }

            try
            {
                activeReport.LoadSourceData(ref AData);
            }
            catch (Exception e)
            {
                cqDoReadSourceDataError(ref client, e.Message);
                return;
            }

            if ((DateTime.Now - procStart).TotalSeconds >= MaxProcDataTime)
            {
                cqDoDataProcTimeout(ref client, dptLoadDataTimeout);
                return;
            }

            StiReport sr = activeReport.Report;

            try
            {
                common_var.Log.WriteStr(activeReport.ReportName + " | start report render", false);

                // set CalculationMode to Interpretation if work under Wine
                if (common_var.isWine) {
                    sr.CalculationMode = StiCalculationMode.Interpretation;
                }
                                
                // Renders the StiReport held by activeReport after the variable and source loading
                // calls above.
                sr.Render(false);

                common_var.Log.WriteStr(activeReport.ReportName + " | done report render", false);
            }
            catch (Exception e)
            {
                cqDoReportRenderError(ref client, e.Message);
                return;
            }

            if ((DateTime.Now - procStart).TotalSeconds >= MaxProcDataTime)
            {
                cqDoDataProcTimeout(ref client, dptRenderTimeout);
                return;
            }
            
            // Formats are exported in order. The first exception or timeout sends a single error
            // and stops, so later formats are not written. Every format shares the base name
            // doneRep<id>; only the extension differs.
            for (int i = 0; i < nrFormats.Count; i++)
            {
                string rep = "doneRep" + nrRepId.ToString();

                try
                {
                    common_var.Log.WriteStr(activeReport.ReportName + " | start export, format = " + nrFormats[i].ToString(), false);

                    ExportReport(rep, nrFormats[i]);

                    common_var.Log.WriteStr(activeReport.ReportName + " | done export, format = " + nrFormats[i].ToString(), false);
                    if ((DateTime.Now - procStart).TotalSeconds >= MaxProcDataTime)
                    {
                        cqDoDataProcTimeout(ref client, dptExportTimeout);
                        return;
                    }
                }
                catch (Exception e)
                {
                    cqDoReportExportError(ref client, e.Message);
                    return;
                }
            }

            // Reached only when every format was exported within the time budget.
            cqDoDocumentReady(ref client);
            common_var.Log.WriteStr(activeReport.ReportName + " | document ready!", false);
        }

        private static void cqDoGetReportData(ref tcpclient client)
        {
            common_var.Log.WriteStr(common_var.Lang.Str(common_const.phRequestingDataForRreport) + ": " + nrReportName + ".", true);

            // Opens a cmdRequestGetReportData message and lets the report write its source queries
            // from nrSourceParams into it. If writing throws, a cmdGetReportDataBuildError message
            // carrying the exception text is begun instead and needWait is cleared.
            if (client.BeginSend((ushort)common_const.tcpCommand.cmdRequestGetReportData, true))
            {
                bool needWait = true;

                try
                {
                    activeReport.QueryGetData(ref client, nrSourceParams);
                }
                catch (Exception e)
                {
                    needWait = false;
                    common_var.Log.WriteStr(common_var.Lang.Str(common_const.phFailedCreateFetchRequest) + ". " + e.Message, true);

                    if (client.BeginSend((ushort)common_const.tcpCommand.cmdGetReportDataBuildError, false))
                    {
                        activeReport.QueryBuildError(ref client, e.Message);
                    }
                }

                // EndSend errors are only logged; the wait below still happens whenever the query
                // was built.
                tcpclient.operationResult Res = client.EndSend();

                if (Res.Error)
                {
                    common_var.Log.WriteStr(Res.Message, true);
                }

                if (needWait)
                {
                    // Waits for the server's answer without exitIfError, so a failed read is
                    // logged and the worker carries on; a good answer re-enters ProcRequest.
                    Program.ProcResponse(ref client);
                }
                else
                {
                    common_var.Log.WriteStr("cqDoGetReportData no wait an answer", false);
                }
            }
            else
            {
                common_var.Log.WriteStr("cqDoGetReportData begin send failed!", false);
            }
        }

        /// <summary>
        /// Reply for a missing report file, carrying the project name and the full path that was
        /// checked. In every error sender below, a false BeginSend sends and logs nothing, and
        /// EndSend errors are only logged.
        /// </summary>
        private static void cqDoReportNotFound(ref tcpclient client, string reportFilePath)
        {
            common_var.Log.WriteStr(common_var.Lang.Str(common_const.phReportFile) + " " + nrReportName + " " + common_var.Lang.Str(common_const.phNotFoundHe).ToLower() + "!", true);

            if (client.BeginSend((ushort)common_const.tcpCommand.cmdGetReportDataFileNotFound, false))
            {
                client.Write(nrProjectName);
                client.Write(reportFilePath);

                tcpclient.operationResult Res = client.EndSend();

                if (Res.Error)
                {
                    common_var.Log.WriteStr(Res.Message, true);
                }
            }
        }

        /// <summary>
        /// Same layout as the missing-report reply, but with the info file path.
        /// </summary>
        private static void cqDoInfoFileNotFound(ref tcpclient client, string infoFilePath)
        {
            common_var.Log.WriteStr(common_var.Lang.Str(common_const.phInfoReportFile) + " " + nrReportName + " " + common_var.Lang.Str(common_const.phNotFoundHe).ToLower() + "!", true);

            if (client.BeginSend((ushort)common_const.tcpCommand.cmdGetReportDataInfoFileNotFound, false))
            {
                client.Write(nrProjectName);
                client.Write(infoFilePath);

                tcpclient.operationResult Res = client.EndSend();

                if (Res.Error)
                {
                    common_var.Log.WriteStr(Res.Message, true);
                }
            }
        }

        /// <summary>
        /// Carries the project, the report name and the Int32 result from Load.
        /// </summary>
        private static void cqDoReportLoadError(ref tcpclient client, int loadRes)
        {
            common_var.Log.WriteStr("Error while loading report " + nrReportName + ". LoadRes = " + loadRes.ToString() + ".", true);

            if (client.BeginSend((ushort)common_const.tcpCommand.cmdGetReportDataReportLoadError, false))
            {
                client.Write(nrProjectName);
                client.Write(nrReportName);
                client.Write(loadRes);

                tcpclient.operationResult Res = client.EndSend();

                if (Res.Error)
                {
                    common_var.Log.WriteStr(Res.Message, true);
                }
            }
        }

        /// <summary>
        /// The senders for variable values, source data, render and export errors all carry the
        /// project, the report name and the exception message. They differ only in command code and
        /// log phrase.
        /// </summary>
        private static void cqDoReadVarValuesError(ref tcpclient client, string error)
        {
            common_var.Log.WriteStr(common_var.Lang.Str(common_const.phErrorReadingVariableValuesForReport) + " (" + nrReportName + "). " + common_var.Lang.Str(common_const.phError) + ": " + error, false);

            if (client.BeginSend((ushort)common_const.tcpCommand.cmdGetReportDataReadVarValuesError, false))
            {
                client.Write(nrProjectName);
                client.Write(nrReportName);
                client.Write(error);

                tcpclient.operationResult Res = client.EndSend();

                if (Res.Error)
                {
                    common_var.Log.WriteStr(Res.Message, true);
                }
            }
        }

        private static void cqDoReadSourceDataError(ref tcpclient client, string error)
        {
            common_var.Log.WriteStr(common_var.Lang.Str(common_const.phErrorReadingDataSourcesForReport) + " (" + nrReportName + "). " + common_var.Lang.Str(common_const.phError) + ": " + error, false);

            if (client.BeginSend((ushort)common_const.tcpCommand.cmdGetReportDataReadDataSourcesError, false))
            {
                client.Write(nrProjectName);
                client.Write(nrReportName);
                client.Write(error);

                tcpclient.operationResult Res = client.EndSend();

                if (Res.Error)
                {
                    common_var.Log.WriteStr(Res.Message, true);
                }
            }
        }

        private static void cqDoReportRenderError(ref tcpclient client, string error)
        {
            common_var.Log.WriteStr(common_var.Lang.Str(common_const.phErrorWhileRenderingReport) + " (" + nrReportName + "). " + common_var.Lang.Str(common_const.phError) + ": " + error, true);

            if (client.BeginSend((ushort)common_const.tcpCommand.cmdGetReportDataReportRenderError, false))
            {
                client.Write(nrProjectName);
                client.Write(nrReportName);
                client.Write(error);

                tcpclient.operationResult Res = client.EndSend();

                if (Res.Error)
                {
                    common_var.Log.WriteStr(Res.Message, true);
                }
            }
        }

        private static void cqDoReportExportError(ref tcpclient client, string error)
        {
            common_var.Log.WriteStr(common_var.Lang.Str(common_const.phErrorWhileExportingReport) + " (" + nrReportName + "). " + common_var.Lang.Str(common_const.phError) + ": " + error, true);

            if (client.BeginSend((ushort)common_const.tcpCommand.cmdGetReportDataReportExportError, false))
            {
                client.Write(nrProjectName);
                client.Write(nrReportName);
                client.Write(error);

                tcpclient.operationResult Res = client.EndSend();

                if (Res.Error)
                {
                    common_var.Log.WriteStr(Res.Message, true);
                }
            }
        }

        /// <summary>
        /// Carries the stage code from the dpt constants in place of an error text.
        /// </summary>
        private static void cqDoDataProcTimeout(ref tcpclient client, int code)
        {
            common_var.Log.WriteStr("The data received from the server was being processed for too long (" + nrReportName + "). Code = " + code.ToString(), true);

            if (client.BeginSend((ushort)common_const.tcpCommand.cmdProcReportDataTimeout, false))
            {
                client.Write(nrProjectName);
                client.Write(nrReportName);
                client.Write(code);

                tcpclient.operationResult Res = client.EndSend();

                if (Res.Error)
                {
                    common_var.Log.WriteStr(Res.Message, true);
                }
            }
        }

        /// <summary>
        /// Success reply with the project, the report name and nrRepId, the same id used in the
        /// export file names.
        /// </summary>
        private static void cqDoDocumentReady(ref tcpclient client)
        {
            common_var.Log.WriteStr(common_var.Lang.Str(common_const.phReport) + " \"" + nrReportName + "\" " + common_var.Lang.Str(common_const.phBuiltWeTransferToServer), true);

            if (client.BeginSend((ushort)common_const.tcpCommand.cmdReportDataDone, false))
            {
                client.Write(nrProjectName);
                client.Write(nrReportName);
                client.Write(nrRepId);

                tcpclient.operationResult Res = client.EndSend();

                if (Res.Error)
                {
                    common_var.Log.WriteStr(Res.Message, true);
                }
            }
        }

        /// <summary>
        /// Rounds 0-100 up to the next of 25, 50, 75 or 100: 0 gives 25, 30 gives 50 and 76 gives
        /// 100. Values above 100 come back unchanged, but callers only pass values up to 100.
        /// Callers divide by 100f, so 50 becomes 0.5.
        /// </summary>
        static byte NormalizeImageQuality(byte value)
        {
            byte r = value;

            if (value <= 100)
            {
                if (r <= 25)
                {
                    r = 25;
                }
                else
                if (r <= 50)
                {
                    r = 50;
                }
                else
                if (r <= 75)
                {
                    r = 75;
                }
                else
                {
                    r = 100;
                }
            }

            return r;
        }

        /// <summary>
        /// Rounds a resolution up to the next step among 50, 75, 100 and the hundreds from 200 to
        /// 600, and anything above 600 gives 1200. For example, 150 gives 200 and 700 gives 1200.
        /// Zero is returned unchanged and negatives give 50. Only the PDF case uses this range.
        /// </summary>
        static int NormalizeImageResolution50_1200(int value)
        {
            int r = value;

            if (r != 0)
            {
                if (r <= 50)
                {
                    r = 50;
                }
                else
                if (r <= 75)
                {
                    r = 75;
                }
                else
                if (r <= 100)
                {
                    r = 100;
                }
                else
                if (r <= 200)
                {
                    r = 200;
                }
                else
                if (r <= 300)
                {
                    r = 300;
                }
                else
                if (r <= 400)
                {
                    r = 400;
                }
                else
                if (r <= 500)
                {
                    r = 500;
                }
                else
                if (r <= 600)
                {
                    r = 600;
                }
                else
                {
                    r = 1200;
                }
            }

            return r;
        }

        /// <summary>
        /// Same rounding with steps 10, 25, 50, 75, 100 and the hundreds from 200 to 400, and
        /// anything above 400 gives 500. For example, 5 gives 10, 450 gives 500 and 2000 gives 500.
        /// The Excel, Word, PowerPoint and XPS cases use this range.
        /// </summary>
        static int NormalizeImageResolution10_500(int value)
        {
            int r = value;

            if (r != 0)
            {
                if (r <= 10)
                {
                    r = 10;
                }
                else
                if (r <= 25)
                {
                    r = 25;
                }
                else
                if (r <= 50)
                {
                    r = 50;
                }
                else
                if (r <= 75)
                {
                    r = 75;
                }
                else
                if (r <= 100)
                {
                    r = 100;
                }
                else
                if (r <= 200)
                {
                    r = 200;
                }
                else
                if (r <= 300)
                {
                    r = 300;
                }
                else
                if (r <= 400)
                {
                    r = 400;
                }
                else
                {
                    r = 500;
                }
            }

            return r;
        }

        /// <summary>
        /// Writes the rendered report to pthProgramData + project + "\\" + fileName + extension and
        /// returns the extension. A format code with no case writes nothing and returns an empty
        /// string.
        /// </summary>
        static string ExportReport(string fileName, int format) // формат общий
        {
            string ext = "";

            string pth = common_var.pthProgramData + nrProjectName + "\\";

            // A failed directory creation is only logged. The export below still runs, and any
            // exception it throws reaches the catch in srReportDataProc.
            if (!Directory.Exists(pth))
            {
                try
                {
                    Directory.CreateDirectory(pth);
                }
                catch (Exception e)
                {
                    common_var.Log.WriteStr("Create directory error: " + e.Message, true);
                }
            }
            
            StiReport sReport; //тут основное
            sReport = activeReport.Report;

            // Formats without a settings object use library defaults. Excel, PDF, PowerPoint, Word
            // and XPS copy a job option only when it holds a valid value.
            switch (format)
            {
                case (int)common_const.reportExportFormatEnum.efCSV:
                    {
                        ext = ".csv";
                        fileName += ".csv";
                        sReport.ExportDocument(StiExportFormat.Csv, pth + fileName);
                        break;
                    }
                case (int)common_const.reportExportFormatEnum.efDBF:
                    {
                        ext = ".DBF";
                        fileName += ".DBF";
                        sReport.ExportDocument(StiExportFormat.Dbf, pth + fileName);
                        break;
                    }
                case (int)common_const.reportExportFormatEnum.efExcel2007:
                    {
                        ext = ".xlsx";
                        fileName += ".xlsx";

                        StiExcel2007ExportSettings exSettings = new StiExcel2007ExportSettings();

                        if ((nrUseOnePageHeaderAndFooter == 0) || (nrUseOnePageHeaderAndFooter == 1))
                        {
                            exSettings.UseOnePageHeaderAndFooter = nrUseOnePageHeaderAndFooter == 1;
                        }

                        if ((nrExportEachPageToSheet == 0) || (nrExportEachPageToSheet == 1))
                        {
                            exSettings.ExportEachPageToSheet = nrExportEachPageToSheet == 1;
                        }

                        if ((nrExportPageBreaks == 0) || (nrExportPageBreaks == 1))
                        {
                            exSettings.ExportPageBreaks = nrExportPageBreaks == 1;
                        }

                        // The raw byte is tested against 100 before rounding, so values from 101
                        // to 255 leave the library's image quality untouched; the other formats
                        // repeat this test.
                        if (nrImageQuality <= 100)
                        {
                            exSettings.ImageQuality = NormalizeImageQuality(nrImageQuality) / 100f;
                        }

                        if (nrImageResolution != 0) //0 - в свойствах по умолчанию
                        {
                            exSettings.ImageResolution = NormalizeImageResolution10_500(nrImageResolution);
                        }

                        // An editing value of 1 means editing is allowed, so it maps to
                        // RestrictEditing.No, and 0 maps to Yes.
                        if ((nrEditing == 0) || (nrEditing == 1))
                        {
                            if (nrEditing == 1)
                            {
                                exSettings.RestrictEditing = StiExcel2007RestrictEditing.No;
                            }
                            else
                            {
                                exSettings.RestrictEditing = StiExcel2007RestrictEditing.Yes;
                            }
                        }

                        sReport.ExportDocument(StiExportFormat.Excel2007, pth + fileName, exSettings);
                        break;
                    }
                case (int)common_const.reportExportFormatEnum.efExcelXML: //XML Excel2003
                    {
                        ext = ".xml";
                        fileName += ".xml";

                        sReport.ExportDocument(StiExportFormat.ExcelXml, pth + fileName);
                        break;
                    }
                case (int)common_const.reportExportFormatEnum.efHTML:
                    {
                        ext = ".html";
                        fileName += ".html";
                        sReport.ExportDocument(StiExportFormat.Html, pth + fileName);
                        break;
                    }
                // HTML5 shares the .html extension with HTML, so both produce the same file name
                // for a job.
                case (int)common_const.reportExportFormatEnum.efHTML5:
                    {
                        ext = ".html";
                        fileName += ".html";
                        sReport.ExportDocument(StiExportFormat.Html5, pth + fileName);
                        break;
                    }
                case (int)common_const.reportExportFormatEnum.efPDF:
                    {
                        ext = ".pdf";
                        fileName += ".pdf";

                        StiPdfExportSettings exSettings = new StiPdfExportSettings();

                        if (nrImageQuality <= 100)
                        {
                            exSettings.ImageQuality = NormalizeImageQuality(nrImageQuality) / 100f;
                        }

                        // PDF uses the wider 50-1200 range: a requested 1000 becomes 1200 here but
                        // 500 in the other formats.
                        if (nrImageResolution != 0)
                        {
                            exSettings.ImageResolution = NormalizeImageResolution50_1200(nrImageResolution);
                        }

                        if ((nrExportRtfTextAsImage == 0) || (nrExportRtfTextAsImage == 1))
                        {
                            if (nrExportRtfTextAsImage == 0)
                            {
                                exSettings.ExportRtfTextAsImage = false;
                            }
                            else
                            {
                                exSettings.ExportRtfTextAsImage = true;
                            }
                        }

                        // This enum states whether editing is allowed, so 0 maps to No and 1 to
                        // Yes, the same meaning as in the Excel and Word cases.
                        if ((nrEditing == 0) || (nrEditing == 1))
                        {
                            if (nrEditing == 0)
                            {
                                exSettings.AllowEditable = StiPdfAllowEditable.No;
                            }
                            else
                            {
                                exSettings.AllowEditable = StiPdfAllowEditable.Yes;
                            }
                        }

                        sReport.ExportDocument(StiExportFormat.Pdf, pth + fileName, exSettings);
                        break;
                    }

                case (int)common_const.reportExportFormatEnum.efPpt2007:
                    {
                        ext = ".pptx";
                        fileName += ".pptx";

                        StiPowerPointExportSettings exSettings = new StiPowerPointExportSettings();

                        if (nrImageQuality <= 100)
                        {
                            exSettings.ImageQuality = NormalizeImageQuality(nrImageQuality) / 100f;
                        }

                        if (nrImageResolution != 0)
                        {
                            exSettings.ImageResolution = NormalizeImageResolution10_500(nrImageResolution);
                        }

                        sReport.ExportDocument(StiExportFormat.Ppt2007, pth + fileName, exSettings);
                        break;
                    }

                case (int)common_const.reportExportFormatEnum.efText:
                    {
                        ext = ".txt";
                        fileName += ".txt";
                        sReport.ExportDocument(StiExportFormat.Text, pth + fileName);
                        break;
                    }
                case (int)common_const.reportExportFormatEnum.efWord2007:
                    {
                        ext = ".docx";
                        fileName += ".docx";

                        StiWordExportSettings exSettings = new StiWordExportSettings();

                        if (nrImageQuality <= 100)
                        {
                            exSettings.ImageQuality = NormalizeImageQuality(nrImageQuality) / 100f;
                        }

                        if (nrImageResolution != 0) {
                            exSettings.ImageResolution = NormalizeImageResolution10_500(nrImageResolution);
                        }

                        if ((nrEditing == 0) || (nrEditing == 1))
                        {
                            if (nrEditing == 1)
                            {
                                exSettings.RestrictEditing = StiWord2007RestrictEditing.No;
                            }
                            else
                            {
                                exSettings.RestrictEditing = StiWord2007RestrictEditing.Yes;
                            }
                        }
                        // The header/footer and bottom-space options are applied only to Word;
                        // every other format ignores these bytes.
                        if ((nrUsePageHeadersAndFooters == 0) || (nrUsePageHeadersAndFooters == 1))
                        {
                            exSettings.UsePageHeadersAndFooters = nrUsePageHeadersAndFooters == 1;
                        }

                        if ((nrRemoveEmptySpaceAtBottom == 0) || (nrRemoveEmptySpaceAtBottom == 1))
                        {
                            exSettings.RemoveEmptySpaceAtBottom = nrRemoveEmptySpaceAtBottom == 1;
                        }

                        sReport.ExportDocument(StiExportFormat.Word2007, pth + fileName, exSettings);
                        break;
                    }
                case (int)common_const.reportExportFormatEnum.efXPS:
                    {
                        ext = ".XPS";
                        fileName += ".XPS";

                        StiXpsExportSettings exSettings = new StiXpsExportSettings();

                        // XPS takes the RTF-as-image option as PDF does, but it has no editing
                        // setting.
                        if ((nrExportRtfTextAsImage == 0) || (nrExportRtfTextAsImage == 1))
                        {
                            if (nrExportRtfTextAsImage == 0)
                            {
                                exSettings.ExportRtfTextAsImage = false;
                            }
                            else
                            {
                                exSettings.ExportRtfTextAsImage = true;
                            }
                        }

                        if (nrImageQuality <= 100)
                        {
                            exSettings.ImageQuality = NormalizeImageQuality(nrImageQuality) / 100f;
                        }

                        if (nrImageResolution != 0)
                        {
                            exSettings.ImageResolution = NormalizeImageResolution10_500(nrImageResolution);
                        }

                        sReport.ExportDocument(StiExportFormat.Xps, pth + fileName, exSettings);
                        break;
                    }
                case (int)common_const.reportExportFormatEnum.efMDC:
                    {
                        ext = ".mdc";
                        fileName += ".mdc";
                        // MDC is not an export: SaveDocument stores the rendered document itself.
                        sReport.SaveDocument(pth + fileName);
                        break;
                    }
                case (int)common_const.reportExportFormatEnum.efJSON:
                    {
                        ext = ".json";
                        fileName += ".json";
                        sReport.ExportDocument(StiExportFormat.Json, pth + fileName);
                        break;
                    }
            }

            return ext;
        }
    }
}
