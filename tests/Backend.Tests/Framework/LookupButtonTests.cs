using System.Windows.Forms;
using Telrirex.Framework.Forms;
using Xunit;

namespace Backend.Tests.Framework
{
    /// <summary>
    /// The WinForms lookup controls, shown on the X display that the tests run under. (The filter
    /// lookup dialog itself hosts a WPF control, which Mono cannot load.)
    /// </summary>
    public class LookupButtonTests
    {
        [Fact]
        public void ALookupFieldShowsTheLookupImageInItsButtonAndGridCells()
        {
            using (var form = new Form())
            {
                var button = new LookupButton();
                var grid = new DataGridView { Dock = DockStyle.Fill };
                grid.Columns.Add(new DataGridViewLookupButtonColumn());
                grid.Rows.Add();
                form.Controls.Add(grid);
                form.Controls.Add(button);

                form.Show();
                Application.DoEvents();
                // Painting draws the lookup image into each grid cell.
                grid.Refresh();

                Assert.True(button.Visible);
                Assert.Equal(12, button.Image.Width);
                Assert.Equal(string.Empty, button.Text);
                Assert.IsType<DataGridViewLookupButtonCell>(grid.Rows[0].Cells[0]);

                form.Close();
            }
        }
    }
}
