using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ValvoDex.HiS.Extend.Tests
{
    /// <summary>
    /// Runs a call that may show warning boxes, closes each box as it opens and returns their texts.
    /// </summary>
    public static class WarningBox
    {
        public static List<string> Close(Action call)
        {
            var texts = new List<string>();
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms)
                    {
                        Assert.Equal("警告", box.Text);
                        texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.Close();
                        return;
                    }
                };
                timer.Start();
                call();
            }
            return texts;
        }
    }
}
