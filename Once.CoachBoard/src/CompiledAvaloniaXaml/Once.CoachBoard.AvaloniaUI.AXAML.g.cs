#pragma warning disable 1591

namespace CompiledAvaloniaXaml {
    #pragma warning disable 414, 649, 824
    using System;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Controls.Shapes;
    using Avalonia.Data;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
    using Avalonia.Markup.Xaml.Styling;
    using Avalonia.Markup.Xaml.Templates;
    using Avalonia.Markup.Xaml.XamlIl;
    using Avalonia;
    using Avalonia.Media;
    using Avalonia.Media.Imaging;
    using Avalonia.Styling;
    using System.ComponentModel;

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public partial class TacticalBoardStyles
    {
        public static unsafe void PopulateStyles(IServiceProvider serviceProvider, global::Avalonia.Styling.Styles styles)
        {
            XamlIlContext.Context<global::Avalonia.Styling.Styles> context = new XamlIlContext.Context<global::Avalonia.Styling.Styles>(serviceProvider, new object[] {RootServiceHolder.Singleton}, "avares://Once.CoachBoard/UI/Resources/Views/TacticalBoardViewStyles.axaml");
            context.RootObject = styles;
            context.IntermediateRoot = styles;
            context.PushParent(styles);
            var resources = new global::Avalonia.Controls.ResourceDictionary();
            resources.EnsureCapacity(resources.Count + 570);
            resources.Add("app-logo-once-green", "avares://Once.CoachBoard/UI/Resources/Views/Icons/app-logo-once-green.png");
            resources.Add("app-logo-once-green1", "avares://Once.CoachBoard/UI/Resources/Views/Icons/app-logo-once-green1.png");
            resources.Add("icon-back", "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-back.png");
            resources.Add("crveniKrug", "avares://Once.CoachBoard/UI/Resources/Views/Icons/crveniKrug.png");
            resources.Add("plaviKrug", "avares://Once.CoachBoard/UI/Resources/Views/Icons/plaviKrug.png");
            resources.Add("zeleniKrug", "avares://Once.CoachBoard/UI/Resources/Views/Icons/zeleniKrug.png");
            resources.Add("broj10-crveni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj10-crveni.png");
            resources.Add("broj10-plavi", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj10-plavi.png");
            resources.Add("broj10-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj10-zeleni.png");
            resources.Add("broj11-crveni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj11-crveni.png");
            resources.Add("broj11-plavi", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj11-plavi.png");
            resources.Add("broj11-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj11-zeleni.png");
            resources.Add("broj1-crveni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj1-crveni.png");
            resources.Add("broj1-plavi", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj1-plavi.png");
            resources.Add("broj1-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj1-zeleni.png");
            resources.Add("broj2-crveni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj2-crveni.png");
            resources.Add("broj2-plavi", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj2-plavi.png");
            resources.Add("broj2-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj2-zeleni.png");
            resources.Add("broj3-crveni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj3-crveni.png");
            resources.Add("broj3-plavi", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj3-plavi.png");
            resources.Add("broj3-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj3-zeleni.png");
            resources.Add("broj4-crveni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj4-crveni.png");
            resources.Add("broj4-plavi", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj4-plavi.png");
            resources.Add("broj4-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj4-zeleni.png");
            resources.Add("broj5-crveni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj5-crveni.png");
            resources.Add("broj5-plavi", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj5-plavi.png");
            resources.Add("broj5-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj5-zeleni.png");
            resources.Add("broj6-crveni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj6-crveni.png");
            resources.Add("broj6-plavi", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj6-plavi.png");
            resources.Add("broj6-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj6-zeleni.png");
            resources.Add("broj7-crveni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj7-crveni.png");
            resources.Add("broj7-plavi", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj7-plavi.png");
            resources.Add("broj7-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj7-zeleni.png");
            resources.Add("broj8-crveni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj8-crveni.png");
            resources.Add("broj8-plavi", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj8-plavi.png");
            resources.Add("broj8-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj8-zeleni.png");
            resources.Add("broj9-crveni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj9-crveni.png");
            resources.Add("broj9-plavi", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj9-plavi.png");
            resources.Add("broj9-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/broj9-zeleni.png");
            resources.Add("crta-desno-linija", "avares://Once.CoachBoard/UI/Resources/Views/Icons/crta-desno-linija.png");
            resources.Add("crta-desno-linija-zelena", "avares://Once.CoachBoard/UI/Resources/Views/Icons/crta-desno-linija-zelena.png");
            resources.Add("cunj-lopta", "avares://Once.CoachBoard/UI/Resources/Views/Icons/cunj-lopta.png");
            resources.Add("cunj-lopta-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/cunj-lopta-zeleni.png");
            resources.Add("dokument", "avares://Once.CoachBoard/UI/Resources/Views/Icons/dokument.png");
            resources.Add("dokument-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/dokument-zeleni.png");
            resources.Add("elipsa", "avares://Once.CoachBoard/UI/Resources/Views/Icons/elipsa.png");
            resources.Add("elipsa-zelena", "avares://Once.CoachBoard/UI/Resources/Views/Icons/elipsa-zelena.png");
            resources.Add("elipsa-isprekidana", "avares://Once.CoachBoard/UI/Resources/Views/Icons/elipsa-isprekidana.png");
            resources.Add("elipsa-isprekidana-zelena", "avares://Once.CoachBoard/UI/Resources/Views/Icons/elipsa-isprekidana-zelena.png");
            resources.Add("grb-crveni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/grb-crveni.png");
            resources.Add("grb-plavi", "avares://Once.CoachBoard/UI/Resources/Views/Icons/grb-plavi.png");
            resources.Add("isprekidana-crta", "avares://Once.CoachBoard/UI/Resources/Views/Icons/isprekidana-crta.png");
            resources.Add("isprekidana-crta-zelena", "avares://Once.CoachBoard/UI/Resources/Views/Icons/isprekidana-crta-zelena.png");
            resources.Add("isprekidana-strelica-desno", "avares://Once.CoachBoard/UI/Resources/Views/Icons/isprekidana-strelica-desno.png");
            resources.Add("isprekidana-strelica-desno-zelena", "avares://Once.CoachBoard/UI/Resources/Views/Icons/isprekidana-strelica-desno-zelena.png");
            resources.Add("isprekidana-udesno-s-linijom-desno", "avares://Once.CoachBoard/UI/Resources/Views/Icons/isprekidana-udesno-s-linijom-desno.png");
            resources.Add("isprekidana-udesno-s-linijom-desno-zelena", "avares://Once.CoachBoard/UI/Resources/Views/Icons/isprekidana-udesno-s-linijom-desno-zelena.png");
            resources.Add("krug", "avares://Once.CoachBoard/UI/Resources/Views/Icons/krug.png");
            resources.Add("krug-zelena", "avares://Once.CoachBoard/UI/Resources/Views/Icons/krug-zelena.png");
            resources.Add("krug-isprekidani", "avares://Once.CoachBoard/UI/Resources/Views/Icons/krug-isprekidani.png");
            resources.Add("krug-isprekidani-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/krug-isprekidani-zeleni.png");
            resources.Add("kvadrat", "avares://Once.CoachBoard/UI/Resources/Views/Icons/kvadrat.png");
            resources.Add("kvadrat-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/kvadrat-zeleni.png");
            resources.Add("olovka", "avares://Once.CoachBoard/UI/Resources/Views/Icons/olovka-siva.png");
            resources.Add("olovka-zelena", "avares://Once.CoachBoard/UI/Resources/Views/Icons/olovka-zelena.png");
            resources.Add("izaberi", "avares://Once.CoachBoard/UI/Resources/Views/Icons/izaberi-siva.png");
            resources.Add("izaberi-zelena", "avares://Once.CoachBoard/UI/Resources/Views/Icons/izaberi-zelena.png");
            resources.Add("sesterougao", "avares://Once.CoachBoard/UI/Resources/Views/Icons/sesterougao-sivi.png");
            resources.Add("sesterougao-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/sesterougao-zeleni.png");
            resources.Add("paint-bucket", "avares://Once.CoachBoard/UI/Resources/Views/Icons/paint-bucket.png");
            resources.Add("paint-bucket-zelena", "avares://Once.CoachBoard/UI/Resources/Views/Icons/paint-bucket-zelena.png");
            resources.Add("polukrug", "avares://Once.CoachBoard/UI/Resources/Views/Icons/polukrug.png");
            resources.Add("polukrug-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/polukrug-zeleni.png");
            resources.Add("polyline-blok", "avares://Once.CoachBoard/UI/Resources/Views/Icons/polyline-blok.png");
            resources.Add("polyline-blok-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/polyline-blok-active.png");
            resources.Add("polyline-arrow", "avares://Once.CoachBoard/UI/Resources/Views/Icons/polyline-arrow.png");
            resources.Add("polyline-arrow-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/polyline-arrow-active.png");
            resources.Add("pravokutnik-isprekidano", "avares://Once.CoachBoard/UI/Resources/Views/Icons/pravokutnik-isprekidano.png");
            resources.Add("pravokutnik-isprekidano-zeleno", "avares://Once.CoachBoard/UI/Resources/Views/Icons/pravokutnik-isprekidano-zeleno.png");
            resources.Add("presentation", "avares://Once.CoachBoard/UI/Resources/Views/Icons/presentation.png");
            resources.Add("presentation-zeleno", "avares://Once.CoachBoard/UI/Resources/Views/Icons/presentation-zeleno.png");
            resources.Add("print", "avares://Once.CoachBoard/UI/Resources/Views/Icons/print.png");
            resources.Add("print-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/print-zeleni.png");
            resources.Add("ravna-linija", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ravna-linija.png");
            resources.Add("ravna-linija-zelena", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ravna-linija-zelena.png");
            resources.Add("redo", "avares://Once.CoachBoard/UI/Resources/Views/Icons/redo.png");
            resources.Add("redo-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/redo-zeleni.png");
            resources.Add("save", "avares://Once.CoachBoard/UI/Resources/Views/Icons/save.png");
            resources.Add("save-zeleno", "avares://Once.CoachBoard/UI/Resources/Views/Icons/save-zeleno.png");
            resources.Add("screenshot", "avares://Once.CoachBoard/UI/Resources/Views/Icons/screenshot.png");
            resources.Add("screenshot-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/screenshot-zeleni.png");
            resources.Add("share", "avares://Once.CoachBoard/UI/Resources/Views/Icons/share.png");
            resources.Add("share-zeleno", "avares://Once.CoachBoard/UI/Resources/Views/Icons/share-zeleno.png");
            resources.Add("share_disabled", "avares://Once.CoachBoard/UI/Resources/Views/Icons/share_disabled.png");
            resources.Add("import-grey", "avares://Once.CoachBoard/UI/Resources/Views/Icons/import-grey.png");
            resources.Add("import-green", "avares://Once.CoachBoard/UI/Resources/Views/Icons/import-green.png");
            resources.Add("import-white", "avares://Once.CoachBoard/UI/Resources/Views/Icons/import-white.png");
            resources.Add("strelica-desno", "avares://Once.CoachBoard/UI/Resources/Views/Icons/strelica-desno.png");
            resources.Add("strelica-desno-zelena", "avares://Once.CoachBoard/UI/Resources/Views/Icons/strelica-desno-zelena.png");
            resources.Add("strelica-isprekidana-s-dvije-linije-udesno", "avares://Once.CoachBoard/UI/Resources/Views/Icons/strelica-isprekidana-s-dvije-linije-udesno.png");
            resources.Add("strelica-isprekidana-s-dvije-linije-udesno-zelena", "avares://Once.CoachBoard/UI/Resources/Views/Icons/strelica-isprekidana-s-dvije-linije-udesno-zelena.png");
            resources.Add("strelica-s-dvije-linije-udesno", "avares://Once.CoachBoard/UI/Resources/Views/Icons/strelica-s-dvije-linije-udesno.png");
            resources.Add("strelica-s-dvije-linije-udesno-zelena", "avares://Once.CoachBoard/UI/Resources/Views/Icons/strelica-s-dvije-linije-udesno-zelena.png");
            resources.Add("teren1", "avares://Once.CoachBoard/UI/Resources/Views/Icons/teren1.png");
            resources.Add("teren442formacija", "avares://Once.CoachBoard/UI/Resources/Views/Icons/teren442formacija.png");
            resources.Add("teren442formacija-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/teren442formacija-zeleni.png");
            resources.Add("teren-mali", "avares://Once.CoachBoard/UI/Resources/Views/Icons/teren-mali.png");
            resources.Add("teren-mali-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/teren-mali-zeleni.png");
            resources.Add("undo", "avares://Once.CoachBoard/UI/Resources/Views/Icons/undo.png");
            resources.Add("undo-zeleni", "avares://Once.CoachBoard/UI/Resources/Views/Icons/undo-zeleni.png");
            resources.Add("vijuga-linija-udesno", "avares://Once.CoachBoard/UI/Resources/Views/Icons/vijuga-linija-udesno.png");
            resources.Add("vijuga-linija-udesno-zelena", "avares://Once.CoachBoard/UI/Resources/Views/Icons/vijuga-linija-udesno-zelena.png");
            resources.Add("trashIcon1-gray", "avares://Once.CoachBoard/UI/Resources/Views/Icons/trashIcon1-gray.png");
            resources.Add("trashIcon1-green", "avares://Once.CoachBoard/UI/Resources/Views/Icons/trashIcon1-green.png");
            resources.Add("trashIcon2-gray", "avares://Once.CoachBoard/UI/Resources/Views/Icons/trashIcon2-gray.png");
            resources.Add("trashIcon2-green", "avares://Once.CoachBoard/UI/Resources/Views/Icons/trashIcon2-green.png");
            resources.Add("000000", "avares://Once.CoachBoard/UI/Resources/Views/Icons/000000.png");
            resources.Add("000000_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/000000_active.png");
            resources.Add("00b0f0", "avares://Once.CoachBoard/UI/Resources/Views/Icons/00b0f0.png");
            resources.Add("00b0f0_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/00b0f0_active.png");
            resources.Add("00b050", "avares://Once.CoachBoard/UI/Resources/Views/Icons/00b050.png");
            resources.Add("00b050_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/00b050_active.png");
            resources.Add("0070c0", "avares://Once.CoachBoard/UI/Resources/Views/Icons/0070c0.png");
            resources.Add("0070c0_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/0070c0_active.png");
            resources.Add("92d050", "avares://Once.CoachBoard/UI/Resources/Views/Icons/92d050.png");
            resources.Add("92d050_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/92d050_active.png");
            resources.Add("002060", "avares://Once.CoachBoard/UI/Resources/Views/Icons/002060.png");
            resources.Add("002060_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/002060_active.png");
            resources.Add("7030a0", "avares://Once.CoachBoard/UI/Resources/Views/Icons/7030a0.png");
            resources.Add("7030a0_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/7030a0_active.png");
            resources.Add("c00000", "avares://Once.CoachBoard/UI/Resources/Views/Icons/c00000.png");
            resources.Add("c00000_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/c00000_active.png");
            resources.Add("ff0000", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ff0000.png");
            resources.Add("ff0000_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ff0000_active.png");
            resources.Add("ffc000", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ffc000.png");
            resources.Add("ffc000_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ffc000_active.png");
            resources.Add("ffff00", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ffff00.png");
            resources.Add("ffff00_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ffff00_active.png");
            resources.Add("ffffff", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ffffff.png");
            resources.Add("ffffff_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ffffff_active.png");
            resources.Add("1f5eff", "avares://Once.CoachBoard/UI/Resources/Views/Icons/1f5eff.png");
            resources.Add("1f5eff_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/1f5eff_active.png");
            resources.Add("272829", "avares://Once.CoachBoard/UI/Resources/Views/Icons/272829.png");
            resources.Add("272829_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/272829_active.png");
            resources.Add("blueEllipse", "avares://Once.CoachBoard/UI/Resources/Views/Icons/blueEllipse.png");
            resources.Add("blueEllipse-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/blueEllipse-active.png");
            resources.Add("blueObstacle", "avares://Once.CoachBoard/UI/Resources/Views/Icons/blueObstacle.png");
            resources.Add("blueObstacle-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/blueObstacle-active.png");
            resources.Add("cone", "avares://Once.CoachBoard/UI/Resources/Views/Icons/cone.png");
            resources.Add("cone-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/cone-active.png");
            resources.Add("redEllipse", "avares://Once.CoachBoard/UI/Resources/Views/Icons/redEllipse.png");
            resources.Add("redEllipse-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/redEllipse-active.png");
            resources.Add("redFlag", "avares://Once.CoachBoard/UI/Resources/Views/Icons/redFlag.png");
            resources.Add("redFlag-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/redFlag-active.png");
            resources.Add("redGoal", "avares://Once.CoachBoard/UI/Resources/Views/Icons/redGoal.png");
            resources.Add("smallRedGoal", "avares://Once.CoachBoard/UI/Resources/Views/Icons/smallRedGoal.png");
            resources.Add("redGoal-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/redGoal-active.png");
            resources.Add("redObstacle", "avares://Once.CoachBoard/UI/Resources/Views/Icons/redObstacle.png");
            resources.Add("redObstacle-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/redObstacle-active.png");
            resources.Add("redObstacleComplete", "avares://Once.CoachBoard/UI/Resources/Views/Icons/redObstacleComplete.png");
            resources.Add("redObstacleComplete-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/redObstacleComplete-active.png");
            resources.Add("soccerBall-black", "avares://Once.CoachBoard/UI/Resources/Views/Icons/soccerBall-black.png");
            resources.Add("soccerBall-black-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/soccerBall-black-active.png");
            resources.Add("soccerBall-blue", "avares://Once.CoachBoard/UI/Resources/Views/Icons/soccerBall-blue.png");
            resources.Add("soccerBall-blue-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/soccerBall-blue-active.png");
            resources.Add("soccerBall-red", "avares://Once.CoachBoard/UI/Resources/Views/Icons/soccerBall-red.png");
            resources.Add("soccerBall-red-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/soccerBall-red-active.png");
            resources.Add("yellowEllipse", "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellowEllipse.png");
            resources.Add("yellowEllipse-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellowEllipse-active.png");
            resources.Add("yellowMan", "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellowMan.png");
            resources.Add("yellowMan-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellowMan-active.png");
            resources.Add("yellowObstacle", "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellowObstacle.png");
            resources.Add("yellowObstacle-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellowObstacle-active.png");
            resources.Add("whiteGoalLeftToRightView", "avares://Once.CoachBoard/UI/Resources/Views/Icons/whiteGoalLeftToRightView.png");
            resources.Add("whiteGoalLeftToRightView-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/whiteGoalLeftToRightView-active.png");
            resources.Add("whiteGoalRightToLeftView", "avares://Once.CoachBoard/UI/Resources/Views/Icons/whiteGoalRightToLeftView.png");
            resources.Add("whiteGoalRightToLeftView-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/whiteGoalRightToLeftView-active.png");
            resources.Add("whiteGoalVerticalView", "avares://Once.CoachBoard/UI/Resources/Views/Icons/whiteGoalVerticalView.png");
            resources.Add("whiteGoalVerticalView-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/whiteGoalVerticalView-active.png");
            resources.Add("whiteGoalTopView", "avares://Once.CoachBoard/UI/Resources/Views/Icons/whiteGoalTopView.png");
            resources.Add("whiteGoalTopView-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/whiteGoalTopView-active.png");
            resources.Add("blackGrid", "avares://Once.CoachBoard/UI/Resources/Views/Icons/blackGrid.png");
            resources.Add("blackGrid-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/blackGrid-active.png");
            resources.Add("brownObstacle", "avares://Once.CoachBoard/UI/Resources/Views/Icons/brownObstacle.png");
            resources.Add("brownObstacle-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/brownObstacle-active.png");
            resources.Add("brownObstacleHorizontal", "avares://Once.CoachBoard/UI/Resources/Views/Icons/brownObstacleHorizontal.png");
            resources.Add("brownObstacleHorizontal-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/brownObstacleHorizontal-active.png");
            resources.Add("brownObstacleVertical", "avares://Once.CoachBoard/UI/Resources/Views/Icons/brownObstacleVertical.png");
            resources.Add("brownObstacleVertical-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/brownObstacleVertical-active.png");
            resources.Add("cIconBlack", "avares://Once.CoachBoard/UI/Resources/Views/Icons/cIconBlack.png");
            resources.Add("cIconBlack-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/cIconBlack-active.png");
            resources.Add("cIconBrown", "avares://Once.CoachBoard/UI/Resources/Views/Icons/cIconBrown.png");
            resources.Add("cIconBrown-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/cIconBrown-active.png");
            resources.Add("cIconYellow", "avares://Once.CoachBoard/UI/Resources/Views/Icons/cIconYellow.png");
            resources.Add("cIconYellow-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/cIconYellow-active.png");
            resources.Add("mat", "avares://Once.CoachBoard/UI/Resources/Views/Icons/mat.png");
            resources.Add("mat-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/mat-active.png");
            resources.Add("obstacleHorizontal", "avares://Once.CoachBoard/UI/Resources/Views/Icons/obstacleHorizontal.png");
            resources.Add("obstacleHorizontal-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/obstacleHorizontal-active.png");
            resources.Add("obstacleVertical", "avares://Once.CoachBoard/UI/Resources/Views/Icons/obstacleVertical.png");
            resources.Add("obstacleVertical-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/obstacleVertical-active.png");
            resources.Add("stairs-horizontal", "avares://Once.CoachBoard/UI/Resources/Views/Icons/stairs-horizontal.png");
            resources.Add("stairs-horizontal-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/stairs-horizontal-active.png");
            resources.Add("stairs-vertical", "avares://Once.CoachBoard/UI/Resources/Views/Icons/stairs-vertical.png");
            resources.Add("stairs-vertical-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/stairs-vertical-active.png");
            resources.Add("tennisBall", "avares://Once.CoachBoard/UI/Resources/Views/Icons/tennisBall.png");
            resources.Add("tennisBall-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/tennisBall-active.png");
            resources.Add("trampolin", "avares://Once.CoachBoard/UI/Resources/Views/Icons/trampolin.png");
            resources.Add("trampolin-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/trampolin-active.png");
            resources.Add("volleyballBall", "avares://Once.CoachBoard/UI/Resources/Views/Icons/volleyballBall.png");
            resources.Add("volleyballBall-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/volleyballBall-active.png");
            resources.Add("weight", "avares://Once.CoachBoard/UI/Resources/Views/Icons/weight.png");
            resources.Add("weight-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/weight-active.png");
            resources.Add("yellowGoal", "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellowGoal.png");
            resources.Add("yellowGoal-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellowGoal-active.png");
            resources.Add("hockeyGoal", "avares://Once.CoachBoard/UI/Resources/Views/Icons/hockeyGoal.png");
            resources.Add("hockeyGoal-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/hockeyGoal-active.png");
            resources.Add("text-icon", "avares://Once.CoachBoard/UI/Resources/Views/Icons/text-icon.png");
            resources.Add("text-icon-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/text-icon-active.png");
            resources.Add("zaboljena-linija-strelica", "avares://Once.CoachBoard/UI/Resources/Views/Icons/zaboljena-linija-strelica.png");
            resources.Add("zaboljena-linija-strelica-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/zaboljena-linija-strelica-active.png");
            resources.Add("zaboljena-isprekidana-linija-strelica", "avares://Once.CoachBoard/UI/Resources/Views/Icons/zaboljena-isprekidana-linija-strelica.png");
            resources.Add("zaboljena-isprekidana-linija-strelica-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/zaboljena-isprekidana-linija-strelica-active.png");
            resources.Add("football-cone-blue", "avares://Once.CoachBoard/UI/Resources/Views/Icons/football-cone-blue.png");
            resources.Add("football-cone-blue-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/football-cone-blue-active.png");
            resources.Add("football-cone-red", "avares://Once.CoachBoard/UI/Resources/Views/Icons/football-cone-red.png");
            resources.Add("football-cone-red-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/football-cone-red-active.png");
            resources.Add("football-cone-yellow", "avares://Once.CoachBoard/UI/Resources/Views/Icons/football-cone-yellow.png");
            resources.Add("football-cone-yellow-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/football-cone-yellow-active.png");
            resources.Add("ljestve-crno-crvene", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ljestve-crno-crvene.png");
            resources.Add("ljestve-crno-crvene-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ljestve-crno-crvene-active.png");
            resources.Add("ljestve-crno-zute", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ljestve-crno-zute.png");
            resources.Add("ljestve-crno-zute-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ljestve-crno-zute-active.png");
            resources.Add("ljestve-crvene", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ljestve-crvene.png");
            resources.Add("ljestve-crvene-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ljestve-crvene-active.png");
            resources.Add("ljestve-zute", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ljestve-zute.png");
            resources.Add("ljestve-zute-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ljestve-zute-active.png");
            resources.Add("playerOnTheBoard", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerOnTheBoard.png");
            resources.Add("playerOnTheBoard-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerOnTheBoard-active.png");
            resources.Add("red-stick", "avares://Once.CoachBoard/UI/Resources/Views/Icons/red-stick.png");
            resources.Add("red-stick-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/red-stick-active.png");
            resources.Add("yellow-flag", "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellow-flag.png");
            resources.Add("yellow-flag-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellow-flag-active.png");
            resources.Add("yellow-obstacle", "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellow-obstacle.png");
            resources.Add("yellow-obstacle-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellow-obstacle-active.png");
            resources.Add("yellow-stick", "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellow-stick.png");
            resources.Add("yellow-stick-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/yellow-stick-active.png");
            resources.Add("white-circle", "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-circle.png");
            resources.Add("white-circle-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-circle-active.png");
            resources.Add("white-flag", "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-flag.png");
            resources.Add("white-flag-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-flag-active.png");
            resources.Add("white-goal", "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-goal.png");
            resources.Add("white-goal-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-goal-active.png");
            resources.Add("white-goal-smaller", "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-goal-smaller.png");
            resources.Add("white-goal-smaller-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-goal-smaller-active.png");
            resources.Add("white-obstacle", "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-obstacle.png");
            resources.Add("white-obstacle-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-obstacle-active.png");
            resources.Add("white-obstacle-small", "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-obstacle-small.png");
            resources.Add("white-obstacle-small-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-obstacle-small-active.png");
            resources.Add("white-stick", "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-stick.png");
            resources.Add("white-stick-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/white-stick-active.png");
            resources.Add("american_fotball_ball", "avares://Once.CoachBoard/UI/Resources/Views/Icons/american_fotball_ball.png");
            resources.Add("american_fotball_ball-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/american_fotball_ball-active.png");
            resources.Add("black-goal", "avares://Once.CoachBoard/UI/Resources/Views/Icons/black-goal.png");
            resources.Add("black-goal-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/black-goal-active.png");
            resources.Add("blackGoalLeftToRightView", "avares://Once.CoachBoard/UI/Resources/Views/Icons/blackGoalLeftToRightView.png");
            resources.Add("blackGoalLeftToRightView-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/blackGoalLeftToRightView-active.png");
            resources.Add("blackGoalRightToLeftView", "avares://Once.CoachBoard/UI/Resources/Views/Icons/blackGoalRightToLeftView.png");
            resources.Add("blackGoalRightToLeftView-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/blackGoalRightToLeftView-active.png");
            resources.Add("BlackGoalVerticalView", "avares://Once.CoachBoard/UI/Resources/Views/Icons/BlackGoalVerticalView.png");
            resources.Add("BlackGoalVerticalView-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/BlackGoalVerticalView-active.png");
            resources.Add("blackleftGoal", "avares://Once.CoachBoard/UI/Resources/Views/Icons/blackleftGoal.png");
            resources.Add("blackleftGoal-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/blackleftGoal-active.png");
            resources.Add("blackRightGoal", "avares://Once.CoachBoard/UI/Resources/Views/Icons/blackRightGoal.png");
            resources.Add("blackRightGoal-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/blackRightGoal-active.png");
            resources.Add("basketball_ball", "avares://Once.CoachBoard/UI/Resources/Views/Icons/basketball_ball.png");
            resources.Add("basketball_ball-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/basketball_ball-active.png");
            resources.Add("handball_ball", "avares://Once.CoachBoard/UI/Resources/Views/Icons/handball_ball.png");
            resources.Add("handball_ball-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/handball_ball-active.png");
            resources.Add("handball_ball2", "avares://Once.CoachBoard/UI/Resources/Views/Icons/handball_ball2.png");
            resources.Add("handball_ball2-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/handball_ball2-active.png");
            resources.Add("hockey-pack2", "avares://Once.CoachBoard/UI/Resources/Views/Icons/hockey-pack2.png");
            resources.Add("hockey-pack2-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/hockey-pack2-active.png");
            resources.Add("rugby-ball", "avares://Once.CoachBoard/UI/Resources/Views/Icons/rugby-ball.png");
            resources.Add("rugby-ball-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/rugby-ball-active.png");
            resources.Add("hockeyBall", "avares://Once.CoachBoard/UI/Resources/Views/Icons/hockeyBall.png");
            resources.Add("hockeyBall-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/hockeyBall-active.png");
            resources.Add("resize", "avares://Once.CoachBoard/UI/Resources/Views/Icons/resize.png");
            resources.Add("resize-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/resize-active.png");
            resources.Add("1", "avares://Once.CoachBoard/UI/Resources/Views/Icons/1.png");
            resources.Add("1-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/1-active.png");
            resources.Add("2", "avares://Once.CoachBoard/UI/Resources/Views/Icons/2.png");
            resources.Add("2-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/2-active.png");
            resources.Add("3", "avares://Once.CoachBoard/UI/Resources/Views/Icons/3.png");
            resources.Add("3-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/3-active.png");
            resources.Add("4", "avares://Once.CoachBoard/UI/Resources/Views/Icons/4.png");
            resources.Add("4-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/4-active.png");
            resources.Add("00", "avares://Once.CoachBoard/UI/Resources/Views/Icons/00.png");
            resources.Add("00-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/00-active.png");
            resources.Add("01", "avares://Once.CoachBoard/UI/Resources/Views/Icons/01.png");
            resources.Add("01-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/01-active.png");
            resources.Add("02", "avares://Once.CoachBoard/UI/Resources/Views/Icons/02.png");
            resources.Add("02-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/02-active.png");
            resources.Add("03", "avares://Once.CoachBoard/UI/Resources/Views/Icons/03.png");
            resources.Add("03-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/03-active.png");
            resources.Add("04", "avares://Once.CoachBoard/UI/Resources/Views/Icons/04.png");
            resources.Add("04-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/04-active.png");
            resources.Add("05", "avares://Once.CoachBoard/UI/Resources/Views/Icons/05.png");
            resources.Add("05-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/05-active.png");
            resources.Add("10", "avares://Once.CoachBoard/UI/Resources/Views/Icons/10.png");
            resources.Add("10-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/10-active.png");
            resources.Add("11", "avares://Once.CoachBoard/UI/Resources/Views/Icons/11.png");
            resources.Add("11-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/11-active.png");
            resources.Add("12", "avares://Once.CoachBoard/UI/Resources/Views/Icons/12.png");
            resources.Add("12-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/12-active.png");
            resources.Add("13", "avares://Once.CoachBoard/UI/Resources/Views/Icons/13.png");
            resources.Add("13-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/13-active.png");
            resources.Add("14", "avares://Once.CoachBoard/UI/Resources/Views/Icons/14.png");
            resources.Add("14-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/14-active.png");
            resources.Add("15", "avares://Once.CoachBoard/UI/Resources/Views/Icons/15.png");
            resources.Add("15-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/15-active.png");
            resources.Add("20", "avares://Once.CoachBoard/UI/Resources/Views/Icons/20.png");
            resources.Add("20-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/20-active.png");
            resources.Add("21", "avares://Once.CoachBoard/UI/Resources/Views/Icons/21.png");
            resources.Add("21-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/21-active.png");
            resources.Add("22", "avares://Once.CoachBoard/UI/Resources/Views/Icons/22.png");
            resources.Add("22-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/22-active.png");
            resources.Add("23", "avares://Once.CoachBoard/UI/Resources/Views/Icons/23.png");
            resources.Add("23-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/23-active.png");
            resources.Add("24", "avares://Once.CoachBoard/UI/Resources/Views/Icons/24.png");
            resources.Add("24-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/24-active.png");
            resources.Add("25", "avares://Once.CoachBoard/UI/Resources/Views/Icons/25.png");
            resources.Add("25-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/25-active.png");
            resources.Add("30", "avares://Once.CoachBoard/UI/Resources/Views/Icons/30.png");
            resources.Add("30-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/30-active.png");
            resources.Add("31", "avares://Once.CoachBoard/UI/Resources/Views/Icons/31.png");
            resources.Add("31-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/31-active.png");
            resources.Add("32", "avares://Once.CoachBoard/UI/Resources/Views/Icons/32.png");
            resources.Add("32-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/32-active.png");
            resources.Add("33", "avares://Once.CoachBoard/UI/Resources/Views/Icons/33.png");
            resources.Add("33-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/33-active.png");
            resources.Add("34", "avares://Once.CoachBoard/UI/Resources/Views/Icons/34.png");
            resources.Add("34-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/34-active.png");
            resources.Add("35", "avares://Once.CoachBoard/UI/Resources/Views/Icons/35.png");
            resources.Add("35-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/35-active.png");
            resources.Add("40", "avares://Once.CoachBoard/UI/Resources/Views/Icons/40.png");
            resources.Add("40-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/40-active.png");
            resources.Add("41", "avares://Once.CoachBoard/UI/Resources/Views/Icons/41.png");
            resources.Add("41-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/41-active.png");
            resources.Add("42", "avares://Once.CoachBoard/UI/Resources/Views/Icons/42.png");
            resources.Add("42-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/42-active.png");
            resources.Add("43", "avares://Once.CoachBoard/UI/Resources/Views/Icons/43.png");
            resources.Add("43-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/43-active.png");
            resources.Add("44", "avares://Once.CoachBoard/UI/Resources/Views/Icons/44.png");
            resources.Add("44-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/44-active.png");
            resources.Add("45", "avares://Once.CoachBoard/UI/Resources/Views/Icons/45.png");
            resources.Add("45-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/45-active.png");
            resources.Add("50", "avares://Once.CoachBoard/UI/Resources/Views/Icons/50.png");
            resources.Add("50-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/50-active.png");
            resources.Add("51", "avares://Once.CoachBoard/UI/Resources/Views/Icons/51.png");
            resources.Add("51-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/51-active.png");
            resources.Add("52", "avares://Once.CoachBoard/UI/Resources/Views/Icons/52.png");
            resources.Add("52-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/52-active.png");
            resources.Add("53", "avares://Once.CoachBoard/UI/Resources/Views/Icons/53.png");
            resources.Add("53-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/53-active.png");
            resources.Add("54", "avares://Once.CoachBoard/UI/Resources/Views/Icons/54.png");
            resources.Add("54-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/54-active.png");
            resources.Add("55", "avares://Once.CoachBoard/UI/Resources/Views/Icons/55.png");
            resources.Add("55-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/55-active.png");
            resources.Add("60", "avares://Once.CoachBoard/UI/Resources/Views/Icons/60.png");
            resources.Add("60-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/60-active.png");
            resources.Add("61", "avares://Once.CoachBoard/UI/Resources/Views/Icons/61.png");
            resources.Add("61-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/61-active.png");
            resources.Add("62", "avares://Once.CoachBoard/UI/Resources/Views/Icons/62.png");
            resources.Add("62-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/62-active.png");
            resources.Add("63", "avares://Once.CoachBoard/UI/Resources/Views/Icons/63.png");
            resources.Add("63-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/63-active.png");
            resources.Add("64", "avares://Once.CoachBoard/UI/Resources/Views/Icons/64.png");
            resources.Add("64-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/64-active.png");
            resources.Add("65", "avares://Once.CoachBoard/UI/Resources/Views/Icons/65.png");
            resources.Add("65-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/65-active.png");
            resources.Add("70", "avares://Once.CoachBoard/UI/Resources/Views/Icons/70.png");
            resources.Add("70-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/70-active.png");
            resources.Add("71", "avares://Once.CoachBoard/UI/Resources/Views/Icons/71.png");
            resources.Add("71-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/71-active.png");
            resources.Add("72", "avares://Once.CoachBoard/UI/Resources/Views/Icons/72.png");
            resources.Add("72-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/72-active.png");
            resources.Add("73", "avares://Once.CoachBoard/UI/Resources/Views/Icons/73.png");
            resources.Add("73-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/73-active.png");
            resources.Add("74", "avares://Once.CoachBoard/UI/Resources/Views/Icons/74.png");
            resources.Add("74-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/74-active.png");
            resources.Add("75", "avares://Once.CoachBoard/UI/Resources/Views/Icons/75.png");
            resources.Add("75-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/75-active.png");
            resources.Add("80", "avares://Once.CoachBoard/UI/Resources/Views/Icons/80.png");
            resources.Add("80-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/80-active.png");
            resources.Add("81", "avares://Once.CoachBoard/UI/Resources/Views/Icons/81.png");
            resources.Add("81-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/81-active.png");
            resources.Add("82", "avares://Once.CoachBoard/UI/Resources/Views/Icons/82.png");
            resources.Add("82-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/82-active.png");
            resources.Add("83", "avares://Once.CoachBoard/UI/Resources/Views/Icons/83.png");
            resources.Add("83-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/83-active.png");
            resources.Add("84", "avares://Once.CoachBoard/UI/Resources/Views/Icons/84.png");
            resources.Add("84-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/84-active.png");
            resources.Add("85", "avares://Once.CoachBoard/UI/Resources/Views/Icons/85.png");
            resources.Add("85-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/85-active.png");
            resources.Add("90", "avares://Once.CoachBoard/UI/Resources/Views/Icons/90.png");
            resources.Add("90-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/90-active.png");
            resources.Add("91", "avares://Once.CoachBoard/UI/Resources/Views/Icons/91.png");
            resources.Add("91-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/91-active.png");
            resources.Add("92", "avares://Once.CoachBoard/UI/Resources/Views/Icons/92.png");
            resources.Add("92-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/92-active.png");
            resources.Add("93", "avares://Once.CoachBoard/UI/Resources/Views/Icons/93.png");
            resources.Add("93-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/93-active.png");
            resources.Add("94", "avares://Once.CoachBoard/UI/Resources/Views/Icons/94.png");
            resources.Add("94-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/94-active.png");
            resources.Add("95", "avares://Once.CoachBoard/UI/Resources/Views/Icons/95.png");
            resources.Add("95-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/95-active.png");
            resources.Add("100", "avares://Once.CoachBoard/UI/Resources/Views/Icons/100.png");
            resources.Add("100-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/100-active.png");
            resources.Add("101", "avares://Once.CoachBoard/UI/Resources/Views/Icons/101.png");
            resources.Add("101-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/101-active.png");
            resources.Add("102", "avares://Once.CoachBoard/UI/Resources/Views/Icons/102.png");
            resources.Add("102-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/102-active.png");
            resources.Add("103", "avares://Once.CoachBoard/UI/Resources/Views/Icons/103.png");
            resources.Add("103-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/103-active.png");
            resources.Add("104", "avares://Once.CoachBoard/UI/Resources/Views/Icons/104.png");
            resources.Add("104-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/104-active.png");
            resources.Add("105", "avares://Once.CoachBoard/UI/Resources/Views/Icons/105.png");
            resources.Add("105-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/105-active.png");
            resources.Add("110", "avares://Once.CoachBoard/UI/Resources/Views/Icons/110.png");
            resources.Add("110-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/110-active.png");
            resources.Add("111", "avares://Once.CoachBoard/UI/Resources/Views/Icons/111.png");
            resources.Add("111-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/111-active.png");
            resources.Add("112", "avares://Once.CoachBoard/UI/Resources/Views/Icons/112.png");
            resources.Add("112-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/112-active.png");
            resources.Add("113", "avares://Once.CoachBoard/UI/Resources/Views/Icons/113.png");
            resources.Add("113-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/113-active.png");
            resources.Add("114", "avares://Once.CoachBoard/UI/Resources/Views/Icons/114.png");
            resources.Add("114-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/114-active.png");
            resources.Add("115", "avares://Once.CoachBoard/UI/Resources/Views/Icons/115.png");
            resources.Add("115-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/115-active.png");
            resources.Add("120", "avares://Once.CoachBoard/UI/Resources/Views/Icons/120.png");
            resources.Add("120-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/120-active.png");
            resources.Add("121", "avares://Once.CoachBoard/UI/Resources/Views/Icons/121.png");
            resources.Add("121-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/121-active.png");
            resources.Add("122", "avares://Once.CoachBoard/UI/Resources/Views/Icons/122.png");
            resources.Add("122-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/122-active.png");
            resources.Add("123", "avares://Once.CoachBoard/UI/Resources/Views/Icons/123.png");
            resources.Add("123-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/123-active.png");
            resources.Add("124", "avares://Once.CoachBoard/UI/Resources/Views/Icons/124.png");
            resources.Add("124-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/124-active.png");
            resources.Add("125", "avares://Once.CoachBoard/UI/Resources/Views/Icons/125.png");
            resources.Add("125-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/125-active.png");
            resources.Add("130", "avares://Once.CoachBoard/UI/Resources/Views/Icons/130.png");
            resources.Add("130-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/130-active.png");
            resources.Add("131", "avares://Once.CoachBoard/UI/Resources/Views/Icons/131.png");
            resources.Add("131-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/131-active.png");
            resources.Add("132", "avares://Once.CoachBoard/UI/Resources/Views/Icons/132.png");
            resources.Add("132-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/132-active.png");
            resources.Add("133", "avares://Once.CoachBoard/UI/Resources/Views/Icons/133.png");
            resources.Add("133-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/133-active.png");
            resources.Add("134", "avares://Once.CoachBoard/UI/Resources/Views/Icons/134.png");
            resources.Add("134-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/134-active.png");
            resources.Add("135", "avares://Once.CoachBoard/UI/Resources/Views/Icons/135.png");
            resources.Add("135-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/135-active.png");
            resources.Add("JPEGWithText", "avares://Once.CoachBoard/UI/Resources/Views/Icons/JPEGWithText.png");
            resources.Add("JPEGWithText-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/JPEGWithText-active.png");
            resources.Add("PNGWithText", "avares://Once.CoachBoard/UI/Resources/Views/Icons/PNGWithText.png");
            resources.Add("PNGWithText-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/PNGWithText-active.png");
            resources.Add("PDFWithText", "avares://Once.CoachBoard/UI/Resources/Views/Icons/PDFWithText.png");
            resources.Add("PDFWithText-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/PDFWithText-active.png");
            resources.Add("PDFWithText-disabled", "avares://Once.CoachBoard/UI/Resources/Views/Icons/PDFWithText-disabled.png");
            resources.Add("mp4video", "avares://Once.CoachBoard/UI/Resources/Views/Icons/mp4video.png");
            resources.Add("mp4video-disabled", "avares://Once.CoachBoard/UI/Resources/Views/Icons/mp4video-disabled.png");
            resources.Add("mp4video-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/mp4video-active.png");
            resources.Add("XMLWithText", "avares://Once.CoachBoard/UI/Resources/Views/Icons/XMLWithText.png");
            resources.Add("XMLWithText-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/XMLWithText-active.png");
            resources.Add("icon-toolbar-import-image-darkgrey", "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-toolbar-import-image-darkgrey.png");
            resources.Add("icon-toolbar-import-image-green", "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-toolbar-import-image-green.png");
            resources.Add("icon-toolbar-import-image-grey", "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-toolbar-import-image-grey.png");
            resources.Add("leftGoal", "avares://Once.CoachBoard/UI/Resources/Views/Icons/leftGoal.png");
            resources.Add("leftGoal-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/leftGoal-active.png");
            resources.Add("rightGoal", "avares://Once.CoachBoard/UI/Resources/Views/Icons/rightGoal.png");
            resources.Add("rightGoal-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/rightGoal-active.png");
            resources.Add("screenshotIcon", "avares://Once.CoachBoard/UI/Resources/Views/Icons/screenshotIcon.png");
            resources.Add("screenshotIcon-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/screenshotIcon-active.png");
            resources.Add("designPlayerIcon", "avares://Once.CoachBoard/UI/Resources/Views/Icons/designPlayerIcon.png");
            resources.Add("designPlayerIcon-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/designPlayerIcon-active.png");
            resources.Add("playerOnlyNumberIcon", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerOnlyNumberIcon.png");
            resources.Add("playerOnlyNumberIcon-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerOnlyNumberIcon-active.png");
            resources.Add("playerOnlyNumberSquareIcon", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerOnlyNumberSquareIcon.png");
            resources.Add("playerOnlyNumberSquareIcon-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerOnlyNumberSquareIcon-active.png");
            resources.Add("playerOnlyNumberTriangleIcon", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerOnlyNumberTriangleIcon.png");
            resources.Add("playerOnlyNumberTriangleIcon-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerOnlyNumberTriangleIcon-active.png");
            resources.Add("playerWithOnlyNumberAndArrow", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithOnlyNumberAndArrow.png");
            resources.Add("playerWithOnlyNumberAndArrow-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithOnlyNumberAndArrow-active.png");
            resources.Add("playerWithSleeves", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithSleeves.png");
            resources.Add("playerWithSleeves-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithSleeves-active.png");
            resources.Add("playerOnlyTextIcon", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerOnlyTextIcon.png");
            resources.Add("playerOnlyTextIcon-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerOnlyTextIcon-active.png");
            resources.Add("playerWithNumberAndTextIcon", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithNumberAndTextIcon.png");
            resources.Add("playerWithNumberAndTextIcon-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithNumberAndTextIcon-active.png");
            resources.Add("player-cross", "avares://Once.CoachBoard/UI/Resources/Views/Icons/player-cross.png");
            resources.Add("player-cross-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/player-cross-active.png");
            resources.Add("player-circle-animation", "avares://Once.CoachBoard/UI/Resources/Views/Icons/player-circle-animation.png");
            resources.Add("player-circle-animation-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/player-circle-animation-active.png");
            resources.Add("playerWithNumberAndWithoutTextBackgroundIcon", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithNumberAndWithoutTextBackgroundIcon.png");
            resources.Add("playerWithNumberAndWithoutTextBackgroundIcon-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithNumberAndWithoutTextBackgroundIcon-active.png");
            resources.Add("playerWithOnlyNumberAndCircleShine", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithOnlyNumberAndCircleShine.png");
            resources.Add("playerWithOnlyNumberAndCircleShine-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithOnlyNumberAndCircleShine-active.png");
            resources.Add("playerWithOnlyNumberAndCircleShineTransparentBackground", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithOnlyNumberAndCircleShineTransparentBackground.png");
            resources.Add("playerWithOnlyNumberAndCircleShineTransparentBackground-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithOnlyNumberAndCircleShineTransparentBackground-active.png");
            resources.Add("playerWithJersey", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithJersey.png");
            resources.Add("playerWithJersey-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithJersey-active.png");
            resources.Add("playerWithJerseyAndText", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithJerseyAndText.png");
            resources.Add("playerWithJerseyAndText-active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/playerWithJerseyAndText-active.png");
            resources.Add("icon-check-green", "avares://Once.CoachBoard/UI/Resources/Common/Icons/icon-check-green.png");
            resources.Add("icon-check-white", "avares://Once.CoachBoard/UI/Resources/Common/Icons/icon-check-white.png");
            resources.Add("icon-delete-green", "avares://Once.CoachBoard/UI/Resources/Common/Icons/icon-delete-green.png");
            resources.Add("icon-delete-grey", "avares://Once.CoachBoard/UI/Resources/Common/Icons/icon-delete-grey.png");
            resources.Add("icon-rotation-green", "avares://Once.CoachBoard/UI/Resources/Common/Icons/icon-rotation-green.png");
            resources.Add("icon-rotation-white", "avares://Once.CoachBoard/UI/Resources/Common/Icons/icon-rotation-white.png");
            resources.Add("icon-move-grey", "avares://Once.CoachBoard/UI/Resources/Common/Icons/icon-move-grey.png");
            resources.Add("icon-move-white", "avares://Once.CoachBoard/UI/Resources/Common/Icons/icon-move-white.png");
            resources.Add("icon-close", "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-close.png");
            resources.Add("icon-close-black", "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-close-black.png");
            resources.Add("icon-close-white", "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-close-white.png");
            resources.Add("loadingSpinner", "avares://Once.CoachBoard/UI/Resources/Views/Icons/LoadingSpinner.png");
            resources.Add("icon-toolbar-formation", "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-toolbar-formation.png");
            resources.Add("icon-toolbar-formation-disabled", "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-toolbar-formation-disabled.png");
            resources.Add("icon-toolbar-formation-hover", "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-toolbar-formation-hover.png");
            resources.Add("icon-toolbar-formation-area", "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-toolbar-formation-area.png");
            resources.Add("icon-toolbar-formation-area-disabled", "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-toolbar-formation-area-disabled.png");
            resources.Add("icon-toolbar-formation-area-hover", "avares://Once.CoachBoard/UI/Resources/Views/Icons/icon-toolbar-formation-area-hover.png");
            resources.Add("pause-grey", "avares://Once.CoachBoard/UI/Resources/Views/Icons/pause-grey.png");
            resources.Add("pause-green", "avares://Once.CoachBoard/UI/Resources/Views/Icons/pause-green.png");
            resources.Add("play-grey", "avares://Once.CoachBoard/UI/Resources/Views/Icons/play-grey.png");
            resources.Add("play-green", "avares://Once.CoachBoard/UI/Resources/Views/Icons/play-green.png");
            resources.Add("step-backward-grey", "avares://Once.CoachBoard/UI/Resources/Views/Icons/step-backward-grey.png");
            resources.Add("step-backward-green", "avares://Once.CoachBoard/UI/Resources/Views/Icons/step-backward-green.png");
            resources.Add("step-forward-grey", "avares://Once.CoachBoard/UI/Resources/Views/Icons/step-forward-grey.png");
            resources.Add("step-forward-green", "avares://Once.CoachBoard/UI/Resources/Views/Icons/step-forward-green.png");
            resources.Add("000000x", "avares://Once.CoachBoard/UI/Resources/Views/Icons/000000x.png");
            resources.Add("000000x_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/000000x_active.png");
            resources.Add("00b0f0x", "avares://Once.CoachBoard/UI/Resources/Views/Icons/00b0f0x.png");
            resources.Add("00b0f0x_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/00b0f0x_active.png");
            resources.Add("00b050x", "avares://Once.CoachBoard/UI/Resources/Views/Icons/00b050x.png");
            resources.Add("00b050x_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/00b050x_active.png");
            resources.Add("0070c0x", "avares://Once.CoachBoard/UI/Resources/Views/Icons/0070c0x.png");
            resources.Add("0070c0x_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/0070c0x_active.png");
            resources.Add("92d050x", "avares://Once.CoachBoard/UI/Resources/Views/Icons/92d050x.png");
            resources.Add("92d050x_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/92d050x_active.png");
            resources.Add("002060x", "avares://Once.CoachBoard/UI/Resources/Views/Icons/002060x.png");
            resources.Add("002060x_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/002060x_active.png");
            resources.Add("7030a0x", "avares://Once.CoachBoard/UI/Resources/Views/Icons/7030a0x.png");
            resources.Add("7030a0x_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/7030a0x_active.png");
            resources.Add("c00000x", "avares://Once.CoachBoard/UI/Resources/Views/Icons/c00000x.png");
            resources.Add("c00000x_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/c00000x_active.png");
            resources.Add("ff0000x", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ff0000x.png");
            resources.Add("ff0000x_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ff0000x_active.png");
            resources.Add("ffc000x", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ffc000x.png");
            resources.Add("ffc000x_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ffc000x_active.png");
            resources.Add("ffff00x", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ffff00x.png");
            resources.Add("ffff00x_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ffff00x_active.png");
            resources.Add("ffffffx", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ffffffx.png");
            resources.Add("ffffffx_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/ffffffx_active.png");
            resources.Add("1f5effx", "avares://Once.CoachBoard/UI/Resources/Views/Icons/1f5effx.png");
            resources.Add("1f5effx_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/1f5effx_active.png");
            resources.Add("272829x", "avares://Once.CoachBoard/UI/Resources/Views/Icons/272829x.png");
            resources.Add("272829x_active", "avares://Once.CoachBoard/UI/Resources/Views/Icons/272829x_active.png");
            styles.Resources = resources;
            styles.Add((global::Avalonia.Styling.IStyle)bjr(global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.CreateRootServiceProviderV3(context)));
            styles.Add((global::Avalonia.Styling.IStyle)bjt(global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.CreateRootServiceProviderV3(context)));
            styles.Add((global::Avalonia.Styling.IStyle)bjv(global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.CreateRootServiceProviderV3(context)));

            var style = new global::Avalonia.Styling.Style();
            context.PushParent(style);
            style.Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Button)), "Once-CloseButton");
            var setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty;
            var dynamicResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("OnceColor-Green");
            context.ProvideTargetProperty = XamlIlHelpers.bip();
            setter.Value = dynamicResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty;
            dynamicResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("ThemeBorderLowBrush");
            context.ProvideTargetProperty = XamlIlHelpers.bip();
            setter.Value = dynamicResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty;
            dynamicResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("ThemeBorderThickness");
            context.ProvideTargetProperty = XamlIlHelpers.bip();
            setter.Value = dynamicResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty;
            dynamicResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("ThemeForegroundBrush");
            context.ProvideTargetProperty = XamlIlHelpers.bip();
            setter.Value = dynamicResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.ContentControl.HorizontalContentAlignmentProperty,
            Value = global::Avalonia.Layout.HorizontalAlignment.Center});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.ContentControl.VerticalContentAlignmentProperty,
            Value = global::Avalonia.Layout.VerticalAlignment.Center});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty,
            Value = new global::Avalonia.Thickness(4, 4, 4, 4)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Input.InputElement.CursorProperty,
            Value = new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.Hand)});
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty;
            var template = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate();
            context.PushParent(template);
            template.Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&XamlClosure_6.Build_1, context);
            context.PopParent();
            setter.Value = template;
            context.PopParent();
            style.Add(setter);
            context.PopParent();
            styles.Add(style);

            style = new global::Avalonia.Styling.Style();
            context.PushParent(style);
            style.Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Button)), "Once-OkButton");
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4280135023)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.ContentControl.HorizontalContentAlignmentProperty,
            Value = global::Avalonia.Layout.HorizontalAlignment.Center});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.ContentControl.VerticalContentAlignmentProperty,
            Value = global::Avalonia.Layout.VerticalAlignment.Center});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty,
            Value = new global::Avalonia.Thickness(4, 4, 4, 4)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Input.InputElement.CursorProperty,
            Value = new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.Hand)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Layout.Layoutable.VerticalAlignmentProperty,
            Value = global::Avalonia.Layout.VerticalAlignment.Stretch});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Layout.Layoutable.HorizontalAlignmentProperty,
            Value = global::Avalonia.Layout.HorizontalAlignment.Stretch});
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty;
            template = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate();
            context.PushParent(template);
            template.Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&XamlClosure_6.Build_2, context);
            context.PopParent();
            setter.Value = template;
            context.PopParent();
            style.Add(setter);
            context.PopParent();
            styles.Add(style);

            style = new global::Avalonia.Styling.Style{Selector = global::Avalonia.Styling.Selectors.OfType(
            global::Avalonia.Styling.Selectors.Template(
            global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Class(
            global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Button)), 
            "Once-OkButton"), ":pointerover")), typeof(global::Avalonia.Controls.Presenters.ContentPresenter))};
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.TextBlock.ForegroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.TextBlock.BackgroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215)});
            styles.Add(style);

            style = new global::Avalonia.Styling.Style();
            context.PushParent(style);
            style.Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Class(
            global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Button)), 
            "Once-OkButton"), ":focus");
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty;
            var staticResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("OnceColor-Green");
            context.ProvideTargetProperty = XamlIlHelpers.bip();
            setter.Value = staticResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty;
            staticResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("OnceColor-White");
            context.ProvideTargetProperty = XamlIlHelpers.bip();
            setter.Value = staticResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
            context.PopParent();
            styles.Add(style);

            style = new global::Avalonia.Styling.Style();
            context.PushParent(style);
            style.Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Button)), "Once-CancelButton");
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty;
            staticResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("OnceColor-GreyInputForeground");
            context.ProvideTargetProperty = XamlIlHelpers.bip();
            setter.Value = staticResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4278190080)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.ContentControl.HorizontalContentAlignmentProperty,
            Value = global::Avalonia.Layout.HorizontalAlignment.Center});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.ContentControl.VerticalContentAlignmentProperty,
            Value = global::Avalonia.Layout.VerticalAlignment.Center});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty,
            Value = new global::Avalonia.Thickness(4, 4, 4, 4)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Input.InputElement.CursorProperty,
            Value = new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.Hand)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Layout.Layoutable.VerticalAlignmentProperty,
            Value = global::Avalonia.Layout.VerticalAlignment.Stretch});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Layout.Layoutable.HorizontalAlignmentProperty,
            Value = global::Avalonia.Layout.HorizontalAlignment.Stretch});
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty;
            template = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate();
            context.PushParent(template);
            template.Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&XamlClosure_6.Build_3, context);
            context.PopParent();
            setter.Value = template;
            context.PopParent();
            style.Add(setter);
            context.PopParent();
            styles.Add(style);

            style = new global::Avalonia.Styling.Style{Selector = global::Avalonia.Styling.Selectors.OfType(
            global::Avalonia.Styling.Selectors.Template(
            global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Class(
            global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Button)), 
            "Once-CancelButton"), ":pointerover")), typeof(global::Avalonia.Controls.Presenters.ContentPresenter))};
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.TextBlock.ForegroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4278190080)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.TextBlock.BackgroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215)});
            styles.Add(style);

            style = new global::Avalonia.Styling.Style();
            context.PushParent(style);
            style.Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Class(
            global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Button)), 
            "Once-CancelButton"), ":focus");
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)});
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty;
            staticResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("OnceColor-Green");
            context.ProvideTargetProperty = XamlIlHelpers.bip();
            setter.Value = staticResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
            context.PopParent();
            styles.Add(style);

            style = new global::Avalonia.Styling.Style{Selector = global::Avalonia.Styling.Selectors.Class(
            global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Button)), 
            "Once-TransparentButton")};
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.ContentControl.HorizontalContentAlignmentProperty,
            Value = global::Avalonia.Layout.HorizontalAlignment.Center});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.ContentControl.VerticalContentAlignmentProperty,
            Value = global::Avalonia.Layout.VerticalAlignment.Center});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty,
            Value = new global::Avalonia.Thickness(4, 4, 4, 4)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Input.InputElement.CursorProperty,
            Value = new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.Hand)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty,
            Value = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate {Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&XamlClosure_6.Build_4, context)}});
            styles.Add(style);

            style = new global::Avalonia.Styling.Style();
            context.PushParent(style);
            style.Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.TextBox)), "Once-Textbox");
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Input.InputElement.CursorProperty,
            Value = new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.Ibeam)});
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty;
            template = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate();
            context.PushParent(template);
            template.Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&XamlClosure_6.Build_5, context);
            context.PopParent();
            setter.Value = template;
            context.PopParent();
            style.Add(setter);
            context.PopParent();
            styles.Add(style);

            styles.Add(new global::Avalonia.Styling.Style{Selector = global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.ContextMenu)), Setters = {new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty,
            Value = new global::Avalonia.Thickness(
            3, 3, -5, 3)}}});

            style = new global::Avalonia.Styling.Style();
            context.PushParent(style);
            style.Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.ComboBox)), "control-ComboBoxDark");
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4282927692)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4286611584)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty,
            Value = new global::Avalonia.Thickness(1, 1, 1, 1)});
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty;
            template = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate();
            context.PushParent(template);
            template.Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&XamlClosure_6.Build_6, context);
            context.PopParent();
            setter.Value = template;
            context.PopParent();
            style.Add(setter);
            context.PopParent();
            styles.Add(style);

            style = new global::Avalonia.Styling.Style{Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.ComboBoxItem)), 
            "control-ComboBoxItemDark")};
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty,
            Value = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate {Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&XamlClosure_6.Build_7, context)}});
            styles.Add(style);

            style = new global::Avalonia.Styling.Style{Selector = global::Avalonia.Styling.Selectors.Class(
            global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(
            null, typeof(global::Avalonia.Controls.ComboBoxItem)), "control-ComboBoxItemDark"), ":pointerover")};
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4285230704)});
            styles.Add(style);

            style = new global::Avalonia.Styling.Style{Selector = global::Avalonia.Styling.Selectors.Class(
            global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(
            null, typeof(global::Avalonia.Controls.ComboBoxItem)), "control-ComboBoxItemDark"), ":selected")};
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4282927692)});
            styles.Add(style);

            style = new global::Avalonia.Styling.Style();
            context.PushParent(style);
            style.Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Button)), "Once-ButtonGreen");
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty;
            staticResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("OnceColor-GreenSelected");
            context.ProvideTargetProperty = XamlIlHelpers.bip();
            setter.Value = staticResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty,
            Value = new global::Avalonia.Thickness(0, 0, 0, 0)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.ContentControl.HorizontalContentAlignmentProperty,
            Value = global::Avalonia.Layout.HorizontalAlignment.Center});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.ContentControl.VerticalContentAlignmentProperty,
            Value = global::Avalonia.Layout.VerticalAlignment.Center});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty,
            Value = new global::Avalonia.Thickness(4, 4, 4, 4)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Input.InputElement.CursorProperty,
            Value = new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.Hand)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Layout.Layoutable.VerticalAlignmentProperty,
            Value = global::Avalonia.Layout.VerticalAlignment.Stretch});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Layout.Layoutable.HorizontalAlignmentProperty,
            Value = global::Avalonia.Layout.HorizontalAlignment.Stretch});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.CornerRadiusProperty,
            Value = new global::Avalonia.CornerRadius(5, 5, 5, 5)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty,
            Value = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate {Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&XamlClosure_6.Build_8, context)}});
            context.PopParent();
            styles.Add(style);

            style = new global::Avalonia.Styling.Style();
            context.PushParent(style);
            style.Selector = global::Avalonia.Styling.Selectors.OfType(
            global::Avalonia.Styling.Selectors.Template(
            global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Class(
            global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Button)), 
            "Once-ButtonGreen"), ":pointerover")), typeof(global::Avalonia.Controls.Presenters.ContentPresenter));
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Presenters.ContentPresenter.BackgroundProperty;
            staticResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("OnceColor-GreenDark");
            context.ProvideTargetProperty = XamlIlHelpers.bip();
            setter.Value = staticResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Presenters.ContentPresenter.ForegroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)});
            context.PopParent();
            styles.Add(style);

            style = new global::Avalonia.Styling.Style();
            context.PushParent(style);
            style.Selector = global::Avalonia.Styling.Selectors.OfType(
            global::Avalonia.Styling.Selectors.Template(
            global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Class(
            global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Button)), 
            "Once-ButtonGreen"), ":disabled")), typeof(global::Avalonia.Controls.Presenters.ContentPresenter));
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Presenters.ContentPresenter.BackgroundProperty;
            staticResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("OnceColor-GreenDark");
            context.ProvideTargetProperty = XamlIlHelpers.bip();
            setter.Value = staticResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Presenters.ContentPresenter.ForegroundProperty;
            staticResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("OnceColor-GreyLight");
            context.ProvideTargetProperty = XamlIlHelpers.bip();
            setter.Value = staticResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
            context.PopParent();
            styles.Add(style);

            style = new global::Avalonia.Styling.Style();
            context.PushParent(style);
            style.Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Button)), "Once-ButtonGreyBorder");
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty,
            Value = new global::Avalonia.Thickness(1, 1, 1, 1)});
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty;
            staticResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("OnceColor-GreyLight");
            context.ProvideTargetProperty = XamlIlHelpers.bip();
            setter.Value = staticResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.ContentControl.HorizontalContentAlignmentProperty,
            Value = global::Avalonia.Layout.HorizontalAlignment.Center});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.ContentControl.VerticalContentAlignmentProperty,
            Value = global::Avalonia.Layout.VerticalAlignment.Center});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty,
            Value = new global::Avalonia.Thickness(4, 4, 4, 4)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Input.InputElement.CursorProperty,
            Value = new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.Hand)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Layout.Layoutable.VerticalAlignmentProperty,
            Value = global::Avalonia.Layout.VerticalAlignment.Stretch});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Layout.Layoutable.HorizontalAlignmentProperty,
            Value = global::Avalonia.Layout.HorizontalAlignment.Stretch});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty,
            Value = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate {Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&XamlClosure_6.Build_9, context)}});
            context.PopParent();
            styles.Add(style);

            style = new global::Avalonia.Styling.Style{Selector = global::Avalonia.Styling.Selectors.Class(
            global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(
            null, typeof(global::Avalonia.Controls.Button)), "Once-ButtonGreyBorder"), ":pointerover")};
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)});
            styles.Add(style);

            style = new global::Avalonia.Styling.Style();
            context.PushParent(style);
            style.Selector = global::Avalonia.Styling.Selectors.OfType(
            global::Avalonia.Styling.Selectors.Template(
            global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Class(
            global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Button)), 
            "Once-ButtonGreyBorder"), ":pointerover")), typeof(global::Avalonia.Controls.Presenters.ContentPresenter));
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Presenters.ContentPresenter.BackgroundProperty;
            staticResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("OnceColor-Grey");
            context.ProvideTargetProperty = XamlIlHelpers.bip();
            setter.Value = staticResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Presenters.ContentPresenter.ForegroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)});
            context.PopParent();
            styles.Add(style);

            style = new global::Avalonia.Styling.Style();
            context.PushParent(style);
            style.Selector = global::Avalonia.Styling.Selectors.OfType(
            global::Avalonia.Styling.Selectors.Descendant(global::Avalonia.Styling.Selectors.Class(
            global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(
            null, typeof(global::Avalonia.Controls.Button)), "Once-ButtonGreyBorder"), ":pointerover")), 
            typeof(global::Avalonia.Controls.Border));
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Border.BackgroundProperty;
            staticResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("OnceColor-Grey");
            context.ProvideTargetProperty = XamlIlHelpers.bip();
            setter.Value = staticResource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            context.PopParent();
            style.Add(setter);
            context.PopParent();
            styles.Add(style);

            style = new global::Avalonia.Styling.Style();
            context.PushParent(style);
            style.Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.TextBox)), "Once-TextboxDark");
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Input.InputElement.CursorProperty,
            Value = new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.Ibeam)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4282927692)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4285230704)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.TextBox.CaretBrushProperty,
            Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4285230704)});
            style.Add(new global::Avalonia.Styling.Setter{Property = global::Avalonia.Controls.TextBox.VerticalContentAlignmentProperty,
            Value = global::Avalonia.Layout.VerticalAlignment.Center});
            setter = new global::Avalonia.Styling.Setter();
            context.PushParent(setter);
            setter.Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty;
            template = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate();
            context.PushParent(template);
            template.Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&XamlClosure_6.Build_10, context);
            context.PopParent();
            setter.Value = template;
            context.PopParent();
            style.Add(setter);
            context.PopParent();
            styles.Add(style);
            context.PopParent();
            context.AvaloniaNameScope.Complete();
        }
    }
}
