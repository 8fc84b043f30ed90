/*
 * Subclass of DataConnector that overrides only the version check, setting every current and
 * required version number to zero and always returning true.
 */
using LorlaVel.VSF.DataStore;

namespace LorlaVel.Connector.SQL
{
    public class DataConnectorSQL : global::LorlaVel.VSF.DataStore.DataConnector
    {
        public DataConnectorSQL() :base() { }

        public override bool CheckVersion(out int majorVersionCurrent, out int minorVersionCurrent, out int revisionCurrent, out int majorVersionRequired, out int minorVersionRequired, out int revisionRequired)
        {
            // C# requires every out parameter to be assigned before returning, so each is set to
            // zero.
            majorVersionCurrent =0;
            minorVersionCurrent = 0;
            revisionCurrent = 0;
            majorVersionRequired = 0;
            minorVersionRequired = 0;
            revisionRequired = 0;

            return true;
        }
    }
}
