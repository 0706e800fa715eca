/*
 * Clip'n'Sling steps. The timeline (TimelineControl.State) and the assistant (CNSAssistantWindow.State)
 * share this one enum, so one bound value drives both: each assistant page name stands for the
 * timeline state of the same step. Next and Back step the value by one, so the steps from
 * ClipAndSling_Disabled to ClipUploadingInProgress are consecutive, and the steps from
 * ThumbnailSelection on hide the playback thumb.
 */
namespace CalbeNia.WPF.SelleVanControls
{
    public enum ClipNSlingState
    {
        Normal,
        ClipAndSling_Disabled,
        ClipSelectionOpening,
        ClipSelection,
        ThumbnailSelection,
        ClipLaunching,
        ClipEditing,
        ClipUploadingInProgress,

        ShowAll = Normal,
        None = ClipAndSling_Disabled,
        Intro = ClipSelectionOpening,
        ClipMarkers = ClipSelection,
        ClipThumbnail = ThumbnailSelection,
        ClipTitle = ClipLaunching,
        ClipWIO = ClipEditing,
        ClipShare = ClipUploadingInProgress,

        Inactive = ClipAndSling_Disabled,
        disabled = ClipAndSling_Disabled,
        enabled = ClipSelectionOpening,
        ready = ClipUploadingInProgress
    }
}
