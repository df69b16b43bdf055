/*
 * Supplies property-grid editing for three kinds of values. ColorEditorEx opens a full colour
 * dialog seeded with the current colour, and paints that colour as a swatch beside the value.
 * EventQueueEx shows a small form listing the queue's keys: Up and Down reorder the selected key
 * through Move, and OK returns the new order. ArrayDropDown turns the shared static values array
 * into the grid's list of choices at the moment the grid asks for them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;

namespace NotifierLight
{
    /// <summary>
    /// Picks a pattern's colour in a colour dialog and paints it beside the value.
    /// </summary>
    public class ColorEditorEx : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The value must be a Color for the cast, and any result but OK hands back the
            // original value, so cancelling changes nothing.
            using (var dialog = new ColorDialog { Color = (Color)value, FullOpen = true })
                return dialog.ShowDialog() == DialogResult.OK ? dialog.Color : value;
        }

        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override void PaintValue(PaintValueEventArgs e)
        {
            using (var brush = new SolidBrush((Color)e.Value))
                e.Graphics.FillRectangle(brush, e.Bounds);
        }
    }

    /// <summary>
    /// Orders the EventQueue: the first key that is on plays.
    /// </summary>
    public class EventQueueEx : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var list = new ListBox { Dock = DockStyle.Fill };
            // The keys are copied into the box, so the caller's list stays untouched and OK
            // returns a fresh list.
            list.Items.AddRange(((List<string>)value).ToArray());
            var up = new Button { Text = "Up", Dock = DockStyle.Top };
            var down = new Button { Text = "Down", Dock = DockStyle.Top };
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            up.Click += (s, e) => Move(list, -1);
            down.Click += (s, e) => Move(list, 1);
            using (var form = new Form { Text = "EventQueue", Width = 400, Height = 300, AcceptButton = ok })
            {
                // The Fill list comes first so it only takes the space the docked buttons leave,
                // and Up follows Down so it docks above it.
                form.Controls.AddRange(new Control[] { list, down, up, ok });
                return form.ShowDialog() == DialogResult.OK ? list.Items.Cast<string>().ToList() : value;
            }
        }

        /// <summary>
        /// Moves the selected key by one place up (-1) or down (1).
        /// </summary>
        private static void Move(ListBox list, int by)
        {
            int i = list.SelectedIndex;
            // Returns when nothing is selected (-1) or the move leaves the list; with 3 keys,
            // index 2 moved by 1 gives 3, which is out of range.
            if (i < 0 || i + by < 0 || i + by >= list.Items.Count) return;
            var item = list.Items[i];
            list.Items.RemoveAt(i);
            list.Items.Insert(i + by, item);
            // Reselecting keeps the moved key selected, so repeated clicks keep moving it.
            list.SelectedIndex = i + by;
        }
    }

    /// <summary>
    /// Drop-down of the values that a plug-in sets just before the property grid reads the property.
    /// </summary>
    public class ArrayDropDown : StringConverter
    {
        /// <summary>
        /// Shared by every use of this converter; while it is empty the drop-down offers no
        /// choices.
        /// </summary>
        public static object[] values = new object[0];

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(values.Select(v => v.ToString()).ToArray());
        }
    }
}
