using System.Drawing;
using System.Windows.Forms;

namespace Minomex.FindMe
{
    /// <summary>
    /// Lays out the small dialogs, 240 pixels wide: labelled text fields, and buttons along the
    /// right edge.
    /// </summary>
    static class Dialogs
    {
        public static void AddField(Form form, string text, TextBox box, int top, int width)
        {
            Label label = new Label();
            label.Location = new Point(8, top);
            label.Size = new Size(224, 16);
            label.Text = text;
            box.Location = new Point(8, top + 18);
            box.Size = new Size(width, 20);
            form.Controls.Add(label);
            form.Controls.Add(box);
        }

        /// <summary>
        /// A click closes the form with result, after the button's Click handlers.
        /// </summary>
        public static Button AddButton(Form form, string text, int left, int top, DialogResult result)
        {
            Button button = new Button();
            button.DialogResult = result;
            button.Location = new Point(left, top);
            button.Size = new Size(72, 24);
            button.Text = text;
            form.Controls.Add(button);
            return button;
        }
    }
}
