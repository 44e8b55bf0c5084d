// Declarations until issue 7 fills them (licensing).
using System;
using System.Collections.Generic;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Licensing
{
    public enum LicenceType { Offshore, Onshore, LngRegasification }

    public class LicenceEngine
    {
        public static LicenceEngine Engine { get { throw new System.NotImplementedException("Filled by issue 7 (licensing)."); } }
        public bool RequestLicencesForComponents(object[] components, bool silent) { throw new System.NotImplementedException("Filled by issue 7 (licensing)."); }
        public bool RequestLicence(LicenceType type, bool silent) { throw new System.NotImplementedException("Filled by issue 7 (licensing)."); }
    }
}
