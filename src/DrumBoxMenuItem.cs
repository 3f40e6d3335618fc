/*
 * A context menu entry titled with a drum item's text that holds that item, so a click can select
 * it.
 */
using System.Windows.Forms;

namespace lornelix.NEMTicker
{
    public class DrumBoxMenuItem : MenuItem
    {
        private readonly DrumBoxItem _drumBoxItem;

        public DrumBoxMenuItem(DrumBoxItem item)
            : base(item.Text)
        {
            _drumBoxItem = item;
        }

        public DrumBoxItem DrumBoxItem => _drumBoxItem;
    }
}
