using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.ViewModels;
using System;

namespace Once.CoachBoard
{
    /// <summary>
    /// Class for listitems displayed in training listing
    /// </summary>
    /// <seealso cref="Once.CoachBoard.UI.Common.ViewModelBase" />
    public class CoachBoardProjectViewModel : ViewModelBase
    {
        #region Public Members

        /// <summary>
        /// Gets the training model.
        /// </summary>
        /// <value>
        /// The training.
        /// </value>
        public DBTraining Training { get; private set; }

        /// <summary>
        /// Gets or sets the on saved action.
        /// </summary>
        /// <value>
        /// The on saved action.
        /// </value>
        public Action OnSaved { get; set; }

        /// <summary>
        /// Gets or sets the training name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            // Reads and writes go straight to the model, so a rename changes the training itself;
            // saving is left to the caller.
            get => Training.Title;
            set
            {
                Training.Title = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Gets the training creation date in german date format.
        /// </summary>
        /// <value>
        /// The creation date.
        /// </value>
        public string CreationDate
        {
            // Formats as day.month.year in parentheses, e.g. "(05.03.2024)".
            get => $"({Training.CreationDate.ToString("dd.MM.yyyy")})";
        }

        private bool isInEditMode;
        public bool IsInEditMode
        {
            get => isInEditMode;
            set
            {
                isInEditMode = value;
                OnPropertyChanged(nameof(IsInEditMode));
            }
        }

        private bool isChecked;
        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public CommonViewModel Board { get; set; }

        private bool televisionMode = false;
        public bool TelevisionMode
        {
            // While a board is attached it owns the value and the local field is ignored; after
            // detaching, the last locally stored value returns, not the board's.
            get => Board == null ? televisionMode : Board.TelevisionMode;
            set
            {
                // Writes go to the board when attached, so the stored field never picks up changes
                // made during that time.
                if (Board != null)
                    Board.TelevisionMode = value;
                else
                    televisionMode = value;
                OnPropertyChanged(nameof(TelevisionMode));
            }
        }

        #endregion Public Members

        #region Construction

        public CoachBoardProjectViewModel(DBTraining training)
            : base()
        {
            Training = training;
        }

        /// <summary>
        /// Replacing the model raises no change notification, so bound Name and CreationDate values
        /// stay stale until something else refreshes them.
        /// </summary>
        public void SetModel(DBTraining training)
        {
            Training = training;
        }

        #endregion Construction
    }
}
