/*
 * Runs a single-instance worker that keeps a TCP connection to a server and handles its requests
 * until something calls DoExit. Main refuses to start when its named mutex already exists. It then
 * loops: while connected it reads one message through ProcResponse, which hands it to
 * queries.ProcRequest, and otherwise TryToConnect tries again. DoExit only sets the static
 * NeedExit and ExitCode, so the loop ends after the current step and the code appears in the
 * shutdown log line. CheckMutexes, reached from queries on ping messages, ends the run once either
 * server-side global mutex is gone.
 */
using ssclib;
using System.Threading;
using Stimulsoft.Base;

namespace sscrep
{
    class Program
    {
        /// <summary>
        /// These counters live for the whole process and are never reset: Attempts counts connect
        /// tries, RunServerAttempts counts checks that found the database server mutex missing, and
        /// Iteration counts calls to CheckMutexes.
        /// </summary>
        static int Attempts, RunServerAttempts, ExitCode, Iteration;
        static bool NeedExit;

        static void Main(string[] args)
        {
            StiLicense.Key = "YOUR_STIMULSOFT_LICENSE_KEY";

            common_var.initSscLib(GetVersionType(), common_const.appTypeEnum.aptSscRep);

            common_var.Log = new log("RepManager-log.txt", false, true);
            common_var.Log.WriteOptions();

            if (common_var.CheckMutex("2AE3EA10-E0F8-4632-87E1-9B3B40C9351A") == true)
            {
                DoExit(7);
                return;
            }

            //чтобы только 1 экземпляр был запущен
            bool createNew;
            // The mutex is created owned and kept in a local until after the loop, so the name
            // stays taken while this instance runs.
            Mutex InstanceMutex = new Mutex(true, "2AE3EA10-E0F8-4632-87E1-9B3B40C9351A", out createNew);
            if (!createNew)
            {
                DoExit(7);
                return;
            }

            //слишком короткий таймаут приводил к потере соединения (bad pipe message)
            tcpclient client = new tcpclient(8754, 0, 16000);

            while (NeedExit == false)
            {
                if (client.Connected() == true)
                {
                    ProcResponse(ref client, true);
                }
                else
                {
                    TryToConnect(ref client);
                }
            }

            common_var.Log.WriteStr(common_var.Lang.Str(common_const.phShutdown) + ". ExitCode: " + ExitCode.ToString(), true);
            InstanceMutex.Close();
        }

        static void TryToConnect(ref tcpclient client)
        {
            //проверяем не закрылся ли сервер БД
            if (!common_var.CheckMutex("Global\\85D3C4F0-60F9-4497-B9C5-EE14133DAEC9"))
            {
                // While the database server mutex is missing, each call waits one second; the
                // fourth miss in total ends the run with code 5.
                RunServerAttempts++;

                if (RunServerAttempts > 3)
                {
                    common_var.Log.WriteStr(common_var.Lang.Str(common_const.phServerStartedTooLong), true);
                    DoExit(5);
                    return;
                }

                common_var.Log.WriteStr(common_var.Lang.Str(common_const.phScadaServerNotRunning) + " " + RunServerAttempts.ToString() + "). " + common_var.Lang.Str(common_const.phWaiting), true);
                Thread.Sleep(1000);
                return;
            }

            // Attempts 1 to 5 try to connect; the sixth call ends the run with code 6, even if
            // earlier attempts succeeded and the link dropped later.
            Attempts++;

            if (Attempts > 5)
            {
                DoExit(6);
                return;
            }

            common_var.Log.WriteStr(common_var.Lang.Str(common_const.phConnectToServer) + " (" + Attempts.ToString() + ").", true);

            tcpclient.operationResult Res = client.Connect();

            if (Res.Error)
            {
                common_var.Log.WriteStr(Res.Message, true);
                Thread.Sleep(2000);
            }
            else
            {
                if (client.Connected())
                {
                    common_var.Log.WriteStr(common_var.Lang.Str(common_const.phConnectionToServerEstablished), true);
                }
            }
        }

        /// <summary>
        /// A good message goes to queries.ProcRequest. A failed read is logged and ends the run
        /// with code 2 only when exitIfError is set, as it is from the main loop but not from
        /// cqDoGetReportData.
        /// </summary>
        public static void ProcResponse(ref tcpclient client, bool exitIfError = false) //запрос принять и разобрать. 
        {
            tcpclient.operationResult Res = client.GetAnswer();

            if (!Res.Error)
            {
                queries.ProcRequest(ref client, Res.Code, ref Res.Data);
            }
            else
            {
                common_var.Log.WriteStr(Res.Message, true);

                if (exitIfError)
                {
                    DoExit(2);
                }
            }
        }

        public static void CheckMutexes()
        {
            // The first 65 calls only count. From the 66th call on, every call checks both global
            // mutexes and ends the run with code 1 or 88 when one is gone.
            if (Iteration > 64)
            {
                //проверяем не закрылся ли сервер БД
                if (!common_var.CheckMutex("Global\\85D3C4F0-60F9-4497-B9C5-EE14133DAEC9"))
                {
                    DoExit(1);
                    return;
                }

                //проверяем не закрылся ли renmanserver 
                if (!common_var.CheckMutex("Global\\438BB32F-85FF-4232-9694-00B7C27CB5B3"))
                {
                    DoExit(88);
                    return;
                }
            }
            else
            {
                Iteration++;
            }
        }

        static common_const.versionType GetVersionType()
        {
            return common_const.versionType.ssClient;
        }

        static void DoExit(int code)
        {
            NeedExit = true;
            ExitCode = code;
        }
    }
}
