/*
 * Builds the icon lookup tables of IconExtension when the type is initialised. BuildIconDictionary
 * gathers a fixed list of tool, action, player-number and playback keys, the line, area and
 * formation variant names of DrawingToolGroups and the player design names, and maps each to the
 * same path data. Two further tables map player design names and equipment names to avares
 * resource URIs. All of them are static, built once and shared by every caller.
 */
namespace Once.CoachBoard.UI.Helper
{
    // The icon tables of IconExtension. The vector icons' art is not part of the sources: every key
    // the program asks for maps to the same placeholder outline, and the equipment and player design
    // pickers name their pictures by key or by avares path (blank placeholder PNGs).
    public static partial class IconExtension
    {
        /// <summary>Placeholder path data: a square outline.</summary>
        private const string PlaceholderIconPath = "M4,4 H20 V20 H4 Z M6,6 V18 H18 V6 Z";

        // Declared before IconDictionary: static fields initialise in text order.
        private static readonly string[] PlayerDesignNames =
        {
            "PlayerWithJerseySymbol",
            "PlayerWithJerseyAndTextSymbol",
            "PlayerWithOnlyTextSymbol",
            "PlayerWithNumberAndTextSymbol",
            "PlayerWithNumberAndTextWithoutTextBackgroundSymbol",
            "PlayerWithOnlyNumberSymbol",
            "PlayerWithOnlyNumberAndCircleShineSymbol",
            "PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol",
            "PlayerCircleAnimationSymbol",
            "PlayerWithSleevesSymbol",
            "PlayerWithOnlyNumberAndArrowSymbol",
            "PlayerWithOnlyNumberWithinSquareSymbol",
            "PlayerWithOnlyNumberWithinTriangleSymbol",
        };

        /// <summary>
        /// Filled by BuildIconDictionary during type initialisation. If PlayerDesignNames were
        /// declared after this field, it would still be null here, AddRange would throw, and
        /// initialising the whole type would fail.
        /// </summary>
        private static readonly Dictionary<string, string> IconDictionary = BuildIconDictionary();

        /// <summary>
        /// Reading the three variant lists of DrawingToolGroups makes that class initialise its
        /// static fields first, so building this table depends on them.
        /// </summary>
        private static Dictionary<string, string> BuildIconDictionary()
        {
            // The 33 keys that are neither drawing-variant nor player design names.
            var keys = new List<string>
            {
                "QuestionmarkIcon",
                "NullOrEmptyIcon",
                "DeleteAnalysisIcon",
                "IconBack",
                "SelectionTool",
                "LineDrawingTool",
                "AreaDrawingTool",
                "FormationAreaTool",
                "TextDrawingTool",
                "FreehandDrawingTool",
                "Equipment",
                "ImageDrawingTool",
                "Delete",
                "EditTraining",
                "SaveToolbar",
                "PresentationWindow",
                "DesignPlayer",
                "PlayerEmpty",
                "Player1",
                "Player2",
                "Player3",
                "Player4",
                "Player5",
                "Player6",
                "Player7",
                "Player8",
                "Player9",
                "Player10",
                "Player11",
                "PlayControl",
                "PauseControl",
                "StepBackwardControl",
                "StepForwardControl",
            };
            // The drawing-variant sidebar buttons and the player design buttons use the symbol
            // names themselves as icon keys.
            keys.AddRange(Views.CoachBoard.DrawingToolGroups.LineVariants);
            keys.AddRange(Views.CoachBoard.DrawingToolGroups.AreaVariants);
            keys.AddRange(Views.CoachBoard.DrawingToolGroups.FormationVariants);
            // The same thirteen names key PlayerDesignIcons, so each player design has both an
            // entry here and a picture URI there.
            keys.AddRange(PlayerDesignNames);
            // Entries are assigned through the indexer rather than Add. A name listed twice, such
            // as a variant name that is also in the fixed list, overwrites its earlier entry
            // instead of throwing ArgumentException.
            var dictionary = new Dictionary<string, string>();
            foreach (var key in keys)
            {
                dictionary[key] = PlaceholderIconPath;
            }
            // The table holds the 33 fixed keys, every variant name and the 13 design names, one
            // entry for each distinct name.
            return dictionary;
        }


