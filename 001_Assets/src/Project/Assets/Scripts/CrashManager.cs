/*
 * Collects error-level Unity log messages and explicit reports as JSON lines, keeps them in a file
 * so they survive restarts, and uploads them through Remote.current.ReportErrors. When Send runs,
 * records move from _log (not yet sent) to _logDumped (handed to the current request), and only
 * one request runs at a time. A successful reply clears _logDumped and rewrites the file with only
 * what was logged meanwhile. A failed upload keeps _logDumped, so its records are sent again with
 * the next batch.
 */
using System;
using System.IO;
using System.Text;
using BravelandOnline.Core;
using GameAnalyticsSDK.Events;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class CrashManager : Singleton<CrashManager>
    {
        private string _file;

        private StringBuilder _log = new StringBuilder();

        private StringBuilder _logDumped = new StringBuilder();

        private int _logDumpedCounter;

        private RemoteRequest _request;

        protected override void DoAwake()
        {
            // The file name includes the server id, so records logged against different servers
            // are kept apart.
            _file = Path.Combine(PlatformUtilities.saveDataDirectory, "Errors-" + GameConfig.serverId + ".log");
            try
            {
                if (File.Exists(_file))
                {
                    // Records left from an earlier session go into _log and are sent right after
                    // the log hook is installed.
                    _log.Append(File.ReadAllText(_file, Utilities.UTF8Encoding));
                }
            }
            catch
            {
            }

            Application.logMessageReceived += OnLog;
            if (_log.Length > 0)
                Send();

            try
            {
                ReadLevelUpCrashes();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes every levelcrash-*.log file in the persistent data directory without reading it,
        /// skipping any file whose delete throws.
        /// </summary>
        private void ReadLevelUpCrashes()
        {
            string[] files = null;
            try
            {
                files = Directory.GetFiles(Application.persistentDataPath, "levelcrash-*.log", SearchOption.TopDirectoryOnly);
            }
            catch
            {
            }

            if (files == null || files.Length == 0)
                return;

            foreach (string file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Null or empty data is ignored. Otherwise the data is wrapped with app version, user id
        /// and UTC timestamp, appended as one JSON line, and the whole file is rewritten with
        /// pending (_logDumped) then unsent (_log) records before a send is tried.
        /// </summary>
        public void Report(JObject data)
        {
            if (data == null || data.Count == 0)
                return;

            JObject record = new JObject(3);
            record.Add("v", PlatformUtilities.GetVersion());
            record.Add("userId", Player.current.userId);
            record.Add("timestamp", DateTime.UtcNow);
            record.Add("data", data);

            _log.AppendLine(record.ToJson());
            try
            {
                using (StreamWriter writer = new StreamWriter(_file, false, Utilities.UTF8Encoding))
                {
                    writer.Write(_logDumped);
                    writer.Write(_log);
                }
            }
            catch
            {
            }

            Send();
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                GA_Debug.HandleLog(condition, stackTrace, type);
            }
            catch
            {
            }

            // Every message goes to GameAnalytics, but only Error, Assert and Exception types are
            // reported here.
            if (type != LogType.Warning && type != LogType.Log)
            {
                try
                {
                    JObject record = new JObject(3);
                    record.Add("error", condition);
                    record.Add("stack", stackTrace);
                    record.Add("type", type.ToString());
                    Report(record);
                }
                catch
                {
                }
            }
        }

        private void Send()
        {
            // An upload is already running, and its completion handler calls Send again if _log
            // has grown.
            if (_request != null)
                return;

            // Each send takes a new counter value, and the reply clears buffers only while the
            // counter still equals it.
            int cookie = ++_logDumpedCounter;

            // Unsent records join any batch left from a failed upload, so the whole batch is sent
            // again.
            _logDumped.Append(_log.ToString());
            _log.Length = 0;

            _request = Remote.current.ReportErrors(_logDumped);
            _request.OnCompleted(r =>
            {
                // Success needs a completed request and a true success flag in the reply. The file
                // then keeps only records logged during the upload, or is removed when there are
                // none.
                if (r.status == RemoteRequestStatus.Completed && ((JValue)r.result).Bool("success") && _logDumpedCounter == cookie)
                {
                    _logDumped.Length = 0;
                    try
                    {
                        if (_log.Length == 0)
                        {
                            if (File.Exists(_file))
                                File.Delete(_file);
                        }
                        else
                        {
                            File.WriteAllText(_file, _log.ToString(), Utilities.UTF8Encoding);
                        }
                    }
                    catch
                    {
                    }
                }

                _request = null;
                if (_log.Length > 0)
                    Send();
            });
        }
    }
}
