// Stand-in for the Windows service manager's ServiceController (System.ServiceProcess); the served
// package only throws off Windows. A start or stop asked for is recorded in a file per service
// under <temp>/ServiceController, and WaitForStatus answers from that record.
using System.IO;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        public static string RecordFolder = Path.Combine(Path.GetTempPath(), "ServiceController");

        private readonly string recordPath;

        public ServiceController(string name)
        {
            recordPath = Path.Combine(RecordFolder, name);
        }

        public void Start() => Record(ServiceControllerStatus.Running);

        public void Stop() => Record(ServiceControllerStatus.Stopped);

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var status = File.Exists(recordPath) ? File.ReadAllText(recordPath) : ServiceControllerStatus.Stopped.ToString();
            if (status != desiredStatus.ToString())
                throw new System.ServiceProcess.TimeoutException("Time out has expired and the operation has not been completed.");
        }

        // The record file is opened only while it is read or written, so there is nothing to release.
        public void Dispose() { }

        private void Record(ServiceControllerStatus status)
        {
            Directory.CreateDirectory(RecordFolder);
            File.WriteAllText(recordPath, status.ToString());
        }
    }

    public class TimeoutException : Exception
    {
        public TimeoutException(string message) : base(message) { }
    }
}
