namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// An NHibernate interceptor that is told the session it serves; the configured interceptor
    /// class must implement it.
    /// </summary>
    public interface IProviderInterceptor
    {
        DBSession DBSession { get; set; }
    }
}
