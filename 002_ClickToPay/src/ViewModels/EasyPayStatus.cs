namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    public enum EasyPayStatus
    {
        Initiated = 1,
        Step1Complete = 2,
        Step1Error = 3,
        Step3InProgress = 3,
        Complete = 4,
        Acknowledged = 5
    }
}
