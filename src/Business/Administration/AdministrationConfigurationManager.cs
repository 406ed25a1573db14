namespace TrackIt.Business.Administration
{
    /// <summary>
    /// The administration settings.
    /// </summary>
    public class AdministrationConfigurationManager
    {
        /// <summary>
        /// Gets the settings of notification e-mail.
        /// </summary>
        public EmailNotificationConfiguration EmailNotificationConfiguration
        {
            get
            {
                return new EmailNotificationConfiguration();
            }
        }
    }
}
