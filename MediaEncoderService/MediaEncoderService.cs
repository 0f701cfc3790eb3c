/*
 * Starts two self-rearming timers when the service starts, one calling config.Update and one
 * calling ProcessQueue, and stops them when it stops. ProcessQueue reads the queue list through
 * ListWebService and runs each row's Add, Encode or Thumbnail action on a PKSListItem. It deletes
 * a row only when processItem returns true. The running flag, set by DoStart and cleared by
 * DoStop, is what the timer callbacks check before rearming.
 */
using System;
using System.Data;
using System.ServiceProcess;
using System.Timers;

namespace MediaEncoderService
{
    /// <summary>
    /// The Windows service: reloads the configuration and works through the queue list, each on
    /// its own timer with the interval in seconds from the configuration list.
    /// </summary>
    public class MediaEncoderService : ServiceBase
    {
        private MEConfig config;
        private Recode recoder;
        private Timer configTimer;
        private Timer queueTimer;

        private bool running;
        public bool Running
        {
            get { return running; }
        }

        public MediaEncoderService()
        {
            ServiceName = "MediaEncoderService";
        }

        public static void Main()
        {
            ServiceBase.Run(new MediaEncoderService());
        }

        protected override void OnStart(string[] args)
        {
            DoStart();
        }

        protected override void OnStop()
        {
            DoStop();
        }

        public void DoStart()
        {
            Logger.WriteLine(Constants.MainLog, "Media Encoder Service starting{0}", "...");
            // config has to exist before the timers below, because startTimer reads each interval
            // from it.
            config = new MEConfig();
            recoder = new Recode();
            // Set before the timers start, or the first callback would see false and never rearm.
            running = true;

            // Each interval is read once here, so a changed interval in the configuration list
            // takes effect only after a restart.
            configTimer = startTimer(Constants.MediaEncoderConfigInterval, delegate { config.Update(); });
            queueTimer = startTimer(Constants.MediaEncoderWebServiceInterval, ProcessQueue);
        }

        public void DoStop()
        {
            // Cleared before stopping, so a callback that is already running doesn't call Start
            // again after Stop.
            running = false;
            configTimer.Stop();
            queueTimer.Stop();
            Logger.WriteLine(Constants.MainLog, "Media Encoder Service stopped.");
        }

        /// <summary>
        /// The timer runs once and is started again when the work is done, so runs never overlap;
        /// a missing interval counts as 60 seconds.
        /// </summary>
        private Timer startTimer(string intervalKey, Action work)
        {
            int seconds;
            // A value that isn't a positive integer, such as "", "abc" or "0", falls back to 60;
            // "30" gives a 30000 ms interval.
            if (!int.TryParse(config.ConfigurationList.GetValueByKey(intervalKey), out seconds) || seconds <= 0)
                seconds = 60;

            Timer timer = new Timer(seconds * 1000);
            timer.AutoReset = false;
            timer.Elapsed += delegate
            {
                try
                {
                    work();
                }
                catch (Exception ee)
                {
                    // Caught here so that the rearm below still runs after a failed pass.
                    Logger.WriteLine(Constants.MainLog, "Error: {0}\r\nStackTrace:\r\n{1}\r\n", ee.Message, ee.StackTrace);
                }

                if (running)
                    timer.Start();
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Handles each queued item in turn and deletes it from the queue once handled; a failed
        /// or skipped item stays queued.
        /// </summary>
        public void ProcessQueue()
        {
            // A new client is made on each pass, so a changed site URL in the configuration is
            // used from the next pass.
            ListWebService lws = new ListWebService(config.ConfigurationList.GetValueByKey(Constants.MediaEncoderMonitorWeb));
            DataTable queue;
            Logger.WriteLine(Constants.QueueLog, "Loading queue from list web service{0}", "...");
            if (!lws.LoadQueue(Constants.QueueList, out queue))
            {
                Logger.WriteLine(Constants.QueueLog, "Queue web service request failed.");
                return;
            }

            foreach (DataRow row in queue.Rows)
            {
                MEQueueItem queueItem = new MEQueueItem(row["ID"].ToString(), row["FilePath"].ToString(), row["Action"].ToString());
                queueItem.BasePath = config.ConfigurationList.GetValueByKey(Constants.MediaEncoderMonitorPath);
                try
                {
                    // Only a true result deletes the row. An exception is logged, and the loop
                    // goes on to the next row with this one still queued.
                    if (processItem(queueItem))
                        lws.DeleteListItem(queueItem.ID, Constants.QueueList);
                }
                catch (Exception ee)
                {
                    Logger.WriteLine(Constants.QueueLog, "Error[{0}] {1}: {2}\r\nStackTrace:\r\n{3}\r\n", queueItem.Action, queueItem.FilePath, ee.Message, ee.StackTrace);
                }
            }
        }

        private bool processItem(MEQueueItem queueItem)
        {
            Logger.WriteLine(Constants.QueueLog, "Processing {0} {1}", queueItem.Action, queueItem.FilePath);
            PKSListItem item = new PKSListItem(queueItem.FilePath, config, recoder);
            if (!item.HasConfig)
            {
                Logger.WriteLine(Constants.QueueLog, "No external store is configured for {0}; skipped.", queueItem.FilePath);
                return false;
            }

            switch (queueItem.Action)
            {
                // An Add for an item that isn't primary does no work but still returns true, so
                // its queue row is deleted.
                case "Add":
                    if (item.IsPrimary)
                    {
                        item.GenerateThumbnail();
                        item.CalculateNewItemValues();
                        item.RunAutoEncode();
                        item.Update();
                    }
                    return true;
                case "Encode":
                    // An empty profile keeps the source's frame size.
                    recoder.Encode(queueItem.FilePath, item.OutputPath, item.FileNameAsWmv, string.Empty);
                    item.CalculateExistingItemValues();
                    item.Update();
                    return true;
                case "Thumbnail":
                    item.RegenerateThumbnail();
                    item.Update();
                    return true;
            }

            // An action that matches none of the cases leaves the row queued, so it is tried again
            // on every pass. Actions are compared case-sensitively.
            Logger.WriteLine(Constants.QueueLog, "Unknown action '{0}' for {1}; skipped.", queueItem.Action, queueItem.FilePath);
            return false;
        }
    }
}
