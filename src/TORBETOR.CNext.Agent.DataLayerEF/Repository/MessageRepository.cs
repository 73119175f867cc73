/*
 * Deletes job-monitoring messages together with their Field and Hop rows, either by marking
 * tracked entities on the shared context or with raw SQL on a new context. Cascade deletes are
 * off, so each path deletes the child rows before the Message rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Domain;

namespace TORBETOR.CNext.Agent.DataLayerEF.Repository
{
	public class MessageRepository : BaseRepository<Message, int>, IMessageRepository<Message>
    {
        public MessageRepository(CNextAgentDbContext context)
            : base(context)
        {
        }

        public override void Update(Message entity)
        {
            throw new NotImplementedException();
        }

        public override void Remove(Message entity)
        {
            // Attaching the children makes the context track them so that RemoveRange can mark
            // them deleted; the deletes run at the next SaveChanges.
            foreach (var field in entity.Fields)
            {
                Context.Fields.Attach(field);
            }

            foreach (var hop in entity.Hops)
            {
                Context.Hops.Attach(hop);
            }

            // With cascade deletes off, removing only the message would leave Field and Hop rows
            // that still reference it.
            Context.Fields.RemoveRange(entity.Fields);
            Context.Hops.RemoveRange(entity.Hops);
            base.Remove(entity);
        }

        public void CleanOldMessage()
        {
            // A separate unit of work reads the threshold, and a separate context runs the
            // deletes, so these statements do not involve this repository's pending changes.
            using (var unitOfWork = new UnitOfWork())
            {
                using (var context = new CNextAgentDbContext())
                {
                    // Defaults to 0 days when the parameter is missing; with the seeded 7, the
                    // condition keeps rows inserted within the last seven days, because GETDATE()
                    // - 7 subtracts days.
                    var messageThresholdInDays = unitOfWork.ConfigParamRepository.GetValue("ThresholdMessageToKeepInDays", 0);
                    var condition = "WHERE InsertionDate < GETDATE() -" + messageThresholdInDays;

                    var deleteFieldsRequest = "DELETE from Field where MessageSequenceNumber in (select SequenceNumber from Message " + condition + ")";
                    var deleteHopsRequest = "DELETE from Hop where MessageSequenceNumber in (select SequenceNumber from Message " + condition + ")";
                    var deleteMessageRequest = "DELETE from Message " + condition;

                    // The order matters: Field and Hop are deleted first, because their subqueries
                    // look up Message rows that must still exist.
                    context.Database.ExecuteSqlCommand(deleteFieldsRequest);
                    context.Database.ExecuteSqlCommand(deleteHopsRequest);
                    context.Database.ExecuteSqlCommand(deleteMessageRequest);
                }
            }
        }

        public void DeleteSentMessages(IEnumerable<Message> sentMessages)
        {
            // Sequence numbers 4 and 9 give "4,9", so the statements filter with
            // "MessageSequenceNumber in (4,9)" and "SequenceNumber in (4,9)" and run in the same
            // child-first order.
            string sequenceNumbers = String.Join(",", sentMessages.Select(msg => msg.SequenceNumber));
            string conditionOnMsgNumber = "WHERE MessageSequenceNumber in (" + sequenceNumbers + ")";
            string conditionOnSeqNumber = "WHERE SequenceNumber in (" + sequenceNumbers + ")";

            var deleteFieldsRequest = "DELETE from Field " + conditionOnMsgNumber;
            var deleteHopsRequest = "DELETE from Hop " + conditionOnMsgNumber;
            var deleteMessageRequest = "DELETE from Message " + conditionOnSeqNumber;


            using (var context = new CNextAgentDbContext())
            {
                context.Database.ExecuteSqlCommand(deleteFieldsRequest);
                context.Database.ExecuteSqlCommand(deleteHopsRequest);
                context.Database.ExecuteSqlCommand(deleteMessageRequest);
            }
        }
    }
}
