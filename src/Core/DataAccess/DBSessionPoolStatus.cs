namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// A snapshot of one session pool: its type, how many sessions it holds and how many are unused.
    /// </summary>
    public class DBSessionPoolStatus
    {
        private readonly DBConnectionType _type;
        private readonly int _sessionCount;
        private readonly int _unusedSessionCount;

        public DBSessionPoolStatus(DBConnectionType type, int sessionCount, int unusedSessionCount)
        {
            _type = type;
            _sessionCount = sessionCount;
            _unusedSessionCount = unusedSessionCount;
        }

        public DBConnectionType Type
        {
            get { return _type; }
        }

        public int SessionCount
        {
            get { return _sessionCount; }
        }

        public int UnusedSessionCount
        {
            get { return _unusedSessionCount; }
        }
    }
}
