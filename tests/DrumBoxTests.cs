using System.Collections.Generic;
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
				var changes = new List<string>();
				drum.SelectedItemChanged += item => changes.Add(item.Text);

				second.Mouse("OnMouseUp", MouseButtons.Left);
				Assert.Same(second, drum.SelectedItem);
				drum.DrumBox_MouseWheel(drum, new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
				drum.DrumBox_MouseWheel(drum, new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
				Assert.Same(first, drum.SelectedItem);
				drum.DrumBox_MouseWheel(drum, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
				Assert.Same(third, drum.SelectedItem);

				Assert.Equal(new[] {"Demand", "Interconnectors", "Prices", "Interconnectors"}, changes);
				Assert.True(third.Selected);
				Assert.False(first.Selected);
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
					for (int paint = 0; paint < 3; paint++)
					{
						item.Call("OnPaint", new PaintEventArgs(graphics, item.ClientRectangle));
					}
				}
				Assert.InRange(fontChanges, 0, 1);
			}
		}
	}
}
