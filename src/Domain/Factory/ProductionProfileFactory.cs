using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Factory
{
    public class ProductionProfileFactory
    {
        /// <summary>
        /// A production profile with the default field-level values and its production calculated.
        /// </summary>
        public ProductionProfile Create()
        {
            ProductionProfile profile = new ProductionProfile();
            profile.Recalculate();
            return profile;
        }
    }
}
