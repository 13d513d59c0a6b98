using meldenex.data.location;

namespace meldenex.control
{
    public enum WarpEventType
    {
        Complete
    }

    /// <summary>
    /// Replays offline time on the current map one tick per second and sums the income; the cash
    /// itself is added by whoever handles the Complete event.
    /// </summary>
    public class WarpControl
    {
        public delegate void WarpEvent(WarpEventType type);

        public event WarpEvent warpEvent;

        public double earnedCash;
        public int seconds;

        public void Jump(int seconds)
        {
            Map current = GameControl.game.map;
            earnedCash = 0;
            for (int i = 0; i < seconds; i++)
            {
                current.TickUpdate();
                earnedCash += current.moneyPS;
            }
            this.seconds = seconds;

            if (warpEvent != null) warpEvent(WarpEventType.Complete);
        }
    }
}
