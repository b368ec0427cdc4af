namespace TrackIt.Utility.Filter
{
    /// <summary>
    /// The kind of a filter parameter; each maps to one NHibernate restriction.
    /// </summary>
    public enum ParameterType
    {
        AllEqual,
        And,
        Between,
        Conjunction,
        Disjunction,
        Equal,
        EqualProperty,
        GreaterThan,
        GreaterThanEqual,
        In,
        InsensitiveLike,
        IsNotNull,
        IsNull,
        LessThan,
        LessThanEqual,
        LessThanEqualProperty,
        LessThanProperty,
        Like,
        Not,
        Or,
        Sql
    }
}
