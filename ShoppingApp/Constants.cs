/*
 * Notification hub name and the Service Bus listen connection string used to reach it.
 */
namespace ShoppingApp
{
    public static class Constants
    {
        public const string ListenConnectionString = "Endpoint=sb://commerce-notifications.servicebus.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY>";
        public const string NotificationHubName = "RenleniaCommerce";
    }
}
