using RalnoTo.Questor.Domain.Component;

namespace RalnoTo.Questor.Licensing
{
    public enum LicenceType
    {
        Offshore,
        Onshore,
        LngRegasification
    }

    /// <summary>
    /// Asks the licence server for the licences a project needs.
    /// </summary>
    public class LicenceEngine
    {
        private static readonly LicenceEngine _engine = new LicenceEngine();

        public static LicenceEngine Engine
        {
            get { return _engine; }
        }

        public bool RequestLicence(LicenceType type, bool silent)
        {
            return global::Licensing.LicenceServer.Checkout(type.ToString());
        }

        /// <summary>
        /// Asks for the licence of each component's type; false when one is refused.
        /// </summary>
        public bool RequestLicencesForComponents(object[] components, bool silent)
        {
            foreach (QFieldDevComponent component in components)
            {
                if (!global::Licensing.LicenceServer.Checkout(component.ComponentType.ToString()))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
