/*
 * A board inside a training: its title, position, transition duration, drawing elements, element
 * groups, two team settings and an optional field perspective. DrawingElements is bound to one
 * list instance that callers fill in place. Id stays null until it is set, which
 * DBTraining.CreateTacticalBoard does.
 */
using System;
using System.Collections.Generic;

namespace Once.CoachBoard.Infrastructure.DatabaseModels
{
    public class DBCoachBoard
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public DBTraining Training { get; set; }

        private List<DBDrawingElement> drawingElements = new List<DBDrawingElement>();
        public List<DBDrawingElement> DrawingElements { get { return drawingElements; } }

        /// <summary>
        /// TransitionDuration is not initialised from this value, so it starts at 0.
        /// </summary>
        public static readonly double DefaultTransitionDuration = 1.0;
        public double TransitionDuration { get; set; }
        public int Order { get; set; }

        public bool ContainsGroupedElements { get; set; }

        public List<HashSet<string>> Groups { get; set; } = new List<HashSet<string>>();

        public DBTeamSettings Team1 { get; set; }
        public DBTeamSettings Team2 { get; set; }

        public DBCoachBoard()
        {
        }

        public DBFieldPerspective FieldPerspective { get; set; }

        public DateTime CreationDate { get; set; }
        public DateTime ModifiedDate { get; set; }

    }
}
