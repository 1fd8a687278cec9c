/*
 * Supplies the coach board view's display strings, visibility flags and selection state as
 * bindable properties. Each label getter picks its text the same way. With a common view model in
 * a non-web application, or with no common view model at all, it looks the text up through
 * Labels.GetLabel. In a web application it returns a fixed English literal. The selection and
 * tool-category setters store their value and then raise change notifications for dependent camera
 * properties. They also refresh the delete, copy and paste commands, so that state derived from
 * the selection stays in step. The visible-symbols setter hooks the collection so that any change
 * to it raises a property notification.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.VideoAnalyser.Localization;

namespace Once.CoachBoard.UI.Views.CoachBoard;

/// <summary>
/// Storing and displaying coach board drawings.
/// </summary>
public partial class CoachBoardViewModel : ViewModelBase
{
    #region Properties

    /// <summary>
    /// Each label getter below makes the same three-way choice. A null CommonViewModel and a
    /// non-web application both use the localized lookup, and only a web application gets the
    /// hard-coded English text. Changing one label therefore means touching the resource key in two
    /// places and the web literal in one. This property uses the key TacticalBoard_Toolbar_Delete
    /// and returns "Delete" for web.
    /// </summary>
    public string ToolbarDelete
    {
        get
        {
            // When no common view model is attached yet, the getter skips both inner branches and
            // falls through to the localized lookup at the end, so a missing context never yields
            // the web literal.
            if (CommonViewModel != null)
            {
                // Desktop path: the text comes from the label resources, so a translation change
                // there shows up here without code edits.
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TacticalBoard_Toolbar_Delete");
                }

                // Web path: the text is fixed English and bypasses Labels entirely, so editing the
                // resource entry has no effect in a web build.
                return "Delete";
            }

            // Same key as the desktop branch above; if the key is renamed, both calls must change
            // together or the two paths diverge.
            return Labels.GetLabel("TacticalBoard_Toolbar_Delete");
        }
    }

    /// <summary>
    /// Uses the key TacticalBoard_Toolbar_Text; web returns "Text".
    /// </summary>
    public string ToolbarTextSymbol
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TacticalBoard_Toolbar_Text");
                }

                return "Text";
            }

            return Labels.GetLabel("TacticalBoard_Toolbar_Text");
        }
    }

    /// <summary>
    /// The key here (Toolbar_ToolResize_Tooltip) does not follow the property name, so searching by
    /// property name will not find the resource entry; web returns "Resize".
    /// </summary>
    public string ToolbarToolResize
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("Toolbar_ToolResize_Tooltip");
                }

                return "Resize";
            }

            return Labels.GetLabel("Toolbar_ToolResize_Tooltip");
        }
    }

    /// <summary>
    /// Uses the key TacticalBoard_Toolbar_DesignPlayer; web returns "Player design".
    /// </summary>
    public string ToolbarDesignPlayer
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TacticalBoard_Toolbar_DesignPlayer");
                }

                return "Player design";
            }

            return Labels.GetLabel("TacticalBoard_Toolbar_DesignPlayer");
        }
    }

    /// <summary>
    /// The key is Toolbar_ToolPresentationMode_Tooltip rather than anything derived from the
    /// property name; web returns "Presentation mode".
    /// </summary>
    public string ToolbarPresentationMode
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("Toolbar_ToolPresentationMode_Tooltip");
                }

                return "Presentation mode";
            }

            return Labels.GetLabel("Toolbar_ToolPresentationMode_Tooltip");
        }
    }

    /// <summary>
    /// The playback tooltips map a ToolTip_ property to a TacticalBoard_-prefixed key with the same
    /// suffix, for example ToolTip_StepBakwardControl to TacticalBoard_StepBakwardControl; web
    /// returns "Step Backward".
    /// </summary>
    public string ToolTip_StepBakwardControl
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TacticalBoard_StepBakwardControl");
                }

                return "Step Backward";
            }

            return Labels.GetLabel("TacticalBoard_StepBakwardControl");
        }
    }

    /// <summary>
    /// Uses the key TacticalBoard_StepForwardControl; web returns "Step Forward".
    /// </summary>
    public string ToolTip_StepForwardControl
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TacticalBoard_StepForwardControl");
                }

                return "Step Forward";
            }

            return Labels.GetLabel("TacticalBoard_StepForwardControl");
        }
    }

    /// <summary>
    /// Uses the key TacticalBoard_PauseControl; web returns "Pause animation".
    /// </summary>
    public string ToolTip_PauseControl
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TacticalBoard_PauseControl");
                }

                return "Pause animation";
            }

            return Labels.GetLabel("TacticalBoard_PauseControl");
        }
    }

    /// <summary>
    /// Uses the key TacticalBoard_PlayControl; web returns "Play animation".
    /// </summary>
    public string ToolTip_PlayControl
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TacticalBoard_PlayControl");
                }

                return "Play animation";
            }

            return Labels.GetLabel("TacticalBoard_PlayControl");
        }
    }

    /// <summary>
    /// Uses the key TacticalBoard_AddNewFrameControl; web returns "Add new frame".
    /// </summary>
    public string ToolTip_AddNewFrameControl
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TacticalBoard_AddNewFrameControl");
                }

                return "Add new frame";
            }

            return Labels.GetLabel("TacticalBoard_AddNewFrameControl");
        }
    }

    /// <summary>
    /// Uses the key TacticalBoard_RemoveFrameControl; web returns "Remove frame".
    /// </summary>
    public string ToolTip_RemoveFrameControl
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TacticalBoard_RemoveFrameControl");
                }

                return "Remove frame";
            }

            return Labels.GetLabel("TacticalBoard_RemoveFrameControl");
        }
    }

    /// <summary>
    /// From here through NewTrainingDialog_Equipment, each property's resource key is identical to
    /// its own name. For these, the property name is enough to locate the resource entry.
    /// </summary>
    public string NewTrainingDialog_Title
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("NewTrainingDialog_Title");
                }

                return "Title";
            }

            return Labels.GetLabel("NewTrainingDialog_Title");
        }
    }

    /// <summary>
    /// Web text "Training objectives / goals" is longer than the key suggests, so a localized value
    /// may differ in wording from the web one.
    /// </summary>
    public string NewTrainingDialog_TrainingObjectives
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("NewTrainingDialog_TrainingObjectives");
                }

                return "Training objectives / goals";
            }

            return Labels.GetLabel("NewTrainingDialog_TrainingObjectives");
        }
    }

    public string NewTrainingDialog_Players
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("NewTrainingDialog_Players");
                }

                return "Players";
            }

            return Labels.GetLabel("NewTrainingDialog_Players");
        }
    }

    public string NewTrainingDialog_Space
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("NewTrainingDialog_Space");
                }

                return "Space";
            }

            return Labels.GetLabel("NewTrainingDialog_Space");
        }
    }

    public string NewTrainingDialog_Duration
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("NewTrainingDialog_Duration");
                }

                return "Duration";
            }

            return Labels.GetLabel("NewTrainingDialog_Duration");
        }
    }

    public string NewTrainingDialog_Intensity
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("NewTrainingDialog_Intensity");
                }

                return "Intensity";
            }

            return Labels.GetLabel("NewTrainingDialog_Intensity");
        }
    }

    public string NewTrainingDialog_Description
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("NewTrainingDialog_Description");
                }

                return "Description";
            }

            return Labels.GetLabel("NewTrainingDialog_Description");
        }
    }

    /// <summary>
    /// Web returns "Introduction / Warm up" for the key NewTrainingDialog_Introduction.
    /// </summary>
    public string NewTrainingDialog_Introduction
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("NewTrainingDialog_Introduction");
                }

                return "Introduction / Warm up";
            }

            return Labels.GetLabel("NewTrainingDialog_Introduction");
        }
    }

    public string NewTrainingDialog_MainPart
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("NewTrainingDialog_MainPart");
                }

                return "Main part";
            }

            return Labels.GetLabel("NewTrainingDialog_MainPart");
        }
    }

    /// <summary>
    /// Key and property name are identical (Toolbar_ToolImportImage_Tooltip); web returns "Import
    /// image".
    /// </summary>
    public string Toolbar_ToolImportImage_Tooltip
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("Toolbar_ToolImportImage_Tooltip");
                }

                return "Import image";
            }

            return Labels.GetLabel("Toolbar_ToolImportImage_Tooltip");
        }
    }

    public string NewTrainingDialog_Finishing
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("NewTrainingDialog_Finishing");
                }

                return "Finishing";
            }

            return Labels.GetLabel("NewTrainingDialog_Finishing");
        }
    }

    public string NewTrainingDialog_Equipment
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("NewTrainingDialog_Equipment");
                }

                return "Equipment";
            }

            return Labels.GetLabel("NewTrainingDialog_Equipment");
        }
    }

    /// <summary>
    /// The text-edit context menu labels use their own keys, separate from the CoachBoard_MenuItem
    /// ones. "Cut", "Copy" and "Paste" here can be translated independently of the board menu's
    /// "Copy" and "Paste".
    /// </summary>
    public string TextEditElement_MenuItem_Cut
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TextEditElement_MenuItem_Cut");
                }

                return "Cut";
            }

            return Labels.GetLabel("TextEditElement_MenuItem_Cut");
        }
    }

    public string TextEditElement_MenuItem_Copy
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TextEditElement_MenuItem_Copy");
                }

                return "Copy";
            }

            return Labels.GetLabel("TextEditElement_MenuItem_Copy");
        }
    }

    public string TextEditElement_MenuItem_Paste
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TextEditElement_MenuItem_Paste");
                }

                return "Paste";
            }

            return Labels.GetLabel("TextEditElement_MenuItem_Paste");
        }
    }

    /// <summary>
    /// The board context menu labels use keys equal to their property names. Start and stop pulsate
    /// are separate entries with separate web literals.
    /// </summary>
    public string CoachBoard_MenuItem_StartPulsate
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("CoachBoard_MenuItem_StartPulsate");
                }

                return "Start Pulsate";
            }

            return Labels.GetLabel("CoachBoard_MenuItem_StartPulsate");
        }
    }

    public string CoachBoard_MenuItem_Group
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("CoachBoard_MenuItem_Group");
                }

                return "Group";
            }

            return Labels.GetLabel("CoachBoard_MenuItem_Group");
        }
    }

    public string CoachBoard_MenuItem_Ungroup
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("CoachBoard_MenuItem_Ungroup");
                }

                return "Ungroup";
            }

            return Labels.GetLabel("CoachBoard_MenuItem_Ungroup");
        }
    }

    /// <summary>
    /// Shares the web literal "Copy" with TextEditElement_MenuItem_Copy but looks up a different
    /// key on desktop.
    /// </summary>
    public string CoachBoard_MenuItem_Copy
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("CoachBoard_MenuItem_Copy");
                }

                return "Copy";
            }

            return Labels.GetLabel("CoachBoard_MenuItem_Copy");
        }
    }

    public string CoachBoard_MenuItem_Paste
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("CoachBoard_MenuItem_Paste");
                }

                return "Paste";
            }

            return Labels.GetLabel("CoachBoard_MenuItem_Paste");
        }
    }

    public string CoachBoard_MenuItem_StopPulsate
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("CoachBoard_MenuItem_StopPulsate");
                }

                return "Stop Pulsate";
            }

            return Labels.GetLabel("CoachBoard_MenuItem_StopPulsate");
        }
    }

    /// <summary>
    /// Web returns "Delete", the same literal as ToolbarDelete, while desktop reads
    /// CoachBoard_MenuItem_Delete instead of the toolbar key.
    /// </summary>
    public string CoachBoard_MenuItem_Delete
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("CoachBoard_MenuItem_Delete");
                }

                return "Delete";
            }

            return Labels.GetLabel("CoachBoard_MenuItem_Delete");
        }
    }

    public string CoachBoard_MenuItem_Rotate
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("CoachBoard_MenuItem_Rotate");
                }

                return "Rotate";
            }

            return Labels.GetLabel("CoachBoard_MenuItem_Rotate");
        }
    }

    public string CoachBoard_MenuItem_Edit
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("CoachBoard_MenuItem_Edit");
                }

                return "Edit";
            }

            return Labels.GetLabel("CoachBoard_MenuItem_Edit");
        }
    }

    /// <summary>
    /// The web wording "Bring to front" differs from the key name MoveToFront.
    /// </summary>
    public string CoachBoard_MenuItem_MoveToFront
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("CoachBoard_MenuItem_MoveToFront");
                }

                return "Bring to front";
            }

            return Labels.GetLabel("CoachBoard_MenuItem_MoveToFront");
        }
    }

    /// <summary>
    /// The web wording "Send to back" pairs with the key MoveBehind.
    /// </summary>
    public string CoachBoard_MenuItem_MoveBehind
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("CoachBoard_MenuItem_MoveBehind");
                }

                return "Send to back";
            }

            return Labels.GetLabel("CoachBoard_MenuItem_MoveBehind");
        }
    }

    public string CoachBoard_MenuItem_Layer
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("CoachBoard_MenuItem_Layer");
                }

                return "Layer";
            }

            return Labels.GetLabel("CoachBoard_MenuItem_Layer");
        }
    }

    /// <summary>
    /// Web returns "Bring forward" for the key CoachBoard_MenuItem_MoveForward.
    /// </summary>
    public string CoachBoard_MenuItem_MoveForward
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("CoachBoard_MenuItem_MoveForward");
                }

                return "Bring forward";
            }

            return Labels.GetLabel("CoachBoard_MenuItem_MoveForward");
        }
    }

    public string CoachBoard_MenuItem_MoveBackward
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("CoachBoard_MenuItem_MoveBackward");
                }

                return "Send beckward";
            }

            return Labels.GetLabel("CoachBoard_MenuItem_MoveBackward");
        }
    }

    /// <summary>
    /// Appends the selected symbol's layer to the label. With layer 3 on the web path the result is
    /// "Current Layer: 3". When CanvasViewControl or its selection is null, the conditional access
    /// yields null and the concatenation adds nothing, leaving just the label.
    /// </summary>
    public string CoachBoard_MenuItem_CurrentLayer
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    // Unlike the web branch, the desktop text relies on the resource value to
                    // supply any separator between the label and the layer number.
                    return Labels.GetLabel("CoachBoard_MenuItem_CurrentLayer") + CanvasViewControl?.SelectedDrawingSymbol?.Layer;
                }

                // The web literal carries its own ": " separator before the appended layer.
                return "Current Layer: " + CanvasViewControl?.SelectedDrawingSymbol?.Layer;
            }

            // Same composition as the desktop branch, so with no common view model the layer is
            // still appended.
            return Labels.GetLabel("CoachBoard_MenuItem_CurrentLayer") + CanvasViewControl?.SelectedDrawingSymbol?.Layer;
        }
    }

    /// <summary>
    /// Shares the web literal "Font Size" with TextEdit_FontSize_Tooltip but reads a different
    /// resource key on desktop.
    /// </summary>
    public string TextEditElement_MenuItem_FontSize
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TextEditElement_MenuItem_FontSize");
                }

                return "Font Size";
            }

            return Labels.GetLabel("TextEditElement_MenuItem_FontSize");
        }
    }

    /// <summary>
    /// The image-symbol menu labels use keys equal to their property names. Web returns "Center
    /// Image", "Fit to canvas" and "Fill canvas" respectively.
    /// </summary>
    public string ImageSymbol_MenuItem_CenterImage
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("ImageSymbol_MenuItem_CenterImage");
                }

                return "Center Image";
            }

            return Labels.GetLabel("ImageSymbol_MenuItem_CenterImage");
        }
    }

    public string ImageSymbol_MenuItem_FitToCanvas
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("ImageSymbol_MenuItem_FitToCanvas");
                }

                return "Fit to canvas";
            }

            return Labels.GetLabel("ImageSymbol_MenuItem_FitToCanvas");
        }
    }

    public string ImageSymbol_MenuItem_FillCanvas
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("ImageSymbol_MenuItem_FillCanvas");
                }

                return "Fill canvas";
            }

            return Labels.GetLabel("ImageSymbol_MenuItem_FillCanvas");
        }
    }

    /// <summary>
    /// The unlock and lock aspect-ratio labels are two separate properties with separate keys. This
    /// getter does not choose between them.
    /// </summary>
    public string ImageSymbol_MenuItem_UnLockAspectRatio
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("ImageSymbol_MenuItem_UnLockAspectRatio");
                }

                return "Unlock aspect ratio";
            }

            return Labels.GetLabel("ImageSymbol_MenuItem_UnLockAspectRatio");
        }
    }

    public string ImageSymbol_MenuItem_LockAspectRatio
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("ImageSymbol_MenuItem_LockAspectRatio");
                }

                return "Lock aspect ratio";
            }

            return Labels.GetLabel("ImageSymbol_MenuItem_LockAspectRatio");
        }
    }

    /// <summary>
    /// Web returns "Opacity %", while TextEdit_TextBackgroundColorOpacity_Tooltip returns plain
    /// "Opacity" under its own key.
    /// </summary>
    public string TextEditElement_MenuItem_Opacity
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TextEditElement_MenuItem_Opacity");
                }

                return "Opacity %";
            }

            return Labels.GetLabel("TextEditElement_MenuItem_Opacity");
        }
    }

    /// <summary>
    /// The text-edit toolbar tooltips use keys equal to their property names, each with a matching
    /// English web literal.
    /// </summary>
    public string TextEdit_FontFamily_Tooltip
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TextEdit_FontFamily_Tooltip");
                }

                return "Font Family";
            }

            return Labels.GetLabel("TextEdit_FontFamily_Tooltip");
        }
    }

    public string TextEdit_FontSize_Tooltip
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TextEdit_FontSize_Tooltip");
                }

                return "Font Size";
            }

            return Labels.GetLabel("TextEdit_FontSize_Tooltip");
        }
    }

    public string TextEdit_TextAlignment_Tooltip
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TextEdit_TextAlignment_Tooltip");
                }

                return "Text Alignment";
            }

            return Labels.GetLabel("TextEdit_TextAlignment_Tooltip");
        }
    }

    public string TextEdit_TextColor_Tooltip
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TextEdit_TextColor_Tooltip");
                }

                return "Text Color";
            }

            return Labels.GetLabel("TextEdit_TextColor_Tooltip");
        }
    }

    public string TextEdit_TextBackgroundColor_Tooltip
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TextEdit_TextBackgroundColor_Tooltip");
                }

                return "Background Color";
            }

            return Labels.GetLabel("TextEdit_TextBackgroundColor_Tooltip");
        }
    }

    public string TextEdit_TextBackgroundColorOpacity_Tooltip
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TextEdit_TextBackgroundColorOpacity_Tooltip");
                }

                return "Opacity";
            }

            return Labels.GetLabel("TextEdit_TextBackgroundColorOpacity_Tooltip");
        }
    }

    public string TextEdit_ShineColor_Tooltip
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TextEdit_ShineColor_Tooltip");
                }

                return "Shine Color";
            }

            return Labels.GetLabel("TextEdit_ShineColor_Tooltip");
        }
    }

    public string TextEdit_LineSpacing_Tooltip
    {
        get
        {
            if (CommonViewModel != null)
            {
                if (!CommonViewModel.ApplicationTypeIsWeb)
                {
                    return Labels.GetLabel("TextEdit_LineSpacing_Tooltip");
                }

                return "Line Spacing";
            }

            return Labels.GetLabel("TextEdit_LineSpacing_Tooltip");
        }
    }

    /// <summary>
    /// Truth table: with no common view model, the result is true. On desktop with
    /// IsCoachBoardRunFromDrawView false, it is true. In a web application, or when the board was
    /// started from the draw view, it is false. The value is computed on every read and is not
    /// cached.
    /// </summary>
    public bool IsBackArrowVisible
    {
        get
        {
            // The null test comes first, so the member accesses on CommonViewModel are only
            // reached when it exists.
            if (CommonViewModel == null || (!CommonViewModel.ApplicationTypeIsWeb &&
                CommonViewModel.IsCoachBoardRunFromDrawView == false))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// True whenever the application is not web, and also true with no common view model. Only a
    /// web application hides it.
    /// </summary>
    public bool IsPresentationWindowVisible
    {
        get
        {
            if (CommonViewModel != null && (!CommonViewModel.ApplicationTypeIsWeb))
            {
                return true;
            }

            // Reached either with a web application, giving false, or with no common view model,
            // giving true.
            return CommonViewModel == null;
        }
    }

    /// <summary>
    /// Gets or sets the selected drawing tool category.
    /// </summary>
    public DrawingToolCategory SelectedDrawingToolCategory
    {
        get
        {
            return this.selectedDrawingToolCategory;
        }

        set
        {
            // The field is stored before notifying so that bindings re-reading
            // SelectedDrawingToolCategory see the new value.
            this.selectedDrawingToolCategory = value;
            this.OnPropertyChanged(nameof(this.SelectedDrawingToolCategory));
            // IsResizeToolActive is notified here and again through its own setter below. The
            // assignment that follows decides its final value.
            this.OnPropertyChanged(nameof(IsResizeToolActive));

            // A null category leaves CurrentToolbarTool unchanged. Assigning only when the tool
            // differs avoids re-setting the same tool.
            if (value != null && value.DrawingTool != this.CurrentToolbarTool)
            {
                this.CurrentToolbarTool = value.DrawingTool;
            }

            // The resize flag follows the current toolbar tool, not the category. With a null
            // category, the previously active tool still decides the flag.
            if (this.CurrentToolbarTool is SelectionTool)
            {
                this.IsResizeToolActive = true;
            }
            else
            {
                this.IsResizeToolActive = false;
            }
        }
    }

    /// <summary>
    /// Gets the current video time in seconds.
    /// </summary>
    public double CurrentVideoTime
    {
        get
        {
            // Adds the stopwatch's running time to a fixed offset. For example, OffsetTime 10 with
            // 2.5 seconds elapsed gives 12.5. While the stopwatch is stopped, the value stays
            // constant.
            return this.OffsetTime + this.AnimationStopwatch.Elapsed.TotalSeconds;
        }
    }

    /// <summary>
    /// Gets or sets the visible drawings.
    /// </summary>
    public ObservableCollection<DrawingSymbol> VisibleDrawingSymbols
    {
        get
        {
            return this.visibleDrawingSymbols;
        }

        set
        {
            // The new collection is stored even when null, and the property notification is raised
            // in both cases.
            this.visibleDrawingSymbols = value;

            if (this.visibleDrawingSymbols != null)
            {
                // Removing the handler before adding it keeps exactly one subscription when the
                // same collection is assigned again. Without this step, each change would raise
                // duplicate notifications.
                this.visibleDrawingSymbols.CollectionChanged -= this.OnVisibleDrawingSymbolsCollectionChanged;
                this.visibleDrawingSymbols.CollectionChanged += this.OnVisibleDrawingSymbolsCollectionChanged;
            }

            this.OnPropertyChanged(nameof(this.VisibleDrawingSymbols));
        }
    }

    /// <summary>
    /// Gets or sets the selected <see cref="DrawingSymbol"/>.
    /// </summary>
    public DrawingSymbol SelectedDrawingSymbol
    {
        get
        {
            return this.selectedDrawingSymbol;
        }
        set
        {
            // The field is set and announced before the camera state is updated, so listeners of
            // SelectedDrawingSymbol may read the camera values from the previous selection.
            this.selectedDrawingSymbol = value;
            this.OnPropertyChanged(nameof(this.SelectedDrawingSymbol));

            if (value != null)
            {
                // Takes the camera settings from the symbol's element. It falls back to the
                // default 2D camera when the symbol has no element or the element has no camera
                // info.
                this.CameraInfo = value.Element?.CameraInfo ?? DBCameraInfo.Default2D;

                // EquipmentPicker
                if (this.DrawingSymbol != null && this.DrawingSymbol.IsEquipmentSymbol == false)
                {
                    // Clears the equipment picker's choice when DrawingSymbol is set and is not an
                    // equipment symbol. When DrawingSymbol is null, the previous choice is kept.
                    this.SelectedEquipmentSymbol = string.Empty;
                }
            }  
            else
            {
                // Clearing the selection resets the camera to the default 2D settings, so the
                // camera controls do not keep the old symbol's values.
                this.CameraInfo = DBCameraInfo.Default2D;
            }

            // These notifications make bindings re-read the camera-derived properties after
            // CameraInfo has changed.
            this.OnPropertyChanged(nameof(this.CameraHeight));
            this.OnPropertyChanged(nameof(this.Rotation));
            this.OnPropertyChanged(nameof(this.CameraFOV));
            this.OnPropertyChanged(nameof(this.CameraDistance));
            this.OnPropertyChanged(nameof(this.CameraTiltAngle));
            this.OnPropertyChanged("IsChromaKeyOn");

            // Commands
            this.DeleteSymbolCommand.RaiseCanExecuteChanged();
            // The delete, copy and paste commands are re-queried so that their enabled state
            // follows the new selection.
            this.CopySelectedSymbolsCommand.RaiseCanExecuteChanged();
            this.PasteSelectedSymbolsCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Setting the multi-selection raises the same camera and command notifications as
    /// SelectedDrawingSymbol. It does not touch CameraInfo or the equipment picker.
    /// </summary>
    public List<DrawingSymbol> SelectedDrawingSymbols
    {
        get
        {
            return this.selectedDrawingSymbols;
        }
        set
        {
            // The list reference is stored as given. Adding to or removing from it later raises no
            // notification, because only this setter triggers the updates below.
            this.selectedDrawingSymbols = value;
            this.OnPropertyChanged(nameof(this.SelectedDrawingSymbols));

            // The camera values are re-announced so that bindings refresh, even though this setter
            // does not change CameraInfo itself.
            this.OnPropertyChanged(nameof(this.CameraHeight));
            this.OnPropertyChanged(nameof(this.Rotation));
            this.OnPropertyChanged(nameof(this.CameraFOV));
            this.OnPropertyChanged(nameof(this.CameraDistance));
            this.OnPropertyChanged(nameof(this.CameraTiltAngle));
            this.OnPropertyChanged("IsChromaKeyOn");

            // Commands
            this.DeleteSymbolCommand.RaiseCanExecuteChanged();
            // Re-querying the copy and paste commands lets their enabled state reflect the new
            // multi-selection.
            this.CopySelectedSymbolsCommand.RaiseCanExecuteChanged();
            this.PasteSelectedSymbolsCommand.RaiseCanExecuteChanged();
        }
    }

    public string SelectedEquipmentSymbol
    {
        get
        {
            return this.selectedEquipmentSymbol;
        }
        set
        {
            // Set to string.Empty by the SelectedDrawingSymbol setter when a non-equipment symbol
            // is selected.
            this.selectedEquipmentSymbol = value;
            this.OnPropertyChanged(nameof(this.SelectedEquipmentSymbol));
        }
    }
    #endregion

    /// <summary>
    /// Raises the visible drawing symbols collection changed event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/>.</param>
    private void OnVisibleDrawingSymbolsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Every add, remove, replace or reset on the visible collection raises one PropertyChanged
        // named after this handler. The change details in e are not examined.
        this.OnPropertyChanged(nameof(this.OnVisibleDrawingSymbolsCollectionChanged));
    }
}
