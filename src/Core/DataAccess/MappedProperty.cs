using System.Collections.Generic;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// The mapping of one property: its NHibernate type, columns and flags.
    /// </summary>
    public class MappedProperty
    {
        private readonly List<string> _columns = new List<string>();

        public string Name { get; set; }

        /// <summary>The NHibernate type name, e.g. "Int32" or "String".</summary>
        public string Type { get; set; }

        public bool IsNullable { get; set; }

        public bool IsInsertable { get; set; }

        public bool IsUpdatable { get; set; }

        /// <summary>The column length, set when the property maps to one column with a length.</summary>
        public int Length { get; set; }

        public IList<string> Columns
        {
            get { return _columns; }
        }

        public void AddColumn(string name)
        {
            _columns.Add(name);
        }

        public override string ToString()
        {
            return Name + " (" + Type + ", columns: " + string.Join(", ", _columns) + ", length " + Length
                + ", nullable " + IsNullable + ", insertable " + IsInsertable + ", updatable " + IsUpdatable + ")";
        }
    }
}
