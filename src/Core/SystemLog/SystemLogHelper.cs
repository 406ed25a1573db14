using System;
using System.Text.Json;

using TrackIt.Core.BOM.SystemLog;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.SystemLog
{
    /// <summary>
    /// Writes entries of the system log.
    /// </summary>
    public static class SystemLogHelper
    {
        /// <summary>
        /// Stores one SystemLog row, in its own database session, with the parameters in order
        /// as a JSON array.
        /// </summary>
        public static void Create(Context context, EventType eventType, int messageMetadataId, string[] parameters, string details)
        {
            DBSession dbSession = DBSession.OpenNew(null);

            try
            {
                dbSession.Execute("INSERT INTO SystemLog (Context, EventType, MessageMetadataId, Parameters, Details, CreateDate) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                                  context.ToString(), eventType.ToString(), messageMetadataId, JsonSerializer.Serialize(parameters), details, DateTime.Now);
            }
            finally
            {
                dbSession.Close();
            }
        }
    }
}
