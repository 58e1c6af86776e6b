/*
 * Provides a combo box whose list entries are check boxes: each CheckComboBoxItem keeps its text
 * and checked flag, the control draws the entries itself, and choosing an entry flips its flag. A
 * selection change goes to OnSelectedIndexChanged, which toggles the item and raises
 * CheckStateChanged with the item as sender. Opening the list resets the selection first, so the
 * same entry can be toggled again. Entries that are not CheckComboBoxItem are drawn as plain text
 * and never toggled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PortfolioCommon.dialogs.controls
{
    /// <summary>
    /// Holds a label and a checked flag but raises no events, so CheckComboBox changes CheckState
    /// itself and reports the change.
    /// </summary>
    public class CheckComboBoxItem
    {
        public CheckComboBoxItem(string text, bool initialCheckState)
        {
            _checkState = initialCheckState;
            _text = text;
        }

        public bool CheckState
        {
            get
            {
                return _checkState;
            }
            set
            {
                _checkState = value;
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }

        bool _checkState = false;
        string _text = "";

        #region Overrides
        /// <summary>
        /// Every item returns this same caption, so wherever an item is shown through ToString,
        /// this text appears instead of its Text.
        /// </summary>
        public override string ToString()
        {
            return "Select Options";
        }
        #endregion
    }

    /// <summary>
    /// A combo box control that displays checkboxes. The combo box content is read-only and cannot be edited by the user.
    /// </summary>
    public class CheckComboBox : ComboBox
    {
        private EventHandler CheckStateChangedEvent;
        /// <summary>
        /// This subroutine is called when the check state changes
        /// </summary>
        public event System.EventHandler CheckStateChanged
        {
            // Lock-free add: it reads the delegate, builds the combined list and swaps it in only
            // if the field is unchanged. If another thread changed the field in between, it
            // retries, so no concurrent add or remove is lost.
            add
            {
                EventHandler original;
                EventHandler current = this.CheckStateChangedEvent;
                do
                {
                    original = current;
                    EventHandler updated = (EventHandler)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.CheckStateChangedEvent, updated, original);
                }
                while (current != original);
            }
            // Same retry loop using Delegate.Remove; removing a handler that is not attached
            // leaves the list as it was.
            remove
            {
                EventHandler original;
                EventHandler current = this.CheckStateChangedEvent;
                do
                {
                    original = current;
                    EventHandler updated = (EventHandler)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.CheckStateChangedEvent, updated, original);
                }
                while (current != original);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CheckComboBox()
        {
            // Owner drawing makes DrawItem fire for each entry; without it the check boxes would
            // not be drawn.
            DrawMode = DrawMode.OwnerDrawFixed;
            this.DrawItem += new DrawItemEventHandler(OnDrawItem);
            this.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
            this.DropDown += new EventHandler(OnDropDown);
        }
        /// <summary>
        /// Opening the list clears the selection, so picking the entry that was picked last is a
        /// change too and flips it back.
        /// </summary>
        void OnDropDown(object sender, EventArgs e)
        {
            SelectedIndex = -1;
        }
        /// <summary>
        /// This subroutine deals with the user clicking on a checkbox, which will force a redraw
        /// </summary>
        void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            CheckComboBoxItem cur = SelectedItem as CheckComboBoxItem;
            // SelectedItem is null at index -1, which OnDropDown sets, and it is also null for
            // entries that are not CheckComboBoxItem; neither case toggles anything or raises the
            // event.
            if (cur == null)
                return;
            cur.CheckState = !cur.CheckState;
            if(CheckStateChangedEvent != null)
            	CheckStateChangedEvent(cur,e);
        }

        /// <summary>
        /// Moves the text area right by one check-box glyph width and narrows it by the same
        /// amount, so the text starts after the box. With bounds X=0, Width=120 and a 13-pixel
        /// glyph, the result is X=13, Width=107.
        /// </summary>
        private Rectangle TextRectangle(Rectangle textRectangleValue)
        {
            using (Graphics grph = CreateGraphics())
            {
                textRectangleValue.X = textRectangleValue.X + CheckBoxRenderer.GetGlyphSize(grph, System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal).Width;
                textRectangleValue.Y = textRectangleValue.Y;
                textRectangleValue.Width = textRectangleValue.Width - CheckBoxRenderer.GetGlyphSize(grph, System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal).Width;
                textRectangleValue.Height = textRectangleValue.Height;
            }

            return textRectangleValue;
        }

        /// <summary>
        /// This subroutine handles drawing each item
        /// </summary>
        void OnDrawItem(object sender, DrawItemEventArgs e)
        {
            // Index -1 arrives when there is no item to draw.
            if (e.Index == -1)
                return;
            // Clearing to white first keeps the row's previous drawing from showing through.
            e.Graphics.FillRectangle(Brushes.White, e.Bounds);

            if (!(Items[e.Index] is CheckComboBoxItem))
            {
                e.Graphics.DrawString(Items[e.Index].ToString(), this.Font, Brushes.Black, new Point(e.Bounds.X, e.Bounds.Y));
                return;
            }

            CheckComboBoxItem cur = (CheckComboBoxItem)(Items[e.Index]);
            // Makes the check box follow the application's visual-style setting.
            CheckBoxRenderer.RenderMatchingApplicationState = true;
            CheckBoxRenderer.DrawCheckBox(e.Graphics, new Point(e.Bounds.X, e.Bounds.Y),
                                                      TextRectangle(e.Bounds),
                                                      cur.Text, this.Font, TextFormatFlags.Default,
                                                      (((e.State & DrawItemState.Focus) != 0)),
                                                      ((cur.CheckState) ? System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal :
                                                          System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal));
        }
    }
}
