using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Tools.TraceViewer;
using RENNOTIX.ToolsBase.Controls;

namespace Tests.TraceViewerMessages
{
    [TestFixture]
    public class MessagesViewTests
    {
        [Test]
        public void BodyColumn_TakesTheWidthTheOtherColumnsLeave()
        {
            using (var form = new Form { Width = 1600, Height = 400 })
            {
                var view = new MessagesView { Dock = DockStyle.Fill };
                form.Controls.Add(view);
                form.Show();
                Application.DoEvents();
                var listView = view.Controls.OfType<ListViewEx>().Single();
                var headers = listView.Columns.Cast<ColumnHeader>().ToList();
                int others = headers.Where(h => h.Name != "ShortBody").Sum(h => h.Width);
                Assert.AreEqual(listView.ClientSize.Width - others, headers.Single(h => h.Name == "ShortBody").Width);

                form.Width = 1800;
                Application.DoEvents();
                Assert.AreEqual(listView.ClientSize.Width - others, headers.Single(h => h.Name == "ShortBody").Width);
            }
        }
    }
}
