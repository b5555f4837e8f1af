using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CS.BusinessLayer
{
	[DataContract, XmlRoot]
	public class DatabaseEntity : NotifyPropertyChanged
	{
		/// <summary>
		/// Version is the last known database version; NewVersion moves ahead of it while a local
		/// change is pending.
		/// </summary>
		[IgnoreDataMember, XmlIgnore]
		public long Version { get; set; } = 1;
		[IgnoreDataMember, XmlIgnore]
		public long NewVersion { get; set; } = 1;

		public DatabaseEntity() { }
		public DatabaseEntity(DatabaseEntity entity)
		{
			Id = entity.Id;
			Version = entity.Version;
			NewVersion = entity.NewVersion;
			SyncState = entity.SyncState;
		}

		[DataMember, XmlAttribute]
		public long Id { get; set; } = 0;
		[IgnoreDataMember, XmlIgnore]
		internal bool IsInsertingNew { get; set; } = false;

		[IgnoreDataMember, XmlIgnore]
		public bool IsPersisted { get { return Id > 0; } }

		/// <summary>
		/// Id 0 makes IsPersisted false, so the entity will be written as a new record.
		/// </summary>
		public virtual void UnPersist()
		{
			Id = 0;
			SyncState = DbSyncState.Modified;
			SetLocallyUpdatedState();
		}

		[IgnoreDataMember, XmlIgnore]
		public virtual bool UseDbLocks { get { return false; } }

		// always use the negative, isModifiedLocally if you need the positive form
		public void SetInSyncState()
		{
			SetInSyncState(NewVersion);
		}

		public void SetInSyncState(long version)
		{
			this.Version = version;
			NewVersion = version;
			SyncState = DbSyncState.InSync;
		}

		public void SetLocallyUpdatedState()
		{
			// Always one above Version, so repeated edits do not raise NewVersion further.
			NewVersion = Version + 1;

			// A conflicted or deleted entity keeps that state when further edits arrive.
			if (SyncState != DbSyncState.MergeConflict && SyncState != DbSyncState.Deleted)
				SyncState = DbSyncState.Modified;
		}

		public void SetLocallyDeletedState()
		{
			NewVersion = Version + 1;
			if (SyncState != DbSyncState.MergeConflict)
				SyncState = DbSyncState.Deleted;
		}

		// always use the negative, isInSyncState or isConflictStated if you need the positive form
		// see BusinessEntityDatabase.WriteChangedEntitiesToDatabase
		[IgnoreDataMember, XmlIgnore]
		public bool IsUpdatedLocally { get { return this.NewVersion != this.Version; } } // don't know never do anything with version that is not presents in db

		[IgnoreDataMember, XmlIgnore]
		public virtual bool IsModifiedLocally
		{
			get { return SyncState == DbSyncState.Modified || SyncState == DbSyncState.MergeConflict || SyncState == DbSyncState.Deleted; }
		}


		[IgnoreDataMember, XmlIgnore]
		public bool IsConflictedState
		{
			get { return SyncState == DbSyncState.MergeConflict; }
		}

		// if !isPersisted and isConflictedAndDbDeleted then the InCollection is candidate for removing
		[IgnoreDataMember, XmlIgnore]
		public bool IsConflictedAndDbDeleted
		{
			get { return IsConflictedState && DbCopy == null; }
		}


		// Get the changes from the database version and set the local one back to insync
		// may be this beginMerge is superflous when the entity is Inserted as a new one
		public void BeginMerge()
		{
			DbCopy = null;
		}

		public void SetConflictedState(DatabaseEntity entityDbVersion)
		{
			DbCopy = entityDbVersion;
			SyncState = DbSyncState.MergeConflict;
		}


		DbSyncState _syncState;
		[IgnoreDataMember, XmlIgnore]
		public DbSyncState SyncState
		{
			get { return this._syncState; }

			// Also notifies the derived flags that read SyncState.
			private set
			{
				base.SetField(ref _syncState, value, "SyncState");
				OnPropertyChanged("IsConflictedState");
				OnPropertyChanged("IsConflictedAndDbDeleted");
			}
		}

		DatabaseEntity _dbCopy;
		[IgnoreDataMember, XmlIgnore]
		public DatabaseEntity DbCopy
		{
			get { return this._dbCopy; }
			private set
			{
				// Keeps the two-way link: the old copy loses its back reference and the new copy
				// points back to this entity.
				if (_dbCopy != null && _dbCopy != value)
					_dbCopy.LocalCopy = null;

				base.SetField(ref _dbCopy, value, "DbCopy");

				if (_dbCopy != null)
					_dbCopy.LocalCopy = this;
			}
		}


		// Return the most actual copy of entity
		[IgnoreDataMember, XmlIgnore]
		public DatabaseEntity LocalCopy { get; private set; }

		public void ResolveConflict(bool fUseDbVersion)
		{
			if (SyncState != DbSyncState.MergeConflict)		// нечего не делать, так как конфликта нет
				return;

			// Non-short-circuit &, but both operands are plain reads, so the result matches &&.
			if (DbCopy == null & fUseDbVersion)				// нечего не делать, так как запись в БД уже удалена, а вручную ничего не удалялось
				return;

			// if fUseDbVersion then
			// It is impossible have the conflictState AND DbCopy==null AND fUseDbVersion. This just does not witten.
			if(fUseDbVersion) // = DbCopy != null
			{
				// CopyFrom also copies SyncState from the database copy, so the state after
				// resolution is the copy's state.
				CopyFrom(DbCopy);
				AfterResolve(fUseDbVersion);
				DbCopy = null;
			}
			else // use local version
			{
				// it may be not "InCollection", becouse it is unsaved new one. Then do not try to save it to database.
				// thus we do not know will there be a problem. Situation: IsInsertingNew, Version=0, but ver=15 exists in the database
				if (DbCopy == null)			// если запись была удалена, то в DbCopy будет null
					// Default these records are deleted. When we resolve it to imposeChanges, then these new records are going to be unpersisted.
					UnPersist();

				AfterResolve(fUseDbVersion);

				// Takes the database Version as the base so the next write goes in as a newer
				// version than the stored record.
				SyncVersionWithDB();
			}
		}

		public void SyncVersionWithDB()
		{
			if (DbCopy != null)
				Version = DbCopy.Version;

			SyncState = DbSyncState.Modified;
			SetLocallyUpdatedState(); // set the state locally updated will affect later in UpdateEntry
			DbCopy = null;
		}

		protected virtual void AfterResolve(bool fUseDbVersion) { }

		protected virtual void CopyFrom(DatabaseEntity other)
		{
			if (other == null)
				return;
			Version = other.Version;
			NewVersion = other.NewVersion;
			SyncState = other.SyncState;
		}

		/// <summary>
		/// Only an actual value change marks the entity as locally updated.
		/// </summary>
		protected override bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			var ret = base.SetField<T>(ref field, value, propertyName);
			if (!ret)
				return ret;

			SetLocallyUpdatedState();
			return true;
		}


		#region LazyLoaders
		bool _lazyLoading;
		[IgnoreDataMember, XmlIgnore]
		public ILazyLoadProvider LazyLoader { get; internal set; } = null;

		protected void DoLazyLoad()
		{
			// The flag stops a reentrant load started from inside LoadEntity; the loader is used
			// once and then cleared. If LoadEntity throws, the flag is reset and the loader kept,
			// so a later call tries again.
			if (LazyLoader == null || _lazyLoading) return;
			_lazyLoading = true;
			try { LazyLoader.LoadEntity(this); }
			finally { _lazyLoading = false; }
			LazyLoader = null;
		}
		#endregion
	}
}
