using System;
using System.Collections.Generic;
using RalnoTo.Questor.Core;

namespace RalnoTo.Questor.Domain.Component
{
    /// <summary>
    /// The kinds of cost in a summary: the total and the cost centres.
    /// </summary>
    public enum SummaryCostType
    {
        TOTAL,
        Contingency,
        Equipment,
        Materials,
        Fabrication,
        Linepipe,
        Installation,
        Construction,
        DesMan,
        Opex,
        Certification,
        Freight
    }

    /// <summary>
    /// A named cost, in millions.
    /// </summary>
    public class CostSummaryInfo
    {
        private string _name;
        private double _cost;

        public CostSummaryInfo(string name, double cost)
        {
            _name = name;
            _cost = cost;
        }

        public string Name
        {
            get { return _name; }
        }

        public double Cost
        {
            get { return _cost; }
        }
    }

    /// <summary>
    /// The costs of a line item tree by cost centre (of its items without children), and its total.
    /// </summary>
    public class CostSummary : Dictionary<string, double>
    {
        private double _total;

        public CostSummary(QCostValue root)
        {
            _total = root.CostValue;
            Add(root);
        }

        public double Total
        {
            get { return _total; }
        }

        private void Add(QCostValue costValue)
        {
            if (costValue.LineItems.Count == 0)
            {
                double cost;
                TryGetValue(costValue.CostCentre ?? String.Empty, out cost);
                this[costValue.CostCentre ?? String.Empty] = cost + costValue.CostValue;
            }
            foreach (QCostValue lineItem in costValue.LineItems.Values)
            {
                Add(lineItem);
            }
        }
    }

    public static class CapexSummarySection
    {
        /// <summary>
        /// The total and the cost of each cost centre, in millions.
        /// </summary>
        public static IDictionary<SummaryCostType, CostSummaryInfo> PrepareForSummaryTree(CostSummary costSummary)
        {
            Dictionary<SummaryCostType, CostSummaryInfo> summary = new Dictionary<SummaryCostType, CostSummaryInfo>();
            summary.Add(SummaryCostType.TOTAL, new CostSummaryInfo("Total", costSummary.Total / 1e6));
            foreach (KeyValuePair<string, double> costCentre in costSummary)
            {
                SummaryCostType type;
                if (Enum.TryParse(costCentre.Key, out type) && type != SummaryCostType.TOTAL)
                {
                    summary.Add(type, new CostSummaryInfo(costCentre.Key, costCentre.Value / 1e6));
                }
            }
            return summary;
        }
    }
}
