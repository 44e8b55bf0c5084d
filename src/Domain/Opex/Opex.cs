// Declarations until issue 6 fills them (opex).
using System;
using System.Collections.Generic;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Opex
{
    public interface IOpexSummary
    {
        FarPoint.Win.Spread.SheetView OpexSheet { get; }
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

    public class Opex
    {
        public Opex(QFieldDevProject project) { }
        public void Create() { throw new System.NotImplementedException("Filled by issue 6 (opex)."); }
        public bool IncludesOffshore { get { throw new System.NotImplementedException("Filled by issue 6 (opex)."); } }
        public bool IncludesOnshore { get { throw new System.NotImplementedException("Filled by issue 6 (opex)."); } }
        public bool IncludesLngRegasification { get { throw new System.NotImplementedException("Filled by issue 6 (opex)."); } }
        public bool IncludesLngLiquefaction { get { throw new System.NotImplementedException("Filled by issue 6 (opex)."); } }
        public IOpexSummary Offshore { get { throw new System.NotImplementedException("Filled by issue 6 (opex)."); } }
        public IOpexSummary Onshore { get { throw new System.NotImplementedException("Filled by issue 6 (opex)."); } }
        public IOpexSummary LngRegasificationOnshore { get { throw new System.NotImplementedException("Filled by issue 6 (opex)."); } }
        public IOpexSummary LngLiquefactionOnshore { get { throw new System.NotImplementedException("Filled by issue 6 (opex)."); } }
    }
}
