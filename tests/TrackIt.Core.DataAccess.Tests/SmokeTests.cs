using TrackIt.Core.DataAccess.NHibernateDataAccessImpl;
using Xunit;

namespace TrackIt.Core.DataAccess.Tests
{
    [Collection("Component")]
    public class SmokeTests
    {
        private readonly ComponentFixture _fixture;

        public SmokeTests(ComponentFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void CreateAndRetrieve()
        {
            DataAccessLocal dal = _fixture.DataAccess;
            DBSession s = dal.OpenSession(_fixture.Credentials);
            var item = new TestItem { Name = "smoke", Amount = 3, Created = System.DateTime.UtcNow };
            object id = dal.CreateObject(s, item);
            dal.CloseSession(s, true);
            Assert.Equal("smoke", _fixture.Sql("select Name from TestItem where Id = @id", ("@id", id)));
        }
    }
}
