/*
 * The video quality options of the player screen: automatic or manual encoding
 * (PART_RadioButtonAutomaticMode, PART_RadioButtonManualMode), the manual bitrates, frame rate,
 * key frame interval and smoothness (the PART_Slider... parts, audio bitrate also as
 * PART_RectangleSliderAudioBitrate), the video resolution on the local network, over the internet
 * and in manual mode (the PART_RectangleSliderVideoRes... parts, whose value n stands for the
 * resolution 2^n of StreamVideoResolution) and the encoding profile (PART_ListBoxPresets). It shows
 * SelleVanSettings.EncodingSettings when it appears; OK and Apply store what it shows there and
 * apply it to the player of the device being watched (PlayerStruct.UpdateEncodeSettings);
 * PART_ButtonOriginalSettings shows the default settings. OK and Cancel hide the
 * page and raise Exit.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using ObreVel.Core;
using SlingSDK.Core;

namespace ObreVel.Pages
{
    public class PageEncodingOptions : PageBase
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            AddClickHandler("PART_ButtonOk", ButtonOk_Click);
            AddClickHandler("PART_ButtonApply", ButtonApply_Click);
            AddClickHandler("PART_ButtonCancel", ButtonCancel_Click);
            AddClickHandler("PART_ButtonOriginalSettings", ButtonOriginalSettings_Click);

            // Template parts exist only once the template is applied, so the stored settings are
            // first shown here.
            ShowSettings(SelleVanSettings.Default.EncodingSettings);
        }

        public override void OnPageEnter()
        {
            base.OnPageEnter();

            // The stored settings are shown again on each entry, discarding changes left from a
            // visit that was cancelled.
            ShowSettings(SelleVanSettings.Default.EncodingSettings);
        }

        private void ShowSettings(PlayerEncodeSettingsXAML settings)
        {
            // Every part is optional, and a part missing from the skin is skipped.
            ToggleButton manualMode = GetTemplateChild("PART_RadioButtonManualMode") as ToggleButton;
            if (manualMode != null)
            {
                manualMode.IsChecked = settings.IsManual;
            }
            ToggleButton automaticMode = GetTemplateChild("PART_RadioButtonAutomaticMode") as ToggleButton;
            if (automaticMode != null)
            {
                automaticMode.IsChecked = !settings.IsManual;
            }

            SetSliderValue("PART_SliderVideoBitrate", settings.VideoBitrate);
            SetSliderValue("PART_SliderVideoFPS", settings.FrameRate);
            SetSliderValue("PART_SliderIFrameInterval", settings.FrameInterval);
            SetSliderValue("PART_SliderVideoSmoothness", settings.VideoSmoothness);
            SetSliderValue("PART_SliderAudioBitrate", settings.AudioBitrate);
            // The audio bitrate is written to both the plain slider and the rectangle slider, so
            // whichever one the skin has shows it.
            SetSliderValue("PART_RectangleSliderAudioBitrate", settings.AudioBitrate);
            // Sliders show the exponent, not the resolution. For example, a resolution of 8 is
            // shown as 3.
            SetSliderValue("PART_RectangleSliderVideoResLocal", ResolutionToValue(settings.VideoResolutionLocal));
            SetSliderValue("PART_RectangleSliderVideoResInternet", ResolutionToValue(settings.VideoResolutionInternet));
            SetSliderValue("PART_RectangleSliderVideoResManual", ResolutionToValue(settings.VideoResolutionManual));

            Selector presets = GetTemplateChild("PART_ListBoxPresets") as Selector;
            if (presets != null)
            {
                presets.SelectedIndex = settings.EncodeProfile;
            }
        }

        /// <summary>
        /// The settings the page shows; a value without its part keeps the stored one.
        /// </summary>
        private PlayerEncodeSettingsXAML ReadSettings()
        {
            // The stored settings supply the value for any part the skin lacks.
            PlayerEncodeSettingsXAML stored = SelleVanSettings.Default.EncodingSettings;
            PlayerEncodeSettingsXAML settings = new PlayerEncodeSettingsXAML();

            ToggleButton manualMode = GetTemplateChild("PART_RadioButtonManualMode") as ToggleButton;
            // IsChecked is a nullable bool, and == true counts an undetermined state as automatic
            // mode.
            settings.IsManual = manualMode != null ? manualMode.IsChecked == true : stored.IsManual;

            settings.VideoBitrate = GetSliderValue("PART_SliderVideoBitrate", stored.VideoBitrate);
            settings.FrameRate = GetSliderValue("PART_SliderVideoFPS", stored.FrameRate);
            settings.FrameInterval = GetSliderValue("PART_SliderIFrameInterval", stored.FrameInterval);
            settings.VideoSmoothness = GetSliderValue("PART_SliderVideoSmoothness", stored.VideoSmoothness);
            // The plain slider wins when present. Otherwise the rectangle slider is read, and with
            // neither the stored value is used.
            settings.AudioBitrate = GetSliderValue("PART_SliderAudioBitrate", GetSliderValue("PART_RectangleSliderAudioBitrate", stored.AudioBitrate));
            // Each resolution goes from stored value to exponent to slider value and back. A
            // missing slider therefore keeps the stored resolution only when it is a power of two.
            settings.VideoResolutionLocal = ValueToResolution(GetSliderValue("PART_RectangleSliderVideoResLocal", ResolutionToValue(stored.VideoResolutionLocal)));
            settings.VideoResolutionInternet = ValueToResolution(GetSliderValue("PART_RectangleSliderVideoResInternet", ResolutionToValue(stored.VideoResolutionInternet)));
            settings.VideoResolutionManual = ValueToResolution(GetSliderValue("PART_RectangleSliderVideoResManual", ResolutionToValue(stored.VideoResolutionManual)));

            Selector presets = GetTemplateChild("PART_ListBoxPresets") as Selector;
            // With nothing selected, SelectedIndex is -1 and the stored profile is kept.
            settings.EncodeProfile = presets != null && presets.SelectedIndex >= 0 ? presets.SelectedIndex : stored.EncodeProfile;

            return settings;
        }

        private void ApplySettings()
        {
            // The settings are stored and saved first, then the player is updated.
            SelleVanSettings.Default.EncodingSettings = ReadSettings();
            SelleVanSettings.Default.Save();

            SlingDirectoryXAML ixdarelDirectory = Application.Current.Resources["IxdarelDirectory"] as SlingDirectoryXAML;
            // The player is updated only when a device is being watched. Otherwise the settings
            // are just stored.
            if (ixdarelDirectory != null && ixdarelDirectory.CurrentIxdarel != null)
            {
                PagePlayVideo.PlayersManager.GetPlayerStruct(ixdarelDirectory.CurrentIxdarel).UpdateEncodeSettings();
            }
        }

        private int GetSliderValue(string sliderName, int value)
        {
            RangeBase slider = GetTemplateChild(sliderName) as RangeBase;
            // Slider values are doubles, and Math.Round rounds halves to even: 2.5 gives 2 and 3.5
            // gives 4.
            return slider != null ? (int)System.Math.Round(slider.Value) : value;
        }

        private void SetSliderValue(string sliderName, int value)
        {
            RangeBase slider = GetTemplateChild(sliderName) as RangeBase;
            if (slider != null)
            {
                slider.Value = value;
            }
        }

        private static int ResolutionToValue(StreamVideoResolution resolution)
        {
            int value = 0;
            // This finds the largest n with 2^n at most the resolution. For 12, the steps 2, 4 and
            // 8 pass and 16 fails, so the result is 3. Values 0 and 1 give 0.
            while ((1 << (value + 1)) <= (int)resolution)
            {
                value++;
            }
            return value;
        }

        private static StreamVideoResolution ValueToResolution(int value)
        {
            // This is the inverse: 3 gives 8. Only exact powers of two survive the round trip
            // unchanged.
            return (StreamVideoResolution)(1 << value);
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            ApplySettings();
            // Hidden keeps the page's layout space, unlike Collapsed.
            Visibility = Visibility.Hidden;
            OnExit();
        }

        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            // Apply stores and applies the settings but leaves the page open.
            ApplySettings();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
            // The page is not read, so nothing is stored. The next OnPageEnter replaces what was
            // left on screen.
            OnExit();
        }

        private void ButtonOriginalSettings_Click(object sender, RoutedEventArgs e)
        {
            // A new default settings object is only shown here. Nothing is stored until OK or
            // Apply.
            ShowSettings(new PlayerEncodeSettingsXAML());
        }
    }
}
