/*
 * Accepts version 1 notifications on the "notifications" route and stores them for sending. Post
 * checks the NotificationRequest through the injected IValidator, which
 * NotificationRequestValidator implements, then maps it to a Notification. Inside a unit of work
 * it ties that to the active venue's account, commits, and raises the notification manager's
 * HasMessageToSend flag, then answers 201 Created with a NotificationResponse. NotificationRequest
 * is the incoming shape, with nullable fields so absence can be detected, and NotificationResponse
 * is the HAL JSON reply, which defines value equality and a matching hash.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Web.Http;
using AutoMapper;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.CNext.Agent.Proxy.Properties;
using TORBETOR.Utility;
using TORBETOR.Utility.Validation;
using TORBETOR.Utility.Web.Model;
using TORBETOR.Utility.Web.Model.Hateoas;
using Microsoft.Web.Http;

namespace TORBETOR.CNext.Agent.Proxy.Monitoring.v1
{
    [ApiVersion("1")]
    public class NotificationController : ApiController
    {
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;
        private readonly IMessageManager<Notification> _notificationMessageManager;
        private readonly IValidator<NotificationRequest> _notificationRequestValidator;

        public NotificationController(IUnitOfWorkFactory unitOfWorkFactory, IMessageManager<Notification> notificationMessageManager, IValidator<NotificationRequest> notificationRequestValidator)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
            _notificationMessageManager = notificationMessageManager;
            _notificationRequestValidator = notificationRequestValidator;
        }

        [Route("notifications")]
        public HttpResponseMessage Post(NotificationRequest notificationMessageRequest)
        {
            // A null body is covered by the validator itself, which returns an invalid-JSON error
            // for it, so no separate null check is needed here.
            _notificationRequestValidator.Validate(notificationMessageRequest).EnsureIsValid();

            var notification = Mapper.Map<NotificationRequest, Notification>(notificationMessageRequest);

            using (var unitOfWork = _unitOfWorkFactory.CreateUnitOfWork())
            {
                var activeVenue = unitOfWork.VenueRepository.GetActiveVenue();
                // Same guards as the job endpoint: no active venue is linked_resource_not_found,
                // and a venue without an account is internal_server_error with the venue's name in
                // the message.
                if (activeVenue == null)
                {
                    throw new ControllerException(new Error(ErrorCode.linked_resource_not_found, Properties.Resources.NoActiveVenue));
                }

                if (activeVenue.Account == null)
                {
                    throw new ControllerException(new Error(ErrorCode.internal_server_error, string.Format(Properties.Resources.NoAccountToPostNotif, activeVenue.Name)));
                }

                // Replace Account by default account
                notification.Account = activeVenue.Account;

                // Add and Commit sit inside the using block, so the unit of work is disposed even
                // when either of them throws.
                unitOfWork.NotificationRepository.Add(notification);
                unitOfWork.Commit();

                // Raised only after Commit returns; a throwing commit leaves the flag unset.
                _notificationMessageManager.HasMessageToSend = true;
            }

            // The reply is mapped from the Notification after its Account was assigned, so that
            // value is available to the response mapping.
            return Request.CreateResponse(
                HttpStatusCode.Created,
                Mapper.Map<Notification, NotificationResponse >( notification));
        }
    }

    /// <summary>
    /// Checks the six required notification fields, Id, Type, Title, Message, CreationTime and
    /// SourceApplication, and adds one error for each that is missing. Every other field, including
    /// the lists and DetailedMessage, is optional and not checked. A null request yields only the
    /// invalid-JSON error.
    /// </summary>
    public class NotificationRequestValidator : IValidator<NotificationRequest>
    {
        public ValidationResult Validate(NotificationRequest notification)
        {
            var validationResult = new ValidationResult();

            if (notification == null)
            {
                validationResult.AddError(new ValidationError(Properties.Resources.InvalidJson));
                return validationResult;
            }

            if (!notification.Id.HasValue)
            {
                validationResult.AddError(new ValidationError(string.Format(Properties.Resources.MustSetField, "Id")));
            }

            if (!notification.Type.HasValue)
            {
                validationResult.AddError(new ValidationError(string.Format(Properties.Resources.MustSetField, "Type")));
            }

            // Title, Message and SourceApplication must contain a non-whitespace character; their
            // lengths are not limited here.
            if (string.IsNullOrWhiteSpace(notification.Title))
            {
                validationResult.AddError(new ValidationError(string.Format(Properties.Resources.MustSetField, "Title")));
            }

            if (string.IsNullOrWhiteSpace(notification.Message))
            {
                validationResult.AddError(new ValidationError(string.Format(Properties.Resources.MustSetField, "Message")));
            }

            // A timestamp that is present but equal to DateTimeOffset.MinValue is treated as
            // unset, so the type's minimum value is rejected just as a missing one is.
            if (!notification.CreationTime.HasValue || notification.CreationTime == DateTimeOffset.MinValue)
            {
                validationResult.AddError(new ValidationError(string.Format(Properties.Resources.MustSetField, "CreationTime")));
            }

            if (string.IsNullOrWhiteSpace(notification.SourceApplication))
            {
                validationResult.AddError(new ValidationError(string.Format(Properties.Resources.MustSetField, "SourceApplication")));
            }

            return validationResult;
        }
    }

    /// <summary>
    /// HAL JSON reply typed "Notification" with a self link to "notifications"; AccountId has no
    /// counterpart in NotificationRequest.
    /// </summary>
    [HalJsonType(Type = "Notification")]
    [HalJsonLink(Link = "notifications", Name = "self")]
    [DataContract]
    public class NotificationResponse : HalJsonModel
    {
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Serialized under the name "type", matching the request's Type property even though the
        /// C# name differs.
        /// </summary>
        [DataMember(Name = "type")]
        public NotificationType NotificationType { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string SourceApplication { get; set; }

        [DataMember]
        public string SourceService { get; set; }

        [DataMember]
        public DateTimeOffset CreationTime { get; set; }

        [DataMember]
        public string SourceObjectType { get; set; }

        [DataMember]
        public string SourceObjectId { get; set; }

        [DataMember]
        public string SourceObjectName { get; set; }

        [DataMember]
        public List<string> TargetedUsers { get; set; }

        [DataMember]
        public List<string> TargetedGroups { get; set; }

        [DataMember]
        public List<string> AvailableActions { get; set; }

        [DataMember]
        public string DetailedMessage { get; set; }

        [DataMember]
        public bool AllowHtml { get; set; }

        [DataMember]
        public string AccountId { get; set; }

        /// <summary>
        /// Compares every property: Id and CreationTime by value, NotificationType as an enum,
        /// strings with string.Equals, where two nulls count as equal, and the three lists through
        /// DeepEquals. other must not be null, which the public Equals ensures before calling.
        /// </summary>
        protected bool Equals(NotificationResponse other)
        {
            return Id.Equals(other.Id) && NotificationType == other.NotificationType && string.Equals(Title, other.Title) && string.Equals(Message, other.Message) && string.Equals(SourceApplication, other.SourceApplication) && string.Equals(SourceService, other.SourceService) && CreationTime.Equals(other.CreationTime) && string.Equals(SourceObjectType, other.SourceObjectType) && string.Equals(SourceObjectId, other.SourceObjectId) && string.Equals(SourceObjectName, other.SourceObjectName) && TargetedUsers.DeepEquals(other.TargetedUsers) && TargetedGroups.DeepEquals(other.TargetedGroups) && AvailableActions.DeepEquals(other.AvailableActions) && string.Equals(DetailedMessage, other.DetailedMessage) && AllowHtml.Equals(other.AllowHtml) && string.Equals(AccountId, other.AccountId);
        }

        /// <summary>
        /// Requires the exact same runtime type, so an instance of a derived class never equals a
        /// NotificationResponse even when all fields match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((NotificationResponse) obj);
        }

        /// <summary>
        /// Folds fields into the hash by multiplying by 397 and XOR-ing the next value. unchecked
        /// lets overflow wrap instead of throwing. For example, an Id hash of 1 and a
        /// NotificationType of 2 give 1*397 ^ 2 = 399. A null reference field contributes 0, and a
        /// list its count, so lists that DeepEquals finds equal hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = Id.GetHashCode();
                hashCode = (hashCode*397) ^ (int) NotificationType;
                hashCode = (hashCode*397) ^ (Title != null ? Title.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Message != null ? Message.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (SourceApplication != null ? SourceApplication.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (SourceService != null ? SourceService.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ CreationTime.GetHashCode();
                hashCode = (hashCode*397) ^ (SourceObjectType != null ? SourceObjectType.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (SourceObjectId != null ? SourceObjectId.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (SourceObjectName != null ? SourceObjectName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (TargetedUsers != null ? TargetedUsers.Count : 0);
                hashCode = (hashCode*397) ^ (TargetedGroups != null ? TargetedGroups.Count : 0);
                hashCode = (hashCode*397) ^ (AvailableActions != null ? AvailableActions.Count : 0);
                hashCode = (hashCode*397) ^ (DetailedMessage != null ? DetailedMessage.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ AllowHtml.GetHashCode();
                hashCode = (hashCode*397) ^ (AccountId != null ? AccountId.GetHashCode() : 0);
                return hashCode;
            }
        }
    }

    /// <summary>
    /// Id, Type and CreationTime are nullable so the validator can tell an absent field from a
    /// default value; AllowHtml is a plain bool, so leaving it out of the JSON leaves it false.
    /// </summary>
    [DataContract]
    public class NotificationRequest
    {
        [DataMember]
        public Guid? Id { get; set; }

        [DataMember]
        public NotificationType? Type { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string SourceApplication { get; set; }

        [DataMember]
        public string SourceService { get; set; }

        [DataMember]
        public DateTimeOffset? CreationTime { get; set; }

        [DataMember]
        public string SourceObjectType { get; set; }

        [DataMember]
        public string SourceObjectId { get; set; }

        [DataMember]
        public string SourceObjectName { get; set; }

        /// <summary>
        /// The lists may be null or empty, and the validator does not look at their contents.
        /// </summary>
        [DataMember]
        public List<string> TargetedUsers { get; set; }

        [DataMember]
        public List<string> TargetedGroups { get; set; }

        [DataMember]
        public List<string> AvailableActions { get; set; }

        [DataMember]
        public string DetailedMessage { get; set; }

        [DataMember]
        public bool AllowHtml { get; set; }
    }
}
