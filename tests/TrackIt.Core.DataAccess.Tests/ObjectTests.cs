/*
 * Drives DataAccessLocal's object operations and checks each result against the database itself.
 * Most operations come in two forms: a credentials form that handles a session internally, and a
 * DBSession form that the tests wrap in InSession. The theories run both forms on the same
 * assertions. Column reads rows by raw SQL, outside NHibernate and its caches, so asserts show
 * what was written and at which point, such as inside a session versus after its closing flush.
 * Saved items start with Amount 7 and Version 1, and many asserts rely on that baseline.
 */
using System;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess.NHibernateDataAccessImpl;
using Xunit;

namespace TrackIt.Core.DataAccess.Tests
{
    /// <summary>
    /// Objects through DataAccessLocal: create, retrieve, refresh, update, delete, merge, attach,
    /// detach, clear, the DBSession handed to lazy objects, pessimistic locking and stale updates.
    /// A [Theory] flag picks the credentials form (a session of its own) or the session form.
    /// </summary>
    [Collection("Component")]
    public class ObjectTests
    {
        private readonly ComponentFixture _fixture;
        private readonly DataAccessLocal _dal;
        private readonly SecurityCredentials _credentials;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own eight-character
        /// prefix and its rows can't be confused with others.
        /// </summary>
        private readonly string _prefix = "obj-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "-";

        public ObjectTests(ComponentFixture fixture)
        {
            _fixture = fixture;
            _dal = fixture.DataAccess;
            _credentials = fixture.Credentials;
        }

        private TestItem NewItem(string name)
        {
            // Amount 7 is the baseline that the detach and stale tests later expect to find
            // unchanged in the database.
            return new TestItem { Name = _prefix + name, Amount = 7, Created = new DateTime(2020, 1, 2) };
        }

        /// <summary>A saved, detached item.</summary>
        private TestItem Saved(string name)
        {
            TestItem item = NewItem(name);
            // The credentials form finishes its own session, so the returned item is detached,
            // with Id and Version filled in.
            _dal.CreateObject(_credentials, item);
            return item;
        }

        private object Column(string column, int id)
        {
            // Returns the single value of one column straight from the table, bypassing any
            // session or cache.
            return _fixture.Sql("select " + column + " from TestItem where Id = @id", ("@id", id));
        }

        /// <summary>Runs the action in a session of its own, closed (and flushed) afterwards.</summary>
        private void InSession(Action<DBSession> action)
        {
            // The finally block closes the session even when an assert inside the action fails, so
            // a failing test leaves no session open.
            DBSession s = _dal.OpenSession(_credentials);
            try
            {
                action(s);
            }
            finally
            {
                _dal.CloseSession(s);
            }
        }