        /// <summary>Player design name → its picture (the player design keys of TacticalBoardViewStyles);
        /// the sidebar's ToolbarToggleButton loads it by URI.</summary>
        public static readonly Dictionary<string, string> PlayerDesignIcons = new Dictionary<string, string>
        {
            ["PlayerWithJerseySymbol"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithJersey.png",
            ["PlayerWithJerseyAndTextSymbol"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithJerseyAndText.png",
            ["PlayerWithOnlyTextSymbol"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerOnlyTextIcon.png",
            ["PlayerWithNumberAndTextSymbol"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithNumberAndTextIcon.png",
            ["PlayerWithNumberAndTextWithoutTextBackgroundSymbol"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithNumberAndWithoutTextBackgroundIcon.png",
            ["PlayerWithOnlyNumberSymbol"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerOnlyNumberIcon.png",
            ["PlayerWithOnlyNumberAndCircleShineSymbol"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithOnlyNumberAndCircleShine.png",
            ["PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithOnlyNumberAndCircleShineTransparentBackground.png",
            ["PlayerCircleAnimationSymbol"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/player-circle-animation.png",
            ["PlayerWithSleevesSymbol"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithSleeves.png",
            ["PlayerWithOnlyNumberAndArrowSymbol"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithOnlyNumberAndArrow.png",
            ["PlayerWithOnlyNumberWithinSquareSymbol"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerOnlyNumberSquareIcon.png",
            ["PlayerWithOnlyNumberWithinTriangleSymbol"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerOnlyNumberTriangleIcon.png",
        };

        /// <summary>Equipment name → its picture (the equipment keys of TacticalBoardViewStyles).</summary>
        public static readonly Dictionary<string, string> EquipmentIcons = new Dictionary<string, string>
        {
            ["soccerBall-black"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/soccerBall-black.png",
            ["soccerBall-blue"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/soccerBall-blue.png",
            ["soccerBall-red"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/soccerBall-red.png",
            ["cone"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/cone.png",
            ["football-cone-blue"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/football-cone-blue.png",
            ["football-cone-red"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/football-cone-red.png",
            ["football-cone-yellow"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/football-cone-yellow.png",
            ["redObstacleComplete"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/redObstacleComplete.png",
            ["yellow-obstacle"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellow-obstacle.png",
            ["white-obstacle"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-obstacle.png",
            ["redFlag"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/redFlag.png",
            ["yellow-flag"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellow-flag.png",
            ["white-flag"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-flag.png",
            ["red-stick"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/red-stick.png",
            ["yellow-stick"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellow-stick.png",
            ["white-stick"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-stick.png",
            ["redObstacle"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/redObstacle.png",
            ["blueObstacle"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/blueObstacle.png",
            ["yellowObstacle"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellowObstacle.png",
            ["white-obstacle-small"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-obstacle-small.png",
            ["redEllipse"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/redEllipse.png",
            ["blueEllipse"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/blueEllipse.png",
            ["yellowEllipse"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellowEllipse.png",
            ["white-circle"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-circle.png",
            ["ljestve-crno-crvene"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/ljestve-crno-crvene.png",
            ["ljestve-crno-zute"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/ljestve-crno-zute.png",
            ["ljestve-crvene"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/ljestve-crvene.png",
            ["ljestve-zute"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/ljestve-zute.png",
            ["playerOnTheBoard"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerOnTheBoard.png",
            ["yellowMan"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellowMan.png",
            ["redGoal"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/redGoal.png",
            ["white-goal"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-goal.png",
            ["leftGoal"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/leftGoal.png",
            ["rightGoal"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/rightGoal.png",
            ["whiteGoalLeftToRightView"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/whiteGoalLeftToRightView.png",
            ["whiteGoalRightToLeftView"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/whiteGoalRightToLeftView.png",
            ["yellowGoal"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellowGoal.png",
            ["cIconBlack"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/cIconBlack.png",
            ["cIconBrown"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/cIconBrown.png",
            ["cIconYellow"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/cIconYellow.png",
            ["stairs-horizontal"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/stairs-horizontal.png",
            ["brownObstacleHorizontal"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/brownObstacleHorizontal.png",
            ["brownObstacleVertical"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/brownObstacleVertical.png",
            ["obstacleHorizontal"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/obstacleHorizontal.png",
            ["brownObstacle"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/brownObstacle.png",
            ["whiteGoalTopView"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/whiteGoalTopView.png",
            ["whiteGoalVerticalView"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/whiteGoalVerticalView.png",
            ["hockeyGoal"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/hockeyGoal.png",
            ["blackGrid"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/blackGrid.png",
            ["weight"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/weight.png",
            ["trampolin"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/trampolin.png",
            ["mat"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/mat.png",
            ["tennisBall"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/tennisBall.png",
            ["volleyballBall"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/volleyballBall.png",
            ["basketball_ball"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/basketball_ball.png",
            ["handball_ball"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/handball_ball.png",
            ["handball_ball2"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/handball_ball2.png",
            ["hockey-pack2"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/hockey-pack2.png",
            ["american_fotball_ball"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/american_fotball_ball.png",
            ["rugby-ball"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/rugby-ball.png",
            ["hockeyBall"] = "avares://Once.CoachBoard/UI/Resources/Views/Icons/hockeyBall.png",
        };
    }
}
