// Declarations until issue 6 fills them (investment profile).
using System;
using System.Collections.Generic;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Economics
{
    public class InvestmentProfile
    {
        public InvestmentProfile(QFieldDevProject project, RalnoTo.Questor.Domain.Opex.Opex opex) { }
        public void Create() { throw new System.NotImplementedException("Filled by issue 6 (investment profile)."); }
        public int SectionCount { get { throw new System.NotImplementedException("Filled by issue 6 (investment profile)."); } }
        public static System.Xml.XmlNode GetSummaryXml(InvestmentProfile ipp) { throw new System.NotImplementedException("Filled by issue 6 (investment profile)."); }
        public static double GetBoe(InvestmentProfile ipp) { throw new System.NotImplementedException("Filled by issue 6 (investment profile)."); }
    }

}
