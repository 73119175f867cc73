/*
 * Deletes notifications with raw SQL on new contexts, either by age or by a list of ids.
 * Notifications have no child rows, so each path needs only one statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Domain;

namespace TORBETOR.CNext.Agent.DataLayerEF.Repository
{
	public class NotificationRepository : BaseRepository<Notification, int>, IMessageRepository<Notification>
    {
        public NotificationRepository(CNextAgentDbContext context)
            : base(context)
        {
        }

        public override void Update(Notification entity)
        {
            throw new NotImplementedException();
        }

        public void CleanOldMessage()
        {
            using (var unitOfWork = new UnitOfWork())
            {
                using (var context = new CNextAgentDbContext())
                {
                    // Uses the same retention parameter as messages, defaulting to 0 days; with 7,
                    // notifications inserted more than seven days ago are deleted.
                    var messageThresholdInDays = unitOfWork.ConfigParamRepository.GetValue("ThresholdMessageToKeepInDays", 0);
                    var deleteRequest = $"DELETE from Notification WHERE InsertionDate < GETDATE() - {messageThresholdInDays}";

                    context.Database.ExecuteSqlCommand(deleteRequest);
                }
            }
        }

        public void DeleteSentMessages(IEnumerable<Notification> sentMessages)
        {
            // Each id is quoted, so ids 3 and 5 give "WHERE Id in ('3','5')".
            string ids = String.Join(",", sentMessages.Select(msg => $"'{msg.Id}'"));
            string condition = "WHERE Id in (" + ids + ")";

            var deleteRequest = "DELETE from Notification " + condition;

            using (var context = new CNextAgentDbContext())
            {
                context.Database.ExecuteSqlCommand(deleteRequest);
            }
        }
    }
}
