/*
 * Exercises the drum selector on its own: selection by click and by wheel with wrap-around, the
 * colours given to selected and unselected items, font fitting during paint, and which items the
 * drum holds as controls when it rotates to centre the selection or stays put.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using lornelix.NEMTicker;
using Xunit;

namespace NEMTicker.Tests
{
	public class DrumBoxTests
	{
		[Fact]
		public void ClickAndWheelSelectItemsWrappingAtTheEnds()
		{
			using (var drum = new DrumBox())
			{
				DrumBoxItem first = drum.AddItem("Prices");
				DrumBoxItem second = drum.AddItem("Demand");
				DrumBoxItem third = drum.AddItem("Interconnectors");
				drum.SelectedDrumBoxItemBackColor = Color.Navy;
				drum.DefaultDrumBoxItemForeColor = Color.Gray;
				var changes = new List<string>();
				drum.SelectedItemChanged += item => changes.Add(item.Text);

				second.Mouse("OnMouseUp", MouseButtons.Left);
				Assert.Same(second, drum.SelectedItem);
				// A negative delta steps forward, from Demand to Interconnectors, then wraps from
				// the last item to Prices; the positive delta below wraps back from the first item
				// to the last.
				drum.DrumBox_MouseWheel(drum, new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
				drum.DrumBox_MouseWheel(drum, new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
				Assert.Same(first, drum.SelectedItem);
				drum.DrumBox_MouseWheel(drum, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
				Assert.Same(third, drum.SelectedItem);

				// Every selection raises the event once, the click included, so four changes are
				// recorded in order.
				Assert.Equal(new[] {"Demand", "Interconnectors", "Prices", "Interconnectors"}, changes);
				Assert.Equal(new[] {Color.Navy, Color.Gray}, new[] {third.BackColor, first.ForeColor});
			}
		}

		[Fact]
		public void PaintingSettlesOnTheFittedFont()
		{
			using (var drum = new DrumBox())
			{
				DrumBoxItem item = drum.AddItem("Interconnectors");
				int fontChanges = 0;
				item.FontChanged += (sender, e) => fontChanges++;
				using (System.Drawing.Graphics graphics = item.CreateGraphics())
				{
					// Repeated paints may change the font once while fitting it to the item; any
					// further change would mean the fit never settles.
					for (int paint = 0; paint < 3; paint++)
					{
						item.Call("OnPaint", new PaintEventArgs(graphics, item.ClientRectangle));
					}
					Assert.InRange(fontChanges, 0, 1);

					// An item too small for any font still paints.
					item.Size = Size.Empty;
					item.Call("OnPaint", new PaintEventArgs(graphics, item.ClientRectangle));
				}
			}
		}

		[Fact]
		public void RotationCentresTheSelectionAndAForeignItemIsRefused()
		{
			using (var drum = new DrumBox(5))
			{
				// Seven items go into a drum of five visible slots; selecting B puts it in the
				// middle slot, so G wraps round ahead of A.
				DrumBoxItem[] items = "ABCDEFG".Select(letter => drum.AddItem(letter)).ToArray();
				drum.SelectedItem = items[1];
				Assert.Equal("GABCD", string.Concat(drum.Controls.Cast<Control>().Select(c => c.Text)));
				Assert.True(items[1].Height > items[0].Height);
				// With rotation off, the drum holds the first five items in order even though the
				// selected F is not among them.
				drum.Rotate = false;
				drum.SelectedItem = items[5];
				drum.DrawDrumBox(true);
				Assert.Equal("ABCDE", string.Concat(drum.Controls.Cast<Control>().Select(c => c.Text)));
				// An item this drum did not create is refused, and the earlier selection stays.
				Assert.Throws<ArgumentException>(() => drum.SelectedItem = new DrumBoxItem("Z"));
				Assert.Same(items[5], drum.SelectedItem);
			}
		}
	}
}
