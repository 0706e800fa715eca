/*
 * Gives the texts for device models, availability states and stream video resolutions. The class
 * is internal, so only this assembly can read these constants.
 */
namespace ObreVel
{
    /// <summary>
    /// Every member is const, so its text is fixed into each place that uses it when the assembly
    /// is compiled.
    /// </summary>
    internal class StringConstants
    {

        #region Ixdarel Types
        public const string STR_IxdarelType_AV = "AV";
        public const string STR_IxdarelType_Classic = "Classic";
        public const string STR_IxdarelType_DevOnly = "DevOnly";
        public const string STR_IxdarelType_Pro = "Pro";
        public const string STR_IxdarelType_ProHD = "ProHD";
        public const string STR_IxdarelType_Projector = "Projector";
        public const string STR_IxdarelType_SModem = "SModem";
        public const string STR_IxdarelType_Solo = "Solo";
        public const string STR_IxdarelType_Tuner = "Tuner";
        public const string STR_IxdarelType_Version15 = "Version15";
        public const string STR_IxdarelType_Version16 = "Version16";
        public const string STR_IxdarelType_Unknown = "Unknown";
        /// <summary>
        /// This is the only model text with a space. The Unknown model text equals
        /// STR_IxdarelStatus_Unknown, so the bare string alone does not show which group it came
        /// from.
        /// </summary>
        public const string STR_IxdarelType_NotSpecified = "Not specified";
        #endregion

        #region Ixdarel Status
        /// <summary>
        /// There are three states: Busy, Available and Unknown.
        /// </summary>
        public const string STR_IxdarelStatus_Busy = "Busy";
        public const string STR_IxdarelStatus_Available = "Available";
        public const string STR_IxdarelStatus_Unknown = "Unknown";
        #endregion

        #region strins stream video resolution
        // Video resolution strings.
        public const string STR_StreamVideoResolution_Video128x96 = "128x96";
        /// <summary>
        /// Each resolution is the width, a lower-case x, then the height, with no spaces. They are
        /// listed by width and then height, so 320x240 comes before 320x480.
        /// </summary>
        public const string STR_StreamVideoResolution_Video160x120 = "160x120";
        public const string STR_StreamVideoResolution_Video176x120 = "176x120";
        public const string STR_StreamVideoResolution_Video224x176 = "224x176";
        public const string STR_StreamVideoResolution_Video256x192 = "256x192";
        public const string STR_StreamVideoResolution_Video320x240 = "320x240";
        public const string STR_StreamVideoResolution_Video320x480 = "320x480";
        public const string STR_StreamVideoResolution_Video352x240 = "352x240";
        public const string STR_StreamVideoResolution_Video448x240 = "448x240";
        public const string STR_StreamVideoResolution_Video640x240 = "640x240";
        public const string STR_StreamVideoResolution_Video640x480 = "640x480";
        #endregion
    }
}
