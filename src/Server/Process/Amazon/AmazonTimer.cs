namespace Server.Process.Amazon {
    using System.Timers;

    internal class AmazonTimer : Timer {
        internal AmazonTimer() {
            Interval = 1500F;
            AutoReset = false;
            Enabled = false;
        }
    }
}
