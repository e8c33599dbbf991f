// Stand-in for Xamarin.Essentials' share sheet (Xamarin.Essentials 1.0.0.0, not strong-named, as the package's
// own assembly). The package's netstandard2.0 build, the one a net10.0 process loads, throws on every platform
// call; its working builds are the phone platforms', which cannot load here. The app builds against the real
// package; the phone stand-in and the tests run on this one. It holds only what the app calls, and hands each
// request to the share sheet the phone sets in Share.Sheet when it starts.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        /// <summary>The phone's share sheet.</summary>
        public static Func<ShareFileRequest, Task> Sheet { get; set; }

        public static Task RequestAsync(ShareFileRequest request) => Sheet(request);
    }

    public class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareFileRequest : ShareRequestBase
    {
        public ShareFile File { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) { FullPath = fullPath; }

        public string FullPath { get; }
    }
}
