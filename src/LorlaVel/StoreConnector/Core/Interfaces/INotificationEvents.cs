/*
 * Declares the callbacks that notification subscribers implement, one per severity level, each
 * carrying only a message text.
 */
using System.ServiceModel;

namespace LorlaVel.StoreConnector.Core.Interfaces
{
    #region INotificationEvents interface

    /// <summary>
    /// a set of contracts for client callbacks used to receive event notification
    /// </summary>
    public interface INotificationEvents
    {
        /// <summary>
        /// IsOneWay means the sender does not wait for the subscriber to handle the call. A one-way
        /// operation must return void, as all five here do.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ConnectorErrorNotification(string message);

        [OperationContract(IsOneWay = true)]
        void ConnectorWarningNotification(string message);

        [OperationContract(IsOneWay = true)]
        void ConnectorInformationNotification(string message);

        [OperationContract(IsOneWay = true)]
        void ConnectorTraceNotification(string message);

        [OperationContract(IsOneWay = true)]
        void ConnectorVerboseNotification(string message);
    }
    #endregion
}
