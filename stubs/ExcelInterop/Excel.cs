/*
 * Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel, not to be had), with only what
 * DriveMaster's object-dictionary window (WinObjDic.SaveToExcel) calls. It starts no Excel: the workbook's one
 * sheet keeps its cells in memory, and SaveAs writes them as comma-separated text under the name it is given.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1,
    }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Add(object Template)
        {
            return new Workbook();
        }
    }

    public class Workbook
    {
        /// <summary>Sheets by their 1-based number; a new workbook has one.</summary>
        public Dictionary<int, Worksheet> Worksheets { get; } = new Dictionary<int, Worksheet> { [1] = new Worksheet() };

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage,
            object TextVisualLayout, object Local)
        {
            var cells = Worksheets[1].Cells.Values;
            int rows = cells.Count == 0 ? 0 : cells.Keys.Max(k => k.Item1);
            int cols = cells.Count == 0 ? 0 : cells.Keys.Max(k => k.Item2);
            var text = new StringBuilder();
            for (int r = 1; r <= rows; r++)
            {
                text.AppendLine(string.Join(",", Enumerable.Range(1, cols).Select(c =>
                    cells.TryGetValue((r, c), out var v) ? "\"" + $"{v}".Replace("\"", "\"\"") + "\"" : "")));
            }
            File.WriteAllText($"{Filename}", text.ToString(), Encoding.UTF8);
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
        }
    }

    public class Worksheet
    {
        public Range Cells { get; } = new Range();
    }

    public class Range
    {
        internal Dictionary<(int, int), object> Values { get; } = new Dictionary<(int, int), object>();

        public object this[int RowIndex, int ColumnIndex]
        {
            set => Values[(RowIndex, ColumnIndex)] = value;
        }
    }
}
