/*
 * Builds the project's yearly operating-cost tables. Create turns field life in days into whole
 * years, makes a fresh sheet for each of four sectors, writes every opex store value into the
 * sheet of its sector and row, and then totals each sheet. The sector properties read those
 * sheets, so they work only after Create has run; before that the dictionary is empty and they
 * throw KeyNotFoundException. The Includes properties only tell which sectors the project has and
 * do not limit which sheets are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Opex
{
    /// <summary>
    /// A sector's opex sheet: a row per kind of cost, the total in column 5 and the years of field life
    /// from column 6; the grand total is the row above RowGT().
    /// </summary>
    public interface IOpexSummary
    {
        SheetView OpexSheet { get; }
        int OpexDurationYears();
        int RowGT();
        int RowOP();
        int RowIM();
        int RowLC();
        int RowWC();
        int RowCO2();
        int RowIN();
        int RowFP();
        int RowTariffPaid();
        int RowTariffReceived();
        int RowLeases();
    }

    /// <summary>
    /// The project's operating costs: a sheet for each sector it includes, filled from its opex store.
    /// </summary>
    public class Opex
    {
        private QFieldDevProject _project;
        private Dictionary<string, OpexSummary> _sectors = new Dictionary<string, OpexSummary>();

        public Opex(QFieldDevProject project)
        {
            _project = project;
        }

        public bool IncludesOffshore
        {
            get { return _project.FieldDevProfile.HasOffshore; }
        }

        public bool IncludesOnshore
        {
            get { return _project.FieldDevProfile.HasOnshore; }
        }

        public bool IncludesLngRegasification
        {
            get { return _project.Components.Any(component => component.ComponentType == ComponentType.REGASIFICATION); }
        }

        public bool IncludesLngLiquefaction
        {
            get { return false; }
        }

        public IOpexSummary Offshore
        {
            get { return _sectors["Offshore"]; }
        }

        public IOpexSummary Onshore
        {
            get { return _sectors["Onshore"]; }
        }

        public IOpexSummary LngRegasificationOnshore
        {
            get { return _sectors["LngRegasification"]; }
        }

        public IOpexSummary LngLiquefactionOnshore
        {
            get { return _sectors["LngLiquefaction"]; }
        }

        /// <summary>
        /// Fills each sector's sheet: a value for every year first, then the values of single years.
        /// </summary>
        public void Create()
        {
            // Field life is held in days; the default 7305 days gives 7305 / 365.25 = 20 years,
            // rounded to the nearest whole year.
            int years = (int)Math.Round(_project.FieldDevProfile.Properties["FieldLife"].ToDouble() / 365.25);
            // Each run replaces the sheets, so an IOpexSummary taken before a later Create still
            // shows the older sheet.
            _sectors.Clear();
            foreach (string sector in new[] { "Offshore", "Onshore", "LngRegasification", "LngLiquefaction" })
            {
                _sectors.Add(sector, new OpexSummary(years));
            }
            // Ordering by whether a Year exists puts values without one (false) first, so a value
            // for every year is written before, and then overwritten by, a value for a single year
            // of the same row. Two values for the same cell do not add: the later one wins.
            foreach (OpexValue value in _project.Opex.Values.OrderBy(value => value.Properties.ItemExists("Year")))
            {
                OpexSummary summary;
                int row = Array.IndexOf(OpexSummary.RowNames, value.Properties["Row"].ToString(true));
                // Values whose sector or row name is not known are skipped, and a Year outside 1
                // to the field life in years matches no column and is dropped.
                if (_sectors.TryGetValue(value.Properties["Sector"].ToString(true), out summary) && row >= 0)
                {
                    QValue year = value.Properties["Year"];
                    for (int i = 1; i <= years; i++)
                    {
                        if (year == null || year.ToInt32() == i)
                        {
                            // Year 1 goes in column 6, and year 20 in column 25.
                            summary.OpexSheet.Cells[row, OpexSummary.FirstYearColumn + i - 1].Value = value.Properties["Value"].ToDouble();
                        }
                    }
                }
            }
            foreach (OpexSummary summary in _sectors.Values)
            {
                summary.Total();
            }
        }

        private class OpexSummary : IOpexSummary
        {
            public static readonly string[] RowNames = { "OP", "IM", "LC", "IN", "WC", "CO2", "FP", "TP", "TR", "LE" };
            public const int TotalColumn = 5;
            public const int FirstYearColumn = 6;

            private SheetView _sheet = new SheetView();
            private int _years;

            public OpexSummary(int years)
            {
                _years = years;
                // Rows 0 to 9 hold the costs, row 10 the grand total and row 11 stays empty. Every
                // used cell from the total column on starts at 0.0, which lets Total cast each
                // cell to double even where no value was written.
                _sheet.RowCount = RowGT() + 1;
                _sheet.ColumnCount = FirstYearColumn + years;
                for (int row = 0; row < RowGT(); row++)
                {
                    for (int column = TotalColumn; column < FirstYearColumn + years; column++)
                    {
                        _sheet.Cells[row, column].Value = 0.0;
                    }
                }
            }

            /// <summary>
            /// Sums each row over the years, and the rows into the grand total (tariffs received less).
            /// </summary>
            public void Total()
            {
                // Each year's grand total in row 10 adds rows 0 to 9 and subtracts tariffs
                // received: OP 3, tariffs paid 1 and tariffs received 2 give 3 + 1 - 2 = 2.
                for (int column = FirstYearColumn; column < FirstYearColumn + _years; column++)
                {
                    double total = 0;
                    for (int row = 0; row < RowNames.Length; row++)
                    {
                        total += (row == RowTariffReceived() ? -1 : 1) * (double)_sheet.Cells[row, column].Value;
                    }
                    _sheet.Cells[RowGT() - 1, column].Value = total;
                }
                // Row totals run after the grand totals, so row 10 also gets its total over all
                // years in column 5.
                for (int row = 0; row < RowGT(); row++)
                {
                    double total = 0;
                    for (int column = FirstYearColumn; column < FirstYearColumn + _years; column++)
                    {
                        total += (double)_sheet.Cells[row, column].Value;
                    }
                    _sheet.Cells[row, TotalColumn].Value = total;
                }
            }

            public SheetView OpexSheet
            {
                get { return _sheet; }
            }

            public int OpexDurationYears()
            {
                return _years;
            }

            public int RowOP() { return 0; }
            public int RowIM() { return 1; }
            public int RowLC() { return 2; }
            public int RowIN() { return 3; }
            public int RowWC() { return 4; }
            public int RowCO2() { return 5; }
            public int RowFP() { return 6; }
            public int RowTariffPaid() { return 7; }
            public int RowTariffReceived() { return 8; }
            public int RowLeases() { return 9; }
            /// <summary>
            /// RowGT is the row after the grand total, not the grand total itself; the other rows
            /// follow RowNames order, which Create uses to place values.
            /// </summary>
            public int RowGT() { return 11; }
        }
    }
}
