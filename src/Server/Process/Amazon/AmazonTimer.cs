/*
 * A one-shot timer preset to 1.5 seconds that starts stopped until enabled.
 */
namespace Server.Process.Amazon {
    using System.Timers;

    internal class AmazonTimer : Timer {
        internal AmazonTimer() {
            Interval = 1500;
            AutoReset = false;
            Enabled = false;
        }
    }
}
