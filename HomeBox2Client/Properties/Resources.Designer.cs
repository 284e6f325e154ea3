namespace HomeBox2Client.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("HomeBox2Client.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string CaptionDiscarding => ResourceManager.GetString("CaptionDiscarding", Culture);

        internal static string CaptionReverting => ResourceManager.GetString("CaptionReverting", Culture);

        internal static string DateDescribeFormat => ResourceManager.GetString("DateDescribeFormat", Culture);

        internal static string GuestDefaultShareMessage => ResourceManager.GetString("GuestDefaultShareMessage", Culture);

        internal static string LabelDetailByte => ResourceManager.GetString("LabelDetailByte", Culture);

        internal static string LabelDetailFileSize => ResourceManager.GetString("LabelDetailFileSize", Culture);

        internal static string LabelDetailTotalSize => ResourceManager.GetString("LabelDetailTotalSize", Culture);

        internal static string LabelFieldEmail => ResourceManager.GetString("LabelFieldEmail", Culture);

        internal static string LabelFieldPassword => ResourceManager.GetString("LabelFieldPassword", Culture);

        internal static string MsgConnectionFailed => ResourceManager.GetString("MsgConnectionFailed", Culture);

        internal static string MsgDeleteOldFiles => ResourceManager.GetString("MsgDeleteOldFiles", Culture);

        internal static string MsgDownloadFaild => ResourceManager.GetString("MsgDownloadFaild", Culture);

        internal static string MsgEmptyPassword => ResourceManager.GetString("MsgEmptyPassword", Culture);

        internal static string MsgFileShareNG => ResourceManager.GetString("MsgFileShareNG", Culture);

        internal static string MsgInvalidEmail => ResourceManager.GetString("MsgInvalidEmail", Culture);

        internal static string MsgNotificationSave => ResourceManager.GetString("MsgNotificationSave", Culture);

        internal static string MsgPasswordContainsInvalidCharacter => ResourceManager.GetString("MsgPasswordContainsInvalidCharacter", Culture);

        internal static string MsgPasswordIsTooLong => ResourceManager.GetString("MsgPasswordIsTooLong", Culture);

        internal static string MsgPasswordIsTooShort => ResourceManager.GetString("MsgPasswordIsTooShort", Culture);

        internal static string MsgPathNotFound => ResourceManager.GetString("MsgPathNotFound", Culture);

        internal static string MsgPermissionSave => ResourceManager.GetString("MsgPermissionSave", Culture);

        internal static string MsgRequiredFiled => ResourceManager.GetString("MsgRequiredFiled", Culture);

        internal static string MsgRevertAgree => ResourceManager.GetString("MsgRevertAgree", Culture);

        internal static string MsgSaveFailed => ResourceManager.GetString("MsgSaveFailed", Culture);

        internal static string MsgTooLongTexts => ResourceManager.GetString("MsgTooLongTexts", Culture);

        internal static string MsgTooManyEmailAddresses => ResourceManager.GetString("MsgTooManyEmailAddresses", Culture);

        internal static string MsgTooManyFilesSpecified => ResourceManager.GetString("MsgTooManyFilesSpecified", Culture);
    }
}
