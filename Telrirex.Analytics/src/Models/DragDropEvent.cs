using System;
using System.Reflection;
using System.Runtime.Serialization;
namespace Telrirex.Analytics.Models
{
    /// <summary>
    /// Analytics event model for user drag and drop interaction
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class DragDropEvent : EventModelBase, ISessionEvent
    {
        /// <summary>
        /// Gets or sets the name of the draggable item
        /// </summary>
        [DataMember]
        public string Item { get; set; }

        /// <summary>
        /// Gets or sets the Guid for the user session
        /// </summary>
        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the drag/drop resulted in a successful operation
        /// </summary>
        [DataMember]
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets this drag and drop effect that occured between the source panel and the recieving panel. Add/Remove.
        /// </summary>
        [DataMember]
        public string ActionType { get; set; }

        /// <summary>
        /// Gets or sets the target of the drag and drop action. This will be either a dropping a report option into the build tree/Group on a header panel
        /// </summary>
        [DataMember]
        public string ResultType { get; set; }

        /// <summary>
        /// A Analytics event (<see cref="EventModelBase"/>) that indicates a drag and drop action outside the ribbon
        /// </summary>
        /// <param name="item">Name of the drag and dropped item</param>
        /// <param name="success">Indicates if the drag and drop occured successfully</param>
        /// <param name="actionType">Effect of dragging.  Typically this will be "Add" or "Remove"</param>
        /// <param name="resultType">Type of panel that the item resulted in, or was removed from</param>
        public DragDropEvent(string item, bool success, string actionType, string resultType) : base(EventType.DragDrop)
        {
            // Item, ActionType and ResultType are free text from the caller; ActionType is
            // typically "Add" or "Remove".
            Item = item;
            // Success serializes as 0 or 1 through the manager's bool converter rather than true
            // or false.
            Success = success;
            ActionType = actionType;
            // SessionId is not set here; the manager fills it when logging with a non-empty
            // session id.
            ResultType = resultType;
        }
    }
}
