/*
 * Integer codes for document direction, stage progress and order submission; explicit values keep
 * each number fixed if members are reordered.
 */
namespace CALBETRA.Enums
{
    public enum DcType
    {
        Purchase = 2,
        Sales = 1
    }

    public enum StageStatus
    {
        Open = 1,
        InProgress = 2,
        Completed = 3
    }

    public enum OrderStatus
    {
        Open = 1,
        PartialSubmitted = 2,
        Submitted = 3
    }
}
