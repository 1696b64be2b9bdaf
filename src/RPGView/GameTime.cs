/*
 * Tick banks real milliseconds in ms and turns each whole 1000 into a minute that carries into
 * hours and days; e.g. ms 900 plus a step of 250 adds one minute and leaves 150.
 */
namespace RPGView
{
    public class GameTime
    {
        public bool per_active;         // periods instead of the clock
        public int p, d, h, m;
        public int ms;

        // a game minute a second; the period is the quarter of the day
        public void Tick(int step)
        {
            for (ms += step; ms >= 1000; ms -= 1000)
                if (++m == 60)
                {
                    m = 0;
                    if (++h == 24) { h = 0; d++; }
                }
            p = h / 6;
        }
    }
}
