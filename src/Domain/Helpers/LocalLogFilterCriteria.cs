using Morpho.MorphoAccess.Maci;

namespace Domain.Helpers
{
    /// <summary>
    /// Which log entries to read off a terminal: all of them.
    /// </summary>
    public class LocalLogFilterCriteria
    {
        public Criteria ToLegacyCriteria()
        {
            return new Criteria();
        }
    }
}
