/*
 * Drives the exchange with the data server: it starts the server process, activates the current
 * project on it, and requests and loads the current report's data over tcpclient. The public
 * methods block, sleeping and polling named global mutexes through common_var.CheckMutex to tell
 * whether the server or project is up. They report each outcome through a callback run on the WPF
 * dispatcher with Invoke. Request building and response parsing also run on the dispatcher,
 * filling global.currentReport and refreshing the designer. Log messages are placed with the
 * static wndOwner and wndCoord that the constructor sets.
 */
using System;
using System.Threading;
using System.IO;
using System.Diagnostics;

using ssclib;
namespace Reports
{
    public class queries
    {
        /// <summary>
        /// Values 1 to 3 are explicit and the two read states follow as 4 and 5; the first three
        /// end the start methods, and the last two mark progress and the end of readDataFromServer.
        /// </summary>
        public enum serverStartResult
        {
            ssrDoneStartServer  = 1, 
            ssrDoneStartProject = 2, 
            ssrError            = 3, 
            ssrReadSubmittingRequest,       // слился с запросом, но ответ еще не читал
            ssrReadDone
        };
        public delegate void startServerCallback(serverStartResult result, String msg);

        /// <summary>
        /// On a connect error the callback gets ssrError and nothing is sent. Otherwise it gets
        /// ssrReadSubmittingRequest, the request and its answer are handled on the dispatcher, and
        /// ssrReadDone always follows the disconnect; failures inside the request are only logged,
        /// not passed to the callback.
        /// </summary>
        public void readDataFromServer(startServerCallback callback)
        {
            tcpclient icsTcpClient = new tcpclient(8753, 34000, 10000);
            tcpclient.operationResult vclRes = icsTcpClient.Connect();
            if (vclRes.Error)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { callback( serverStartResult.ssrError, vclRes.Message); }));
                return;
            };

            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { callback(serverStartResult.ssrReadSubmittingRequest, common_var.Lang.Str(common_const.phSubmittingRequest) +"."); }));
            Thread.Sleep(10);
            // Invoke waits until request and response handling finish, so the disconnect below
            // comes only after the answer is read, or after that handling throws.
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { cqDoGetReportData(ref icsTcpClient); }));
            }
            finally
            {
                icsTcpClient.Disconnect();
            }
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { callback(serverStartResult.ssrReadDone, ""); }));
        }
        /// <summary>
        /// If the project's mutex is already held, the project counts as running and
        /// ssrDoneStartProject comes at once. Otherwise it sends the activation request and polls
        /// the mutex every 50 ms. After 201 polls the wait reaches 10050 ms, passes 10000, and
        /// ssrError follows.
        /// </summary>
        public void startProject(startServerCallback callback)
        {
            // The mutex name ends with the project name, so each project is checked separately.
            if (!common_var.CheckMutex("Global\\739F-4B17-A64F-BC9F3FEB5CBE-" + global.currentProjectName))
            {
                tcpclient icsTcpClient = new tcpclient(8753, 8000, 5000);
                tcpclient.operationResult vclRes = icsTcpClient.Connect();
                if (vclRes.Error)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { callback(serverStartResult.ssrError, vclRes.Message); }));
                    return;
                };

                Thread.Sleep(10);
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { cqDoActivateProject(ref icsTcpClient); }));
                icsTcpClient.Disconnect();

                int waittime = 0;
                while (!common_var.CheckMutex("Global\\739F-4B17-A64F-BC9F3FEB5CBE-" + global.currentProjectName))
                {
                    Thread.Sleep(50);
                    waittime += 50;
                    if (waittime > 10000)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { callback(serverStartResult.ssrError, common_var.Lang.Str(common_const.phFailedStartProject) + "."); }));
                        return;
                    }
                }
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { callback(serverStartResult.ssrDoneStartProject, ""); }));
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { callback(serverStartResult.ssrDoneStartProject, ""); }));
            }
        }
        /// <summary>
        /// Starts Server.exe with -hidden unless the server's mutex already exists, then polls that
        /// mutex every 50 ms and gives up with ssrError once the wait passes 8000 ms. A start that
        /// throws or returns null also ends with ssrError.
        /// </summary>
        public void startServer(startServerCallback callback)
        {
            if (!common_var.CheckMutex("Global\\85D3C4F0-60F9-4497-B9C5-EE14133DAEC9"))
            {

                ProcessStartInfo sspsi = new ProcessStartInfo();
                sspsi.CreateNoWindow = false;
                sspsi.UseShellExecute = false;
                sspsi.FileName = "Server.exe";
                sspsi.WindowStyle = ProcessWindowStyle.Normal;
                sspsi.Arguments = "-hidden";
                try
                {
                    if (Process.Start(sspsi) != null)
                    {                        
                        int waittime = 0;
                        while (!common_var.CheckMutex("Global\\85D3C4F0-60F9-4497-B9C5-EE14133DAEC9"))
                        {
                            Thread.Sleep(50);
                            waittime += 50;
                            if (waittime > 8000)
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {callback(serverStartResult.ssrError,"The process was started, but the mutex could not be obtained."); }));
                                return;
                            }
                        }
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { callback(serverStartResult.ssrDoneStartServer, ""); }));
                    }
                    else
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { callback(serverStartResult.ssrError, "Process start error. Result is null."); }));
                    }
                }
                catch (Exception Exeption)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { callback(serverStartResult.ssrError, common_var.Lang.Str(common_const.phFailedStartProject) + ". " + Exeption.Message); }));
                }
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { callback(serverStartResult.ssrDoneStartServer, ""); }));
            }
        }

        /// <summary>
        /// Reads the report's answer in a fixed order, variable values first and then source data,
        /// both from the same stream. Each step has its own catch, so a failure is logged with the
        /// report name and the next step still runs. The designer dictionary is then refreshed if a
        /// designer exists. Always returns 0.
        /// </summary>
        static Int32 srReportDataProc (ref BinaryReader AData)
        {
            try
            {
                global.currentReport.LoadVarValues(ref AData, null);
            }
            catch (Exception Exception_)
            {
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phErrorReadingVariableValuesForReport)+" (" + global.currentReport.ReportName + "). " + common_var.Lang.Str(common_const.phError) + ": " + Exception_.Message);
            };

            try
            {
                global.currentReport.LoadSourceData(ref AData);
            }
            catch (Exception Exception_)
            {
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phErrorReadingDataSourcesForReport)+" (" + global.currentReport.ReportName + "). " + common_var.Lang.Str(common_const.phError) + ": " + Exception_.Message);
            };

            if(global.currentDesigner!=null)
            {
                global.currentDesigner.InvokeRefreshDictionary();
            }

            return 0;
        }

        /// <summary>
        /// Reads one answer. Code SQ_BUILD_REPORT carries report data, loaded only when a report is
        /// open. Any other code is logged as its phrase when GetPhraseByResponseCode finds one, -1
        /// meaning none, and an error answer logs its message. Exceptions are logged too, and the
        /// result is always 0.
        /// </summary>
        static Int32 procServerResponse(ref tcpclient AClient)
        {
            try
            {
                tcpclient.operationResult vclResp = AClient.GetAnswer();
                if(!vclResp.Error)
                {
                    if (vclResp.Code == SQ_BUILD_REPORT)
                    {
                        if (global.currentReport == null)
                        {
                            return 0;
                        }
                        return srReportDataProc(ref vclResp.Data);
                    }
                    else
                    {   // Сообщение не об ошибке
                        Int32 vclPhraseIndex = common_var.GetPhraseByResponseCode(vclResp.Code);
                        if (vclPhraseIndex != -1)
                        {                            
                            common_var.Log.WriteStr(common_var.Lang.Str(vclPhraseIndex), wndCoord.X, wndCoord.Y, wndOwner);
                        };
                    };
                }
                else
                {   // Ошибка
                    common_var.Log.WriteStr(vclResp.Message, wndCoord.X, wndCoord.Y, wndOwner);
                };
            }
            catch (Exception Exception_)
            {
                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phFailedProcessServerResponse) + ". " + Exception_.Message, wndCoord.X, wndCoord.Y, wndOwner);
            };
            return 0;
        }

        /// <summary>
        /// Sends request code 3 carrying the current project name; a failed send is logged, and no
        /// answer is read.
        /// </summary>
        public static void cqDoActivateProject(ref tcpclient AClient)
        {
            if(AClient.BeginSend(common_const.cqActivateProject, false))
            {
                AClient.Write(global.currentProjectName);
                tcpclient.operationResult vclRes = AClient.EndSend();
                if (vclRes.Error)
                {
                    common_var.Log.WriteStr(vclRes.Message, wndCoord.X, wndCoord.Y, wndOwner);
                };
            };
        }

        /// <summary>
        /// Opens request code 1, lets the current report write its query, and sends it;
        /// global.currentReport must be set, as it is used without a check. If writing the query
        /// throws, the error is logged, a request with code 2 carrying the message is begun in its
        /// place, and no answer is read afterwards; otherwise procServerResponse reads the answer.
        /// </summary>
        public static void cqDoGetReportData(ref tcpclient AClient)
        {   // Подготовка запроса на получение данных для отчета
            if(AClient.BeginSend(common_const.cqGetData, true))
            {
                Boolean vclRes = true;
                try
                {
                    global.currentReport.QueryGetData(ref AClient, null);
                }
                catch (Exception Exception_)
                {
                    vclRes = false;
                    common_var.Log.WriteStr(common_var.Lang.Str(common_const.phFailedCreateFetchRequest) + ". " + Exception_.Message, wndCoord.X, wndCoord.Y, wndOwner);
                    if (AClient.BeginSend(common_const.cqBuildQueryError, false))
                    {
                        global.currentReport.QueryBuildError(ref AClient, Exception_.Message);    
                    };
                };

                tcpclient.operationResult vclRes2 = AClient.EndSend();
                if (vclRes2.Error)
                {
                    common_var.Log.WriteStr(vclRes2.Message, wndCoord.X, wndCoord.Y, wndOwner);
                };
                if(vclRes)
                {
                    procServerResponse(ref AClient);
                };
            };
        }

        /// <summary>
        /// The answer code that procServerResponse treats as report data.
        /// </summary>
        public const int SQ_BUILD_REPORT = 502;
        public const int SQ_KEEP_ALIVE   = 503;
        public const string CR_REP_NOT_FOUND      = "130000;";  // Отчет не найден или файл с данными отсутствует
        public const string CR_LOAD_ERROR         = "130001;";  // Ошибка загрузки отчета
        public const string CR_REP_INFO_NOT_FOUND = "130002;";  // Информации по отчету не найдено

        /// <summary>
        /// These are static, so the queries instance constructed last decides which window owns the
        /// log messages of all static methods and where they appear.
        /// </summary>
        public static System.Windows.Point wndCoord;
        public static System.Windows.Window wndOwner;
        public queries(System.Windows.Window owner, System.Windows.Point coord)
        {
            wndOwner = owner;
            wndCoord = coord;
        }
    }
}
