public static class AcquisitionFeedbackType
{
    public const int PurchaseCompleted = 0;
}
