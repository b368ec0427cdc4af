using System.Data;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// The table type a query's result sets are loaded into.
    /// </summary>
    public class TrackItDataTable : DataTable
    {
        public TrackItDataTable()
        {
        }
    }
}
