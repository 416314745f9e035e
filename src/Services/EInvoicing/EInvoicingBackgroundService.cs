namespace POS.Desktop.Services.EInvoicing
{
    public static class EInvoicingBackgroundService
    {
        public static Task TriggerProcessingAsync() => Task.CompletedTask;
    }
}
