using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using CS.BusinessLayer;
using CS.BusinessLayer.Localization;
using Res = CableSystem.Properties.Resources;

namespace CS.UILayer.DbSync
{
    /// <summary>
    /// Context of a window that edits one database entity. When saving has found a newer stored
    /// copy, the window shows both versions and offers to keep the local one, to take the database
    /// one, or, when the database no longer has the entity, to delete it.
    /// </summary>
    public abstract class DbSyncCtx : NotifyPropertyChanged
    {
        protected readonly CenteringWnd owner;

        protected DbSyncCtx(DatabaseEntity entity, CenteringWnd owner, Language language)
        {
            Entity = entity;
            this.owner = owner;
            Language = language;
            IsNewEntity = !entity.IsPersisted;
            entity.PropertyChanged += onEntityChanged;
            KeepLocalCommand = new RelayCommand<object>(onKeepLocal, x => Entity.IsConflictedState);
            SetDbVersionCommand = new RelayCommand<object>(OnSetDbVersion, x => Entity.DbCopy != null);
            DeleteCommand = new RelayCommand<object>(onDelete, x => Entity.IsConflictedAndDbDeleted);
        }

        public DatabaseEntity Entity { get; }
        public Language Language { get; }
        /// <summary>
        /// Whether the entity had no database row when the window opened (it keeps its value after
        /// the first save).
        /// </summary>
        public bool IsNewEntity { get; }

        public ICommand KeepLocalCommand { get; }
        public ICommand SetDbVersionCommand { get; }
        public ICommand DeleteCommand { get; }

        /// <summary>
        /// Saving waits until the conflict is resolved.
        /// </summary>
        public virtual bool IsValidForUpdate => !Entity.IsConflictedState;

        public abstract double Width { get; }
        public abstract double Height { get; }

        void onKeepLocal(object args)
        {
            Entity.ResolveConflict(false);
            owner.CenterToOwner();
        }

        protected virtual void OnSetDbVersion(object args)
        {
            Entity.ResolveConflict(true);
            owner.CenterToOwner();
        }

        void onDelete(object args)
        {
            if (MessageBox.Show(Res.CONFIRM_DELETE_ENTITY, Res.APP_TITLE, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            owner.DialogResult = false;
            onDeleteEntity();
        }

        /// <summary>
        /// Drops the entity, which the database no longer has, from where the program keeps it.
        /// </summary>
        protected abstract void onDeleteEntity();

        void onEntityChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsConflictedState")
            {
                OnPropertyChanged("Width");
                OnPropertyChanged("Height");
            }
            OnPropertyChanged("IsValidForUpdate");
        }

        public void OnCloseWindow()
        {
            Entity.PropertyChanged -= onEntityChanged;
        }
    }
}
