// Stand-in for FarPoint Spread for Windows Forms (a commercial spreadsheet control that cannot be had here).
// A plain class, not a control: sheets of cells, and Save/Open of the cells that hold a value as XML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace FarPoint.Win.Spread
{
    public class FpSpread
    {
        private List<SheetView> _sheets = new List<SheetView> { new SheetView() };

        public List<SheetView> Sheets
        {
            get { return _sheets; }
        }

        /// <summary>
        /// The dataOnly argument is ignored in this stub and only cell values are written. In
        /// FarPoint Spread, Save uses dataOnly to choose between writing only the data and writing
        /// the whole spread, including its formatting.
        /// </summary>
        public bool Save(string fileName, bool dataOnly)
        {
            XElement spread = new XElement("Spread");
            foreach (SheetView sheet in _sheets)
            {
                XElement sheetElement = new XElement("Sheet", new XAttribute("RowCount", sheet.RowCount), new XAttribute("ColumnCount", sheet.ColumnCount));
                foreach (KeyValuePair<Tuple<int, int>, Cell> cell in sheet.Cells.WithValues())
                {
                    sheetElement.Add(new XElement("Cell",
                        new XAttribute("Row", cell.Key.Item1), new XAttribute("Column", cell.Key.Item2),
                        new XAttribute("Type", cell.Value.Value.GetType().FullName),
                        Convert.ToString(cell.Value.Value, CultureInfo.InvariantCulture)));
                }
                spread.Add(sheetElement);
            }
            spread.Save(fileName);
            return true;
        }

        public bool Open(string fileName)
        {
            _sheets.Clear();
            foreach (XElement sheetElement in XElement.Load(fileName).Elements("Sheet"))
            {
                SheetView sheet = new SheetView();
                sheet.RowCount = (int)sheetElement.Attribute("RowCount");
                sheet.ColumnCount = (int)sheetElement.Attribute("ColumnCount");
                foreach (XElement cell in sheetElement.Elements("Cell"))
                {
                    Type type = Type.GetType((string)cell.Attribute("Type"));
                    sheet.Cells[(int)cell.Attribute("Row"), (int)cell.Attribute("Column")].Value = Convert.ChangeType(cell.Value, type, CultureInfo.InvariantCulture);
                }
                _sheets.Add(sheet);
            }
            return true;
        }
    }

    public class SheetView
    {
        private Cells _cells = new Cells();

        public SheetView()
        {
            RowCount = 500;
            ColumnCount = 20;
        }

        public int RowCount { get; set; }

        public int ColumnCount { get; set; }

        public Cells Cells
        {
            get { return _cells; }
        }
    }

    public class Cells
    {
        private Dictionary<Tuple<int, int>, Cell> _cells = new Dictionary<Tuple<int, int>, Cell>();

        public Cell this[int row, int column]
        {
            get
            {
                Tuple<int, int> key = Tuple.Create(row, column);
                Cell cell;
                if (!_cells.TryGetValue(key, out cell))
                {
                    cell = new Cell();
                    _cells.Add(key, cell);
                }
                return cell;
            }
        }

        internal IEnumerable<KeyValuePair<Tuple<int, int>, Cell>> WithValues()
        {
            foreach (KeyValuePair<Tuple<int, int>, Cell> cell in _cells)
            {
                if (cell.Value.Value != null)
                {
                    yield return cell;
                }
            }
        }
    }

    public class Cell
    {
        public object Value { get; set; }
    }
}
