// Stand-in for the account service's SDK, which can't be had here: only the types that
// AuthorizeWSID uses.
using System;
using System.Threading;

namespace Wondershare.AppFramework.Tasks
{
    public delegate void SyncCompletedHandler(object sender, SyncCompletedEventArgs e);

    public enum SyncLoadKind
    {
        Recursive
    }

    public class SyncCompletedEventArgs : EventArgs
    {
        public SyncCompletedEventArgs(int errorCode, string errorText)
        {
            ErrorCode = errorCode;
            ErrorText = errorText;
        }

        public int ErrorCode { get; }
        public string ErrorText { get; }
    }

    public interface IAsyncTask
    {
        event SyncCompletedHandler Completed;
    }

    /// <summary>
    /// A task whose work is already done: every handler added, even after that, is raised once
    /// on a worker thread.
    /// </summary>
    internal class CompletedTask : IAsyncTask
    {
        private readonly SyncCompletedEventArgs result;

        public CompletedTask(int errorCode, string errorText)
        {
            result = new SyncCompletedEventArgs(errorCode, errorText);
        }

        public event SyncCompletedHandler Completed
        {
            add { ThreadPool.QueueUserWorkItem(state => value(this, result)); }
            remove { }
        }
    }
}

namespace Wondershare.AppFramework.Services
{
    public enum AuthorizationStatus
    {
        NotAuthorized
    }

    public class WAFLicenseInfo
    {
        public bool IsValid { get; }
        public DateTime ExpireDate { get; }
        public int RemainingNumber { get; }
        public int UsableNumber { get; }
        public int UsedNumber { get; }
    }
}

namespace Wondershare.WondershareID.Services
{
    public enum AccountType
    {
        Email,
        Mobile
    }

    public enum OpereateType
    {
        Register,
        Reset
    }

    public class AccountInfo
    {
        public string Email { get; set; }
        public string Mobile { get; set; }
    }
}
