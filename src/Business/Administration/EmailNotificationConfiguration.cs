using TrackIt.Core.Configuration;

namespace TrackIt.Business.Administration
{
    /// <summary>
    /// The settings of notification e-mail.
    /// </summary>
    public class EmailNotificationConfiguration
    {
        #region Fields

        private const string FromAddressSettingKey = "EmailNotificationFromAddress";

        #endregion

        /// <summary>
        /// Gets the sender address of notification e-mail, from the EmailNotificationFromAddress
        /// setting.
        /// </summary>
        public string FromAddress
        {
            get
            {
                return RampComponentConfiguration.GetSetting(FromAddressSettingKey);
            }
        }
    }
}
