/*
 * Shows a list of SelectionItem values as a grid of equal-sized buttons in a panel the caller
 * supplies, and raises SelectionMade with the item whose button is clicked. SetItems rebuilds the
 * grid on every call, sizing every button to fit the widest and tallest text. It then gives focus
 * to the button of the selected item, or to the first button. Each button keeps its item in Tag,
 * which is how Button_Click finds the item to report.
 */
namespace DortaTro.Interfaces.CommonControls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Drawing;

    public class MockSingleItemCommand : ISingleItemCommand2, ICommonControl2, IDisposable
    {
        private const int BUTTON_START_LOCATION_X = 20;
        private const int BUTTON_START_LOCATION_Y = 10;
        private const int BUTTON_HORIZONTAL_SPACING = 20;
        private const int BUTTON_VERTICAL_SPACING = 20;
        private const int BUTTON_MIN_WIDTH = 80;
        private const int BUTTON_MIN_HEIGHT = 30;
        private const int STARTING_TAB_INDEX = 1;

        private event EventHandler<SelectionMadeEventArgs> m_selectionMade;

        /// <summary>
        /// Handlers are added and removed under a lock on this instance; Button_Click reads the
        /// delegate without taking that lock.
        /// </summary>
        public event EventHandler<SelectionMadeEventArgs> SelectionMade
        {
            add { lock (this) { m_selectionMade += value; } }
            remove { lock (this) { m_selectionMade -= value; } }
        }

        private Panel m_panel;
        private IEnumerable<SelectionItem> m_items;

        public MockSingleItemCommand(Panel container)
        {
            m_panel = container;
        }

        /// <summary>
        /// Replaces every control in the panel, so items from an earlier call no longer raise
        /// events. Buttons are never smaller than 80 by 30 pixels.
        /// </summary>
        public void SetItems(IEnumerable<SelectionItem> items)
        {
            m_panel.SuspendLayout();
            m_panel.Controls.Clear();
            // Rows beyond the panel's height are reached by scrolling.
            m_panel.AutoScroll = true;
            m_panel.AutoScrollPosition = Point.Empty;

            m_items = items;

            Font buttonFont = m_panel.Font;
            int largestButtonTextWidth = BUTTON_MIN_WIDTH;
            int largestButtonTextHeight = BUTTON_MIN_HEIGHT;

            foreach (SelectionItem item in m_items)
            {
                // Determine how big the text area for the button should be.
                Size textDimensions = TextRenderer.MeasureText(item.DisplayValue, buttonFont);
                largestButtonTextWidth = Math.Max(largestButtonTextWidth, textDimensions.Width);
                largestButtonTextHeight = Math.Max(largestButtonTextHeight, textDimensions.Height);
            }

            int availableWidth = m_panel.Width - BUTTON_START_LOCATION_X * 2;
            int availableHeight = m_panel.Height - BUTTON_START_LOCATION_Y * 2;

            availableWidth += BUTTON_HORIZONTAL_SPACING;
            availableHeight += BUTTON_VERTICAL_SPACING;

            // The outer margins are taken off the width and one spacing added back, because n
            // buttons need only n-1 gaps. For example, a 500-pixel panel with 80-pixel buttons
            // gives (500-40+20)/(80+20) = 4 per row, and spacing (500-4*80)/5 = 36 puts the
            // buttons at x = 36, 152, 268 and 384.
            int numberOfButtonsPerRow = availableWidth / (largestButtonTextWidth + BUTTON_HORIZONTAL_SPACING);
            int horizontalSpacing = (m_panel.Width - numberOfButtonsPerRow * largestButtonTextWidth) / (numberOfButtonsPerRow + 1);

            int verticalSpacing = BUTTON_VERTICAL_SPACING;

            // Store the initial values for X, Y and Column (used to determine when we should
            // increment the Y value).
            int initialXValue = horizontalSpacing;
            int initialYValue = verticalSpacing;
            int initialColumnValue = 0;

            int xValue = initialXValue;
            int yValue = initialYValue;
            int columnValue = initialColumnValue;

            // Tab ordering for the buttons will start at 1.
            int currentTabIndex = 1;

            Control selectedButton = null;

            foreach (SelectionItem item in m_items)
            {
                Button button = new Button();

                button.Location = new Point(xValue, yValue);
                button.AutoSize = true;
                button.Size = new Size(largestButtonTextWidth, largestButtonTextHeight);
                button.TabStop = true;
                button.TabIndex = currentTabIndex++;
                button.Text = item.DisplayValue;

                // Since 'SelectionItem' or 'UitSelectionItem' is disparate between our controls, we'll just pass back
                // what was provided during construction.
                button.Tag = item;

                button.Click += Button_Click;

                // If several items are marked selected, the last one gets the focus.
                if (item.Selected)
                {
                    selectedButton = button;
                }

                m_panel.Controls.Add(button);

                xValue += (largestButtonTextWidth + horizontalSpacing);
                ++columnValue;

                // Wraps to a new row after numberOfButtonsPerRow buttons; when not even one button
                // fits, that count is 0 and every button starts its own row.
                if (columnValue > (numberOfButtonsPerRow - 1))
                {
                    xValue = initialXValue;
                    yValue += (largestButtonTextHeight + verticalSpacing);
                    columnValue = initialColumnValue;
                }
            }

            m_panel.ResumeLayout();

            // With no items there are no buttons, and focus is left unchanged.
            if (selectedButton == null && m_panel.Controls.Count > 0)
            {
                selectedButton = m_panel.Controls[0];
            }

            if (selectedButton != null)
            {
                selectedButton.Focus();
            }
        }

        public Control Control
        {
            get
            {
                return m_panel;
            }
        }

        /// <summary>
        /// Ignores clicks whose sender is not a Button or whose Tag is not a SelectionItem, and
        /// raises nothing when no handler is attached.
        /// </summary>
        protected void Button_Click(object sender, EventArgs e)
        {
            Button button = sender as Button;

            if (button != null)
            {
                if (button.Tag != null)
                {
                    SelectionItem value = button.Tag as SelectionItem;

                    if (value != null)
                    {
                        if (m_selectionMade != null)
                        {
                            SelectionMadeEventArgs args = new SelectionMadeEventArgs(value);

                            m_selectionMade(this, args);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only suppresses finalization; the panel and its buttons are not disposed here and remain
        /// owned by whoever supplied the panel.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
