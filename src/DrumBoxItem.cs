using System;
using System.Drawing;
using System.Windows.Forms;

namespace lornelix.NEMTicker
{
    /// <summary>
    /// Label that swaps colours and font when selected and shrinks its font to fit its bounds on
    /// each paint.
    /// </summary>
    public class DrumBoxItem : Label
    {
        private const int FONT_SIZE_DEFAULT_POINTS = 8;
        private const int FONT_SIZE_SELECTED_POINTS = 12;

        private readonly Font _fontSelected;

        private readonly Font _fontDefault;

        // The font fitted at an earlier paint, disposed once another replaces it.
        private Font _fontFitted;

        public object drumBoxItemObject;
        private bool _selected;

        public Color defaultBackColor = Color.White;
        public Color defaultForeColor = Color.Black;

        public Color selectedBackColor = Color.Black;
        public Color selectedForeColor = Color.White;

        public Color mouseoverBackColor = Color.LightBlue;

        public DrumBoxItem(object init)
        {
            drumBoxItemObject = init;
            // init must not be null; its ToString() is the shown text.
            Text = drumBoxItemObject.ToString();
            // Colours are set before the owner's initializer runs, so they are the defaults; the
            // owner's colours apply only at the next Selected change or mouse leave.
            BackColor = defaultBackColor;
            ForeColor = defaultForeColor;
            TextAlign = ContentAlignment.MiddleCenter;
            _fontSelected = new Font("Microsoft Sans Serif", 12, FontStyle.Bold, GraphicsUnit.Point);
            _fontDefault = new Font("Microsoft Sans Serif", 8, FontStyle.Regular, GraphicsUnit.Point);

            MouseHover += DrumBoxItem_MouseHover;
            MouseMove += DrumBoxItem_MouseMove;
            MouseLeave += DrumBoxItem_MouseLeave;
            Paint += DrumBoxItem_Paint;
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                if (_selected)
                {
                    BackColor = selectedBackColor;
                    ForeColor = selectedForeColor;
                    Font = _fontSelected;
                }
                else
                {
                    BackColor = defaultBackColor;
                    ForeColor = defaultForeColor;
                    Font = _fontDefault;
                }
            }
        }

        private void MouseOverLabel()
        {
            if (BackColor != mouseoverBackColor)
            {
                BackColor = mouseoverBackColor;
                Refresh();
            }
        }

        /// <summary>
        /// Steps down 0.25 points from the starting font until the text, padded with a space each
        /// side, fits strictly inside rect, or until 0.25 points, the smallest step, is reached. A
        /// font is created on each step, and each one rejected is disposed.
        /// </summary>
        private Font FindFontToFit(Font currentFont, string text, Rectangle rect)
        {
            const float DELTA_SIZE = 0.25f;

            System.Drawing.Graphics form = null;

            try
            {
                form = CreateGraphics();

                float fontSize = currentFont.SizeInPoints;
                Font returnFont;

                while (true)
                {
                    var font = new Font(currentFont.FontFamily, fontSize, currentFont.Style, GraphicsUnit.Point);
                    var size = form.MeasureString($@" {text} ", font).ToSize();

                    if ((size.Width < rect.Width && size.Height < rect.Height) || fontSize <= DELTA_SIZE)
                    {
                        returnFont = font;
                        break;
                    }

                    font.Dispose();
                    fontSize -= DELTA_SIZE;
                }

                return returnFont;
            }
            finally
            {
                form?.Dispose();
            }
        }

        private void DrumBoxItem_Paint(object sender, PaintEventArgs e)
        {
            // Fitting always starts from the full size, so fonts are not shrunk step after step
            // across repaints. Only a different font is set, because setting Font invalidates
            // the item, and under Mono even an equal font would repaint it without end.
            Font font = FindFontToFit(_selected ? _fontSelected : _fontDefault, Text, Bounds);
            if (!font.Equals(Font))
            {
                Font = font;
                _fontFitted?.Dispose();
                _fontFitted = font;
            }
            else
            {
                font.Dispose();
            }
        }

        private void DrumBoxItem_MouseHover(object sender, EventArgs e)
        {
            MouseOverLabel();
        }

        private void DrumBoxItem_MouseMove(object sender, MouseEventArgs e)
        {
            MouseOverLabel();
        }

        private void DrumBoxItem_MouseLeave(object sender, EventArgs e)
        {
            // Restores the colour for the current state, removing the hover colour.
            if (_selected)
            {
                BackColor = selectedBackColor;
            }
            else
            {
                BackColor = defaultBackColor;
            }
            Refresh();
        }
    }
}
