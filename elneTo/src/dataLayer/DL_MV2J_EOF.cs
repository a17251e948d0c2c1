/*
 * Provides select and insert calls that return fixed results without reading any data source.
 */
using System.Data;
using System.Data.SqlClient;

namespace elneTo.dataLayer
{
    class DL_MV2J_EOF
    {
        
        public DataSet select()
        {
            return new DataSet();
        }

        public int insert(string cf, string data_inizio,string data_fine)
        {
            // The three arguments are not read, so callers get 0 whatever they pass.
            return 0;
        }
    }
}
