/*
 * Extension helpers for WinForms and dates: auto-scrolling a control when the cursor is near its
 * top or bottom edge, getting the next day of a date, flattening a tree into a node list, and
 * trimming a group box caption to the text that fits its width.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System;
using System.Runtime.InteropServices;

namespace ExtensionMethods
{
    public static class HPExtensions
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sends message 0x115 to the control with wParam 1 when the cursor is within 20 pixels of
        /// the bottom edge or below it, and with wParam 0 when it is within 20 pixels of the top or
        /// above it; in between nothing is sent.
        /// </summary>
        public static void Scroll(this Control control)
        {
            var pt = control.PointToClient(Cursor.Position);
            if (pt.Y + 20 > control.Height)
                SendMessage(control.Handle, 0x115, (IntPtr)1, (IntPtr)0);
            else if (pt.Y < 20)
                SendMessage(control.Handle, 0x115, (IntPtr)0, (IntPtr)0);
        }

        public static DateTime Tomorrow(this DateTime date)
        {
            return date.AddDays(1);
        }

        public static List<TreeNode> Descendants(this TreeView tree)
        {
            IEnumerable<TreeNode> query = tree.Nodes.Cast<TreeNode>();
            // Each child's subtree comes before the top-level nodes, so every node appears after
            // its own descendants and the root-level nodes come last.
            return query.SelectMany(x => x.Descendants()).Concat(query).ToList();
        }

        public static List<TreeNode> Descendants(this TreeNode node)
        {
            List<TreeNode> query = node.Nodes.Cast<TreeNode>().ToList();
            return query.SelectMany(x => x.Descendants()).Concat(query).ToList();
        }

        public static void SetText(this System.Windows.Forms.GroupBox gb, string Caption)
        {
            using (Graphics g = gb.CreateGraphics())
            {
                Font f = gb.Font;
                String s = Caption;
                char[] c = s.ToCharArray();
                int n;

                // Startwert für For-Schleife austesten, damit nicht immer die gesamte Überschrift geprüft werden muss
                int MinIndex = s.Length;
                // Measures longer and longer prefixes and drops the first one whose width reaches
                // the box width. If the 12-character prefix (i = 11) is the first to reach it, the
                // text becomes the first 11 characters. If every prefix fits, MinIndex keeps the
                // full length, and an empty caption gives empty text.
                for (int i = 0; i < c.Length; i++)
                {
                    n = (int)g.MeasureString(s.Substring(0, i + 1), f).Width;
                    if (n >= gb.Width)
                    {
                        MinIndex = i;
                        break;
                    }
                }

                gb.Text = s.Substring(0, MinIndex);
            }
        }

    }
}