        [Fact]
        public void CreateObject_ReturnsGeneratedId_AndHandsTheSessionToTheObject()
        {
            TestItem first = NewItem("create1");
            object firstId = _dal.CreateObject(_credentials, first);
            // The returned id is a boxed int equal to the Id assigned on the object.
            Assert.Equal(first.Id, Assert.IsType<int>(firstId));
            Assert.Equal(_prefix + "create1", Column("Name", first.Id));

            TestItem second = NewItem("create2");
            InSession(s =>
            {
                object id = _dal.CreateObject(s, second);
                Assert.Equal(second.Id, id);
                // Saving through a session stores that DBSession on the object itself.
                Assert.Same(s, second.Session);
            });
            Assert.NotEqual(first.Id, second.Id);
            // A newly inserted row starts at Version 1.
            Assert.Equal(1, Column("Version", second.Id));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CreateAndLoadObject_ReturnsTheSavedObjectWithItsId(bool sessionForm)
        {
            TestItem item = NewItem("cal");
            object loaded = null;
            if (sessionForm)
            {
                InSession(s =>
                {
                    loaded = _dal.CreateAndLoadObject(s, item);
                    Assert.Same(s, item.Session);
                });
            }
            else
            {
                loaded = _dal.CreateAndLoadObject(_credentials, item);
            }
            // The returned object is the same instance that was passed in, not a reloaded copy.
            Assert.Same(item, loaded);
            Assert.NotEqual(0, item.Id);
            Assert.Equal(_prefix + "cal", Column("Name", item.Id));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PersistObject_InsertsNewAndUpdatesDetached(bool sessionForm)
        {
            Action<TestItem> persist = o =>
            {
                if (sessionForm)
                {
                    // Each call uses its own session, so the second call gets a detached item with
                    // a nonzero Id and updates it rather than inserting.
                    InSession(s => _dal.PersistObject(s, o));
                }
                else
                {
                    _dal.PersistObject(_credentials, o);
                }
            };
            TestItem item = NewItem("persist");
            persist(item);
            Assert.NotEqual(0, item.Id);
            Assert.Equal(7, Column("Amount", item.Id));

            item.Amount = 8;
            persist(item);
            Assert.Equal(8, Column("Amount", item.Id));
            // The update raised Version from 1 to 2.
            Assert.Equal(2, Column("Version", item.Id));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RetrieveObject_ById_ReturnsTheObjectWithItsSession(bool sessionForm)
        {
            TestItem saved = Saved("retrieve");
            TestItem got = null;
            if (sessionForm)
            {
                InSession(s =>
                {
                    got = (TestItem)_dal.RetrieveObject(s, typeof(TestItem), saved.Id);
                    Assert.Same(s, got.Session);
                });
            }
            else
            {
                got = (TestItem)_dal.RetrieveObject(_credentials, typeof(TestItem), saved.Id);
            }
            // read after the session has closed
            Assert.Equal(_prefix + "retrieve", got.Name);
            Assert.Equal(7, got.Amount);
            // A plain retrieve without a lock identifier leaves WasLocked false.
            Assert.False(got.WasLocked);
        }

        [Theory]
        [InlineData(false, null)]
        [InlineData(true, null)]
        [InlineData(true, "locker")]
        public void RetrieveObject_MissingId_EndsInObjectNotFoundException(bool sessionForm, string lockIdentifier)
        {
            // The test relies on no row having this id.
            int missing = int.MaxValue - 1;
            if (sessionForm)
            {
                // The lambda reads Name, so the failure is caught whether it comes from the
                // retrieve itself or from the first access of a lazy object.
                InSession(s => Assert.Throws<ObjectNotFoundException>(
                    () => ((TestItem)_dal.RetrieveObject(s, typeof(TestItem), missing, lockIdentifier)).Name));
            }
            else
            {
                Assert.Throws<ObjectNotFoundException>(
                    () => ((TestItem)_dal.RetrieveObject(_credentials, typeof(TestItem), missing)).Name);
            }
        }

        [Fact]
        public void RefreshObject_DiscardsUnsavedChanges()
        {
            TestItem saved = Saved("refresh");
            InSession(s =>
            {
                var item = (TestItem)_dal.RetrieveObject(s, typeof(TestItem), saved.Id);
                item.Name = _prefix + "changed";
                // Refresh rereads the row over the in-memory change, which also leaves the session
                // with nothing to flush.
                _dal.RefreshObject(s, item);
                Assert.Equal(_prefix + "refresh", item.Name);
                Assert.False(_dal.IsDirty(s));
            });
            Assert.Equal(_prefix + "refresh", Column("Name", saved.Id));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UpdateObject_WritesTheDetachedObject(bool sessionForm)
        {
            TestItem item = Saved("update");
            item.Budget = 42;
            if (sessionForm)
            {
                InSession(s =>
                {
                    // Reattaches the detached item to s; nothing is written yet, as the next
                    // assert shows.
                    _dal.UpdateObject(s, item);
                    Assert.Same(s, item.Session);
                    Assert.Equal(0, Column("Budget", item.Id)); // written at the flush of the close
                });
            }
            else
            {
                _dal.UpdateObject(_credentials, item);
            }
            Assert.Equal(42, Column("Budget", item.Id));
            // The object's own Version is raised to 2 along with the row.
            Assert.Equal(2, item.Version);
            Assert.Equal(2, Column("Version", item.Id));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DeleteObject_RemovesTheRow(bool sessionForm)
        {
            TestItem item = Saved("delete");
            if (sessionForm)
            {
                // The session form deletes an instance loaded in that session; the credentials
                // form below deletes the detached item directly.
                InSession(s => _dal.DeleteObject(s, _dal.RetrieveObject(s, typeof(TestItem), item.Id)));
            }
            else
            {
                _dal.DeleteObject(_credentials, item);
            }
            Assert.Equal(0, _fixture.Sql("select count(*) from TestItem where Id = @id", ("@id", item.Id)));
        }

        [Fact]
        public void Merge_ReturnsThePersistentCopyCarryingTheChanges()
        {
            TestItem item = Saved("merge");
            item.Amount = 9;
            InSession(s =>
            {
                // Merge copies the detached item's state onto a persistent instance and returns
                // that one; the argument stays outside the session.
                var merged = (TestItem)_dal.Merge(s, item);
                Assert.NotSame(item, merged);
                Assert.Equal(9, merged.Amount);
                Assert.Same(s, merged.Session);
                Assert.True(_dal.DoesSessionContain(s, merged));
                Assert.False(_dal.DoesSessionContain(s, item));
            });
            Assert.Equal(9, Column("Amount", item.Id));
        }

        [Fact]
        public void Attach_OneAndMany_TracksLaterChanges()
        {
            TestItem one = Saved("attach1"), two = Saved("attach2"), three = Saved("attach3");
            InSession(s =>
            {
                _dal.Attach(s, one);
                _dal.Attach(s, new[] { two, three });
                // Attaching does not make the session dirty; only the changes made afterwards are
                // written at the closing flush.
                Assert.False(_dal.IsDirty(s));
                foreach (TestItem item in new[] { one, two, three })
                {
                    Assert.True(_dal.DoesSessionContain(s, item));
                    Assert.Same(s, item.Session);
                    item.Amount = 11;
                }
            });
            Assert.Equal(11, Column("Amount", one.Id));
            Assert.Equal(11, Column("Amount", three.Id));
        }

        [Fact]
        public void Detach_OneAndMany_AndClear_StopTrackingChanges()
        {
            // Four separate rows, each starting at Amount 7.
            int[] ids = { Saved("detach1").Id, Saved("detach2").Id, Saved("detach3").Id, Saved("clear").Id };
            InSession(s =>
            {
                var items = new TestItem[ids.Length];
                for (int i = 0; i < ids.Length; i++)
                {
                    items[i] = (TestItem)_dal.RetrieveObject(s, typeof(TestItem), ids[i]);
                    // All four loaded instances are changed before any of them is detached.
                    items[i].Amount = 12;
                }
                _dal.Detach(s, items[0]);
                _dal.Detach(s, new[] { items[1], items[2] });
                Assert.False(_dal.DoesSessionContain(s, items[0]));
                Assert.False(_dal.DoesSessionContain(s, items[2]));
                // items[3] is still attached and changed, so the session remains dirty.
                Assert.True(_dal.IsDirty(s));
                // Clear drops the last tracked instance, after which nothing is pending.
                _dal.Clear(s);
                Assert.False(_dal.DoesSessionContain(s, items[3]));
                Assert.False(_dal.IsDirty(s));
            });
            // None of the Amount 12 changes reached the database.
            foreach (int id in ids)
            {
                Assert.Equal(7, Column("Amount", id));
            }
        }

        [Fact]
        public void LazyObjectsLoadedThroughASession_CarryThatDBSession()
        {
            TestItem saved = NewItem("lazy");
            // The note points back to its item, and is added to the item's Notes before the save.
            saved.Notes.Add(new TestNote { Text = "n", Item = saved });
            _dal.CreateObject(_credentials, saved);
            InSession(s =>
            {
                var item = (TestItem)_dal.RetrieveObject(s, typeof(TestItem), saved.Id);
                Assert.Same(s, item.Session);
                // Exactly one note is loaded through s, and it carries that same DBSession.
                TestNote note = Assert.Single(item.Notes);
                Assert.Same(s, note.Session);
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RetrieveObject_WithLockIdentifier_LocksAndWritesAtOnce(bool sessionForm)
        {
            TestItem saved = Saved("lock");
            TestItem locked = null;
            if (sessionForm)
            {
                InSession(s =>
                {
                    locked = (TestItem)_dal.RetrieveObject(s, typeof(TestItem), saved.Id, "alice");
                    // The lock is written at once, before the session's closing flush.
                    Assert.Equal("alice", Column("LockedBy", saved.Id));
                });
            }
            else
            {
                locked = (TestItem)_dal.RetrieveObject(_credentials, typeof(TestItem), saved.Id, "alice");
            }
            Assert.Equal("alice", locked.LockedBy);
            // WasLocked is true only when this call took the lock.
            Assert.True(locked.WasLocked);
            Assert.Equal("alice", Column("LockedBy", saved.Id));
            // Writing the lock raised Version to 2.
            Assert.Equal(2, Column("Version", saved.Id));
        }

        [Fact]
        public void RetrieveObject_AlreadyLocked_ComesBackUntouched()
        {
            TestItem saved = Saved("locked");
            _dal.RetrieveObject(_credentials, typeof(TestItem), saved.Id, "alice");
            InSession(s =>
            {
                // bob asks for an item alice already holds: it comes back unchanged, with
                // WasLocked false and nothing pending.
                var item = (TestItem)_dal.RetrieveObject(s, typeof(TestItem), saved.Id, "bob");
                Assert.Equal("alice", item.LockedBy);
                Assert.False(item.WasLocked);
                Assert.False(_dal.IsDirty(s));
            });
            Assert.Equal("alice", Column("LockedBy", saved.Id));
            // Version stays at 2, showing that bob's attempt wrote nothing.
            Assert.Equal(2, Column("Version", saved.Id));
        }

        [Fact]
        public void Locking_ATypeThatIsNotLockable_GivesPessimisticLockException()
        {
            TestItem item = NewItem("notlockable");
            var note = new TestNote { Text = "n", Item = item };
            item.Notes.Add(note);
            _dal.CreateObject(_credentials, item);
            InSession(s =>
            {
                // the component's catch-all wraps it: DataAccessException(UnknownDataAccessError)
                var retrieve = Assert.ThrowsAny<DataAccessException>(
                    () => _dal.RetrieveObject(s, typeof(TestNote), note.Id, "alice"));
                // TestNote cannot be locked, so the wrapped cause is PessimisticLockException, for
                // the lock and for the unlock below alike.
                Assert.IsType<PessimisticLockException>(retrieve.InnerException);
                var unlock = Assert.ThrowsAny<DataAccessException>(
                    () => _dal.UnlockObject(s, typeof(TestNote), note.Id));
                Assert.IsType<PessimisticLockException>(unlock.InnerException);
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UnlockObject_ClearsLockedByOnTheNextFlush(bool sessionForm)
        {
            TestItem saved = Saved("unlock");
            _dal.RetrieveObject(_credentials, typeof(TestItem), saved.Id, "alice");
            if (sessionForm)
            {
                InSession(s =>
                {
                    _dal.UnlockObject(s, typeof(TestItem), saved.Id);
                    // Unlocking only marks the change; LockedBy keeps "alice" until the flush on
                    // the next line.
                    Assert.Equal("alice", Column("LockedBy", saved.Id));
                    _dal.Flush(s);
                    Assert.Null(Column("LockedBy", saved.Id));
                });
            }
            else
            {
                _dal.UnlockObject(_credentials, typeof(TestItem), saved.Id);
            }
            Assert.Null(Column("LockedBy", saved.Id));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UpdateObject_OfAStaleObject_EndsInStaleObjectException(bool sessionForm)
        {
            TestItem item = Saved("stale");
            // Raises the row's Version behind NHibernate's back, so the detached item's Version 1
            // no longer matches.
            _fixture.Sql("update TestItem set Version = Version + 1 where Id = @id", ("@id", item.Id));
            item.Amount = 13;
            if (sessionForm)
            {
                // The session is opened by hand so that Flush alone is asserted to throw, and the
                // session is closed with false afterwards.
                DBSession s = _dal.OpenSession(_credentials);
                _dal.UpdateObject(s, item);
                // The version mismatch shows up at the flush, not at UpdateObject.
                Assert.Throws<StaleObjectException>(() => _dal.Flush(s));
                _dal.CloseSession(s, false);
            }
            else
            {
                // The credentials form writes within the call, so the stale error comes from
                // UpdateObject itself.
                Assert.Throws<StaleObjectException>(() => _dal.UpdateObject(_credentials, item));
            }
            // The stale write was rejected, so Amount keeps its saved value of 7.
            Assert.Equal(7, Column("Amount", item.Id));
        }
    }
}
