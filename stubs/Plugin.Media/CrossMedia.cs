// Stand-in for Plugin.Media's CrossMedia (Xam.Plugin.Media is not served here). The phone has a
// camera and a gallery; a request waits until the phone stand-in delivers a file (Deliver) or the
// user backs out (Cancel). One request at a time, as on a phone.
using System;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        private static readonly object gate = new object();
        private static readonly IMedia current = new PhoneMedia();
        private static TaskCompletionSource<MediaFile> pending;

        public static IMedia Current => current;

        /// <summary>The app has asked for a photo and waits for one.</summary>
        public static bool IsWaiting
        {
            get { lock (gate) return pending != null; }
        }

        /// <summary>Raised when the app asks for a photo (camera or gallery).</summary>
        public static event Action Requested;

        /// <summary>Completes the waiting request with the file at this path.</summary>
        public static void Deliver(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (!System.IO.File.Exists(path)) throw new System.IO.FileNotFoundException("No such photo.", path);
            Complete(new MediaFile(path));
        }

        /// <summary>The user backs out: the waiting request completes with no file.</summary>
        public static void Cancel() => Complete(null);

        private static void Complete(MediaFile file)
        {
            TaskCompletionSource<MediaFile> request;
            lock (gate)
            {
                request = pending ?? throw new InvalidOperationException("No photo has been asked for.");
                pending = null;
            }
            request.SetResult(file);
        }

        internal static Task<MediaFile> Request()
        {
            // Continuations run on their own so Deliver's caller is not held by the app's code;
            // an await in the app resumes on its own synchronization context.
            var request = new TaskCompletionSource<MediaFile>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (gate)
            {
                if (pending != null) throw new InvalidOperationException("Only one photo request can be active at a time.");
                pending = request;
            }
            Requested?.Invoke();
            return request.Task;
        }

        private sealed class PhoneMedia : IMedia
        {
            public bool IsCameraAvailable => true;
            public bool IsTakePhotoSupported => true;
            public bool IsPickPhotoSupported => true;

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                if (options == null) throw new ArgumentNullException(nameof(options));
                return Request();
            }

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Request();
        }
    }
}
