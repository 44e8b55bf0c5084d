// Stand-in for the QUE$TOR licence server, which cannot be had here. It always refuses: no licence
// is ever checked out.
namespace Licensing
{
    public static class LicenceServer
    {
        /// <summary>
        /// Asks for a licence of the feature named; always refused.
        /// </summary>
        public static bool Checkout(string feature)
        {
            return false;
        }
    }
}
