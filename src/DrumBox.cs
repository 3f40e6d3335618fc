/*
 * Shows a vertical column of label items that works like a drum, with one item selected and drawn
 * taller. AddItem also adds a matching entry to a right-click menu, and the selected item's entry
 * is checked. Selection changes through a left click, a menu pick or DrumBox_MouseWheel, which a
 * host can subscribe. Each change goes through SelectedItem, which updates the item and menu
 * state, raises SelectedItemChanged and, when Rotate is on, rebuilds the view so the selection
 * sits in the middle. The colour properties push new values to every existing item, and AddItem
 * copies them onto each new one.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace lornelix.NEMTicker
{
    public class DrumBox : UserControl
    {
        private readonly Container components;
        /// <summary>
        /// Order of addition sets the order of the drum and the point where it wraps from last to
        /// first.
        /// </summary>
        private readonly ArrayList _drumBoxItemsList;
        /// <summary>
        /// The most items shown at once. The parameterless constructor uses 5.
        /// </summary>
        private readonly int _itemsToDisplay;
        private DrumBoxItem _selectedItem;
        /// <summary>
        /// Remembers the checked menu entry so it can be unchecked when the selection moves.
        /// </summary>
        private DrumBoxMenuItem _selectedDrumBoxMenuItem;

        /// <summary>
        /// Holds one DrumBoxMenuItem per drum item, in the same order as _drumBoxItemsList.
        /// </summary>
        private ContextMenu menuSelect;

        private void InitializeComponent()
        {
            menuSelect = new ContextMenu();
            Name = @"DrumBox";
            Size = new Size(128, 208);
            Resize += DrumBox_Resize;
        }

        private bool _rotate = true;

        private Color _defaultDrumBoxItemBackColor = Color.White;

        private Color _defaultDrumBoxItemForeColor = Color.Black;

        private Color _selectedDrumBoxItemBackColor = Color.Black;

        private Color _selectedDrumBoxItemForeColor = Color.White;

        private Color _mouseoverDrumBoxItemBackColor = Color.LightBlue;

        public DrumBox()
        {
            InitializeComponent();
            _drumBoxItemsList = new ArrayList();
            _itemsToDisplay = 5;
        }

        /// <summary>
        /// With a value of 0 or less, displayItems becomes 0 and the height division in DrawDrumBox
        /// throws DivideByZeroException.
        /// </summary>
        public DrumBox(int maxItemsToDisplayAtOnce)
        {
            InitializeComponent();
            _drumBoxItemsList = new ArrayList();
            _itemsToDisplay = maxItemsToDisplayAtOnce;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public bool Rotate
        {
            get => _rotate;
            set => _rotate = value;
        }

        /// <summary>
        /// Setting null only clears the field. The old item stays Selected, its menu entry stays
        /// checked and no event is raised.
        /// </summary>
        public DrumBoxItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (value != null)
                {
                    if (_drumBoxItemsList.Contains(value))
                    {
                        // Choosing the item that is already selected does nothing, so no event and
                        // no redraw.
                        if (_selectedItem != value)
                        {
                            if (_selectedItem != null)
                            {
                                _selectedItem.Selected = false;
                                // This is non-null here because every item added through AddItem
                                // has a menu entry that was checked when it was selected.
                                _selectedDrumBoxMenuItem.Checked = false;
                            }
                            _selectedItem = value;
                            _selectedItem.Selected = true;
                            foreach (DrumBoxMenuItem drumBoxMenuItem in menuSelect.MenuItems)
                            {
                                if (drumBoxMenuItem.DrumBoxItem == _selectedItem)
                                {
                                    _selectedDrumBoxMenuItem = drumBoxMenuItem;
                                    _selectedDrumBoxMenuItem.Checked = true;
                                    break;
                                }
                            }

                            OnSelectedItemChanged(_selectedItem);

                            // With Rotate off, the visible set and heights are not rebuilt; only
                            // the items' own colours and fonts change.
                            if (Rotate)
                            {
                                DrawDrumBox(true);
                            }
                        }
                    }
                    else
                    {
                        throw new ArgumentException(@"DrumBoxItem supplied not in DrumBox.");
                    }
                }
                else
                {
                    _selectedItem = null;
                }
            }
        }

        public Color DefaultDrumBoxItemBackColor
        {
            get => _defaultDrumBoxItemBackColor;
            set
            {
                _defaultDrumBoxItemBackColor = value;
                foreach (DrumBoxItem drumBoxItem in _drumBoxItemsList)
                {
                    drumBoxItem.defaultBackColor = _defaultDrumBoxItemBackColor;
                }
            }
        }

        public Color DefaultDrumBoxItemForeColor
        {
            get => _defaultDrumBoxItemForeColor;
            set
            {
                _defaultDrumBoxItemForeColor = value;
                foreach (DrumBoxItem drumBoxItem in _drumBoxItemsList)
                {
                    drumBoxItem.defaultForeColor = _defaultDrumBoxItemForeColor;
                }
            }
        }

        public Color SelectedDrumBoxItemBackColor
        {
            get => _selectedDrumBoxItemBackColor;
            set
            {
                _selectedDrumBoxItemBackColor = value;
                foreach (DrumBoxItem drumBoxItem in _drumBoxItemsList)
                {
                    drumBoxItem.selectedBackColor = _selectedDrumBoxItemBackColor;
                }
            }
        }

        public Color SelectedDrumBoxItemForeColor
        {
            get => _selectedDrumBoxItemForeColor;
            set
            {
                _selectedDrumBoxItemForeColor = value;
                foreach (DrumBoxItem drumBoxItem in _drumBoxItemsList)
                {
                    drumBoxItem.selectedForeColor = _selectedDrumBoxItemForeColor;
                }
            }
        }

        public Color MouseoverDrumBoxItemBackColor
        {
            get => _mouseoverDrumBoxItemBackColor;
            set
            {
                _mouseoverDrumBoxItemBackColor = value;
                foreach (DrumBoxItem drumBoxItem in _drumBoxItemsList)
                {
                    drumBoxItem.mouseoverBackColor = _mouseoverDrumBoxItemBackColor;
                }
            }
        }

        /// <summary>
        /// A full redraw rebuilds which items are child controls. Otherwise the current children
        /// are only resized and restacked.
        /// </summary>
        public void DrawDrumBox(bool fullRedraw)
        {
            int drumBoxSize = _drumBoxItemsList.Count;
            if (drumBoxSize > 0)
            {
                int displayItems = Math.Min(drumBoxSize, _itemsToDisplay);

                if (fullRedraw)
                {
                    //Remove all DrumBoxItems from the control
                    Controls.Clear();

                    int currentDrumBoxItemIndex;
                    if (Rotate)
                    {
                        // With fewer than three rows visible, the selected item goes at the top
                        // instead of the centre.
                        if (displayItems < 3)
                        {
                            currentDrumBoxItemIndex = _drumBoxItemsList.IndexOf(_selectedItem);
                        }
                        else
                        {
                            // With 10 items, 5 shown and item 1 selected, 1 - 2 = -1 wraps to 9,
                            // so rows 9,0,1,2,3 put the selection in the middle.
                            currentDrumBoxItemIndex = _drumBoxItemsList.IndexOf(_selectedItem) - ((displayItems - 1) / 2);
                            if (currentDrumBoxItemIndex < 0)
                            {
                                currentDrumBoxItemIndex += drumBoxSize;
                            }
                        }
                    }
                    else
                    {
                        currentDrumBoxItemIndex = 0;
                    }

                    // The index wraps to 0 after the last item, so a rotated window can run past
                    // the end of the list.
                    for (int i = 0; i < displayItems; i++)
                    {
                        var drumItem = (DrumBoxItem)_drumBoxItemsList[currentDrumBoxItemIndex++];
                        Controls.Add(drumItem);
                        if (currentDrumBoxItemIndex > drumBoxSize - 1)
                        {
                            currentDrumBoxItemIndex = 0;
                        }
                    }
                }

                // With a height of 208 and 5 rows, the others get 41 each and the selected row
                // gets 208 - 164 = 44, taking the leftover pixels.
                int defaultHeight = Height / displayItems;
                int selectedHeigth = Height - (defaultHeight * (displayItems - 1));

                var top = 0;
                // Children are stacked top-down in the order they were added to Controls, which is
                // the drum order built above.
                foreach (DrumBoxItem drumBoxItem in Controls)
                {
                    if (drumBoxItem.Selected)
                    {
                        drumBoxItem.Height = selectedHeigth;
                    }
                    else
                    {
                        drumBoxItem.Height = defaultHeight;
                    }

                    drumBoxItem.Width = Width;
                    drumBoxItem.Left = 0;
                    drumBoxItem.Top = top;
                    top += drumBoxItem.Height;
                }
                Refresh();
            }
        }

        /// <summary>
        /// Each new item takes the current colour settings. The first item added becomes selected,
        /// and every add triggers a full redraw.
        /// </summary>
        public DrumBoxItem AddItem(object item)
        {
            var returnDrumItem = new DrumBoxItem(item)
            {
                defaultBackColor = DefaultDrumBoxItemBackColor,
                defaultForeColor = DefaultDrumBoxItemForeColor,
                selectedBackColor = SelectedDrumBoxItemBackColor,
                selectedForeColor = SelectedDrumBoxItemForeColor,
                mouseoverBackColor = MouseoverDrumBoxItemBackColor
            };
            returnDrumItem.MouseUp += DrumItem_MouseUp;
            var drumMenuItem = new DrumBoxMenuItem(returnDrumItem);
            drumMenuItem.Click += DrumMenuItem_Click;

            _drumBoxItemsList.Add(returnDrumItem);
            menuSelect.MenuItems.Add(drumMenuItem);
            // When Rotate is on, selecting the first item already draws once, and the draw below
            // runs again.
            if (_drumBoxItemsList.Count == 1)
            {
                SelectedItem = returnDrumItem;
            }

            DrawDrumBox(true);

            return returnDrumItem;
        }

        /// <summary>
        /// A resize only changes sizes, so the visible items are reused without a rebuild.
        /// </summary>
        private void DrumBox_Resize(object sender, EventArgs e)
        {
            DrawDrumBox(false);
        }

        /// <summary>
        /// A positive delta steps to the previous item, anything else to the next, both wrapping.
        /// From index 0, a step up goes to Count - 1.
        /// </summary>
        public void DrumBox_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta > 0)
            {
                int previousDrumBoxItemIndex = _drumBoxItemsList.IndexOf(_selectedItem) - 1;
                if (previousDrumBoxItemIndex < 0)
                {
                    previousDrumBoxItemIndex = _drumBoxItemsList.Count + previousDrumBoxItemIndex;
                }
                var item = (DrumBoxItem)_drumBoxItemsList[previousDrumBoxItemIndex];
                SelectedItem = item;
            }
            else
            {
                int nextDrumBoxItemIndex = _drumBoxItemsList.IndexOf(_selectedItem) + 1;
                if (nextDrumBoxItemIndex >= _drumBoxItemsList.Count)
                {
                    nextDrumBoxItemIndex -= _drumBoxItemsList.Count;
                }
                var item = (DrumBoxItem)_drumBoxItemsList[nextDrumBoxItemIndex];
                SelectedItem = item;
            }
        }

        private void DrumItem_MouseUp(object sender, MouseEventArgs e)
        {
            // Raises this control's own MouseUp with coordinates relative to the clicked item.
            base.OnMouseUp(e);

            if (e.Button == MouseButtons.Right)
            {
                // Opens the selection menu at the cursor, positioned relative to the clicked item.
                menuSelect.Show((DrumBoxItem)sender, new Point(e.X, e.Y));
            }
            else if (e.Button == MouseButtons.Left && (DrumBoxItem)sender != SelectedItem)
            {
                SelectedItem = (DrumBoxItem)sender;
            }
        }

        private void DrumMenuItem_Click(object sender, EventArgs e)
        {
            SelectedItem = ((DrumBoxMenuItem)sender).DrumBoxItem;
        }

        public delegate void SelectedItemChangedEventHandler(DrumBoxItem e);

        public event SelectedItemChangedEventHandler SelectedItemChanged;

        /// <summary>
        /// Raised only from the SelectedItem setter, after the new item and its menu entry are
        /// marked.
        /// </summary>
        protected virtual void OnSelectedItemChanged(DrumBoxItem e)
        {
            SelectedItemChanged?.Invoke(e);
        }
    }
}
