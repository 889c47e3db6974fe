// Stand-in for the ZXing.Mobile camera scanner so that the app can run on plain .NET: Scan() opens the
// phone's camera, and the phone's `scan TEXT` / `scan` commands answer it (a read code / a cancel).
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public static void Initialize(Android.App.Application app) { }

        /// <summary>Waits until the camera reads a code (its Result) or the user cancels (null).</summary>
        public Task<ZXing.Result> Scan() => Android.Phone.Current.OpenCamera();
    }
}
