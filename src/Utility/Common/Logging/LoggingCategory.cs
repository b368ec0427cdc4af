namespace TrackIt.Utility.Common.Logging
{
    /// <summary>
    /// A logging category: messages logged under it go to the log4net logger of its name.
    /// </summary>
    public class LoggingCategory
    {
        private readonly string _name;

        public LoggingCategory(string name)
        {
            _name = name;
        }

        /// <summary>The category's (and its logger's) name.</summary>
        public string Name
        {
            get { return _name; }
        }
    }
}
